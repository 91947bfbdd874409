/*
 * Runs the Weimeng plug-in against the platform data and checks both what it returns and what it
 * writes to CustomerVip. The cases are creating a member from platform data, linking an existing
 * member by mobile, choosing among several local members sharing a mobile, and a code the platform
 * does not know.
 */
using System;
using Xunit;

namespace Torvoza.Eip.Tests
{
    public class WeimengTests : PlatformTest
    {
        [Fact]
        public void NewMemberIsCreatedFromThePlatform()
        {
            Assert.Equal("13800000002", Download("Weimeng", "13800000002", 0));

            var member = Member("13800000002");
            Assert.Equal("13800000002", member["MobileTel"]);
            Assert.Equal("20002", member["wid"]);
            Assert.Equal("小美", member["Name"]);
            Assert.Equal("D007", member["BusinessManID"]);
            Assert.Equal("MD23", member["Customer_Id"]);
            Assert.Equal("普通会员", member["VipGrade"]);
            // The expected password is the MD5 of the mobile followed by 888888, here
            // "13800000002888888".
            Assert.Equal(Md5("13800000002888888"), member["Passwords"]);
        }

        [Fact]
        public void LocalMemberIsLinkedAndReturnFollowsScanType()
        {
            AddMember("V0001", "13800000001", "普通会员");

            // ScanType 1 returns the Vip number and ScanType 0 the mobile; WM880001 is expected to
            // resolve to wid 20001, whose mobile matches V0001.
            Assert.Equal("V0001", Download("Weimeng", "WM880001", 1));
            Assert.Equal("20001", Member("V0001")["wid"]);
            Assert.Equal("13800000001", Download("Weimeng", "13800000001", 0));
        }

        [Fact]
        public void SeveralLocalMatchesAreNarrowedByThePlatformsGrade()
        {
            AddMember("V0001", "13800000001", "普通会员");
            AddMember("V0002", "13800000001", "银卡会员");

            // Both rows share the mobile, so the grade the platform reports must select V0002 and
            // leave V0001 unlinked.
            Assert.Equal("V0002", Download("Weimeng", "13800000001", 1));
            Assert.Equal("20001", Member("V0002")["wid"]);
            Assert.Equal(DBNull.Value, Member("V0001")["wid"]);
        }

        [Fact]
        public void SeveralLocalMatchesOutsideTheGradeGroupLinkALocalMember()
        {
            AddMember("V0001", "13800000001", "旧卡");
            AddMember("V0002", "13800000001", "旧卡");

            // Neither 旧卡 row can be told apart by grade, and the first inserted, V0001, is the one
            // expected to be linked.
            Assert.Equal("V0001", Download("Weimeng", "13800000001", 1));
            Assert.Equal("20001", Member("V0001")["wid"]);
        }

        [Fact]
        public void CodeThePlatformDoesNotKnowGivesNull()
        {
            // An unknown code returns null and leaves no row behind.
            Assert.Null(Download("Weimeng", "13900000000", 0));
            Assert.Null(Member("13900000000"));
        }
    }
}
