/*
 * Exports a shared init component whose behaviour comes entirely from the dual-domain device I/O
 * auto-disconnector base; MEF supplies the configured bridge device detector, which the
 * constructor passes straight through.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;

namespace Blacklight.Bridge {
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BlacklightBridgeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, IBlacklightBridgeInitComponent
    {
        [ImportingConstructor]
        public BlacklightBridgeDeviceIoAutoDisconnector(ConfiguredBridgeDeviceDetector deviceDetector) : base(deviceDetector) { }
    }
}
