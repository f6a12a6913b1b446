using System.Linq;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Row type for a destination listing: pairs a destination with the component it belongs to.
    /// </summary>
    internal class DestTableRow
    {
        public DestTableRow(Component component, IDanteAudioDest audioDest)
        {
            this.component = component;
            this.audioDest = audioDest;
        }

        /// <summary>
        /// Builds the table layout; domain columns cast the component to Domain, so rows whose
        /// component is not a Domain throw when formatted.
        /// </summary>
        public static Tabulator<DestTableRow> CreateTabulator(DomainsManager domainsManager)
        {
            // Domain name is looked up by address at render time, so renamed domains show their
            // current name.
            return new Tabulator<DestTableRow>(new ColumnDefinition<DestTableRow>("domain name", conf => domainsManager.Lookup(((Domain)conf.DomainComponent).Address)), 
                                                   new ColumnDefinition<DestTableRow>("address", conf => ((Domain)conf.DomainComponent).Address), 
                                                   ColumnDefinition<DestTableRow>.Build("device", conf => conf.AudioDest.RxChannel, rxChannel => rxChannel.HostDevice), 
                                                   ColumnDefinition<DestTableRow>.Build("rx idx", conf => conf.AudioDest.RxChannel, rxChannel => ((Channel)rxChannel).Index), 
                                                   ColumnDefinition<DestTableRow>.Build("chan name", conf => conf.AudioDest.RxChannel, rxChannel => ((Channel)rxChannel).Name), 
                                                   ColumnDefinition<DestTableRow>.Build("sub", conf => conf.AudioDest.RxChannel, rxChannel => ((RxChannel)rxChannel).SubscriptionName));
        }

        public Component DomainComponent
        {
            get { return this.component; }
        }

        public IDanteAudioDest AudioDest
        {
            get { return this.audioDest; }
        }

        private readonly Component component;
        private readonly IDanteAudioDest audioDest;
    }
}
