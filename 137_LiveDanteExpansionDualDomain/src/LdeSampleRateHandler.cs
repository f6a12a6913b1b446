/*
 * Registers DeviceSampleRateHandler with MEF as an init component with no behavior of its own; the
 * container builds it from four imported services, which go unchanged and in order to the base
 * constructor.
 */
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Exported only under ILiveDanteExpansionInitComponent, not by its own type, so importers can
    /// reach it only through that contract; Shared keeps one instance per container.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent)),PartCreationPolicy(CreationPolicy.Shared)]
    internal class LdeSampleRateHandler : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// A private constructor still works here because ImportingConstructor lets MEF call it.
        /// </summary>
        [ImportingConstructor]
        private LdeSampleRateHandler(StreamingNodeBuilder streamingNodeBuilder, ConfiguredLiveDanteExpansionDetector deviceDetector,
            ConnectionSerializerConditionInfo resourcesUsageReporters, ConsoleSampleRateStatus consoleSampleRateStatus)
            :base(streamingNodeBuilder, deviceDetector, resourcesUsageReporters, consoleSampleRateStatus)
        {
        }
    }
}
