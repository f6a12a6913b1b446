/*
 * DanteSourceInfo pairs a domain component with the Dante audio source the registry holds for its
 * address, and gives them to a tabulator for console output. CreateTabulator builds the column
 * layout once, and the caller reuses it for every listing. The domain-name column asks the given
 * DomainsManager for a name on each row, and the remaining columns read the component address or
 * fields of the source's transmit channel.
 */
using System;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    internal class DanteSourceInfo
    {
        /// <summary>
        /// Both fields are set only by the constructor, so an instance is an immutable snapshot of
        /// one component and source pair.
        /// </summary>
        private readonly Component component;
        private readonly IDanteAudioSource source;

        public DanteSourceInfo(Component component, IDanteAudioSource source)
        {
            this.component = component;
            this.source = source;
        }

        public static Tabulator<DanteSourceInfo> CreateTabulator(DomainsManager domainsManager)
        {
            // The lambdas capture domainsManager, so the returned tabulator keeps using that
            // manager for every later Tabulate call.
            return new Tabulator<DanteSourceInfo>(
                new ColumnDefinition<DanteSourceInfo>(
                    "domain name",
                    info => domainsManager.Lookup(info.Component.Address)),
                new ColumnDefinition<DanteSourceInfo>(
                    "address",
                    info => info.Component.Address),
                ColumnDefinition<DanteSourceInfo>.Build(
                    "device",
                    info => info.Source.TxChannel,
                    channel => channel.HostDevice),
                ColumnDefinition<DanteSourceInfo>.Build(
                    "tx idx",
                    info => info.Source.TxChannel,
                    channel => channel.Index),
                ColumnDefinition<DanteSourceInfo>.Build(
                    "chan name",
                    info => info.Source.TxChannel,
                    channel => channel.Name),
                ColumnDefinition<DanteSourceInfo>.Build(
                    "labels",
                    info => info.Source.TxChannel,
                    channel => channel.Labels.Values.AsString()));
        }

        public Component Component
        {
            get { return component; }
        }

        public IDanteAudioSource Source
        {
            get { return source; }
        }
    }
}
