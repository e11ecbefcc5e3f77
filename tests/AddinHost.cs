using System.ComponentModel.Design;
using System.Threading;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Torritix.Toad.SSMSAddin.Addin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Toad.SSMSAddin.Tests
{
    /// <summary>
    /// Plays the host: its Object Explorer, over which the add-in is started once for the whole run,
    /// as the host starts it (the add-in's loader can be attached only once).
    /// </summary>
    internal static class AddinHost
    {
        public static readonly ObjectExplorerControl Tree = new ObjectExplorerControl();
        public static readonly ObjectExplorerService Service = new ObjectExplorerService(Tree);
        private static readonly AddinStarter s_addinStarter = new AddinStarter();

        static AddinHost()
        {
            // Selection raises AfterSelect only once the tree has its window.
            Tree.CreateControl();
            RegisterServices(Service);

            // The host's UI thread, whose queue the tests never run: no message box is shown.
            SynchronizationContext synchronizationContextTest = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            s_addinStarter.Start(Service);
            SynchronizationContext.SetSynchronizationContext(synchronizationContextTest);
        }

        public static void EnsureStarted()
        {
        }

        public static void RegisterServices(ObjectExplorerService objectExplorerService)
        {
            var serviceContainer = new ServiceContainer();
            serviceContainer.AddService(typeof(IObjectExplorerService), objectExplorerService);
            ServiceCache.ServiceProvider = serviceContainer;
        }
    }
}
