/*
 * Finds the loaded Object Explorer assembly by its simple name in the current AppDomain. First
 * throws InvalidOperationException when no such assembly is loaded yet.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Torritix.Toad.SSMSAddin.ExtCodeUtils
{
    public static class ObjectExplorerHelper
    {
        public static Assembly GetAssembly_ObjectExplorer()
        {
            return AppDomain.CurrentDomain.GetAssemblies().First(
                    assemblyPar => assemblyPar.GetName().Name == AssemblyName_ObjectExplorer);
        }

        private const string AssemblyName_ObjectExplorer = "ObjectExplorer";
    }
}
