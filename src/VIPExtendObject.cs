/*
 * Base member-API object whose virtual DownCustomerVipInfo returns null; subclasses override it to
 * supply member information by mobile number and arguments.
 */
using Torvoza.Eip.Interfaces;
using System.Collections.Generic;

namespace Torvoza.Eip
{
    /// <summary>
    /// 会员Api接口对象
    /// </summary>
    public class VIPExtendObject
    {
        #region Virtual Interface
        /// <summary>
        /// 下载会员信息
        /// </summary>
        /// <param name="mobile">会员手机</param>
        /// <returns></returns>
        public virtual object DownCustomerVipInfo(string mobile, Dictionary<string, object> args)
        {
            return null;
        }
        #endregion
    }
}
