/*
 * Shared StreamsBuilder built from the local host environment and LdeProtocols, exported by its
 * concrete type so the static streams provider can import it directly. It adds no behaviour beyond
 * the base.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LiveDanteExpansionDualDomainDeviceStreamsBuilder :
        StreamsBuilder
    {
        [ImportingConstructor]
        private LiveDanteExpansionDualDomainDeviceStreamsBuilder(ISpecifiesLocalHostEnvironment localHostEnvironment,
            LdeProtocols protocols) :
            base(localHostEnvironment,
                protocols)
        {
        }
    }
}
