/*
 * Pairs a domain component with its Dante destination assignment and defines how a list of such
 * pairs is printed as a table. The first two columns come from the component: its domain name,
 * looked up through the DomainsManager, and its address. The other four read the assignment's
 * RxChannel and show its host device, index, name and subscription name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteRouting.Diagnostics
{
    /// <summary>
    /// One table row for a destination: a component paired with the Dante destination registered at
    /// its address.
    /// </summary>
    internal class AudioDestInfo
    {
        #region Private Fields

        /// <summary>
        /// Supplies the address used for the domain-name and address columns.
        /// </summary>
        private readonly Component           _component;
        private readonly IDanteAudioDest      _assignment;

        #endregion
        #region [De]Serialization Utility Methods

        /// <summary>
        /// The domainsMgr is captured by the first column's lambda, so name lookup happens each
        /// time a table is produced, not when the tabulator is built. Each Build&lt;RxChannel&gt;
        /// column first selects the RxChannel from the assignment, then the shown field from that
        /// channel.
        /// </summary>
        public static Tabulator<AudioDestInfo> CreateTabulator(DomainsManager domainsMgr)
            => new Tabulator<AudioDestInfo>
                   (new ColumnDefinition<AudioDestInfo>
                        ("domain name",
                         audioInfo => domainsMgr.Lookup(audioInfo._component.Address)),
                     new ColumnDefinition<AudioDestInfo>
                        ("address", audioInfo => audioInfo._component.Address),
                     ColumnDefinition<AudioDestInfo>.Build<RxChannel>
                         ("device",
                          audioInfo => audioInfo._assignment.RxChannel,
                          rxChannel => rxChannel.HostDevice),
                     ColumnDefinition<AudioDestInfo>.Build<RxChannel>
                         ("rx idx",
                          audioInfo => audioInfo._assignment.RxChannel,
                          rxChannel => rxChannel.Index),
                     ColumnDefinition<AudioDestInfo>.Build<RxChannel>
                         ("chan name",
                          audioInfo => audioInfo._assignment.RxChannel,
                          rxChannel => rxChannel.Name),
                     ColumnDefinition<AudioDestInfo>.Build<RxChannel>
                         ("sub",
                          audioInfo => audioInfo._assignment.RxChannel,
                          rxChannel => rxChannel.SubscriptionName));

        #endregion
        #region Constructors & Destructors

        /// <summary>
        /// No null checks are made. ShowRoutablesCommand may build instances with a null assignment
        /// and then filters them out before tabulating.
        /// </summary>
        public AudioDestInfo(Component component, IDanteAudioDest assignment)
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
        /// Read by ShowRoutablesCommand to drop components with no registered Dante destination.
        /// </summary>
        public IDanteAudioDest Assignment => _assignment;

        #endregion
    }
}
