/*
 * Makes the offline Dante device settings part of snapshots. CurrentSnapshot reads the exporter's
 * settings, LoadSnapshot passes a non-empty collection to the settings applier, and
 * ClearSnapshotableData deletes every offline configuration through the configurer. A DataChanged
 * flag is set by the exporter's SettingsChanged event and cleared by ResetDataChanged, so the
 * snapshot owner can tell whether anything changed since its last reset.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace LiveAudioServer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CommandServiceEditorSerializer : ISnapshotable<OfflineDeviceSettingsCollection>
    {
        private readonly OfflineDeviceSettingsExporter mSettingsExporter;
        private readonly IConfiguresOfflineDevices mDeviceConfigurer;
        private readonly IAppliesOfflineDevicesSettings mSettingsApplier;
        private bool mDataChanged;

        [ImportingConstructor]
        private CommandServiceEditorSerializer(OfflineDeviceSettingsExporter settingsExporter, IConfiguresOfflineDevices deviceConfigurer, IAppliesOfflineDevicesSettings settingsApplier)
        {
            mSettingsExporter = settingsExporter;
            mDeviceConfigurer = deviceConfigurer;
            mSettingsApplier = settingsApplier;

            mSettingsExporter.SettingsChanged += OnSettingsChanged;
        }

        private static readonly TraceSource Tracer = new SeverityTraceSource("LiveAudioServer.IO.OfflineDanteDevicesSnapshotter");

        #region ISnapshotable implementation

        public bool DataChanged
        {
            get { return mDataChanged; }
            private set { mDataChanged = value; }
        }

        void IHasMutableData.ResetDataChanged()
        {
            // Returning early keeps a trace entry from being written when there is nothing to
            // clear.
            if (!DataChanged)
                return;
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Clearing DataChanged flag.");
            DataChanged = false;
        }

        public void ClearSnapshotableData()
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "Deleting all offline-configured Dante devices.");
            mDeviceConfigurer.DeleteAllConfigurations();
        }

        public OfflineDeviceSettingsCollection CurrentSnapshot
        {
            get { return mSettingsExporter.Settings; }
        }

        public bool LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
        {
            // An empty snapshot leaves the current offline devices untouched and still counts as
            // success; both paths return true.
            if (!snapshot.Any())
                return true;

            Tracer.TraceEvent(TraceEventType.Information, 0, "Applying settings to offline-configured Dante devices.");
            mSettingsApplier.ApplySettings(snapshot);

            return true;
        }

        #endregion

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            // Only the first change after a reset is traced, because later changes find the flag
            // already set.
            if (DataChanged)
                return;
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Setting DataChanged flag.");
            DataChanged = true;
        }
    }
}
