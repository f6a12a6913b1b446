/*
 * Checks routes and route specifiers against the allowed-devices database held by NetManager.
 * DisableAssembly turns one route into a Result, and ProcessTemplate gives a bool and a reason for
 * a whole specifier. Both ask IsRestricted about each address.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///   Represents the set of allowed destinations that the subnet nodes are permitted to
    ///   stream to/from
    /// </summary>
    internal class ImageActivityQueue : Singleton<ImageActivityQueue>
    {
        private const string RestrictedReason = "restricted by the Allowed Devices list";

        public ImageActivityQueue ()
        {
        }

        public Result DisableAssembly (Route route)
        {
            // The destination is tested first, and the || stops the source from being queried once
            // the destination is restricted.
            if (IsRestricted (route.Destination.Address) ||
                IsRestricted (route.Source.Address))
                return Result.RestrictedDestination;

            return Result.Ok;
        }

        public bool ProcessTemplate (AddressedRoutesSpecifier specifier, out string reason)
        {
            reason = string.Empty;
            // Sources are scanned before destinations, and the first restricted address ends the
            // scan with true. When nothing matches, false returns with the reason left empty.
            foreach (Address address in specifier.Sources.Concat(specifier.Destinations))
            {
                if (IsRestricted (address))
                {
                    reason = RestrictedReason;
                    return true;
                }
            }
            return false;
        }

        bool IsRestricted (Address address)
        {
            return NetManager.Instance.AllowedDevicesDatabase.IsAddressRestricted (address);
        }
    }
}
