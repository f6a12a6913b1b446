/*
 * Pairs a component with one of its Dante audio dests and defines a table layout for printing such
 * pairs. EnableAspect builds a Tabulator with these columns: the domain name looked up from the
 * component address, the address itself, and the dest receive channel's host device, index, name
 * and subscription name.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.DanteRouting;

    class PathEventArgs
    {
        readonly Component component;
        readonly IDanteAudioDest routable;

        public PathEventArgs(Component component, IDanteAudioDest routable)
        {
            this.component = component;
            this.routable = routable;
        }

        /// <summary>
        /// The domains manager is captured by the first column's lambda, so Lookup runs whenever
        /// that selector is invoked. Each rx column first selects the dest's RxChannel and then
        /// reads one member of it.
        /// </summary>
        public static Tabulator<PathEventArgs> EnableAspect(DomainsManager domainsManager)
        {
            return new Tabulator<PathEventArgs>(
                new[]
                {
                    new ColumnDefinition<PathEventArgs>("domain name",
                        _ => domainsManager.Lookup(_.component.Address)),
                    new ColumnDefinition<PathEventArgs>("address",
                        _ => _.component.Address),
                    ColumnDefinition<PathEventArgs>.Build<RxChannel>("device",
                        _ => _.routable.RxChannel,
                        _ => _.HostDevice,
                        null),
                    ColumnDefinition<PathEventArgs>.Build<RxChannel>("rx idx",
                        _ => _.routable.RxChannel,
                        _ => _.Index,
                        null),
                    ColumnDefinition<PathEventArgs>.Build<RxChannel>("chan name",
                        _ => _.routable.RxChannel,
                        _ => _.Name,
                        null),
                    ColumnDefinition<PathEventArgs>.Build<RxChannel>("sub",
                        _ => _.routable.RxChannel,
                        _ => _.SubscriptionName,
                        null),
                });
        }

        /// <summary>
        /// Read-only access to the paired component and dest, both fixed by the constructor.
        /// </summary>
        public Component DeleteClient => component;

        public IDanteAudioDest DeleteFunction => routable;
    }
} // namespace DanteRouting
