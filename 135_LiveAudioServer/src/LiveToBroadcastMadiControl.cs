/*
 * MEF exports this shared subclass of the Free Form controller, which keeps each primary
 * Blacklight port driver's Live2Broadcast compatibility mode equal to the Free Form flag. Three
 * event sources feed it. A rate change applies the new rate, a cleared snapshot re-applies the
 * stored rate, and a device-type change re-pushes the flag onto the port redundancy functions.
 * Because JoinAspectAndTestStream is overridden, every rate application, including the re-apply,
 * also refreshes the drivers' compatibility mode.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LiveAudioServer
{
    /// <summary>
    /// Handles MADI I/O state changes in accordance with Live2Broadcast compatibility and provides MADI I/O
    /// options depending upon project configuration.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(Utils.SymbolContextStubLoader))]
    internal class LiveToBroadcastMadiControl : ActivatorInfoRegistryTree, Utils.SymbolContextStubLoader
    {
        [ImportingConstructor]
        private LiveToBroadcastMadiControl(BlacklightPortDriversManager portDriversManager, GlobalBlacklightController blacklightController, GlobalMadiOnBlacklightController madiController) : base(madiController)
        {
            this.portDriversManager = portDriversManager;
            // The subscription covers the primary drivers that the manager lists at this moment.
            foreach(var driver in PrimaryPortDrivers)
            {
                driver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
            }
            madiController.SampleRateChanged += OnSampleRateChanged;
            madiController.ClearedSnapshotData += OnClearedSnapshotData;

            // No rate has been applied yet, so the drivers receive the flag's initial false value.
            UpdateCompatibilityMode();
        }

        private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers
        {
            get
            {
                // Re-filters the manager's drivers on every access, keeping only primary ones.
                return portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>();
            }
        }

        private void OnDetectedDeviceTypeChanged(object sender, System.EventArgs e)
        {
            DetachOutlineAndTestStream();
        }

        private void OnSampleRateChanged(object sender, IODevice.SelectionSiteRegistryTree e)
        {
            JoinAspectAndTestStream(e.TestStream);
        }

        private void OnClearedSnapshotData(object sender, System.EventArgs e)
        {
            // The re-apply goes through the virtual JoinAspectAndTestStream, so this class's
            // override also updates compatibility mode.
            CloneMenuAndTestStream();
        }

        public override void JoinAspectAndTestStream(SampleRate rate)
        {
            // The base runs first so the flag is current before it is copied; if the base throws
            // for an unsupported rate, compatibility mode is left as it was.
            base.JoinAspectAndTestStream(rate);
            UpdateCompatibilityMode();
        }

        private void UpdateCompatibilityMode()
        {
            foreach (var blacklightPortDriver in PrimaryPortDrivers)
            {
                blacklightPortDriver.IsInLiveToBroadcastCompatibilityMode = FreeFormAndTestStream;
            }
        }

        private readonly BlacklightPortDriversManager portDriversManager;
    }
}
