/*
 * Exports one shared monitor of bridge device IP addresses as an init component. It is built on
 * DeviceIpAddressesMonitor over DeviceConfiguration and fed by the configured bridge device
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
    internal class BridgeDeviceIpAddressesMonitor : DeviceIpAddressesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// This name goes to the base constructor as the monitor's identifying name and differs
        /// from the PSU monitor's name.
        /// </summary>
        private const string MonitorName = "BlacklightBridgeDeviceIpAddress";
        [ImportingConstructor]
        public BridgeDeviceIpAddressesMonitor(ConfiguredBridgeDeviceDetector deviceDetector)
            : base(deviceDetector, MonitorName)
        {
        }
    }
}
