/*
 * Registers the inherited device sample rate handler as a bridge init component. All sample rate
 * handling comes from the base class. This type only passes in the node builder, bridge detector,
 * usage reporters and console sample rate status.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.ConsoleIO;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;

namespace Blacklight.Bridge;
/// <summary>
/// Set up options, matching commands from front panel to driver
/// </summary>
[PartCreationPolicy(CreationPolicy.Shared)]
[Export(typeof(IBlacklightBridgeInitComponent))]
internal class SetupOption : DeviceSampleRateHandler, IBlacklightBridgeInitComponent
{
    /// <summary>
    /// The constructor is private, so only MEF can create this type. With the Shared policy, every
    /// importer receives the same single instance.
    /// </summary>
    [ImportingConstructor]
    private SetupOption(
        StreamingNodeBuilder streamingNodeBuilder,
        ConfiguredBlacklightBridgeDetector bridgeDetector,
        BlacklightBridgeResourcesUsageReportersProvider reportersProvider,
        ConsoleSampleRateStatus sampleRateStatus) : base(
                                                      streamingNodeBuilder,
                                                      bridgeDetector,
                                                      reportersProvider,
                                                      sampleRateStatus)
    { }
}
