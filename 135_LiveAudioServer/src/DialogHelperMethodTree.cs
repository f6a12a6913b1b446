/*
 * Connects the offline Dante device settings to the saved-configuration snapshot system.
 * CurrentSnapshot reads the exporter's settings, LoadSnapshot passes a snapshot to the settings
 * applier, and ClearSnapshotableData deletes every offline configuration. A DataChanged flag is
 * set by the exporter's SettingsChanged event and cleared through ResetDataChanged, which tells
 * the saving subsystem when a new snapshot is due.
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
    /// <summary>
    /// Controls the storage and loading of offline devices.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DialogHelperMethodTree : ISnapshotable<OfflineDeviceSettingsCollection>
    {
        private readonly OfflineDeviceSettingsExporter _settingsExporter;
        private readonly IConfiguresOfflineDevices _deviceConfigurer;
        private readonly IAppliesOfflineDevicesSettings _settingsApplier;

        /// <summary>
        /// Constructor.
        /// </summary>
        [ImportingConstructor]
        private DialogHelperMethodTree(OfflineDeviceSettingsExporter settingsExporter,
                                                    IConfiguresOfflineDevices deviceConfigurer,
                                                    IAppliesOfflineDevicesSettings settingsApplier)
        {
            _settingsExporter = settingsExporter;
            _deviceConfigurer = deviceConfigurer;
            _settingsApplier = settingsApplier;

            // The exporter's change event is the only thing that sets DataChanged.
            _settingsExporter.SettingsChanged += OnSettingsChanged;
        }

        private static readonly TraceSource Trace = new SeverityTraceSource(
            "LiveAudioServer.IO.OfflineDanteDevicesSnapshotter", SourceLevels.Information);

        #region ISnapshotable<OfflineDeviceSettingsCollection> Members

        /// <summary>
        /// Indicates whether the saved configuration subsystem should be asked to make a new
        /// configuration snapshot.
        /// </summary>
        public bool DataChanged { get; private set; }

        void IHasMutableData.ResetDataChanged()
        {
            // The guard only skips a redundant trace and assignment when the flag is already
            // clear.
            if (!DataChanged) return;
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Clearing DataChanged flag.");
            DataChanged = false;
        }

        /// <summary>
        /// Empties this snapshotable.  Used prior to loading a show.
        /// </summary>
        public void ClearSnapshotableData()
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                                  "Deleting all offline-configured Dante devices.");
            // Deleting configurations does not touch DataChanged, so any flag change comes from
            // the exporter's event.
            _deviceConfigurer.DeleteAllConfigurations();
        }

        /// <summary>
        /// Provides access to the current snapshot.
        /// </summary>
        public OfflineDeviceSettingsCollection CurrentSnapshot
        {
            // Read from the exporter on each access, with no cached copy held here.
            get { return _settingsExporter.Settings; }
        }

        /// <summary>
        /// Populates the snapshotable from the data in the provided <paramref name="snapshot"/>.
        /// </summary>
        public bool LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
        {
            // An empty snapshot applies nothing and still reports success, so after a clear it
            // leaves no offline devices configured.
            if (!snapshot.Any()) return true;

            Trace.TraceEvent(TraceEventType.Information, 0,
                                    "Applying settings to offline-configured Dante devices.");
            _settingsApplier.ApplySettings(snapshot);
            // Every path returns true.
            return true;
        }

        #endregion

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            // Once set, the flag stays set through further changes until ResetDataChanged clears
            // it.
            if (DataChanged) return;
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Setting DataChanged flag.");
            DataChanged = true;
        }
    }
}
