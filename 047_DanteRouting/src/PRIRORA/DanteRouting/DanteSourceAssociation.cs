/*
 * Pairs an address component with the Dante audio source found for it, and builds the table layout
 * used to print such pairs. The domain-name column is resolved through the given DomainsManager.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteRouting
{
    internal class DanteSourceAssociation
    {
        /// <summary>
        /// The source may be null when the registry has no entry for the address, and
        /// ShowDanteRoutablesCommand drops such pairs before printing.
        /// </summary>
        public DanteSourceAssociation(Component component, IDanteAudioSource instance)
        {
            _component = component;
            _instance = instance;
        }

        /// <summary>
        /// Six columns: the domain name from domains.Lookup, the raw address, then device, index,
        /// name and labels, each read from the source's TxChannel. The labels are joined into one
        /// string with AsString.
        /// </summary>
        public static Tabulator<DanteSourceAssociation> CreateTabulator(DomainsManager domains)
        {
            return new Tabulator<DanteSourceAssociation>(
                new ColumnDefinition<DanteSourceAssociation>("domain name", dap => domains.Lookup(dap.Component.Address)),
                new ColumnDefinition<DanteSourceAssociation>("address", dap => dap.Component.Address),
                ColumnDefinition<DanteSourceAssociation>.Build<TxChannel>("device", dap => dap.Source.TxChannel, tx => tx.HostDevice),
                ColumnDefinition<DanteSourceAssociation>.Build<TxChannel>("tx idx", dap => dap.Source.TxChannel, tx => tx.Index),
						ColumnDefinition<DanteSourceAssociation>.Build<TxChannel>(
							"chan name", dap => dap.Source.TxChannel, tx => tx.Name),
                ColumnDefinition<DanteSourceAssociation>.Build(
						"labels", dap => dap.Source.TxChannel,
						tx => tx.Labels.Values.AsString()));
        }

        public Component Component { get { return _component; } }
        public IDanteAudioSource Source { get { return _instance; } }

        private readonly Component _component;
        private readonly IDanteAudioSource _instance;
    }
}
