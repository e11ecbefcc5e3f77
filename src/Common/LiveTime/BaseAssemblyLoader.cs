using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Torritix.Common.LiveTime
{
    /// <summary>
    /// Answers AppDomain.AssemblyResolve with the assemblies embedded in LoaderAssembly, each as a
    /// manifest resource named by the assembly's simple name.
    /// </summary>
    public abstract class BaseAssemblyLoader
    {
        public abstract Assembly LoaderAssembly { get; }

        public static void AttachToDomain_AssemblyResolve(BaseAssemblyLoader baseAssemblyLoader)
        {
            AppDomain.CurrentDomain.AssemblyResolve += baseAssemblyLoader.OnAppDomain_AssemblyResolve;
        }

        private Assembly OnAppDomain_AssemblyResolve(object sender, ResolveEventArgs resolveEventArgs)
        {
            string sName = new AssemblyName(resolveEventArgs.Name).Name;

            // Each embedded assembly is loaded once: a second load would give its types a second
            // identity.
            lock (_dicAssemblies)
            {
                Assembly assembly;

                if (!_dicAssemblies.TryGetValue(sName, out assembly))
                {
                    using (Stream streamResource = LoaderAssembly.GetManifestResourceStream(sName))
                    {
                        if (streamResource == null)
                        {
                            return null;
                        }

                        var memoryStream = new MemoryStream();
                        streamResource.CopyTo(memoryStream);
                        assembly = Assembly.Load(memoryStream.ToArray());
                    }

                    _dicAssemblies.Add(sName, assembly);
                }

                return assembly;
            }
        }

        private readonly Dictionary<string, Assembly> _dicAssemblies = new Dictionary<string, Assembly>();
    }
}
