/*
 * Links offline-configured Dante device settings to the snapshot system. Taking a snapshot reads
 * the exporter's current settings, loading one hands it to the settings applier, and clearing
 * deletes every offline configuration. A DataChanged flag is set when the exporter raises
 * SettingsChanged and cleared only through IHasMutableData.ResetDataChanged. The owner can
 * therefore tell whether settings changed since its last reset. One shared instance is created.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace LiveAudioServer {
    /// <summary>
    ///     Provides an interface through which to load a snapshot of offline-configured Dante
    ///     device configurations.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineDanteDevicesSnapshotter :
        ISnapshotable<OfflineDeviceSettingsCollection>, ISnapshotable, IHasMutableData {
        private readonly OfflineDeviceSettingsExporter _settingsExporter;
        private readonly IConfiguresOfflineDevices _offlineDevicesConfigurer;
        private readonly IAppliesOfflineDevicesSettings _settingsApplier;
        /// <summary>
        /// Starts false, so a fresh instance reports no changes until the exporter signals one.
        /// </summary>
        private bool _dataChanged;
        [ImportingConstructor]
        private OfflineDanteDevicesSnapshotter(
            OfflineDeviceSettingsExporter settingsExporter,
            IConfiguresOfflineDevices offlineDevicesConfigurer,
            IAppliesOfflineDevicesSettings settingsApplier) {
            _settingsExporter = settingsExporter;
            _offlineDevicesConfigurer = offlineDevicesConfigurer;
            _settingsApplier = settingsApplier;
            // Subscribing at construction means settings edits made before any snapshot is taken
            // still mark the data as changed.
            _settingsExporter.SettingsChanged +=
                OnSettingsChanged;
        }
        private static readonly TraceSource
            Tracer =
                new SeverityTraceSource(
                    "LiveAudioServer.IO.OfflineDanteDevicesSnapshotter",
                    SourceLevels.Information);
        public bool DataChanged {
            get { return _dataChanged; }
            private set { _dataChanged = value; }
        }
        /// <summary>
        /// Returning early when the flag is already clear avoids a trace line per call.
        /// </summary>
        void IHasMutableData.ResetDataChanged() {
            if (!DataChanged)
                return;

            Tracer.TraceEvent
                (
                 TraceEventType.Verbose,
                 0,
                 "Clearing DataChanged flag.");

            DataChanged = false;
        }

        /// <summary>
        /// Only deletes the configurations; the DataChanged flag is not touched directly.
        /// </summary>
        public void ClearSnapshotableData() {
            Tracer.
                TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Deleting all offline-configured Dante devices.");
            _offlineDevicesConfigurer.DeleteAllConfigurations();
        }

        public OfflineDeviceSettingsCollection CurrentSnapshot {
            get { return _settingsExporter.Settings; }
        }

        /// <summary>
        /// An empty snapshot returns true without calling the applier, so the existing offline
        /// configurations stay. A null snapshot makes Any throw ArgumentNullException. The method
        /// always returns true, and failures inside the applier can surface only as exceptions.
        /// </summary>
        public bool LoadSnapshot(
            OfflineDeviceSettingsCollection snapshot) {
            if (!snapshot.Any())
                return true;

            Tracer.
            TraceEvent(
                TraceEventType.Information,
                0,
                "Applying settings to offline-configured Dante devices.");

            _settingsApplier.ApplySettings(snapshot);

            return true;
        }

        /// <summary>
        /// Only the false-to-true transition is acted on, so repeated change events produce a
        /// single trace line until the next reset.
        /// </summary>
        private void OnSettingsChanged(
            object sender, EventArgs e) {
            if (DataChanged)
                return;

            Tracer.TraceEvent
                (
                 TraceEventType.Verbose,
                 0,
                 "Setting DataChanged flag.");

            DataChanged = true;
        }
    }
}
