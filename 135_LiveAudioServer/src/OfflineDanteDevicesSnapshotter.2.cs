/*
 * Adapts offline-configured Dante device settings to the snapshot system. A snapshot is read from
 * the exporter, pushed to the applier on load, and cleared by deleting all configurations through
 * the configurer. A DataChanged flag is set when the exporter raises SettingsChanged and cleared
 * by ResetDataChanged, so callers can see changes made since the last reset.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.IO;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace LiveAudioServer
{
    /// <summary>
    ///     OfflineDanteDevices data handling for Live
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineDanteDevicesSnapshotter : ISnapshotable<OfflineDeviceSettingsCollection>
    {
        private readonly OfflineDeviceSettingsExporter settingsExporter;
        private readonly IConfiguresOfflineDevices offlineDevicesConfigurer;
        private readonly IAppliesOfflineDevicesSettings settingsApplier;

        [ImportingConstructor]
        private OfflineDanteDevicesSnapshotter(OfflineDeviceSettingsExporter exporter, IConfiguresOfflineDevices configurer, IAppliesOfflineDevicesSettings applier)
        {
            settingsExporter = exporter;
            offlineDevicesConfigurer = configurer;
            settingsApplier = applier;
            // The flag starts false, so a settings change is flagged only if it happens after
            // construction.
            settingsExporter.SettingsChanged += OnSettingsChanged;
        }
        private static readonly TraceSource Trace = new SeverityTraceSource("LiveAudioServer.IO.OfflineDanteDevicesSnapshotter", SourceLevels.Information);

        #region ISnapshotable

        public bool DataChanged
        {
            get => dataChanged;
            private set => dataChanged = value;
        }
        private bool dataChanged;

        void IHasMutableData.ResetDataChanged()
        {
            // Skipping when already clear avoids logging a redundant trace event.
            if (!DataChanged)
                return;

            Trace.TraceEvent(TraceEventType.Verbose, 0, "Clearing DataChanged flag.");
            DataChanged = false;
        }

        public void ClearSnapshotableData()
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Deleting all offline-configured Dante devices.");
            offlineDevicesConfigurer.DeleteAllConfigurations();
        }

        /// <summary>
        /// Returns the exporter's Settings on each read.
        /// </summary>
        public OfflineDeviceSettingsCollection CurrentSnapshot => settingsExporter.Settings;

        public bool LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
        {
            // An empty snapshot reports success without touching any devices. Existing offline
            // devices are removed only by ClearSnapshotableData. A null snapshot makes Any throw.
            if (!snapshot.Any())
                return true;

            Trace.TraceEvent(TraceEventType.Information, 0, "Applying settings to offline-configured Dante devices.");
            settingsApplier.ApplySettings(snapshot);
            // Success is reported without checking any outcome from the applier.
            return true;
        }

        #endregion

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            // This handler only ever sets the flag, so repeated changes are traced once until the
            // next reset.
            if (DataChanged)
                return;

            Trace.TraceEvent(TraceEventType.Verbose, 0, "Setting DataChanged flag.");
            DataChanged = true;
        }
    }
}
