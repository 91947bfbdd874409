using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Torvoza.Core;
using Xunit;

// The plug-ins and the stand-ins hold statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torvoza.Eip.Tests
{
    /// <summary>
    /// Each test gets a fresh database with vip.sql's seed rows and the example shop's cashier.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        protected DatabaseTest()
        {
            Stubs.Database.ConnectionString = "Data Source=" + file;
            GlobalObject.ShopID = "S001";
            GlobalObject.UserID = "U001";
            GlobalObject.UserName = "收银员";
        }

        protected static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            File.Delete(file);
        }
    }
}
