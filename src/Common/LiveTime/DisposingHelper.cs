using System;
using System.Threading;

namespace Torritix.Common.LiveTime
{
    public interface IDisposingHelper<T>
    {
        /// <summary>
        /// True from the first Dispose on.
        /// </summary>
        bool IsDisposing { get; }

        void Dispose(T tOwner, bool bDisposing);
    }

    /// <summary>
    /// Runs the owner's dispose callback once, however often Dispose is called.
    /// </summary>
    public sealed class DisposingHelper<T> : IDisposingHelper<T>
    {
        private DisposingHelper(bool bSuppressFinalize, Action<T, bool> actionDispose)
        {
            _bSuppressFinalize = bSuppressFinalize;
            _actionDispose = actionDispose;
        }

        /// <param name="bSuppressFinalize">True - an explicit Dispose takes the owner off the finalization queue</param>
        public static IDisposingHelper<T> CreateInstance(bool bSuppressFinalize, Action<T, bool> actionDispose)
        {
            return new DisposingHelper<T>(bSuppressFinalize, actionDispose);
        }

        public bool IsDisposing
        {
            get { return _nDisposing != 0; }
        }

        public void Dispose(T tOwner, bool bDisposing)
        {
            if (Interlocked.Exchange(ref _nDisposing, 1) != 0)
            {
                return;
            }

            _actionDispose(tOwner, bDisposing);

            if (_bSuppressFinalize && bDisposing)
            {
                GC.SuppressFinalize(tOwner);
            }
        }

        private readonly bool _bSuppressFinalize;
        private readonly Action<T, bool> _actionDispose;
        private int _nDisposing;
    }
}
