using System;

namespace Torritix.Common.Attributes
{
    /// <summary>
    /// Marks a member that may run on a thread other than the host's main thread, with the reason.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public sealed class UsableFromNonMainThreadAttribute : Attribute
    {
        public UsableFromNonMainThreadAttribute(string sReason)
        {
            Reason = sReason;
        }

        public string Reason { get; private set; }
    }
}
