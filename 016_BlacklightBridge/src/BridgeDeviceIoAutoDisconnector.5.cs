/*
 * Registers the inherited dual-domain device I/O auto-disconnect behaviour as a shared bridge init
 * component, bound to the configured bridge device detector that MEF injects.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;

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
