/*
 * Exposes DeviceSampleRateHandler's behavior to MEF as an expansion init component and hands its
 * three imported dependencies to the base constructor.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.DualDomain {
    /// <summary>
    /// The Shared policy makes one container give the same instance to every importer.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class DiskInvokerSymbolSite : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent {
        /// <summary>
        /// MEF can call this private constructor, and an unresolvable parameter fails composition.
        /// </summary>
        [ImportingConstructor]
        DiskInvokerSymbolSite(StreamingNodeBuilder activeSession, ConfiguredLiveDanteExpansionDetector parentLock, ComponentLoaderSymbolSite optionsCache)
            : base(activeSession, parentLock, optionsCache) { }
    }
}
