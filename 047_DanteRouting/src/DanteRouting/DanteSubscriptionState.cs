/*
 * Wraps a component and one Dante audio dest so that a subscription can be shown as a table row.
 * CreateTabulator defines six columns. Two come from the component's address, and one of those is
 * resolved to a domain name through the supplied DomainsManager. The other four are read from the
 * dest's RxChannel: its host device, index, name and subscription name.
 */
using System;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Object that represents a Dante audio subscription in an easily consumed form.
    /// </summary>
    internal class DanteSubscriptionState
    {
        #region Constructors -------------------------------------------------

        /// <summary>
        /// Both references are stored as given, with no null check, so a null dest would only
        /// surface when a column reads AudioDest.RxChannel.
        /// </summary>
        public DanteSubscriptionState(Component component,
                                      IDanteAudioDest audioDest)
        {
            this.component = component;
            this.audioDest = audioDest;
        }

        #endregion
        
        /// <summary>
        /// Generates a tabulator that can be used to produce a tabular display for a collection of <see cref="DanteSubscriptionState"/> objects.
        /// </summary>
        /// <param name="domainManager">the <see cref="DomainsManager"/> used for domain lookup</param>
        public static Tabulator<DanteSubscriptionState> CreateTabulator(DomainsManager domainManager)
        {
            // The column lambdas capture domainManager, so the domain lookup runs each time the
            // tabulator evaluates the first column for a row, not once here.
            return new Tabulator<DanteSubscriptionState>(
                new ColumnDefinition<DanteSubscriptionState>("domain name", state => domainManager.Lookup(state.Component.Address)),
                new ColumnDefinition<DanteSubscriptionState>("address", state => state.Component.Address),
                ColumnDefinition<DanteSubscriptionState>.Build<RxChannel>("device", state => state.AudioDest.RxChannel, ch => ch.HostDevice),
                ColumnDefinition<DanteSubscriptionState>.Build<RxChannel>("rx idx", state => state.AudioDest.RxChannel, ch => ch.Index),
                ColumnDefinition<DanteSubscriptionState>.Build<RxChannel>("chan name", state => state.AudioDest.RxChannel, ch => ch.Name),
                ColumnDefinition<DanteSubscriptionState>.Build<RxChannel>("sub", state => state.AudioDest.RxChannel, ch => ch.SubscriptionName));
        }
    
        #region Public Properties --------------------------------------------

        public Component Component => component;
        public IDanteAudioDest AudioDest => audioDest;

        #endregion

        #region Private Fields -----------------------------------------------

        /// <summary>
        /// These fields are readonly, so a state object always describes the same component and
        /// dest it was built with.
        /// </summary>
        private readonly Component component;
        private readonly IDanteAudioDest audioDest;

        #endregion
    }
}
