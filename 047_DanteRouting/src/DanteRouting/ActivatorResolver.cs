/*
 * Pairs a component, expected to be a Domain, with one Dante audio destination, and builds a
 * Tabulator whose columns turn each pair into a table row. The domain name column asks
 * networkMonitor to look up the domain's address, and the device, index, name and subscription
 * columns all read from the destination's RxChannel.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteRouting
{
    class ActivatorResolver
    {
        private readonly Component _domain;
        private readonly IDanteAudioDest _dest;

        public ActivatorResolver(Component domain, IDanteAudioDest dest)
        {
            _domain = domain;
            _dest = dest;
        }

        /// <summary>
        /// Each column lambda casts Domain to Domain, so a pair built from any other Component
        /// throws InvalidCastException when that column is evaluated; the lambdas capture
        /// networkMonitor, so name lookups happen at evaluation time.
        /// </summary>
        public static Tabulator<ActivatorResolver> GetDomainNetworkStateTabulator(DomainsManager networkMonitor)
        {
            return new Tabulator<ActivatorResolver>(
                new ColumnDefinition<ActivatorResolver>("domain name", left => networkMonitor.Lookup(((Domain)left.Domain).Address)),
                new ColumnDefinition<ActivatorResolver>("address", left => ((Domain)left.Domain).Address),
                ColumnDefinition<ActivatorResolver>.Build("device", left => left.Dest.RxChannel, rx => rx.HostDevice, null),
                ColumnDefinition<ActivatorResolver>.Build("rx idx", left => left.Dest.RxChannel, rx => rx.Index, null),
                ColumnDefinition<ActivatorResolver>.Build("chan name", left => left.Dest.RxChannel, rx => rx.Name, null),
                ColumnDefinition<ActivatorResolver>.Build("sub", left => left.Dest.RxChannel, rx => rx.SubscriptionName, null)
                );
        }

        public Component Domain { get { return _domain; } }
        public IDanteAudioDest Dest { get { return _dest; } }
    }
}
