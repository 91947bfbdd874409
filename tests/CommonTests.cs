/*
 * Tests Common's member password, star sign, millisecond timestamp and default grade helpers, each
 * on a fresh database seeded by vip.sql for shop S001 and cashier U001 (set up by DatabaseTest).
 * Some tests first change Options, ChannelOption or VipGrade rows to reach another branch.
 */
using System;
using System.Linq;
using Stubs;
using Xunit;

namespace Torvoza.Eip.Tests
{
    public class CommonTests : DatabaseTest
    {
        [Fact]
        public void PasswordIsTheHashOfMemberAndDefault()
        {
            // The expected password is the MD5 (uppercase hex) of the member number with its
            // spaces trimmed, followed by 888888.
            Assert.Equal(Md5("V001888888"), Common.GetPassword(" V001 "));
        }

        [Fact]
        public void AutoPasswordIsTheHashOfMemberAndSixRandomDigits()
        {
            // With BuildVipAutoPwd set to 1, the password should hash the member number followed
            // by some six-digit number. The test tries every value from 100000 to 999999.
            Database.Execute("UPDATE Options SET Value = '1' WHERE Name = 'BuildVipAutoPwd'");
            string password = Common.GetPassword("V001");
            Assert.NotEqual(Md5("V001888888"), password);
            Assert.Contains(Enumerable.Range(100000, 900000), digits => Md5("V001" + digits) == password);
        }

        /// <summary>
        /// Pairs of dates on each side of three sign changes, including both sides of the year end,
        /// and 29 February, which exists only because 2000 is a leap year.
        /// </summary>
        [Theory]
        [InlineData(3, 20, "双鱼座")]
        [InlineData(3, 21, "白羊座")]
        [InlineData(6, 21, "双子座")]
        [InlineData(6, 22, "巨蟹座")]
        [InlineData(12, 21, "射手座")]
        [InlineData(12, 22, "摩羯座")]
        [InlineData(1, 19, "摩羯座")]
        [InlineData(1, 20, "水瓶座")]
        [InlineData(2, 29, "双鱼座")]
        public void ConstellationChangesAtSignBoundaries(int month, int day, string expected)
        {
            Assert.Equal(expected, Common.GetConstellation(new DateTime(2000, month, day)));
        }

        [Fact]
        public void MillisecondStampsCountFromTheLocalEpoch()
        {
            // "1500" is read as milliseconds, so the expected result is 1.5 seconds after the Unix
            // epoch in local time. An empty string is expected to give the epoch itself.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal(epoch.AddSeconds(1.5), Common.ConvertStringToDateTime("1500"));
            Assert.Equal(epoch, Common.ConvertStringToDateTime(""));
        }

        [Fact]
        public void DefaultGradeIsTheFlaggedGradeOfTheShopsGroup()
        {
            // Relies on vip.sql's seed rows for the grade group of shop S001.
            Assert.Equal("普通会员", Common.GetDefaultVipGrade());
        }

        [Fact]
        public void GradesOfSeveralGroupsHaveNoDefault()
        {
            // After the channel option Cust_VIPGradeGroup is cleared and group G2 gets a second
            // flagged grade, more than one grade can be the default, and the expected result is
            // the empty string.
            Database.Execute("UPDATE ChannelOption SET Value = '' WHERE Name = 'Cust_VIPGradeGroup'");
            Database.Execute("INSERT INTO VipGrade (VipGradeGroup, VipGrade, IsDefault, NotIntegral) VALUES ('G2', '员工卡', 1, 0)");
            Assert.Equal("", Common.GetDefaultVipGrade());
        }
    }
}
