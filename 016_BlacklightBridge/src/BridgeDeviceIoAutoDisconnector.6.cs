/*
 * Exports one shared dual-domain device IO auto-disconnector as a bridge init component. It only
 * hands the configured bridge device detector to its base class, which does all the work.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.Blacklight.Bridge.Config;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class BridgeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, IBlacklightBridgeInitComponent
    {
        [ImportingConstructor]
        public BridgeDeviceIoAutoDisconnector(ConfiguredBridgeDeviceDetector deviceDetector)
            : base(deviceDetector)
        {
        }
    }
}
