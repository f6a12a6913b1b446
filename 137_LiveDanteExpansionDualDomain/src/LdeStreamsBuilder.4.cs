/*
 * A shared StreamsBuilder bound to the local host environment and the LdeProtocols singleton,
 * exported by its own type for LdeStaticStreamsProvider to import.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.NetworkTypes;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class LdeStreamsBuilder : StreamsBuilder
    {
        [ImportingConstructor]
        LdeStreamsBuilder(ISpecifiesLocalHostEnvironment localHostEnvironment)
            : base(localHostEnvironment, LdeProtocols.Instance)
        {
        }
    }
}
