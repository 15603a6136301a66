/*
 * Caches loaded assemblies in a static dictionary keyed by file name without its directory, so
 * later calls return the cached Assembly. Because the directory is dropped, loading "a\X.dll"
 * first makes a later Load("b\X.dll") return the assembly from a. The key comparison is
 * case-sensitive, and a failing LoadFrom throws and caches nothing.
 */
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace Marshal.XmlEditor.Engine
{
    public class CustomLoader
    {
        public static Dictionary<string, Assembly> customAssemblies = new Dictionary<string, Assembly>();

        public static Assembly Load(string assemblyFile)
        {
            string fileName = Path.GetFileName(assemblyFile);
            if (!customAssemblies.ContainsKey(fileName))
            {
                // Load an assembly.
                Assembly assembly = Assembly.LoadFrom(assemblyFile);
                customAssemblies.Add(fileName, assembly);
            }
            return customAssemblies[fileName];
        }
    }
}
