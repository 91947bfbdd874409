// Stand-in for the ERP framework's Regent assemblies: MD5 text, the text log, DES decoding of
// stored credentials and the local table query.
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Regent.Generic
{
    /// <summary>
    /// 通用方法
    /// </summary>
    public static class GenericObject
    {
        /// <summary>
        /// 文本的 MD5（UTF-8），32 位大写十六进制
        /// </summary>
        public static string ToMd5(string text, int length)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// 写入程序目录下 Log 文件夹中当天的日志文件
        /// </summary>
        public static void WriteTextLog(string text)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Log");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".txt"), DateTime.Now.ToString("HH:mm:ss ") + text + Environment.NewLine);
        }
    }
}

namespace Regent.Security
{
    /// <summary>
    /// DES 加解密
    /// </summary>
    public class EncryptNew
    {
        /// <summary>
        /// 密钥（8 字节）
        /// </summary>
        public byte[] SetKEY { get; set; }
        /// <summary>
        /// 向量（8 字节）
        /// </summary>
        public byte[] SetVI { get; set; }

        /// <summary>
        /// 解密 Base64 文本（DES-CBC），不能解密时抛出异常
        /// </summary>
        public string Decode(string text)
        {
            using (DES des = DES.Create())
            {
                des.Key = SetKEY;
                return Encoding.UTF8.GetString(des.DecryptCbc(Convert.FromBase64String(text), SetVI));
            }
        }
    }
}

namespace Regent.LocalBusiness
{
    /// <summary>
    /// 本地业务数据
    /// </summary>
    public static class GenericBusiness
    {
        /// <summary>
        /// 查询表数据，条件以 " AND ..." 给出
        /// </summary>
        public static DataTable GetTableData(string tableName, string columns, string where)
        {
            return Stubs.Database.Query("SELECT " + columns + " FROM " + tableName + " WHERE 1 = 1 " + where);
        }
    }
}
