/*
 * Exports a shared StreamsBuilder configured with the imported local host environment and
 * LdeProtocols.Instance, which LdeStaticStreamsProvider imports.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LdeStreamsBuilder : StreamsBuilder 
    {
        [ImportingConstructor]
        private LdeStreamsBuilder(ISpecifiesLocalHostEnvironment localHostEnvironment)
            : base(localHostEnvironment, LdeProtocols.Instance)
        {
        }
    }
}
