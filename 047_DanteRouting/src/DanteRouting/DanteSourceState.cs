using System;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Object that represents a Dante audio source in an easily consumed form.
    /// </summary>
    internal class DanteSourceState
    {
        #region Constructors -------------------------------------------------

        public DanteSourceState(Component component,
                                IDanteAudioSource audioSource)
        {
            this.component = component;
            this.audioSource = audioSource;
        }

        #endregion
        
        /// <summary>
        /// Generates a tabulator that can be used to produce a tabular display for a collection of <see cref="DanteSourceState"/> objects.
        /// </summary>
        /// <param name="domainManager">the <see cref="DomainsManager"/> used for domain lookup</param>
        public static Tabulator<DanteSourceState> CreateTabulator(DomainsManager domainManager)
        {
            // Mirrors the subscription table but shows tx channel fields: index, default name and
            // current name.
            return new Tabulator<DanteSourceState>(
                new ColumnDefinition<DanteSourceState>("domain name", state => domainManager.Lookup(state.Component.Address)),
                new ColumnDefinition<DanteSourceState>("address", state => state.Component.Address),
                ColumnDefinition<DanteSourceState>.Build<TxChannel>("device", state => state.AudioSource.TxChannel, ch => ch.HostDevice),
                ColumnDefinition<DanteSourceState>.Build<TxChannel>("tx idx", state => state.AudioSource.TxChannel, ch => ch.Index),
                ColumnDefinition<DanteSourceState>.Build<TxChannel>("default name", state => state.AudioSource.TxChannel, ch => ch.DefaultName),
                ColumnDefinition<DanteSourceState>.Build<TxChannel>("name", state => state.AudioSource.TxChannel, ch => ch.Name));
        }
    
        #region Public Properties --------------------------------------------

        /// <summary>
        /// The constructor arguments are stored unchecked, so the domain and address columns fail
        /// if the component is null.
        /// </summary>
        public Component Component => component;
        public IDanteAudioSource AudioSource => audioSource;

        #endregion

        #region Private Fields -----------------------------------------------

        private readonly Component component;
        private readonly IDanteAudioSource audioSource;

        #endregion
    }
}
