/*
 * Exercises the YouZanRongHe plug-in: a code the platform decodes gives a value only when a local
 * member exists, and no request is made when the youzan AppKey in CustomerAuthorization is empty.
 */
using System;
using System.IO;
using Stubs;
using Xunit;

namespace Torvoza.Eip.Tests
{
    public class YouZanRongHeTests : PlatformTest
    {
        [Fact]
        public void DecodedMemberWithLocalRecordGivesTheMobileOrTheCode()
        {
            Assert.Equal("13800000011", Download("YouZanRongHe", "YZQR0011", 0));
            Assert.Equal("YZQR0013", Download("YouZanRongHe", "YZQR0013", 0));
        }

        [Fact]
        public void NoLocalRecordOrBlankCodeGivesNull()
        {
            Assert.Null(Download("YouZanRongHe", "YZQR0012", 0));
            // A code of only whitespace is treated as blank and gives null.
            Assert.Null(Download("YouZanRongHe", " ", 0));
        }

        [Fact]
        public void WithoutAppKeyNothingIsSent()
        {
            // Blanking the AppKey must stop the plug-in before any request is logged.
            Database.Execute("UPDATE CustomerAuthorization SET AppKey = '' WHERE PlatformName = 'youzan'");
            string log = Path.Combine(AppContext.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".txt");
            string before = File.Exists(log) ? File.ReadAllText(log) : "";

            Assert.Null(Download("YouZanRongHe", "YZQR0011", 0));
            // Only text appended after the snapshot is checked, so earlier entries in today's log
            // do not affect the asserts.
            string written = File.ReadAllText(log).Substring(before.Length);
            Assert.Contains("有赞融合舱AppID】没配置", written);
            Assert.DoesNotContain("#请求接口#开始#URL#", written);
        }
    }
}
