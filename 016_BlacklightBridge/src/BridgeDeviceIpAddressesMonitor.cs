using PRIRORA.BridgeDevice;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using System.ComponentModel.Composition;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Reads and writes the Ip Address of the Bridge device
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    class BridgeDeviceIpAddressesMonitor : DeviceIpAddressesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// A separate property name keeps this device's address apart from those of other device
        /// monitors.
        /// </summary>
        const string BlacklightBridgeProperty = "BlacklightBridgeDeviceIpAddress";

        /// <summary> Initialises a new instance of the <see cref="BridgeDeviceIpAddressesMonitor"/> class. </summary>
        [ImportingConstructor]
        public BridgeDeviceIpAddressesMonitor(ConfiguredBridgeDeviceDetector bridgeConfiguredBridgeDeviceDetector)
            : base(bridgeConfiguredBridgeDeviceDetector, BlacklightBridgeProperty)
        {
        }
    }
}
