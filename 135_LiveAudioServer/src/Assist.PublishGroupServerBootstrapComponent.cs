/*
 * Registers a shared server bootstrap component that hands its base class the core domains manager
 * and a one-element detector list holding the imported ConfiguredLiveDanteExpansionDetector. The
 * class adds no members, so all behaviour comes from PaneSerializerGroupAttribute.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveAudioServer
{
    [Export(typeof(PRIRORA.UtilsLib.Composition.IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StubStackGroupAttribute : PaneSerializerGroupAttribute
    {
        [ImportingConstructor]
        private StubStackGroupAttribute(ConfiguredLiveDanteExpansionDetector configuredDetector)
            : 
            base(CoreComponentsImporter.DomainsManager,
              new List<ConfiguredDeviceDetector> { configuredDetector })
        {
        }
    }
}
