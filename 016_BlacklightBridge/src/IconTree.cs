/*
 * Exposes DeviceSampleRateHandler to MEF as an IBlacklightBridgeInitComponent; the class adds no
 * logic of its own, only passing three container-supplied dependencies to its base.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Shared policy makes the container build one instance for every importer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    class IconTree : DeviceSampleRateHandler, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// MEF resolves each parameter from the container and calls this private constructor, which
        /// hands them to the base unchanged.
        /// </summary>
        [ImportingConstructor]
        IconTree(
            StreamingNodeBuilder outputCollection,
            ConfiguredBridgeDeviceDetector childWrapper,
            BlacklightBridgeResourcesUsageReportersProvider previousLine)
            : base(outputCollection, childWrapper, previousLine)
        {
        }
    }
}
