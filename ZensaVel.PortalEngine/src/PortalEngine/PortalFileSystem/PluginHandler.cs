using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;

namespace ZensaVel.PortalEngine.PortalFileSystem
{
    public static class PluginHandler
    {
        /// <summary>
        /// The assemblies in the web application's bin folder.
        /// </summary>
        public static Assembly[] GetAssemblies()
        {
            // The app domain's base directory stands in when BinDirectory is null.
            var bin = HttpRuntime.BinDirectory ?? AppDomain.CurrentDomain.BaseDirectory;
            // A dll that is not a .NET assembly makes GetAssemblyName throw.
            return Directory.GetFiles(bin, "*.dll").Select(file => Assembly.Load(AssemblyName.GetAssemblyName(file))).ToArray();
        }
    }
}
