/*
 * Registers one assembly-resolve handler for the process through the base loader, naming the
 * assembly that contains this class as LoaderAssembly.
 */
using System.Reflection;

using Torritix.Common.LiveTime;
using Torritix.Toad.SSMSAddin.Config;

namespace Torritix.Toad.SSMSAddin.LiveTime
{
    /// <summary>
    /// Resolves an assembly at runtime in case of loading of embedded assembly resources.
    /// </summary>
    public class  SSMSAddinCoreAssemblyLoader : BaseAssemblyLoader
    {
        private static bool _bAttached = false;

        #region getters/setters
        public override Assembly LoaderAssembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }
        #endregion

        public static SSMSAddinCoreAssemblyLoader AttachToDomain_AssemblyResolve()
        {
            if (_bAttached)
            {
                throw new System.InvalidOperationException("The second call of AttachToDomain_AssemblyResolve() isn't supported");
            }
            // The flag is set before registration, so any second call throws, even when the first
            // registration failed.
            _bAttached = true;

            var  loader = new SSMSAddinCoreAssemblyLoader();
            AttachToDomain_AssemblyResolve(loader);

            return loader;
        }
    }
}
