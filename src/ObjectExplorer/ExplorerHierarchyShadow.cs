/*
 * Re-raises an Object Explorer hierarchy's EndAsynchronousUpdate as a plain event that carries the
 * hierarchy and its changed nodes. The constructor subscribes and Dispose unsubscribes, reaching
 * the hierarchy through the base class's Owned.
 */
using System;
using System.Collections.Generic;
using Torritix.Toad.SSMSAddin.ExtCodeUtils;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace Torritix.Toad.SSMSAddin.ObjectExplorer
{
    /// <summary>
    /// Forwards the end of the hierarchy's asynchronous updates until it is disposed.
    /// </summary>
    public sealed class ExplorerHierarchyShadow : BaseShadow<IExplorerHierarchy>, IDisposable
    {
        public ExplorerHierarchyShadow(IExplorerHierarchy iexplorerHierarchy)
            : base(iexplorerHierarchy)
        {
            // This subscription keeps the shadow reachable from the hierarchy until Dispose
            // removes it.
            iexplorerHierarchy.EndAsynchronousUpdate += OnExplorerHierarchy_EndAsynchronousUpdate;
        }

        public event Action<IExplorerHierarchy, IEnumerable<IExplorerHierarchyNode>> EndAsynchronousUpdate;

        private void OnExplorerHierarchy_EndAsynchronousUpdate(object sender, NodesChangedEventArgs nodesChangedEventArgs)
        {
            // The local copy stops a handler that is removed between the check and the call from
            // causing a null call.
            Action<IExplorerHierarchy, IEnumerable<IExplorerHierarchyNode>> actionCheck = EndAsynchronousUpdate;

            if (actionCheck != null)
            {
                // The cast expects the hierarchy to pass itself as the sender.
                actionCheck((IExplorerHierarchy) sender, nodesChangedEventArgs.ChangedNodes);
            }
        }

        public void Dispose()
        {
            // A collected hierarchy has no subscription left to remove.
            var iexplorerHierarchy = Owned;

            if (iexplorerHierarchy != null)
            {
                iexplorerHierarchy.EndAsynchronousUpdate -= OnExplorerHierarchy_EndAsynchronousUpdate;
            }
        }
    }
}
