/*
 * On each sample-rate change outside the broadcast family, selects the main DSP core's primary
 * port drivers and passes them to BookmarkType for slot registration. Construction only attaches
 * the handler, so nothing is registered until a change is raised.
 */
namespace Blacklight
{
    using System.ComponentModel.Composition;
    using System.Linq;

    using Options;

    using PRIRORA.Blacklight;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes.Redundancy;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Represents a server bootstrap component that connects the main DSP core's primary Blacklight ports
    /// whenever the sample rate changes.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class StubInfo : ServerBootstrapComponent
    {
        private readonly BookmarkType bootstrap;
        private readonly BlacklightPortDriversManager manager;

        [ImportingConstructor]
        public StubInfo(
            BookmarkType bootstrap,
            BlacklightPortDriversManager manager,
            IBlacklightEnvironment blacklightEnvironment)
        {
            this.bootstrap = bootstrap;
            this.manager = manager;

            // Only the event hookup happens at construction. No ports are connected until the
            // first sample-rate change.
            blacklightEnvironment.SampleRateStatus.SampleRateChanged += OnSampleRateChanged;
        }

        private void ConnectPorts()
        {
            // Backup-core drivers and secondary drivers are excluded. The query is lazy and is
            // enumerated inside EnableQueue.
            var localBlacklightPortDrivers =
                manager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().Where(blackBox => blackBox.DspCoreRedundancyRank == RedundancyRank.MainDspCore);

            bootstrap.EnableQueue(localBlacklightPortDrivers);
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            if (Options.IsBroadcastFamily)
            {
                return;
            }
            ConnectPorts();
        }
    }
}
