/*
 * Exposes StreamsBuilder as a shared MEF part under its own type, which LdeStaticStreamsProvider
 * imports by that exact type.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    [Export,PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeStreamsBuilder : StreamsBuilder
    {
        [ImportingConstructor]
        private LdeStreamsBuilder(ISpecifiesLocalHostEnvironment localHostEnvironment, LdeProtocols protocols) 
            : base(localHostEnvironment, protocols)
        {
        }
    }
}
