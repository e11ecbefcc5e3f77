/*
 * Keys one Toad application by an edition string and a Version compared by value, so ids built
 * separately from the same parts are equal. The channel manager and the process starter turn these
 * parts into a service address and a registry key. Either field may be null.
 */
using System;

namespace Torritix.Common.Map
{
    /// <summary>
    /// Identifies one installed Toad application by its edition and short version; the default
    /// value has neither and stands for "not set".
    /// </summary>
    public struct ToadAppId : IEquatable<ToadAppId>
    {
        public ToadAppId(string sEdition, Version versionShort)
        {
            _sEdition = sEdition;
            _versionShort = versionShort;
        }

        public string Edition
        {
            get { return _sEdition; }
        }

        public Version ShortVersion
        {
            get { return _versionShort; }
        }

        public bool Equals(ToadAppId toadAppIdOther)
        {
            // With two arguments this resolves to the static object.Equals, which accepts nulls
            // and compares Version components, so two default ids are equal.
            return string.Equals(_sEdition, toadAppIdOther._sEdition) && Equals(_versionShort, toadAppIdOther._versionShort);
        }

        public override bool Equals(object oOther)
        {
            return oOther is ToadAppId && Equals((ToadAppId) oOther);
        }

        public override int GetHashCode()
        {
            return (_sEdition == null ? 0 : _sEdition.GetHashCode()) ^ (_versionShort == null ? 0 : _versionShort.GetHashCode());
        }

        public static bool operator ==(ToadAppId toadAppIdLeft, ToadAppId toadAppIdRight)
        {
            return toadAppIdLeft.Equals(toadAppIdRight);
        }

        public static bool operator !=(ToadAppId toadAppIdLeft, ToadAppId toadAppIdRight)
        {
            return !toadAppIdLeft.Equals(toadAppIdRight);
        }

        public override string ToString()
        {
            // Null parts print as empty: edition Std with version 12.5 gives Std/12.5, and the
            // default gives /.
            return _sEdition + "/" + _versionShort;
        }

        private readonly string _sEdition;
        private readonly Version _versionShort;
    }
}
