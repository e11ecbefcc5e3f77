/*
 * Tests the add-in as AddinHost started it: the submenus it puts on Object Explorer nodes, the
 * Toad id it reads from its configuration, the preparation of its menu files and its
 * embedded-assembly loader. All tests share that single started add-in and AddinHost's one tree,
 * so they run without parallelization.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Torritix.Common.Map;
using Torritix.Toad.SSMSAddin.Communication;
using Torritix.Toad.SSMSAddin.Enums;
using Torritix.Toad.SSMSAddin.LiveTime;
using Torritix.Toad.SSMSAddin.Menus;
using Xunit;

namespace Torritix.Toad.SSMSAddin.Tests
{
    public class AddinStarterTests
    {
        public AddinStarterTests()
        {
            // EnsureStarted does nothing itself; calling it forces AddinHost's static constructor
            // to run first, which starts the add-in once for the whole run.
            AddinHost.EnsureStarted();
        }

        [Fact]
        public void Start_PutsTheSubmenusOnServerAndDatabaseNodes_AndReadsTheToadAppIdFromItsConfig()
        {
            // A fresh server hierarchy on the shared tree with two database nodes and one folder
            // node; only the databases should get the database submenu.
            ExplorerHierarchy explorerHierarchy = AddinHost.Tree.AddHierarchy("SRV1", "Data Source=SRV1");
            ExplorerHierarchyNode nodeSales = explorerHierarchy.Root.AddNode("Database", "Sales");
            ExplorerHierarchyNode nodeHr = explorerHierarchy.Root.AddNode("Database", "Hr");
            ExplorerHierarchyNode nodeSecurity = explorerHierarchy.Root.AddNode("Folder", "Security");

            // The add-in follows the new hierarchy from the next context change on.
            AddinHost.RegisterServices(AddinHost.Service);
            AddinHost.Tree.SelectedNode = explorerHierarchy.Root;
            // This end of update, raised after the selection, lists the four nodes whose menus the
            // add-in fills.
            explorerHierarchy.RaiseEndAsynchronousUpdate(new IExplorerHierarchyNode[] { explorerHierarchy.Root, nodeSales, nodeHr, nodeSecurity });

            // Single also checks that the server root got exactly one item.
            Assert.Equal("Toad for SQL Server", explorerHierarchy.Root.MenuItems.Values.Single().Text);
            Assert.All(new[] { nodeSales, nodeHr },
                nodePar => Assert.Equal("Toad for SQL Server (Database)", nodePar.MenuItems.Values.Single().Text));
            Assert.Empty(nodeSecurity.MenuItems);
            Assert.Equal(new ToadAppId("Professional", new Version(8, 0)), ToadStarter.ToadAppId);
        }

        [Fact]
        public void PrepareXaml_ThrowsWhereTheMenuFilesAreMissing()
        {
            // The test's base directory holds no menu files, so preparing the server menu's XAML
            // throws.
            Assert.Throws<FileNotFoundException>(() => TorritixSubmenuItem.PrepareXaml(EnumTorritixMenus.Server, AppDomain.CurrentDomain.BaseDirectory));
        }

        [Fact]
        public void Loader_ResolvesTheEmbeddedAssemblyOnly_AndIsAttachedOnce()
        {
            Assembly assemblyCommunication = typeof(ToadAppId).Assembly;

            Assert.Equal("Torritix.Toad.Communication", assemblyCommunication.GetName().Name);
            // Loaded from the add-in's resource, not from a file.
            Assert.Equal("", assemblyCommunication.Location);
            // A name the loader does not hold is not resolved and fails as any missing assembly
            // does.
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("Torritix.Toad.NotEmbedded"));
            // The loader was attached when the add-in started, so a second attach throws.
            Assert.Throws<InvalidOperationException>(() => SSMSAddinCoreAssemblyLoader.AttachToDomain_AssemblyResolve());
        }
    }
}
