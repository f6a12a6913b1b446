/*
 * A shared StreamsBuilder set up with the local host environment from composition and the LDE
 * protocol set; it adds no behaviour of its own.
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
