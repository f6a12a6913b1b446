/*
 * Builds TDM connections to the LDE by reusing TdmConnectionsAutoBuilder with the LDE detector and
 * local-host MADI connection factory. Its one override builds the remote terminal from the
 * device's HostID, as the LDE MADI terminal.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;

    using PRIRORA.BulkIO;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.Madi;

    /// <summary>
    ///  Builds connections for new router devices to the LDE.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LdeTdmConnectionsAutoBuilder : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {
        #region Constructors and Destructors

        /// <summary>
        /// Private, so only MEF creates it.
        /// </summary>
        [ImportingConstructor]
        private LdeTdmConnectionsAutoBuilder(
            ConfiguredLiveDanteExpansionDetector ledConfiguredDeviceDetector, 
            LocalHostMadiConnectionFactory connectionFactory)
            : base(ledConfiguredDeviceDetector, connectionFactory)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Derives the terminal purely from the HostID, so equal host IDs give equivalent
        /// terminals.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }

        #endregion
    }
}
