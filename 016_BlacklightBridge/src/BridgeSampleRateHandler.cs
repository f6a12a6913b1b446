/*
 * Exposes a DeviceSampleRateHandler to MEF as a bridge init component, supplying it with the
 * bridge's device detector and usage reporters.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;



namespace Blacklight.Bridge
{
    /// <summary>
    /// With a shared creation policy, one container holds one instance, which every importer of
    /// IBlacklightBridgeInitComponent receives.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    class BridgeSampleRateHandler:
        DeviceSampleRateHandler,
        IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// MEF supplies all three arguments from exported parts; the empty body passes them
        /// unchanged to the base handler.
        /// </summary>
        [ImportingConstructor]
        BridgeSampleRateHandler(StreamingNodeBuilder streamingNodeBuilder,
                                PRIRORA.Blacklight.Bridge.Config.ConfiguredBridgeDeviceDetector deviceDetector,
                                BlacklightBridgeResourcesUsageReportersProvider usageReportersProvider):
            base( streamingNodeBuilder,
                  deviceDetector,
                  usageReportersProvider )
        {

        }
    }
}
