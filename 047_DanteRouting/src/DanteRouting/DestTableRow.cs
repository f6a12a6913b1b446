/*
 * Pairs a domain component with a Dante audio destination to form one row of a diagnostic table,
 * and builds the Tabulator that turns such rows into columns. The first two columns cast the
 * component to Domain, then show its name, looked up in the given DomainsManager, and its address.
 * The rest read the destination's receive channel and show its device, index, name and
 * subscription.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    internal class DestTableRow
    {
        private readonly Component _component;
        private readonly IDanteAudioDest _dad;

        public DestTableRow(Component component, IDanteAudioDest dad)
        {
            _component = component;
            _dad = dad;
        }

        #region properties

        public Component DomainComponent
        {
            get { return _component; }
        }

        public IDanteAudioDest AudioDest
        {
            get { return _dad; }
        }

        #endregion
        #region static methods

        /// <summary>
        /// The explicit casts to Domain throw InvalidCastException if a row holds any other kind of
        /// Component.
        /// </summary>
        public static Tabulator<DestTableRow> CreateTabulator(DomainsManager domainsManager)
        {
            return new Tabulator<DestTableRow>(

                new ColumnDefinition<DestTableRow>("domain name", dad => domainsManager.Lookup(((Domain)dad._component).Address)),
                new ColumnDefinition<DestTableRow>("address", dad => ((Domain)dad._component).Address),

                #region dante

                ColumnDefinition<DestTableRow>.Build<RxChannel>("device", dad => dad._dad.RxChannel, x => x.HostDevice),
                ColumnDefinition<DestTableRow>.Build<RxChannel>("rx idx", dad => dad._dad.RxChannel, x => ((SolteRen.Routing.Channel)x).Index),
                ColumnDefinition<DestTableRow>.Build<RxChannel>("chan name", dad => dad._dad.RxChannel, x => ((SolteRen.Routing.Channel)x).Name),
                ColumnDefinition<DestTableRow>.Build<RxChannel>("sub", dad => dad._dad.RxChannel, x => ((SolteRen.Routing.RxChannel)x).SubscriptionName)

                #endregion
                );
        }

        #endregion
    }
}
