/*
 * Shared StreamsBuilder for the LDE device, exported by concrete type so LdeStaticStreamsProvider
 * can import it; the base gets the local host environment and the LDE protocols.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LdeStreamsBuilder : StreamsBuilder
    {
        [ImportingConstructor]
        private LdeStreamsBuilder(ISpecifiesLocalHostEnvironment localHostEnvironment, LdeProtocols protocols)
            : base(localHostEnvironment, protocols)
        {
        }
    }
}
