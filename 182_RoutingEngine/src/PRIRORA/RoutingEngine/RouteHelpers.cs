/*
 * Extension checks that compare a route's owner and endpoints with the local host. GetLocalHostId
 * reads the local host ID from the LocalHostProviderManager singleton and caches it in
 * _localHostId. A default HostID counts as not yet loaded, so the provider is asked again until it
 * yields a non-default value. IsLocallyOwned compares the route's client ID with that ID.
 * IsExternalRoute is true when either endpoint is on another host; for example, a local source
 * with a remote destination returns true at the second check.
 */
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.UtilsLib;

    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    public static class RouteHelpers
    {
        private static HostID _localHostId;
        public static bool IsLocallyOwned(this Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            return route.ClientID == GetLocalHostId();
        }

        public static bool IsExternalRoute(this Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            HostID _localHostId = GetLocalHostId();

            if (route.Source.Address.HostID != _localHostId)
            {
                return true;
            }
            if (route.Destination.Address.HostID != _localHostId)
            {
                return true;
            }

            return false;
        }

        public static HostID GetLocalHostId()
        {
            if (_localHostId.Equals(default(HostID)))
            {
                _localHostId = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
            }

            PriroraAssert.Assert(!_localHostId.Equals(default(HostID)));

            return _localHostId;
        }
    }
}
