/*
 * Exports one shared sample rate handler for the bridge as an init component. All behaviour comes
 * from the base class, which receives the streaming node builder, the configured device detector
 * and the resources usage reporters provider. The constructor is private, so only MEF creates the
 * instance.
 */
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class BridgeDeviceSampleRateHandler : DeviceSampleRateHandler, IBlacklightBridgeInitComponent
    {
        [ImportingConstructor]
        private BridgeDeviceSampleRateHandler(
            StreamingNodeBuilder builder,
            ConfiguredBridgeDeviceDetector tracker,
            BlacklightBridgeResourcesUsageReportersProvider provider )
            : base( builder, tracker, provider ) { }
    }
}
