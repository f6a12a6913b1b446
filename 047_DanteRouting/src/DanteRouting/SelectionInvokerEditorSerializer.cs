/*
 * Pairs a domain component with the Dante audio source found for its address, as one row for
 * console output. PublishSelection builds the column layout once. Each column reads a row through
 * the Component and Source properties, so a row made with a null source gives the channel columns
 * nothing to read; the caller drops such rows first.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using System;
using System.Linq;

namespace PRIRORA.DanteRouting {
    internal class SelectionInvokerEditorSerializer {
        private readonly Component component;
        private readonly IDanteAudioSource source;
        public SelectionInvokerEditorSerializer(Component component, IDanteAudioSource source) {
            this.component = component;
            this.source = source;
        }
        /// <summary>
        /// The first two columns come from the component: its looked-up domain name and its raw
        /// address. The other four columns each select the source's TxChannel and then project one
        /// value from it.
        /// </summary>
        public static Tabulator<SelectionInvokerEditorSerializer> PublishSelection(DomainsManager domainsManager) {
            return new Tabulator<SelectionInvokerEditorSerializer>(
                new ColumnDefinition<SelectionInvokerEditorSerializer>("domain name", x => domainsManager.Lookup(x.Component.Address)),
                new ColumnDefinition<SelectionInvokerEditorSerializer>("address", x => x.Component.Address),
                ColumnDefinition<SelectionInvokerEditorSerializer>.Build<TxChannel>("device", x => x.Source.TxChannel, x => x.HostDevice),
                ColumnDefinition<SelectionInvokerEditorSerializer>.Build<TxChannel>("tx idx", x => x.Source.TxChannel, x => x.Index),
                ColumnDefinition<SelectionInvokerEditorSerializer>.Build<TxChannel>("chan name", x => x.Source.TxChannel, x => x.Name),
                ColumnDefinition<SelectionInvokerEditorSerializer>.Build<TxChannel>("labels", x => x.Source.TxChannel,
                    x => x.Labels.Values.AsString(includeProperties: false, quoteStrings: false, separator: ",")));
        }
        public Component Component { 
            get => component; }
        public IDanteAudioSource Source {
            get => source;
        }
    }
}
