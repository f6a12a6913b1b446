/*
 * Pairs a domain component with a Dante audio source to form one row of a diagnostic table, and
 * builds the Tabulator that formats such rows. Domain name and address come from the component
 * cast to Domain, with the name looked up in the supplied DomainsManager. The remaining columns
 * come from the source's transmit channel: its device, index, name and labels.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    internal class SourceTableRow
    {
        private readonly Component _component;
        private readonly IDanteAudioSource _das;

        public SourceTableRow(Component component, IDanteAudioSource das)
        {
            _component = component;
            _das = das;
        }

        #region properties

        public Component DomainComponent
        {
            get { return _component; }
        }

        public IDanteAudioSource AudioSource
        {
            get { return _das; }
        }

        #endregion

        #region static methods

        /// <summary>
        /// The casts to Domain throw InvalidCastException if a row carries any other kind of
        /// Component.
        /// </summary>
        public static Tabulator<SourceTableRow> CreateTabulator(DomainsManager domainsManager)
        {
            return new Tabulator<SourceTableRow>(

                new ColumnDefinition<SourceTableRow>("domain name", das => domainsManager.Lookup(((Domain)das._component).Address)),
                new ColumnDefinition<SourceTableRow>("address", das => ((Domain)das._component).Address),

                #region dante

                ColumnDefinition<SourceTableRow>.Build<TxChannel>("device", div => div._das.TxChannel, x => x.HostDevice),
                ColumnDefinition<SourceTableRow>.Build<TxChannel>("tx idx", div => div._das.TxChannel, x => ((SolteRen.Routing.Channel)x).Index),
                ColumnDefinition<SourceTableRow>.Build<TxChannel>("chan name", div => div._das.TxChannel, x => ((SolteRen.Routing.Channel)x).Name),
                ColumnDefinition<SourceTableRow>.Build<TxChannel>("labels", div => div._das.TxChannel, x => ((SolteRen.Routing.TxChannel)x).Labels.Values.AsString(false, false, ","))

                #endregion
                );
        }

        #endregion
    }
}
