// Stand-in for the host program's plug-in manager: loads the .dll files of the Plugins folder
// beside the program.
using System;
using System.IO;
using System.Reflection;

namespace PluginManager
{
    /// <summary>
    /// 插件管理
    /// </summary>
    public class PluginManager
    {
        /// <summary>
        /// 第一个基类名为 baseTypeName 的公开非抽象类的实例，没有时为 null
        /// </summary>
        public object GetBaseType(string baseTypeName)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Plugins");
            if (!Directory.Exists(folder))
                return null;
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                {
                    if (type.IsClass && !type.IsAbstract && type.BaseType != null && type.BaseType.Name == baseTypeName)
                        return Activator.CreateInstance(type);
                }
            }
            return null;
        }
    }
}
