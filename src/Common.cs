/*
 * Static helpers for member accounts and platform integration: MD5 member passwords, a zodiac sign
 * from a birth date, a dictionary-to-JSON builder, the default member grade, Unix timestamp
 * conversions, a certificate validation callback and decoded customer authorization records.
 * GetPassword uses a cached option to choose between a random six-digit password and a fixed one,
 * and sends both through CreateMd5Password, which hashes the member number followed by the
 * password. Both GetCustomerAuthorizationInfo overloads fetch a DataSet through TokenCoil and
 * rewrite the credential columns of its first row through Decode, which falls back to the stored
 * text. The class holds no fields, so each call stands alone.
 */
using Regent.Generic;
using Regent.Security;
using Torvoza.Common;
using Torvoza.Core;
using Torvoza.Fgs.Agent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Torvoza.Eip
{
    /// <summary>
    /// 通用方法工具
    /// </summary>
    public class Common
    {
        /// <summary>
        /// 得到Md5密码
        /// </summary>
        /// <param name="vip"></param>
        /// <returns></returns>
        public static string GetPassword(string vip)
        {
            // Any option value other than "1" selects the fixed default; in both branches the
            // member number is trimmed and only the hash is returned, so the plain random digits
            // never reach the caller.
            string password;
            //自动生成用户密码，取六位随机数值 
            if (CacheManager.GetOption("BuildVipAutoPwd") == "1")
            {
                password = CreateRandomPassword(vip.Trim());
            }
            //使用默认密码888888
            else
            {
                password = CreateMd5Password(vip.Trim(), "", true);
            }
            return password;
        }

        /// <summary>
        /// 自动生成用户随机密码
        /// </summary>
        /// <param name="vip">会员编号</param>
        /// <returns></returns>
        private static string CreateRandomPassword(string vip)
        {
            //自动生成随机数字
            byte[] randomBytes = new byte[4];
            // The bytes come from a cryptographic generator, and the provider is disposed before
            // they are read.
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(randomBytes);
            }
            // The 32-bit value modulo 899999 lies in 0..899998, so adding 100000 always gives six
            // digits, 100000 to 999998; e.g. a value of 900000 leaves 1 and the password "100001".
            string pwd = (100000 + BitConverter.ToUInt32(randomBytes, 0) % 899999).ToString();
            // isDefault is false, so the generated digits rather than the fixed password are
            // hashed.
            return CreateMd5Password(vip, pwd, false);
        }

        /// <summary>
        /// 创建Md5编码密码
        /// </summary>
        /// <param name="vip">会员编号</param>
        /// <param name="pswString">密码</param>
        /// <param name="isDefault">是否使用默认密码</param>
        /// <returns></returns>
        private static string CreateMd5Password(string vip, string pswString, bool isDefault)
        {
            string takePassword = pswString;
            //使用默认密码888888
            if (isDefault)
            {
                // When isDefault is set, pswString is ignored, which is why GetPassword can pass
                // an empty string.
                takePassword = "888888";
            }
            // The member number comes first in the hashed text: member "A01" with the default
            // hashes "A01888888"; both parts are trimmed, so surrounding spaces do not change the
            // result.
            return GenericObject.ToMd5(vip.Trim() + takePassword.Trim(), 32);
        }

        /// <summary>
        /// 根据会员生日判断会员星座
        /// </summary>
        /// <param name="dteBirthDate">会员生日</param>
        public static string GetConstellation(DateTime dteBirthDate)
        {
            // Each month/day pair falls into exactly one branch below, so the empty initial value
            // is not returned for any valid date; only month and day are read, so the year and
            // leap years make no difference.
            string result = "";
            Int32 m_month = dteBirthDate.Month;
            Int32 m_day = dteBirthDate.Day;
            if ((m_month == 3 && m_day >= 21) || (m_month == 4 && m_day <= 20))
            {
                result = "白羊座";
            }
            else if ((m_month == 4 && m_day >= 21) || (m_month == 5 && m_day <= 20))
            {
                result = "金牛座";
            }
            else if ((m_month == 5 && m_day >= 21) || (m_month == 6 && m_day <= 21))
            {
                result = "双子座";
            }
            else if ((m_month == 6 && m_day >= 22) || (m_month == 7 && m_day <= 22))
            {
                result = "巨蟹座";
            }
            else if ((m_month == 7 && m_day >= 23) || (m_month == 8 && m_day <= 22))
            {
                result = "狮子座";
            }
            else if ((m_month == 8 && m_day >= 23) || (m_month == 9 && m_day <= 22))
            {
                result = "处女座";
            }
            else if ((m_month == 9 && m_day >= 23) || (m_month == 10 && m_day <= 22))
            {
                result = "天秤座";
            }
            else if ((m_month == 10 && m_day >= 23) || (m_month == 11 && m_day <= 21))
            {
                result = "天蝎座";
            }
            else if ((m_month == 11 && m_day >= 22) || (m_month == 12 && m_day <= 21))
            {
                result = "射手座";
            }
            else if ((m_month == 12 && m_day >= 22) || (m_month == 1 && m_day <= 19))
            {
                result = "摩羯座";
            }
            else if ((m_month == 1 && m_day >= 20) || (m_month == 2 && m_day <= 18))
            {
                result = "水瓶座";
            }
            else if ((m_month == 2 && m_day >= 19) || (m_month == 3 && m_day <= 20))
            {
                result = "双鱼座";
            }
            return result;
        }

        /// <summary>
        /// 键值转化为字符串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetJsonString(IDictionary<string, string> data)
        {
            // Null or empty input returns an empty string rather than "{}"; this check also
            // guarantees that a trailing comma exists for the removal below.
            if (data == null || data.Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            foreach (KeyValuePair<string, string> key in data)
            {
                // Keys and values are written as escaped JSON strings, each followed by a comma.
                sb.AppendFormat("{0}:{1},", Newtonsoft.Json.JsonConvert.ToString(key.Key), Newtonsoft.Json.JsonConvert.ToString(key.Value));
            }
            // Drops the comma written after the last pair, so a single pair a=1 yields {"a":"1"}.
            sb.Length--;
            sb.Append("}");

            return sb.ToString();
        }


        /// <summary>
        /// 获取默认等级
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultVipGrade()
        {
            //会员等级分组
            string strGradeGroup = BusinessCommon.GetChannelOption("Cust_VIPGradeGroup", GlobalObject.ShopID);
            // ISNULL in the column list turns a missing IsDefault into 0, so the bool read below
            // never meets a null; Copy gives a separate table to work on.
            DataTable dt = Torvoza.Vip.Agent.VipGrade.SelectByGradeGroup(strGradeGroup, "VipGradeGroup,VIPGrade,ISNULL(IsDefault, 0) as IsDefault").Copy();
            // If the rows span more than one distinct grade group, no single default can be chosen
            // and an empty string is returned.
            if (dt.DefaultView.ToTable(true, "VipGradeGroup").Rows.Count > 1)
                return "";
            var grades = from q in dt.AsEnumerable() where q.Field<bool>("IsDefault") select q.Field<string>("VIPGrade");
            // Among rows flagged as default, the first distinct grade wins; with none flagged, the
            // result is an empty string instead of null.
            return grades.Distinct().FirstOrDefault() ?? "";
        }

        /// <summary>
        /// 将13位时间戳转换为Date时间
        /// </summary>
        /// <param name="timeStamp">时间戳</param>
        /// <returns></returns>
        public static DateTime ConvertStringToDateTime(string timeStamp)
        {
            // 1970-01-01 is treated as UTC and converted to local time, so the returned value is
            // local time.
            DateTime dtStart  = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // Appending four zeros multiplies the millisecond count by 10000, turning it into
            // 100-nanosecond ticks: "1500" becomes 15000000 ticks, 1.5 seconds after the start;
            // non-numeric text makes long.Parse throw.
            long lTime = long.Parse(timeStamp + "0000");
            TimeSpan toNow = new System.TimeSpan(lTime);
            return dtStart.Add(toNow);
        }

        /// <summary>
        /// C#中DateTime时间转换为Unix时间戳
        /// </summary>
        /// <param name="dataTime">DateTime时间</param>
        /// <param name="isMillisecond">返回时间戳是否精确到毫秒</param>
        /// <returns></returns>
        public static long ConvertDateToTimeStamp(DateTime dataTime,bool isMillisecond = true)
        {
            string timezoneId = TimeZoneInfo.Local.Id;
            // The epoch is shifted by the current local UTC offset so that it and the input are
            // compared in local time; e.g. at UTC+8 it becomes 1970-01-01 08:00, and local
            // 1970-01-01 08:00:01 yields 1000 milliseconds.
            DateTime utc1 = new DateTime(1970, 1, 1) + TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            DateTime utc1ForTargetZone = TimeZoneInfo.ConvertTime(utc1, TimeZoneInfo.FindSystemTimeZoneById(timezoneId));
            // Converting into the local zone leaves local and unspecified values as they are and
            // moves UTC values to local time before the subtraction.
            DateTime targetDt = TimeZoneInfo.ConvertTime(dataTime, TimeZoneInfo.FindSystemTimeZoneById(timezoneId));
            long timeStamp;
            if (isMillisecond)
            {
                // The cast to long drops any fractional part of the span.
                timeStamp = (long)(targetDt - utc1ForTargetZone).TotalMilliseconds;
            }
            else
            {
                timeStamp = (long)(targetDt - utc1ForTargetZone).TotalSeconds;
            }
            return timeStamp;
        }

        /// <summary>
        /// 用于 ServicePointManager.ServerCertificateValidationCallback
        /// </summary>
        /// <returns></returns>
        public static bool RemoteCertificateValidate(object sender, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // A certificate is accepted only when no SSL policy errors are reported; any error
            // rejects it.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// 获取客户授权相关信息 (token 一般为刷新版获取)
        /// </summary>
        /// <param name="platformName"></param>
        /// <returns></returns>
        public static DataTable GetCustomerAuthorizationInfo(string platformName)
        {
            // A null DataSet or one without tables gives null; a first table with no rows is
            // returned unchanged.
            DataSet ds = TokenCoil.GetCustomerAuthorizationInfo(platformName);
            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable dtCustomerAuth = ds.Tables[0];
                if (dtCustomerAuth != null && dtCustomerAuth.Rows.Count > 0)
                {
                    // One decoder serves all four credential columns; only the first row is
                    // decoded, and any further rows keep their stored text.
                    var encrypt = new EncryptNew() { SetKEY = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }, SetVI = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 } };
                    // ConvertToString turns the cell into text before decoding, and the result is
                    // written back into the same column.
                    dtCustomerAuth.Rows[0]["AppKey"] = Decode(encrypt, ConvertService.ConvertToString(dtCustomerAuth.Rows[0]["AppKey"]));
                    dtCustomerAuth.Rows[0]["AppSecret"] = Decode(encrypt, ConvertService.ConvertToString(dtCustomerAuth.Rows[0]["AppSecret"]));
                    dtCustomerAuth.Rows[0]["SessionKey"] = Decode(encrypt, ConvertService.ConvertToString(dtCustomerAuth.Rows[0]["SessionKey"]));
                    dtCustomerAuth.Rows[0]["RefreshKey"] = Decode(encrypt, ConvertService.ConvertToString(dtCustomerAuth.Rows[0]["RefreshKey"]));
                }
                return dtCustomerAuth;
            }

            return null;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="encrypt"></param>
        /// <param name="decryptString"></param>
        /// <returns></returns>
        private static string Decode(EncryptNew encrypt, string decryptString)
        {
            try
            {
                // Any exception from decoding is swallowed and the input is returned as is, so
                // values that cannot be decoded still come through.
                return encrypt.Decode(decryptString);
            }
            catch
            {
                return decryptString;
            }
        }

        /// <summary>
        /// 获取客户授权相关信息(根据店铺获取对应授权信息)
        /// </summary>
        /// <param name="platformName"></param>
        /// <param name="dsConditions"></param>
        /// <returns></returns>
        public static DataTable GetCustomerAuthorizationInfo(string platformName, DataSet dsConditions)
        {
            // Handles the result the same way as the other overload; dsConditions is only passed
            // on to TokenCoil.
            DataSet ds = TokenCoil.GetCustomerAuthorizationInfo(platformName, dsConditions);
            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable dtCustomerAuth = ds.Tables[0];
                if (dtCustomerAuth != null && dtCustomerAuth.Rows.Count > 0)
                {
                    var encrypt = new EncryptNew() { SetKEY = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }, SetVI = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 } };
                    dtCustomerAuth.Rows[0]["AppKey"] = Decode(encrypt, ConvertService.ConvertToString(dtCustomerAuth.Rows[0]["AppKey"]));
                    dtCustomerAuth.Rows[0]["AppSecret"] = Decode(encrypt, ConvertService.ConvertToString(dtCustomerAuth.Rows[0]["AppSecret"]));
                    dtCustomerAuth.Rows[0]["SessionKey"] = Decode(encrypt, ConvertService.ConvertToString(dtCustomerAuth.Rows[0]["SessionKey"]));
                    dtCustomerAuth.Rows[0]["RefreshKey"] = Decode(encrypt, ConvertService.ConvertToString(dtCustomerAuth.Rows[0]["RefreshKey"]));
                }
                return dtCustomerAuth;
            }

            return null;
        }

        /// <summary>
        /// C#中DateTime时间转换为Unix时间戳
        /// </summary>
        /// <param name="dataTime">DateTime时间</param>
        /// <param name="isMillisecond">返回时间戳是否精确到毫秒</param>
        /// <returns></returns>
        public static long ToTimeStamp(DateTime dataTime, bool isMillisecond = true)
        {
            // Same computation as ConvertDateToTimeStamp, also defaulting to milliseconds; pass
            // false for whole seconds.
            string timezoneId = TimeZoneInfo.Local.Id;
            DateTime utc1 = new DateTime(1970, 1, 1) + TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            DateTime utc1ForTargetZone = TimeZoneInfo.ConvertTime(utc1, TimeZoneInfo.FindSystemTimeZoneById(timezoneId));
            DateTime targetDt = TimeZoneInfo.ConvertTime(dataTime, TimeZoneInfo.FindSystemTimeZoneById(timezoneId));
            long timeStamp;
            if (isMillisecond)
            {
                timeStamp = (long)(targetDt - utc1ForTargetZone).TotalMilliseconds;
            }
            else
            {
                timeStamp = (long)(targetDt - utc1ForTargetZone).TotalSeconds;
            }
            return timeStamp;
        }
    }
}
