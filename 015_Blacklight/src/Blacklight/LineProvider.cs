/*
 * Bootstrap component that re-registers DSP slot assignments for Blacklight ports whenever the
 * environment's sample rate changes. The subscription is made in the constructor. On each change
 * the primary drivers of primary redundancy rank go to the shared slot assigner, except when
 * Options.IsBroadcastFamily is set, where the change is ignored.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace Blacklight
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class LineProvider : ServerBootstrapComponent
    {
        private readonly MemoryToken slotAssigner;

        private readonly BlacklightPortDriversManager portDriversManager;

        [ImportingConstructor]
        public LineProvider(MemoryToken slotAssigner, BlacklightPortDriversManager portDriversManager, IBlacklightEnvironment environment)
        {
            this.slotAssigner = slotAssigner;
            this.portDriversManager = portDriversManager;
            environment.SampleRateStatus.SampleRateChanged += this.OnSampleRateChanged;
        }

        private void RegisterPrimaryPortAssignments()
        {
            // The query is lazy, so the driver set is read when RebuildServer enumerates it. Only
            // PrimaryBlacklightPortDriver instances on the primary DSP core rank are passed.
            this.slotAssigner.RebuildServer(
                from driver in this.portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>()
                where driver.DspCoreRedundancyRank == RedundancyRank.Primary
                select driver);
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            if (Options.Options.IsBroadcastFamily)
            {
                return;
            }

            this.RegisterPrimaryPortAssignments();
        }
    }
}
