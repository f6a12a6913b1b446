/*
 * Keeps each primary Blacklight port driver's live-to-broadcast compatibility flag equal to
 * SelectActivatorAndClonePane from the base class. Once the port drivers are built, it subscribes
 * to each primary driver's device type changes and applies the flag. A device type change calls
 * EditControlAndClonePane, and SplitComponentAndClonePane reapplies the flag after the base
 * method.
 */
namespace LiveAudioServer {
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.ConsoleIO;
    using PRIRORA.UtilsLib.Composition;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    ///     Manages the response to changes to Blacklight's in-compatible features supported state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IServerBootstrapComponent))]
    internal class LiveToBroadcastCompatibilityManager : DialogListActivityService, IServerBootstrapComponent {
        private readonly BlacklightPortDriversManager portDriversManager;

        [ImportingConstructor]
        private LiveToBroadcastCompatibilityManager(BlacklightPortDriversManager portDriversManager, GlobalMadiOnBlacklightController madiController,
            ConsoleSampleRateStatus sampleRateStatus) : base(madiController, sampleRateStatus) {
            this.portDriversManager = portDriversManager;
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(this.OnPortDriversBuilt);
        }

        private void OnPortDriversBuilt(object sender, EventArgs e) {
            // The subscription is made only for drivers present at this point; later drivers are
            // neither subscribed nor flagged here.
            foreach (PrimaryBlacklightPortDriver portDriver in this.PrimaryPortDrivers) {
                portDriver.DetectedDeviceTypeChanged += this.OnDetectedDeviceTypeChanged;
            }

            this.ApplyCompatibilityMode();
        }

        /// <summary>
        /// This is re-evaluated on every enumeration, and non-primary drivers are filtered out, so
        /// they never get the flag or a subscription.
        /// </summary>
        private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers => this.portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>();

        private void OnDetectedDeviceTypeChanged(object sender, EventArgs e) {
            this.EditControlAndClonePane();
        }

        public override void SplitComponentAndClonePane() {
            // The flag is applied after the base call, so drivers receive whatever
            // SelectActivatorAndClonePane holds once the base method returns.
            base.SplitComponentAndClonePane();
            this.ApplyCompatibilityMode();
        }

        private void ApplyCompatibilityMode() {
            // Guards against the drivers collection being absent, for example when
            // SplitComponentAndClonePane runs before the drivers are built.
            if (this.portDriversManager.AllBlacklightPortDrivers != null) {
                foreach (PrimaryBlacklightPortDriver portDriver in this.PrimaryPortDrivers) {
                    // Every primary driver is given the same value.
                    portDriver.IsInLiveToBroadcastCompatibilityMode = this.SelectActivatorAndClonePane;
                }
            }
        }
    }
}
