/*
 * Drives the YunMall plug-in with platform user ids, covering members created from platform users,
 * linking by phone through YunMallUID, lookup by a stored uid, default grading, and users who are
 * not members.
 */
using Stubs;
using Xunit;

namespace Torvoza.Eip.Tests
{
    public class YunMallTests : PlatformTest
    {
        [Fact]
        public void NewMemberIsCreatedFromThePlatformsUser()
        {
            // The new row takes the user's mobile and uid, Status 正常 and the grade 银卡会员.
            Assert.Equal("13800000022", Download("YunMall", "YM1002", 1));

            var member = Member("13800000022");
            Assert.Equal("13800000022", member["MobileTel"]);
            Assert.Equal("YM1002", member["YunMallUID"]);
            Assert.Equal("正常", member["Status"]);
            Assert.Equal("银卡会员", member["VipGrade"]);
        }

        [Fact]
        public void LocalMemberIsLinkedByPhoneAndReturnFollowsScanType()
        {
            // V0021 is expected in the seeded data; clearing YunMallUID afterwards forces the
            // phone match again so the ScanType 0 result can be checked.
            Assert.Equal("V0021", Download("YunMall", "YM1001", 1));
            Assert.Equal("YM1001", Member("V0021")["YunMallUID"]);
            Database.Execute("UPDATE CustomerVip SET YunMallUID = NULL WHERE Vip = 'V0021'");
            Assert.Equal("13800000021", Download("YunMall", "YM1001", 0));
        }

        [Fact]
        public void MemberFoundByUidGivesMobileForPhoneScanElseVip()
        {
            AddMember("V0031", "13800000031", "普通会员");
            // With the uid stored, the lookup finds V0031 by uid rather than by phone.
            Database.Execute("UPDATE CustomerVip SET YunMallUID = 'YM9031' WHERE Vip = 'V0031'");

            Assert.Equal("13800000031", Download("YunMall", "YM9031", 0));
            Assert.Equal("V0031", Download("YunMall", "YM9031", 1));
        }

        [Fact]
        public void LevelUnknownLocallyGetsTheDefaultGradeAndItIsPushedToThePlatform()
        {
            Assert.Equal("13800000023", Download("YunMall", "YM1003", 0));

            Assert.Equal("普通会员", Member("13800000023")["VipGrade"]);
            // The third platform user, index 2, is expected to be YM1003, whose levelId is updated
            // to L1 for the default grade.
            Assert.Equal("L1", PlatformServer.Data["yunmall"]["users"][2]["levelId"].ToString());
        }

        [Fact]
        public void UserWhoIsNotAMemberGivesNull()
        {
            // YM1004 is a platform user but not a member, so nothing is returned or stored under
            // mobile 13800000024.
            Assert.Null(Download("YunMall", "YM1004", 0));
            Assert.Null(Member("13800000024"));
        }
    }
}
