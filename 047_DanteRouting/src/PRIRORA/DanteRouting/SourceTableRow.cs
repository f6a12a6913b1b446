using System.Linq;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Row type for a source listing: pairs a source with the component it belongs to, mirroring
    /// the destination row type.
    /// </summary>
    internal class SourceTableRow
    {
        public SourceTableRow(Component component, IDanteAudioSource audioSource)
        {
            this.component = component;
            this.audioSource = audioSource;
        }

        /// <summary>
        /// Same layout as the destination table except for transmit channel index and labels in
        /// place of the subscription.
        /// </summary>
        public static Tabulator<SourceTableRow> CreateTabulator(DomainsManager domainsManager)
        {
            // The cast to Domain throws for rows whose component is not a Domain.
            return new Tabulator<SourceTableRow>(new ColumnDefinition<SourceTableRow>("domain name", conf => domainsManager.Lookup(((Domain)conf.DomainComponent).Address)), 
                                                  new ColumnDefinition<SourceTableRow>("address", conf => ((Domain)conf.DomainComponent).Address), 
                                                  ColumnDefinition<SourceTableRow>.Build("device", conf => conf.AudioSource.TxChannel, txChannel => txChannel.HostDevice), 
                                                  ColumnDefinition<SourceTableRow>.Build("tx idx", conf => conf.AudioSource.TxChannel, txChannel => ((Channel)txChannel).Index), 
                                                  ColumnDefinition<SourceTableRow>.Build("chan name", conf => conf.AudioSource.TxChannel, txChannel => ((Channel)txChannel).Name), 
                                                  ColumnDefinition<SourceTableRow>.Build("labels", conf => conf.AudioSource.TxChannel, txChannel => ((TxChannel)txChannel).Labels.Values.AsString(false, false, ",")));
        }

        public Component DomainComponent
        {
            get { return this.component; }
        }

        public IDanteAudioSource AudioSource
        {
            get { return this.audioSource; }
        }

        private readonly Component component;
        private readonly IDanteAudioSource audioSource;
    }
}
