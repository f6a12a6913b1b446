/*
 * Pairs a routing component with its Dante audio destination so both can be shown as one table
 * row, and builds the column layout for such rows. BuildTabulator defines six columns: the domain
 * name looked up from the component's address, the raw address, and four values read from the
 * destination's RxChannel.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using PRIRORA.CmdInterp.Param.Dest;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor.Domains;
    using SolteRen.Routing;

    internal class DanteDestEntry
    {
        public DanteDestEntry(Component component, IDanteAudioDest audioDest)
        {
            Component = component;
            AudioDest = audioDest;
        }

        public static Tabulator<DanteDestEntry> BuildTabulator(DomainsManager domainsManager)
        {
            var columnDefinitions = new[]
                {
                    new ColumnDefinition<DanteDestEntry>("domain name", _ => domainsManager.Lookup(_.Component.Address)),
                    new ColumnDefinition<DanteDestEntry>("address", _ => _.Component.Address),
                    ColumnDefinition<DanteDestEntry>.Build("device", _ => _.AudioDest.RxChannel, _ => _.HostDevice, null),
                    ColumnDefinition<DanteDestEntry>.Build("rx idx", _ => _.AudioDest.RxChannel, _ => _.Index, null),
                    ColumnDefinition<DanteDestEntry>.Build("chan name", _ => _.AudioDest.RxChannel, _ => _.Name, null),
                    ColumnDefinition<DanteDestEntry>.Build("sub", _ => _.AudioDest.RxChannel, _ => _.SubscriptionName, null)
                };

            return new Tabulator<DanteDestEntry>(columnDefinitions);
        }

        public Component Component { get; }

        public IDanteAudioDest AudioDest { get; }
    }
}
