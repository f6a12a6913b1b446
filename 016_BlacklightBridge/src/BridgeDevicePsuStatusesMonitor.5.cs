/*
 * Exports one shared monitor of bridge device PSU statuses as an init component. It is built on
 * DevicePsuStatusesMonitor over DeviceConfiguration and fed by the configured bridge device
 * detector.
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
    internal class BridgeDevicePsuStatusesMonitor : DevicePsuStatusesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// This name goes to the base constructor as the monitor's identifying name and differs
        /// from the IP address monitor's name.
        /// </summary>
        private const string MonitorName = "BlacklightBridgeDevicePsuStatus";
        [ImportingConstructor]
        public BridgeDevicePsuStatusesMonitor(ConfiguredBridgeDeviceDetector deviceDetector)
            : base(deviceDetector, MonitorName)
        {
        }
    }
}
