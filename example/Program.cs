// The host's part: sets the database and the logged-in cashier from App.config, starts the platforms' stand-in on loopback, asks the factory
// for the platform's class and downloads the scanned member.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Torvoza.Core;
using Torvoza.Eip;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- <Weimeng|YouZanRongHe|YunMall> <code> [scanType]");
                return 2;
            }
            // Each Database call opens a new connection from this string, so it must be set before
            // the plug-in runs; the file name is taken relative to the program folder.
            Stubs.Database.ConnectionString = "Data Source=" + Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["Database"]);
            GlobalObject.ShopID = ConfigurationManager.AppSettings["ShopID"];
            GlobalObject.UserID = ConfigurationManager.AppSettings["UserID"];
            GlobalObject.UserName = ConfigurationManager.AppSettings["UserName"];
            Stubs.PlatformServer.Start(ConfigurationManager.AppSettings["PlatformUrl"], ConfigurationManager.AppSettings["PlatformData"]);

            VIPExtendObject api = VIPExtendFactory.GetCustomerVIPApi(args[0]);
            if (api == null)
            {
                Console.WriteLine("no such platform: " + args[0]);
                return 1;
            }
            // ScanType is 0 when no third argument is given; a non-numeric one makes int.Parse
            // throw.
            object result = api.DownCustomerVipInfo(args[1], new Dictionary<string, object> { { "ScanType", args.Length > 2 ? int.Parse(args[2]) : 0 } });
            Console.WriteLine(result == null ? "no member found" : "member: " + result);
            return 0;
        }
    }
}
