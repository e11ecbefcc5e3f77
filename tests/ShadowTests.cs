/*
 * Tests the two shadow types over their own Object Explorer control rather than AddinHost's shared
 * tree. The control shadow must report a change only when the set of hierarchies changed, keep the
 * same shadow while it has not, and stop forwarding events from a shadow it has replaced. The
 * provider shadow must pass on each selection as one context change and each end of update as one
 * NodesUpdate.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Torritix.Toad.SSMSAddin.Explorer;
using Torritix.Toad.SSMSAddin.ObjectExplorer;
using Xunit;

namespace Torritix.Toad.SSMSAddin.Tests
{
    public class ShadowTests
    {
        [Fact]
        public void ObjectExplorerControlShadow_ReportsOnlyChangedHierarchies_AndDisposesTheShadowsItReplaces()
        {
            var objectExplorerControl = new ObjectExplorerControl();
            ExplorerHierarchy explorerHierarchy = objectExplorerControl.AddHierarchy("S1", "Data Source=S1");
            IEnumerable<ExplorerHierarchyShadow> ieExplorerHierarchies;
            // Counts the end-of-update events the first shadow passes on; exactly one of the two
            // raises may reach it.
            int nForwarded = 0;

            using (var objectExplorerControlShadow = new ObjectExplorerControlShadow(objectExplorerControl))
            {
                // The first synchronization finds a hierarchy not seen before, so it reports a
                // change.
                Assert.True(objectExplorerControlShadow.SynchronizeAndGetExplorerHierarchies(out ieExplorerHierarchies));
                ExplorerHierarchyShadow explorerHierarchyShadowOld = ieExplorerHierarchies.Single();
                explorerHierarchyShadowOld.EndAsynchronousUpdate += (explorerHierarchyPar, ieNodesPar) => nForwarded++;

                // Nothing changed since, so it reports false and hands back the very same shadow
                // object.
                Assert.False(objectExplorerControlShadow.SynchronizeAndGetExplorerHierarchies(out ieExplorerHierarchies));
                Assert.Same(explorerHierarchyShadowOld, ieExplorerHierarchies.Single());
                // The first shadow is still current and forwards this one: the count becomes 1.
                explorerHierarchy.RaiseEndAsynchronousUpdate(new IExplorerHierarchyNode[0]);

                objectExplorerControl.AddHierarchy("S2", "Data Source=S2");
                // A second hierarchy changes the set, so the shadows are rebuilt and two are
                // returned.
                Assert.True(objectExplorerControlShadow.SynchronizeAndGetExplorerHierarchies(out ieExplorerHierarchies));
                Assert.Equal(2, ieExplorerHierarchies.Count());
                // The same hierarchy raises again, but the replaced shadow no longer forwards it,
                // so the count stays 1.
                explorerHierarchy.RaiseEndAsynchronousUpdate(new IExplorerHierarchyNode[0]);
            }

            Assert.Equal(1, nForwarded);
        }

        [Fact]
        public void NavigationContextProviderShadow_ForwardsContextChanges_AndOneNodesUpdatePerEndOfUpdate()
        {
            var objectExplorerControl = new ObjectExplorerControl();
            var objectExplorerService = new ObjectExplorerService(objectExplorerControl);
            objectExplorerControl.CreateControl();  // selection raises AfterSelect only once the tree has its window
            // Puts this test's service in ServiceCache in place of AddinHost's; the shadow below
            // is built over this service.
            AddinHost.RegisterServices(objectExplorerService);
            ExplorerHierarchy explorerHierarchy = objectExplorerControl.AddHierarchy("S", "Data Source=S");
            ExplorerHierarchyNode nodeDatabase = explorerHierarchy.Root.AddNode("Database", "D");

            var navigationContextProviderShadow = new NavigationContextProviderShadow(objectExplorerService);
            var lstContexts = new List<IExplorerHierarchyNode>();
            var lstUpdates = new List<IEnumerable<IExplorerHierarchyNode>>();
            // Single also checks that each context change carries exactly one node.
            navigationContextProviderShadow.CurrentContextChanged += (providerPar, argsPar) => lstContexts.Add(argsPar.ChangedNodes.Single());
            navigationContextProviderShadow.NodesUpdate += (explorerHierarchyPar, ieNodesPar) => lstUpdates.Add(ieNodesPar);

            objectExplorerControl.SelectedNode = explorerHierarchy.Root;
            objectExplorerControl.SelectedNode = nodeDatabase;
            // Going back to the root is reported again, so three selections give three context
            // changes in order.
            objectExplorerControl.SelectedNode = explorerHierarchy.Root;
            explorerHierarchy.RaiseEndAsynchronousUpdate(new IExplorerHierarchyNode[] { nodeDatabase });

            Assert.Equal(new IExplorerHierarchyNode[] { explorerHierarchy.Root, nodeDatabase, explorerHierarchy.Root }, lstContexts);
            // One end of update gives exactly one NodesUpdate, carrying exactly the listed
            // database node.
            Assert.Same(nodeDatabase, lstUpdates.Single().Single());
        }
    }
}
