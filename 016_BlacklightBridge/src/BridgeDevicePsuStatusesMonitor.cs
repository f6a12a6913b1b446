using System.ComponentModel.Composition;
using PRIRORA.BridgeDevice;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Reads and displays the PSU state of the Bridge device
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    class BridgeDevicePsuStatusesMonitor : DevicePsuStatusesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// A separate property name keeps this device's PSU status apart from that of the address
        /// monitor.
        /// </summary>
        const string BlacklightBridgeProperty = "BlacklightBridgeDevicePsuStatus";

        /// <summary> Initialises a new instance of the <see cref="BridgeDevicePsuStatusesMonitor"/> class. </summary>
        [ImportingConstructor]
        public BridgeDevicePsuStatusesMonitor(ConfiguredBridgeDeviceDetector bridgeConfiguredBridgeDeviceDetector)
            : base(bridgeConfiguredBridgeDeviceDetector, BlacklightBridgeProperty)
        {
        }
    }
}
