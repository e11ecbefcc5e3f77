using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Torritix.Common.Attributes;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace Torritix.Toad.SSMSAddin.Explorer
{
    /// <summary>
    /// Provides Torritix specific getters extending functionality of object <see cref="Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.INavigationContextProvider"/>
    /// </summary>
    public sealed class NavigationContextProviderShadow :
        Torritix.Toad.SSMSAddin.ExtCodeUtils.BaseShadow<Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.INavigationContextProvider>
    {
        #region fields
        private ObjectExplorerServiceShadow _objectExplorerServiceShadow;
        #endregion

        #region Events
        public event Action<INavigationContextProvider, NodesChangedEventArgs> CurrentContextChanged;

        /// <summary>
        /// An event used to notify users when the Object Explorer service has finished updating the specified hierarchy.
        /// </summary>
        /// <remarks>
        /// <para>The explorerHierarchy parameter gives the hierarchy that was updated. The ienNodesUpdating parameter
        /// gives the nodes that were updating. As a result, your delegate should check if the updating nodes belong 
        /// to your tree or not. If the update nodes do not belong to your tree, the delegate should do nothing. If they
        /// do belong to your tree, you should then update your tree accordingly.</para>
        /// </remarks>
        public event Action<IExplorerHierarchy, IEnumerable<IExplorerHierarchyNode>> NodesUpdate;
        #endregion

        #region ctor
        public NavigationContextProviderShadow(INavigationContextProvider inavigationContextProvider)
            : base(inavigationContextProvider)
        {
            // Each instance subscribes to the wrapped provider's event here, so every shadow built
            // over the same provider receives and forwards every context change.
            inavigationContextProvider.CurrentContextChanged += OnINavigationContextProvider_CurrentContextChanged;
        }
        #endregion

        #region event handlers
        private void OnINavigationContextProvider_CurrentContextChanged(object sender, NodesChangedEventArgs nodesChangedEventArgs)
        {
            INavigationContextProvider inavigationContextProvider = sender as INavigationContextProvider;

            // Changes are forwarded only while a provider is owned; once Owned is null the event
            // is ignored.
            if (Owned != null)
            {
                if (!inavigationContextProvider.Equals(sender))
                {
                    throw new InvalidOperationException(string.Format(
                        "Sender: '{0}' of event CurrentContextChanged is not the owned INavigationContextProvider: '{1}'",
                        sender, inavigationContextProvider));
                }

                // Hierarchy subscriptions are refreshed before subscribers of
                // CurrentContextChanged run, so handlers that react to the change already see
                // NodesUpdate wired to the current hierarchies.
                OnCurrentContextChanged(inavigationContextProvider, nodesChangedEventArgs);

                // The delegate is copied to a local so that a subscriber removed on another thread
                // between the null check and the call cannot cause a null invocation.
                Action<INavigationContextProvider, NodesChangedEventArgs> actionCheck = CurrentContextChanged;

                if (actionCheck != null)
                {
                    actionCheck(inavigationContextProvider, nodesChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// VSIXExplorer: The events in NavigationContextProvidershadow are not raised after some changes in the explorer.
        /// It is known issue: https://social.msdn.microsoft.com/Forums/en-US/be84ab6e-4a9a-4f9c-82b9-0b64eab9e991/sqlvsix-vsix-visual-studio-extension-ssms-2012-object-explorer-access
        /// Based on the suggestion of the branch of this thread the supplement is implemented: 
        /// 1) Unsubscribe event handlers from treeNode.AsynchronousUpdating event 
        /// 2) Subscribe event handlers to treeNode.AsynchronousUpdating event 
        /// </summary>
        [UsableFromNonMainThreadAttribute("Called from the timers' thread")]
        private void OnCurrentContextChanged(INavigationContextProvider inavigationContextProvider, NodesChangedEventArgs nodesChangedEventArgs)
        {
            // The service shadow is created lazily on the first context change and reused
            // afterwards; the service is fetched from ServiceCache only once.
            if (_objectExplorerServiceShadow == null)
            {
                _objectExplorerServiceShadow = new ObjectExplorerServiceShadow(
                    (IObjectExplorerService)Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.ServiceProvider.GetService(typeof(IObjectExplorerService)));
            }

            IEnumerable<Torritix.Toad.SSMSAddin.ObjectExplorer.ExplorerHierarchyShadow> ieExplorerHierarchies = null;

            // Hierarchies are enumerated only when the synchronization reports success; otherwise
            // the existing subscriptions stay as they are.
            if (_objectExplorerServiceShadow.ObjectExplorerControl
                .SynchronizeAndGetExplorerHierarchies(out ieExplorerHierarchies))
            {
                foreach (Torritix.Toad.SSMSAddin.ObjectExplorer.ExplorerHierarchyShadow explorerHierarchyShadow in
                    ieExplorerHierarchies)
                {
                    // Removing before adding keeps exactly one subscription per hierarchy, since
                    // this runs on every context change and would otherwise attach the handler
                    // again each time.
                    explorerHierarchyShadow.EndAsynchronousUpdate -= OnExplorerHierarchy_EndAsynchronousUpdate;
                    explorerHierarchyShadow.EndAsynchronousUpdate += OnExplorerHierarchy_EndAsynchronousUpdate;
                }
            }
        }

        private void OnExplorerHierarchy_EndAsynchronousUpdate(IExplorerHierarchy explorerHierarchy,  IEnumerable<IExplorerHierarchyNode> ieNodesUpdating)
        {
            // A null node list is allowed and is still forwarded unchanged to NodesUpdate
            // subscribers.
            if (ieNodesUpdating != null)
            {
                foreach (IExplorerHierarchyNode explorerHierarchyNode in ieNodesUpdating)
                {
                    // Each node is cast to IServiceProvider directly, so a node that does not
                    // implement it throws InvalidCastException here.
                    var iMenuHandler =
                        ((IServiceProvider) explorerHierarchyNode).GetService(
                            typeof (Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.IMenuHandler)) as
                        Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.IMenuHandler;
                }
            }

            // Copied to a local for the same reason as in the context-changed handler: the event
            // may lose its last subscriber concurrently.
            Action<IExplorerHierarchy, IEnumerable<IExplorerHierarchyNode>> actionCheck = NodesUpdate;

            if (actionCheck != null)
            {
                actionCheck(explorerHierarchy, ieNodesUpdating);
            }
        }
        #endregion
    }

    #region internal class
    /// <summary>
    /// Provides Torritix specific getters extending functionality of object <see cref="Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.IObjectExplorerService"/>
    /// </summary>
    internal sealed class ObjectExplorerServiceShadow : Torritix.Toad.SSMSAddin.ExtCodeUtils.BaseShadow<Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.IObjectExplorerService>
    {
        #region fields
        private static System.Reflection.PropertyInfo s_propertyInfoTree;
        private Torritix.Toad.SSMSAddin.ObjectExplorer.ObjectExplorerControlShadow _objectExplorerControlShadow;
        #endregion
        
        #region constants
        private const string PropertyName_Tree = "Tree";
        #endregion

        #region ctor, dtor, finalizers
        /// <summary>
        /// The lookup runs once per AppDomain; the non-public instance property "Tree" holds the
        /// tree view behind the explorer service.
        /// </summary>
        static ObjectExplorerServiceShadow()
        {
            s_propertyInfoTree = typeof(Microsoft.SqlServer.Management.SqlStudio.Explorer.ObjectExplorerService).GetProperty(
                PropertyName_Tree,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        }

        public ObjectExplorerServiceShadow(Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.IObjectExplorerService iobjectExplorerService)
            : base(iobjectExplorerService)
        {
        }
        #endregion

        #region public getters/setter/indexers & casters
        public Torritix.Toad.SSMSAddin.ObjectExplorer.ObjectExplorerControlShadow ObjectExplorerControl
        {
            get
            {
                if (_objectExplorerControlShadow == null)
                {
                    // The reflected value is cast to a Windows Forms TreeView and wrapped once;
                    // later calls return the same wrapper.
                    _objectExplorerControlShadow = new Torritix.Toad.SSMSAddin.ObjectExplorer.ObjectExplorerControlShadow((System.Windows.Forms.TreeView)s_propertyInfoTree.GetValue(Owned, null));
                }

                return _objectExplorerControlShadow;
            }
        }
        #endregion
    }
    #endregion
}
