/*
 * Pairs a domain component with its Dante source assignment and defines how a list of such pairs
 * is printed as a table. It mirrors AudioDestInfo: the domain name and address columns come from
 * the component, and four more come from the assignment's TxChannel. Those show the host device,
 * index and name, plus the channel's label values formatted into one string with AsString.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting.Diagnostics
{
    /// <summary>
    /// One table row for a source: a component paired with the Dante source registered at its
    /// address.
    /// </summary>
    internal class AudioSrcInfo
    {
        private readonly Component _component;
        private readonly IDanteAudioSource _assignment;

        /// <summary>
        /// The domainsMgr is captured, so domain names are looked up each time a table is made.
        /// Each TxChannel column selects the channel first and then its field.
        /// </summary>
        public static Tabulator<AudioSrcInfo> CreateTabulator(DomainsManager domainsMgr)
            => new Tabulator<AudioSrcInfo>
                   (new ColumnDefinition<AudioSrcInfo>
                        ("domain name", audioInfo => domainsMgr.Lookup(audioInfo._component.Address)),
                     new ColumnDefinition<AudioSrcInfo>
                        ("address",     audioInfo => audioInfo._component.Address),
                     ColumnDefinition<AudioSrcInfo>.Build<TxChannel>
                         ("device",      audioInfo => audioInfo._assignment.TxChannel,
                                         txChannel => txChannel.HostDevice),
                     ColumnDefinition<AudioSrcInfo>.Build<TxChannel>
                         ("tx idx",      audioInfo => audioInfo._assignment.TxChannel,
                                         txChannel => txChannel.Index),
                     ColumnDefinition<AudioSrcInfo>.Build<TxChannel>
                         ("chan name",   audioInfo => audioInfo._assignment.TxChannel,
                                         txChannel => txChannel.Name),
                     ColumnDefinition<AudioSrcInfo>.Build<TxChannel>
                         ("labels",      audioInfo => audioInfo._assignment.TxChannel,
                                         txChannel => txChannel.Labels.Values.AsString(false, false)));
        #region Constructors & Destructors

        /// <summary>
        /// No null checks are made. A null assignment is possible here and is filtered out by the
        /// caller.
        /// </summary>
        public AudioSrcInfo(Component component, IDanteAudioSource assignment)
        {
            _component  = component;
            _assignment = assignment;
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Exposes the wrapped domain component.
        /// </summary>
        public Component Component => _component;

        /// <summary>
        /// Checked for null by ShowRoutablesCommand to skip components with no registered Dante
        /// source.
        /// </summary>
        public IDanteAudioSource Assignment => _assignment;

        #endregion
    }
}
