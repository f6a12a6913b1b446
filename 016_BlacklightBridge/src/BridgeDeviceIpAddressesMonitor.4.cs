/*
 * Runs the inherited device IP address monitor for bridge device configurations as a shared init
 * component. It uses the configured bridge device detector and a fixed monitor name.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BridgeDevice;
using PRIRORA.DualDomainRouting;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class BridgeDeviceIpAddressesMonitor : DeviceIpAddressesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Passed to the base monitor as its name. It differs from the name given to the PSU status
        /// monitor.
        /// </summary>
        private const string MonitorName = "BlacklightBridgeDeviceIpAddress";

        [ImportingConstructor]
        public BridgeDeviceIpAddressesMonitor(ConfiguredBridgeDeviceDetector deviceDetector)
            : base(deviceDetector, MonitorName)
        {
        }
    }
}
