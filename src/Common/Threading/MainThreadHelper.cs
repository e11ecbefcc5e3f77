using System;
using System.Threading;
using System.Windows.Threading;

namespace Torritix.Common.Threading
{
    /// <summary>
    /// Runs actions on the host's main (UI) thread through that thread's SynchronizationContext; the
    /// host is a WinForms program, so no WPF Dispatcher loop runs there.
    /// </summary>
    public static class MainThreadHelper
    {
        /// <summary>
        /// Called on the main thread, whose SynchronizationContext then receives the actions.
        /// </summary>
        public static void AttachToCurrentThread()
        {
            s_synchronizationContextMain = SynchronizationContext.Current;
        }

        /// <summary>
        /// Queues the action and returns at once; the priority has no counterpart in a
        /// SynchronizationContext, whose actions run in the order they were queued.
        /// </summary>
        public static void BeginInvoke<T>(Action<T> action, DispatcherPriority dispatcherPriority, T tArgument)
        {
            var synchronizationContextMain = s_synchronizationContextMain;

            if (synchronizationContextMain == null)
            {
                throw new InvalidOperationException("MainThreadHelper is not attached to the main thread");
            }

            synchronizationContextMain.Post(oArgument => action((T) oArgument), tArgument);
        }

        private static SynchronizationContext s_synchronizationContextMain;
    }
}
