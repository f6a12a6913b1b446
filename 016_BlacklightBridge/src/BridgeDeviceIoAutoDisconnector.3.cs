/*
 * Exports the generic dual domain device I/O auto-disconnector as a shared bridge init component,
 * handing it the configured bridge device detector; the class adds nothing beyond this
 * constructor.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BridgeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, IBlacklightBridgeInitComponent
    {
        [ImportingConstructor]
        public BridgeDeviceIoAutoDisconnector(ConfiguredBridgeDeviceDetector deviceDetector)
           : base(deviceDetector)
        {
        }
    }
}
