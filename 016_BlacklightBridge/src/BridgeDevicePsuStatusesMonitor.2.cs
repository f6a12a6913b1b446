/*
 * Exports a shared Blacklight Bridge init component that reuses the generic PSU status monitor
 * over DeviceConfiguration. It passes only the bridge device detector and a fixed monitor key to
 * the base constructor.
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
    internal class BridgeDevicePsuStatusesMonitor : DevicePsuStatusesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Key passed to the base monitor; it differs from the IP address monitor's key, which
        /// keeps the two monitors apart.
        /// </summary>
        private const String MonitorKey = "BlacklightBridgeDevicePsuStatus";

        [ImportingConstructor]
        public BridgeDevicePsuStatusesMonitor(ConfiguredBridgeDeviceDetector deviceDetector) : base(deviceDetector, MonitorKey)
        {
        }
    }
}
