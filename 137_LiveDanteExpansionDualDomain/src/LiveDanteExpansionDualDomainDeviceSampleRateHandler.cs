/*
 * Exported init component that wires DeviceSampleRateHandler to this unit's streaming node
 * builder, the configured device detector and the resource usage aggregator, which yields the
 * single dual-domain resources usage reporter. The class adds nothing beyond passing these to the
 * base constructor.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal class LiveDanteExpansionDualDomainDeviceSampleRateHandler :
        DeviceSampleRateHandler,
        ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LiveDanteExpansionDualDomainDeviceSampleRateHandler(StreamingNodeBuilder streamingNodeBuilder,
            ConfiguredLiveDanteExpansionDetector deviceDetector,
            LiveDanteExpansionDualDomainResourceUsageAggregator resourceUsageAggregator) :
            base(streamingNodeBuilder,
                deviceDetector,
                resourceUsageAggregator)
        {
        }
    }
}
