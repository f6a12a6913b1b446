/*
 * Exposes the inherited DevicePsuStatusesMonitor logic, typed to DeviceConfiguration, as one
 * shared bridge init component, giving its base the Blacklight detector and a fixed property name.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BridgeDevice;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IBlacklightBridgeInitComponent))]
    internal class BlacklightBridgeDevicePsuStatusesMonitor : DevicePsuStatusesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Passed unchanged to the base constructor as its property name argument.
        /// </summary>
        private const string _propertyName = "BlacklightBridgeDevicePsuStatus";

        [ImportingConstructor]
        public BlacklightBridgeDevicePsuStatusesMonitor(ConfiguredBlacklightBridgeDetector detector)
            : base(detector, _propertyName)
        {
        }
    }
}
