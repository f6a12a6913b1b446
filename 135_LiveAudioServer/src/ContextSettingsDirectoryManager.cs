/*
 * Shared bootstrap component that keeps every primary Blacklight port driver's live-to-broadcast
 * compatibility mode equal to IsForcingRedundancy. Once the port drivers manager reports its
 * drivers built, it subscribes to each primary driver's detected-device-type changes and syncs the
 * mode. A device-type change calls ApplyForcingRedundancy. The UpdateForcingRedundancy override
 * resyncs every primary driver after the base update.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ContextSettingsDirectoryManager : MadiRedundancyEnforcer, IServerBootstrapComponent
    {
        private readonly BlacklightPortDriversManager portDriversManager;

        [ImportingConstructor]
        private ContextSettingsDirectoryManager
        (BlacklightPortDriversManager portDriversManager, GlobalMadiOnBlacklightController madiController)
            : base(madiController)
        {
            TraceConstruction();

            this.portDriversManager = portDriversManager;
            // The per-driver subscriptions are made only in OnPortDriversBuilt, so no device-type
            // changes are observed before it runs.
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            foreach (PrimaryBlacklightPortDriver portDriver in PrimaryPortDrivers)
            {
                // OfType never yields null, so this check holds for every item that
                // PrimaryPortDrivers returns.
                PriroraAssert.Assert(portDriver != null, "primaryBlacklightPort != null");
                portDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
            }

            // Initial sync, so drivers start in the mode matching the current redundancy state.
            UpdateCompatibilityMode();
        }

        private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers
        {
            get
            {
                return portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>();
            }
        }

        private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            ApplyForcingRedundancy();
        }

        public override void UpdateForcingRedundancy()
        {
            // Base runs first so the copy below uses IsForcingRedundancy as it stands after the
            // base update.
            base.UpdateForcingRedundancy();
            UpdateCompatibilityMode();
        }

        private void UpdateCompatibilityMode()
        {
            // Guards calls made before the drivers exist, because OfType on a null sequence throws
            // ArgumentNullException.
            if (portDriversManager.AllBlacklightPortDrivers != null)
            {
                foreach (PrimaryBlacklightPortDriver portDriver in PrimaryPortDrivers)
                {
                    portDriver.IsInLiveToBroadcastCompatibilityMode = IsForcingRedundancy;
                }
            }
        }
    }
}
