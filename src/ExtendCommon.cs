using System.Reflection;

namespace Torvoza.Eip.Interfaces
{
    /// <summary>
    /// 扩展通用方法
    /// </summary>
    public class ExtendCommon
    {
        /// <summary>
        /// 判断对象的类是否重写了指定的虚方法
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="methodName">方法名</param>
        /// <returns></returns>
        public static bool MethodIsOverridden(object obj, string methodName)
        {
            // GetMethod gives the most derived override; its base definition is the method as the
            // base class declares it, so the two differ only when some class overrides it.
            MethodInfo method = obj.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
            return method != null && method.GetBaseDefinition().DeclaringType != method.DeclaringType;
        }
    }
}
