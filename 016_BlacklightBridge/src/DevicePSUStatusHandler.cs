using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BridgeDevice;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Shared, so PSU statuses are monitored by a single instance per container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class DevicePsuStatusHandler : DevicePsuStatusesMonitor<PRIRORA.Blacklight.Bridge.Config.DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// The registry path, relative to the driver's base path, for the device PSU status information.
        /// </summary>
        private const string RegistryPath = "BlacklightBridgeDevicePsuStatus";

        [ImportingConstructor]
        public DevicePsuStatusHandler(ConfiguredBridgeDeviceDetector deviceDetector)
           : base(deviceDetector, RegistryPath)
        {
        }
    }
}
