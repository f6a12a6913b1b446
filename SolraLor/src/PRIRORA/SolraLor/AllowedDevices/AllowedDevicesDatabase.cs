using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor.AllowedDevices
{
    /// <summary>
    /// The allowed devices list: while the licensed feature (<see cref="LicenceFeatures.LicensedFeature.AllowedDevicesList"/>)
    /// is valid, only the devices on the list may be routed to or from. The feature's validity is
    /// the one the licence tables give; this program holds no list, so while the feature is valid
    /// every device is restricted. Device hosts registered here name the devices they host.
    /// </summary>
    public sealed class AllowedDevicesDatabase
    {
        private readonly HashSet<string> allowedDeviceNames = new HashSet<string>();

        private readonly List<IAllowedDevicesHost> allowedDevicesHosts = new List<IAllowedDevicesHost>();

        private readonly DomainsManager domains;

        private IReportsUserMessages userMessageReporter;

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
        /// Raised when the feature is switched on or off. The licence tables of this build give
        /// the feature's validity once, for the whole run, so nothing raises it here.
        /// </summary>
        public event EventHandler FeatureActiveStateChangedEventHandler;

        /// <summary>
        /// Lets the database ask the host for the names of the devices it hosts. A host
        /// registered twice is asked once.
        /// </summary>
        public void RegisterAllowedDevicesHost(IAllowedDevicesHost allowedDevicesHost)
        {
            lock (allowedDevicesHosts)
            {
                if (!allowedDevicesHosts.Contains(allowedDevicesHost))
                {
                    allowedDevicesHosts.Add(allowedDevicesHost);
                }
            }
        }

        /// <summary>
        /// Sets the reporter that the database's messages for the user go to (the last one registered).
        /// </summary>
        public void RegisterUserMessageReporter(IReportsUserMessages reporter)
        {
            userMessageReporter = reporter;
        }

        /// <summary>
        /// True while the feature is not valid, or if the named device is on the list.
        /// </summary>
        public bool IsDeviceAllowed(string deviceName)
        {
            return !IsFeatureValid || (deviceName != null && allowedDeviceNames.Contains(deviceName));
        }

        /// <summary>
        /// True if the feature is valid and the device (host) holding the address is not on the list.
        /// The device is named by the registered host that hosts it, else by its host domain.
        /// </summary>
        public bool IsAddressRestricted(Address address)
        {
            if (!IsFeatureValid)
            {
                return false;
            }

            return !IsDeviceAllowed(GetDeviceName(address.HostID));
        }

        private string GetDeviceName(HostID hostId)
        {
            if (hostId.IsSet)
            {
                IAllowedDevicesHost[] hosts;
                lock (allowedDevicesHosts)
                {
                    hosts = allowedDevicesHosts.ToArray();
                }

                string deviceName = hosts.Select(allowedDevicesHost => allowedDevicesHost.GetDeviceName(hostId)).FirstOrDefault(name => name != null);
                if (deviceName != null)
                {
                    return deviceName;
                }
            }

            var host = domains.GetDomain(new Address(hostId));
            return host == null ? null : host.Name;
        }
    }
}
