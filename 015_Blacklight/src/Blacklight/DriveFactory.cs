using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace Blacklight
{
    /// <summary>
    /// Server bootstrap component concerned with announcing locally-generated blacklight
    /// terminal ports to the network host.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class DriveFactory : ServerBootstrapComponent
    {
        #region Fields
        /// <summary>
        /// The blacklight manager.
        /// </summary>
        private readonly ComponentDesigner terminalAnnouncer;

        private readonly BlacklightPortDriversManager portDriversManager;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="DriveFactory"/> class.
        /// </summary>
        [ImportingConstructor]
        public DriveFactory(
            ComponentDesigner terminalAnnouncer,
            BlacklightPortDriversManager portDriversManager,
            IBlacklightEnvironment environment
        )
        {
            this.terminalAnnouncer = terminalAnnouncer;
            this.portDriversManager = portDriversManager;
            // The handler is subscribed for the component's lifetime and is never removed here.
            environment.SampleRateStatus.SampleRateChanged += this.OnSampleRateChanged;
        }
        #endregion

        #region Internal support
        /// <summary>
        /// Announce the rank zero primary blacklight ports to the network host.
        /// </summary>
        private void AnnouncePrimaryPorts()
        {
            // Only rank zero primaries are announced, so ports of other redundancy ranks are never
            // registered through this path.
            IEnumerable<PrimaryBlacklightPortDriver> primaryPorts =
                from p in this.portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>()
                where p.DspCoreRedundancyRank == RedundancyRank.Rank0
                select p;

            this.terminalAnnouncer.DeleteStore(primaryPorts);
        }

        #endregion

        #region Event handling
        /// <summary>
        /// Handle sample rate changed.
        /// </summary>
        /// <param name="sender">Unused. </param>
        /// <param name="e">Unused.</param>
        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // On broadcast mixers a sample rate change triggers no re-announcement.
            if (Options.Options.IsBroadcastFamily)
            {
                // Broadcast mixers have a static configuration.
                return;
            }
            // Ports are re-announced on a rate change because the number of registered channels
            // depends on the sample rate.
            this.AnnouncePrimaryPorts();
        }
        #endregion
    }
}
