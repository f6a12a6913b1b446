/*
 * A shared StreamsBuilder set up for the LDE with the imported local host environment and
 * LdeProtocols, which pairs MADI as the TDM protocol with Dante.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeStreamsBuilder
        : StreamsBuilder
    {
        [ImportingConstructor]
        private LdeStreamsBuilder(
            ISpecifiesLocalHostEnvironment localHostEnvironment)
            : base(
                localHostEnvironment,
                LdeProtocols.Instance)
        {
        }
    }
}
