/*
 * Checks routes and route specifiers against the allowed devices database held by NetManager. An
 * address counts as restricted whenever that database reports it, whether it is a source or a
 * destination. Both checks rely on one private lookup, so they apply the same rule.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;
    using PRIRORA.RoutingEngine;

    internal class AllowedDevicesChecker : Singleton<AllowedDevicesChecker>
    {
        #region Constants

        private const string DeviceRestrictedByAllowedDevicesListString = "restricted by the Allowed Devices list";

        #endregion Constants

        #region Constructors

        public AllowedDevicesChecker()
        {
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Returns RestrictedDestination even when only the source address is restricted; the
        /// destination is checked first.
        /// </summary>
        public Result CheckRouteRestrictions(Route route)
        {
            return this.IsAddressRestricted(route.Destination.Address) || this.IsAddressRestricted(route.Source.Address) ? Result.RestrictedDestination : Result.Ok;
        }

        /// <summary>
        /// Checks sources and then destinations, and stops at the first restricted address.
        /// failureReason is empty when the method returns false.
        /// </summary>
        public bool IsRestricted(AddressedRoutesSpecifier routesSpecifier, out string failureReason)
        {
            failureReason = string.Empty;
            
            foreach (var address in routesSpecifier.Sources.Concat(routesSpecifier.Destinations))
            {
                if (this.IsAddressRestricted(address))
                {
                    failureReason = DeviceRestrictedByAllowedDevicesListString;

                    return true;
                }
            }

            return false;
        }

        #endregion Public Methods

        #region Private Methods

        private bool IsAddressRestricted(Address address)
        {
            return NetManager.Instance.AllowedDevicesDatabase.IsAddressRestricted(address);
        }

        #endregion Private Methods
    }
}
