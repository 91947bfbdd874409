// Stand-in for the ERP framework's Torvoza.Common assembly: the log, options from the Options
// table and channel options from the ChannelOption table.
using System.Data;
using Regent.Generic;
using Torvoza.Core;

namespace Torvoza.Common
{
    /// <summary>
    /// 通用方法
    /// </summary>
    public static class GenericCommon
    {
        /// <summary>
        /// 写日志
        /// </summary>
        public static void WriteTextLog(string text)
        {
            GenericObject.WriteTextLog(text);
        }

        /// <summary>
        /// 表是否有数据
        /// </summary>
        public static bool IsHasRow(DataTable table)
        {
            return table != null && table.Rows.Count > 0;
        }
    }

    /// <summary>
    /// 缓存的系统选项
    /// </summary>
    public static class CacheManager
    {
        /// <summary>
        /// 系统选项值，不存在时为空字符串
        /// </summary>
        public static string GetOption(string name)
        {
            return ConvertService.ConvertToString(Stubs.Database.Scalar("SELECT Value FROM Options WHERE Name = @p0", name));
        }
    }

    /// <summary>
    /// 系统选项服务
    /// </summary>
    public class WebServiceRegentGeneric
    {
        /// <summary>
        /// 系统选项值，不存在时为空字符串
        /// </summary>
        public string GetOptions(string name)
        {
            return CacheManager.GetOption(name);
        }
    }

    /// <summary>
    /// 业务通用方法
    /// </summary>
    public static class BusinessCommon
    {
        /// <summary>
        /// 店铺的渠道选项值，不存在时为空字符串
        /// </summary>
        public static string GetChannelOption(string name, string shopId)
        {
            return ConvertService.ConvertToString(Stubs.Database.Scalar("SELECT Value FROM ChannelOption WHERE Name = @p0 AND ShopID = @p1", name, shopId));
        }
    }
}
