/*
 * Server bootstrap component that re-registers DSP slot assignments whenever the environment's
 * sample rate changes. The constructor subscribes to SampleRateChanged. On each change outside the
 * broadcast family, every primary port driver whose DspCoreRedundancyRank is the default rank is
 * passed to the slot assigner.
 */
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib.Composition;
using Options;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Blacklight
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class MenuDesigner : IServerBootstrapComponent
    {
        private readonly BitmapEventArgs slotAssigner;

        private readonly BlacklightPortDriversManager portDriversManager;

        [ImportingConstructor]
        public MenuDesigner(BitmapEventArgs slotAssigner, BlacklightPortDriversManager portDriversManager, IBlacklightEnvironment environment) {
            this.slotAssigner = slotAssigner;
            this.portDriversManager = portDriversManager;
            environment.SampleRateStatus.SampleRateChanged += OnSampleRateChanged;
        }

        private void RegisterPrimaryPorts() {
            // The filter is deferred, so it runs when LoadActivity enumerates it, against the
            // drivers present at that time.
            IEnumerable<PrimaryBlacklightPortDriver> primaryPorts = this.portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().Where(driver => driver.DspCoreRedundancyRank == default(RedundancyRank));
            this.slotAssigner.LoadActivity(primaryPorts);
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs args) {
            // In the broadcast family sample-rate changes leave the assignments untouched.
            if (Options.Options.IsBroadcastFamily) {
                return;
            }
            RegisterPrimaryPorts();
        }
    }
}
