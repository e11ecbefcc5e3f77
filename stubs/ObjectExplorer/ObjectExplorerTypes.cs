// Stand-in for SQL Server Management Studio's assemblies (the host is not rebuilt): only the types
// and members that the add-in and the host example call.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
    public static class ServiceCache
    {
        /// <summary>
        /// Set by the host at its start.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }
    }
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    public class NodesChangedEventArgs : EventArgs
    {
        public NodesChangedEventArgs(IList<IExplorerHierarchyNode> ilChangedNodes)
        {
            ChangedNodes = ilChangedNodes;
        }

        public IList<IExplorerHierarchyNode> ChangedNodes { get; private set; }
    }

    public interface INavigationContextProvider
    {
        event EventHandler<NodesChangedEventArgs> CurrentContextChanged;
    }

    public interface IObjectExplorerService
    {
    }

    public interface IExplorerHierarchy
    {
        /// <summary>
        /// Raised when the nodes of an asynchronous update are in place.
        /// </summary>
        event EventHandler<NodesChangedEventArgs> EndAsynchronousUpdate;
    }

    public interface IExplorerHierarchyNode
    {
        /// <summary>
        /// The node's path, such as Server[@Name='S']/Database[@Name='D'].
        /// </summary>
        string Context { get; }

        SqlConnectionInfo Connection { get; }
    }

    public sealed class SqlConnectionInfo
    {
        public SqlConnectionInfo(string sConnectionString)
        {
            ConnectionString = sConnectionString;
        }

        public string ConnectionString { get; private set; }
    }

    public interface IMenuHandler
    {
        /// <summary>
        /// Puts the item on the node's menu; an item added under the same key replaces it.
        /// </summary>
        void AddMenuItem(string sKey, ToolsMenuItemBase toolsMenuItem);
    }

    public interface IWinformsMenuHandler
    {
        ToolStripItem[] GetMenuItems();
    }

    /// <summary>
    /// An item of a node's menu; the host clones it for the node it shows the menu of.
    /// </summary>
    public abstract class ToolsMenuItemBase
    {
        public string Text { get; set; }

        public IExplorerHierarchyNode Parent { get; set; }

        protected abstract void Invoke();

        public abstract object Clone();
    }
}
