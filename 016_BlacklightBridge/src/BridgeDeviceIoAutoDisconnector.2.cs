using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;

namespace Blacklight.Bridge
{
    /// <summary>
    ///     Auto-disconnects routes to device when a Blacklight configuration is changed to Bridge.
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BridgeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Every disconnect decision comes from the shared detector, so this part and the other
        /// bridge monitors see the same set of configured bridge devices.
        /// </summary>
        [ImportingConstructor]
        public BridgeDeviceIoAutoDisconnector(ConfiguredBridgeDeviceDetector deviceDetector) : 
            base(deviceDetector)
        {
        }
    }
}
