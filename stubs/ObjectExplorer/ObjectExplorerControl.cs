// Stand-in for SQL Server Management Studio's Object Explorer tree (the host is not rebuilt): a
// TreeView of servers, each the root of one hierarchy.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    public class ObjectExplorerControl : TreeView
    {
        public ExplorerHierarchy AddHierarchy(string sServer, string sConnectionString)
        {
            var explorerHierarchy = new ExplorerHierarchy(
                new ExplorerHierarchyNode(string.Format("Server[@Name='{0}']", sServer), sServer,
                    new SqlConnectionInfo(sConnectionString)));

            _dicHierarchies[sServer] = explorerHierarchy;
            Nodes.Add(explorerHierarchy.Root);

            return explorerHierarchy;
        }

        /// <summary>
        /// Not public: the add-in reads it by reflection.
        /// </summary>
        private IDictionary<string, IExplorerHierarchy> Hierarchies
        {
            get { return _dicHierarchies; }
        }

        private readonly Dictionary<string, IExplorerHierarchy> _dicHierarchies = new Dictionary<string, IExplorerHierarchy>();
    }

    public sealed class ExplorerHierarchy : IExplorerHierarchy
    {
        public ExplorerHierarchy(ExplorerHierarchyNode explorerHierarchyNodeRoot)
        {
            Root = explorerHierarchyNodeRoot;
        }

        public ExplorerHierarchyNode Root { get; private set; }

        public event EventHandler<NodesChangedEventArgs> EndAsynchronousUpdate;

        public void RaiseEndAsynchronousUpdate(IList<IExplorerHierarchyNode> ilNodes)
        {
            var eventHandler = EndAsynchronousUpdate;

            if (eventHandler != null)
            {
                eventHandler(this, new NodesChangedEventArgs(ilNodes));
            }
        }
    }

    public sealed class ExplorerHierarchyNode : TreeNode, IExplorerHierarchyNode, IServiceProvider, IMenuHandler
    {
        public ExplorerHierarchyNode(string sContext, string sName, SqlConnectionInfo connection)
            : base(sName)
        {
            Context = sContext;
            Connection = connection;
        }

        public string Context { get; private set; }

        public SqlConnectionInfo Connection { get; private set; }

        public IDictionary<string, ToolsMenuItemBase> MenuItems
        {
            get { return _dicMenuItems; }
        }

        /// <param name="sType">The kind of node, such as Database, as it stands in the context.</param>
        public ExplorerHierarchyNode AddNode(string sType, string sName)
        {
            var explorerHierarchyNode = new ExplorerHierarchyNode(
                string.Format("{0}/{1}[@Name='{2}']", Context, sType, sName), sName, Connection);

            Nodes.Add(explorerHierarchyNode);

            return explorerHierarchyNode;
        }

        public void AddMenuItem(string sKey, ToolsMenuItemBase toolsMenuItem)
        {
            _dicMenuItems[sKey] = toolsMenuItem;
        }

        public object GetService(Type typeService)
        {
            return typeService == typeof(IMenuHandler) ? this : null;
        }

        private readonly Dictionary<string, ToolsMenuItemBase> _dicMenuItems = new Dictionary<string, ToolsMenuItemBase>();
    }
}
