/*
 * Exports a shared Blacklight Bridge init component that reuses the generic device IP address
 * monitor over DeviceConfiguration. It passes only the bridge device detector and a fixed monitor
 * key to the base constructor.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.BridgeDevice;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver; 

namespace Blacklight.Bridge
{
    /// <summary>
    ///     Integrates BridgeDevice into Blacklight Bridge.
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BridgeDeviceIpAddressesMonitor : DeviceIpAddressesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Key passed to the base monitor; it differs from the PSU status monitor's key, which
        /// keeps the two monitors apart.
        /// </summary>
        private const String MonitorKey = "BlacklightBridgeDeviceIpAddress";

        [ImportingConstructor]
        public BridgeDeviceIpAddressesMonitor(ConfiguredBridgeDeviceDetector deviceDetector)
            : base(deviceDetector, MonitorKey)
        {
        }
    }
}
