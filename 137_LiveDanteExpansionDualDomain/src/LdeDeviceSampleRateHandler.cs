/*
 * Exports, as a shared LDE init component, a DeviceSampleRateHandler whose behaviour comes wholly
 * from its base class. The base is configured with the streaming node builder, the LDE detector
 * and the resources usage reporters provider.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Exports a <see cref="DeviceSampleRateHandler"/> for the Live Dante Expansion device only.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LdeDeviceSampleRateHandler : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// The reporters provider is the shared LdeResourcesUsageReportersProvider, which yields
        /// one LDE usage reporter.
        /// </summary>
        [ImportingConstructor]
        private LdeDeviceSampleRateHandler(
            StreamingNodeBuilder streamingNodeBuilder,
            ConfiguredLiveDanteExpansionDetector detector,
            LdeResourcesUsageReportersProvider reportersProvider)
            : base(streamingNodeBuilder, detector, reportersProvider)
        {
        }
    }
}
