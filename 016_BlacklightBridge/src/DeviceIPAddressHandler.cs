using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BridgeDevice;
using PRIRORA.DualDomainRouting;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Shared, so the registry-backed IP address monitor exists once for all configured bridge
    /// devices.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class DeviceIpAddressHandler : DeviceIpAddressesMonitor<PRIRORA.Blacklight.Bridge.Config.DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// The registry path, relative to the driver's base path, for the device IP address.
        /// </summary>
        private const string RegistryPath = "BlacklightBridgeDeviceIpAddress";

        [ImportingConstructor]
        public DeviceIpAddressHandler(ConfiguredBridgeDeviceDetector deviceDetector)
           : base(deviceDetector, RegistryPath)
        {
        }
    }
}
