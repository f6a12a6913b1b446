using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using System.ComponentModel.Composition;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Automatically disconnects the I/O of the Bridge devices configured on Blacklight ports.
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    class BridgeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, IBlacklightBridgeInitComponent
    {
        /// <summary> Initialises a new instance of the <see cref="BridgeDeviceIoAutoDisconnector"/> class. </summary>
        [ImportingConstructor]
        public BridgeDeviceIoAutoDisconnector(ConfiguredBridgeDeviceDetector bridgeConfiguredBridgeDeviceDetector)
            : base(bridgeConfiguredBridgeDeviceDetector)
        {
        }
    }
}
