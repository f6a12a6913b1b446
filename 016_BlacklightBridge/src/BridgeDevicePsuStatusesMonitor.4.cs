/*
 * Runs the inherited device PSU status monitor for bridge device configurations as a shared init
 * component. It uses the configured bridge device detector and a fixed monitor name.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BridgeDevice;
using PRIRORA.DualDomainRouting;

namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BridgeDevicePsuStatusesMonitor : DevicePsuStatusesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Passed to the base monitor as its name. It differs from the name given to the IP address
        /// monitor.
        /// </summary>
        private const string MonitorName = "BlacklightBridgeDevicePsuStatus";

        [ImportingConstructor]
        public BridgeDevicePsuStatusesMonitor(ConfiguredBridgeDeviceDetector deviceDetector)
            : base(deviceDetector, MonitorName)
        {
        }
    }
}
