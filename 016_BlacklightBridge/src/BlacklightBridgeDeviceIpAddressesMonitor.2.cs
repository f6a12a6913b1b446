/*
 * Exposes the inherited DeviceIpAddressesMonitor logic, typed to DeviceConfiguration, as one
 * shared bridge init component, giving its base the Blacklight detector and a fixed property name.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BridgeDevice;

namespace Blacklight.Bridge
{
    [Export(typeof (IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BlacklightBridgeDeviceIpAddressesMonitor : DeviceIpAddressesMonitor<DeviceConfiguration>, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Passed unchanged to the base constructor as its property name argument.
        /// </summary>
        private const string _propertyName = "BlacklightBridgeDeviceIpAddress";

        [ImportingConstructor]
        public BlacklightBridgeDeviceIpAddressesMonitor(ConfiguredBlacklightBridgeDetector detector)
            : base(detector, _propertyName)
        {
        }
    }
}
