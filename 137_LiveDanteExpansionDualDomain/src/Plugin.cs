/*
 * Registers two shared MEF parts that add no logic of their own; each passes the dependencies the
 * container supplies straight to its base class.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Construction;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Exported under the init component interface, so importers of that interface receive it, not
    /// importers of this class.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class PluginSettingsMethodTree : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        PluginSettingsMethodTree(StreamingNodeBuilder outputCollection, ConfiguredLiveDanteExpansionDetector childWrapper, CommandDesignerMethodTree previousLine) : base (outputCollection, childWrapper, previousLine)
        {
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class CommandMethodTree : StreamsBuilder
    {
        /// <summary>
        /// The constructor is private, but MEF still calls it because of ImportingConstructor,
        /// resolving both arguments first.
        /// </summary>
        [ImportingConstructor]
        CommandMethodTree(ISpecifiesLocalHostEnvironment outputCollection, LdeProtocols childWrapper) : base (outputCollection, childWrapper) { }
    }
}
