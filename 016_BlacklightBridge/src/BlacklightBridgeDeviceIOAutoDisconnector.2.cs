/*
 * Plugs the inherited DualDomainDeviceIOAutoDisconnector logic into composition as one shared
 * bridge init component, fed by the configured Blacklight bridge detector; it adds no behavior of
 * its own.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IBlacklightBridgeInitComponent))]
    internal class BlacklightBridgeDeviceIOAutoDisconnector : DualDomainDeviceIOAutoDisconnector, IBlacklightBridgeInitComponent
    {
        [ImportingConstructor]
        public BlacklightBridgeDeviceIOAutoDisconnector(ConfiguredBlacklightBridgeDetector detector)
            : base(detector)
        {
        }
    }
}
