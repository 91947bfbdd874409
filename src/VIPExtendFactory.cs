using Torvoza.Eip.Interfaces;
using System;
using System.Reflection;


namespace Torvoza.Eip
{
    /// <summary>
    /// 会员工厂类
    /// </summary>
    public class VIPExtendFactory
    {
        /// <summary>
        /// 获取VIP对象
        /// </summary>
        /// <param name="className">类名（不含命名空间）</param>
        /// <returns></returns>
        public static VIPExtendObject GetCustomerVIPApi(string className)
        {
            // An installed plugin is used only if it overrides DownCustomerVipInfo; otherwise the
            // base method would just return null.
            var obj = (VIPExtendObject)new PluginManager.PluginManager().GetBaseType(typeof(VIPExtendObject).Name);
            if (obj != null && ExtendCommon.MethodIsOverridden(obj, "DownCustomerVipInfo"))
                return obj;
            // The class must live in the Torvoza.Eip namespace of this assembly; an unknown name
            // or an unrelated type gives null.
            return Assembly.GetExecutingAssembly().CreateInstance("Torvoza.Eip." + className.Trim()) as VIPExtendObject;
        }
    }
}
