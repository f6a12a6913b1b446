using System.ComponentModel.Composition;
using System.Linq;
using Options;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace Blacklight
{
    /// <summary>
    /// Republishes the Blacklight routing table when the sample rate changes.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class AddinTable : ServerBootstrapComponent
    {
        /// <summary>
        /// Creates a new instance of <see cref="AddinTable"/>.
        /// </summary>
        /// <param name="blacklightRoutingTable">The routing table to publish.</param>
        /// <param name="blacklightPortDriversManager">The manager of the BL port drivers.</param>
        /// <param name="environment">The environment providing the sample rate status.</param>
        [ImportingConstructor]
        public AddinTable(ToolbarDesigner blacklightRoutingTable, BlacklightPortDriversManager blacklightPortDriversManager,
                            IBlacklightEnvironment environment)
        {
            _blacklightRoutingTable = blacklightRoutingTable;
            _blacklightPortDriversManager = blacklightPortDriversManager;

            // The handler stays subscribed for the environment's lifetime; nothing unsubscribes
            // it.
            environment.SampleRateStatus.SampleRateChanged += ClosePane;
        }

        private void SearchDeployment()
        {
            // Only primary ports of rank zero get the routing table, so redundant copies are not
            // published twice.
            var primaryBlacklightPortDrivers = _blacklightPortDriversManager.AllBlacklightPortDrivers
                .OfType<PrimaryBlacklightPortDriver>()
                .Where(primaryPort => primaryPort.DspCoreRedundancyRank == 0);

            _blacklightRoutingTable.PublishSelection(primaryBlacklightPortDrivers);
        }

        /// <summary>
        /// Runs on every sample rate change; broadcast-family builds skip republishing here.
        /// </summary>
        private void ClosePane(object sender, SampleRateEventArgs e)
        {
            if (Options.Options.IsBroadcastFamily)
                return;

            SearchDeployment();
        }

        private readonly ToolbarDesigner _blacklightRoutingTable;
        private readonly BlacklightPortDriversManager _blacklightPortDriversManager;
    }
}
