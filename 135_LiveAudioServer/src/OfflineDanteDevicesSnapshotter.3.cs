/*
 * Lets offline-configured Dante device settings take part in snapshots. CurrentSnapshot reads the
 * exporter's settings, LoadSnapshot hands a non-empty collection to the applier, and
 * ClearSnapshotableData asks the configurer to delete all offline configurations. A dirty flag is
 * set by the exporter's SettingsChanged event and cleared through the explicit
 * IHasMutableData.ResetDataChanged. Each path logs only on an actual transition. One shared
 * instance is exported.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]

    internal sealed class OfflineDanteDevicesSnapshotter :
        ISnapshotable<OfflineDeviceSettingsCollection>,
        ISnapshotable,
        IHasMutableData
    {
        private readonly OfflineDeviceSettingsExporter settingsExporter;
        private readonly IConfiguresOfflineDevices offlineDevicesConfigurer;
        private readonly IAppliesOfflineDevicesSettings settingsApplier;

        [ImportingConstructor]
        private OfflineDanteDevicesSnapshotter(
            OfflineDeviceSettingsExporter exporter,
            IConfiguresOfflineDevices configurer,
            IAppliesOfflineDevicesSettings applier)
        {
            settingsExporter = exporter;
            offlineDevicesConfigurer = configurer;
            settingsApplier = applier;
            // Subscribing at construction means any settings change after composition marks the
            // data as changed.
            settingsExporter.SettingsChanged
                += OnSettingsChanged;
        }

        bool
            dataChanged;

        private static readonly System.Diagnostics.TraceSource
            Trace =
                new PRIRORA.Severity.SeverityTraceSource(
                    "LiveAudioServer.IO.OfflineDanteDevicesSnapshotter",
                    System.Diagnostics.SourceLevels.Information);

        public bool
            DataChanged
        {
            get
            {
                return dataChanged;
            }
            private set
            {
                dataChanged = value;
            }
        }

        void
            IHasMutableData.
            ResetDataChanged()
        {
            // An already clear flag returns without logging, so repeated resets stay silent.
            if (!DataChanged)
                return;

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "Clearing DataChanged flag.");

            DataChanged = false;
        }

        public void
            ClearSnapshotableData()
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "Deleting all offline-configured Dante devices.");

            offlineDevicesConfigurer.DeleteAllConfigurations();
        }

        public OfflineDeviceSettingsCollection
            CurrentSnapshot
        {
            get
            {
                return settingsExporter.Settings;
            }
        }

        public bool
            LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
        {
            // An empty collection counts as success and leaves existing offline devices untouched.
            // A null snapshot makes Any throw ArgumentNullException.
            if (!snapshot.Any())
                return true;

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "Applying settings to offline-configured Dante devices.");

            settingsApplier.ApplySettings(snapshot);

            // The method reports success whenever ApplySettings returns. A failure there can only
            // surface as an exception.
            return true;
        }

        void
            OnSettingsChanged(object sender, EventArgs e)
        {
            // An already set flag returns early, so a burst of settings changes logs only the
            // first transition.
            if (DataChanged)
                return;

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "Setting DataChanged flag.");

            DataChanged = true;
        }
    }
}
