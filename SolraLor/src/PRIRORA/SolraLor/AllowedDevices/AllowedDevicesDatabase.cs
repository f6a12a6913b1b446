using System.Collections.Generic;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor.AllowedDevices
{
    /// <summary>
    /// The allowed devices list: while the licensed feature (<see cref="LicenceFeatures.LicensedFeature.AllowedDevicesList"/>)
    /// is valid, only the devices on the list may be routed to or from. The feature's validity is
    /// the one the licence tables give; this program holds no list, so while the feature is valid
    /// every device is restricted.
    /// </summary>
    public sealed class AllowedDevicesDatabase
    {
        private readonly HashSet<string> allowedDeviceNames = new HashSet<string>();

        private readonly DomainsManager domains;

        internal AllowedDevicesDatabase(DomainsManager domains)
        {
            this.domains = domains;
        }

        private static bool IsFeatureValid
        {
            get
            {
                bool valid;
                return LicenceFeatures.GetLicensableFeatures().TryGetValue(LicenceFeatures.LicensedFeature.AllowedDevicesList, out valid) && valid;
            }
        }

        /// <summary>
        /// True if the feature is valid and the device (host) holding the address is not on the list.
        /// </summary>
        public bool IsAddressRestricted(Address address)
        {
            if (!IsFeatureValid)
            {
                return false;
            }

            var host = domains.GetDomain(new Address(address.HostID));
            return host == null || !allowedDeviceNames.Contains(host.Name);
        }
    }
}
