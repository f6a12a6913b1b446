/*
 * Exports the shared dual-domain device I/O auto-disconnector for Live Dante Expansion as an init
 * component, passing the imported ConfiguredLiveDanteExpansionDetector to the base class, which
 * holds all of its behaviour.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))] 
    internal sealed class LdeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LdeDeviceIoAutoDisconnector(ConfiguredLiveDanteExpansionDetector detector) : base(detector)
        {
        }
    }
}
