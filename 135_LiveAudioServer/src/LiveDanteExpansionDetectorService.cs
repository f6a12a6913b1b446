/*
 * Exposes the configured expansion detector as a bootstrap component by handing it, as a
 * one-element list, to a stub service condition set together with the shared domains manager.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.UtilsLib.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class LiveDanteExpansionDetectorService : StubServiceConditionSet
    {
        [ImportingConstructor]
        LiveDanteExpansionDetectorService(ConfiguredLiveDanteExpansionDetector detector)
            : base(CoreComponentsImporter.DomainsManager, new List<ConfiguredDeviceDetector> { detector })
        {
        }
    }
}
