// Stand-in for SQL Server Management Studio's Object Explorer service (the host is not rebuilt):
// it raises the context change when a node of its tree is selected.
using System;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace Microsoft.SqlServer.Management.SqlStudio.Explorer
{
    public sealed class ObjectExplorerService : IObjectExplorerService, INavigationContextProvider
    {
        public ObjectExplorerService(ObjectExplorerControl objectExplorerControl)
        {
            _objectExplorerControl = objectExplorerControl;
            _objectExplorerControl.AfterSelect += (sender, treeViewEventArgs) =>
                {
                    var eventHandler = CurrentContextChanged;

                    if (eventHandler != null)
                    {
                        eventHandler(this, new NodesChangedEventArgs(new[] { (IExplorerHierarchyNode) treeViewEventArgs.Node }));
                    }
                };
        }

        public event EventHandler<NodesChangedEventArgs> CurrentContextChanged;

        /// <summary>
        /// Not public: the add-in reads it by reflection.
        /// </summary>
        private ObjectExplorerControl Tree
        {
            get { return _objectExplorerControl; }
        }

        private readonly ObjectExplorerControl _objectExplorerControl;
    }
}
