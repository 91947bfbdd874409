/*
 * Base for tests that drive a plug-in the way the host does. Each test object starts the local
 * platform server with data from platforms.json and points the YouZanYongHeUrl setting at it.
 * Download looks up a plug-in by name through the factory and calls DownCustomerVipInfo with only
 * a ScanType option. AddMember and Member write and read CustomerVip rows through the inherited
 * Database helper.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Net;
using System.Net.Sockets;
using Stubs;

namespace Torvoza.Eip.Tests
{
    /// <summary>
    /// Tests that run a plug-in as the host does, against the platforms' stand-in with fresh data.
    /// </summary>
    public abstract class PlatformTest : DatabaseTest
    {
        /// <summary>
        /// Static, so it is computed once and every derived test class uses the same address.
        /// </summary>
        protected static readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

        protected PlatformTest()
        {
            PlatformServer.Start(Url, "platforms.json");
            ConfigurationManager.AppSettings["YouZanYongHeUrl"] = Url.TrimEnd('/');
        }

        private static int FreePort()
        {
            // Port 0 makes the OS pick an unused port, which is read back and released so the
            // server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        protected static object Download(string className, string code, int scanType)
        {
            // The factory returns null for an unknown name, so this call then throws
            // NullReferenceException.
            return VIPExtendFactory.GetCustomerVIPApi(className).DownCustomerVipInfo(code, new Dictionary<string, object> { { "ScanType", scanType } });
        }

        protected static void AddMember(string vip, string mobileTel, string vipGrade)
        {
            // The arguments bind in order to @p0, @p1 and @p2, and Status is fixed to 正常.
            Database.Execute("INSERT INTO CustomerVip (Vip, MobileTel, VipGrade, Status) VALUES (@p0, @p1, @p2, '正常')", vip, mobileTel, vipGrade);
        }

        protected static DataRow Member(string vip)
        {
            DataTable table = Database.Query("SELECT * FROM CustomerVip WHERE Vip = @p0", vip);
            // Gives null when no row matches, which lets tests assert that no member was created.
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }
    }
}
