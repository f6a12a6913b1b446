/*
 * Checks routes and route specifiers against the allowed-devices database held by the network
 * manager. Each address check is handed to that database, and any restricted address on the route
 * is enough to reject it.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class AllowedDevicesFilter : Singleton<AllowedDevicesFilter>
    {
        private const string RestrictionReason = "restricted by the Allowed Devices list";

        public Result CheckRoute(Route route)
        {
            // Both ends are checked, and either one being restricted gives RestrictedDestination,
            // even when only the source is restricted.
            if (IsAddressRestricted(route.Destination.Address) || IsAddressRestricted(route.Source.Address))
            {
                return Result.RestrictedDestination;
            }
            return Result.Ok;
        }

        public bool IsRestricted(AddressedRoutesSpecifier specifier, out string reason)
        {
            reason = string.Empty;

            // Sources are checked before destinations, and the loop stops at the first restricted
            // address. An empty specifier returns false with an empty reason.
            foreach (Address address in specifier.Sources.Concat(specifier.Destinations))
            {
                if (IsAddressRestricted(address))
                {
                    reason = RestrictionReason;
                    return true;
                }
            }

            return false;
        }

        private bool IsAddressRestricted(Address address)
        {
            return NetManager.Instance.AllowedDevicesDatabase.IsAddressRestricted(address);
        }
    }
}
