using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor.Madi;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// This class exists to actually enable <see cref="DeviceSampleRateHandler"/>, as its existence is detected at bootstrap by
    /// leveraging MEF (Managed Extensibility Framework).
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LiveDanteExpansionInit : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// MEF calls this private constructor and supplies all three arguments from exports. If any
        /// is missing, composition of this part fails, so the shared handler is never created.
        /// </summary>
        [ImportingConstructor]
        private LiveDanteExpansionInit(StreamingNodeBuilder streamingNodeBuilder, ConfiguredLiveDanteExpansionDetector configuredDeviceDetector, ClientResolverOutlineAttribute usageReporters)
            : base(streamingNodeBuilder, configuredDeviceDetector, usageReporters) { }
    }
}
