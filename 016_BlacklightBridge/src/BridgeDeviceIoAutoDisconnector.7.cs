/*
 * Exports the dual-domain automatic device I/O disconnector as one shared bridge init component,
 * whose base class gets the configured bridge device detector as its only input.
 */
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;

namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class BridgeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, IBlacklightBridgeInitComponent
    {
        [ImportingConstructor]
        public BridgeDeviceIoAutoDisconnector( ConfiguredBridgeDeviceDetector tracker )
            : base( tracker ) { }
    }
}
