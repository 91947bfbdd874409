// Stand-in for the ERP framework's Torvoza.Core assembly: value conversion and the logged-in
// user's globals (set by the host at log-in).
using System;

namespace Torvoza.Core
{
    /// <summary>
    /// 类型转换
    /// </summary>
    public static class ConvertService
    {
        /// <summary>
        /// 转为字符串，null 或 DBNull 为空字符串
        /// </summary>
        public static string ConvertToString(object value)
        {
            return value == null || value is DBNull ? "" : value.ToString();
        }

        /// <summary>
        /// 转为整数，不能转换时为 0
        /// </summary>
        public static int ConvertToInt(object value)
        {
            try
            {
                return Convert.ToInt32(value);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 转为长整数，不能转换时为 0
        /// </summary>
        public static long ConvertToInt64(object value)
        {
            try
            {
                return Convert.ToInt64(value);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 转为布尔值："1"、"true" 及非零数值为 true
        /// </summary>
        public static bool ConvertToBool(object value)
        {
            string text = ConvertToString(value).Trim();
            if (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase))
                return true;
            return decimal.TryParse(text, out decimal number) && number != 0;
        }
    }

    /// <summary>
    /// 登录信息
    /// </summary>
    public static class GlobalObject
    {
        /// <summary>
        /// 当前店铺
        /// </summary>
        public static string ShopID = "";
        /// <summary>
        /// 当前用户
        /// </summary>
        public static string UserID = "";
        /// <summary>
        /// 当前用户姓名
        /// </summary>
        public static string UserName = "";
    }
}
