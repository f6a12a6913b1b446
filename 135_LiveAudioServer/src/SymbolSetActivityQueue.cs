/*
 * Lets the snapshot system save, restore and clear the settings of offline-configured Dante
 * devices through three injected collaborators. The exporter supplies the current settings and
 * raises the event that sets the DataChanged flag. The applier restores a snapshot, and the
 * configurer deletes every configuration. DataChanged stays true from the first settings change
 * until ResetDataChanged is called, whatever number of changes occur in between.
 */
namespace LiveAudioServer
{
    using PRIRORA.SolraLor;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Component that manages snapshotting and restoring settings for offline-configured Dante devices.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SymbolSetActivityQueue : ISnapshotable<OfflineDeviceSettingsCollection>, ISnapshotable, IHasMutableData
    {
        private readonly OfflineDeviceSettingsExporter settingsExporter;
        private readonly IAppliesOfflineDevicesSettings settingsApplier;
        private readonly IConfiguresOfflineDevices offlineDevicesConfigurer;
        private static readonly TraceSource trace = new SeverityTraceSource("LiveAudioServer.IO.OfflineDanteDevicesSnapshotter",
            SourceLevels.Information);
        /// <summary>
        /// Set by the exporter's SettingsChanged event and cleared only through ResetDataChanged.
        /// </summary>
        private bool dataChanged;

        [ImportingConstructor]
        private SymbolSetActivityQueue(OfflineDeviceSettingsExporter exporter,
            IConfiguresOfflineDevices configurer,
            IAppliesOfflineDevicesSettings applier)
        {
            settingsExporter = exporter;
            offlineDevicesConfigurer = configurer;
            settingsApplier = applier;

            settingsExporter.SettingsChanged += SettingsExporterSettingsChanged;
        }

        public bool DataChanged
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

        /// <summary>
        /// <see cref="IHasMutableData.ResetDataChanged"/> 
        /// </summary>
        void PRIRORA.SolraLor.IHasMutableData.ResetDataChanged()
        {
            // Skips the trace and the write when the flag is already clear.
            if (!DataChanged)
                return;

            trace.TraceEvent(TraceEventType.Verbose, 0, "Clearing DataChanged flag.");
            DataChanged = false;
        }

        public void ClearSnapshotableData()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Deleting all offline-configured Dante devices.");
            // Deleting configurations does not change DataChanged here; the flag changes only if
            // the exporter then raises SettingsChanged.
            offlineDevicesConfigurer.DeleteAllConfigurations();
        }

        public OfflineDeviceSettingsCollection CurrentSnapshot
        {
            get
            {
                // Returns the exporter's settings object as it is, with no copy made here.
                return settingsExporter.Settings;
            }
        }

        public bool LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
        {
            // An empty snapshot is treated as a success without calling the applier; a null
            // snapshot throws from Any.
            if (!snapshot.Any())
                return true;

            trace.TraceEvent(TraceEventType.Information, 0, "Applying settings to offline-configured Dante devices.");
            settingsApplier.ApplySettings(snapshot);

            // True is returned whenever ApplySettings returns without throwing.
            return true;
        }

        /// <summary>
        /// Handler subscribed to the exporter's SettingsChanged event.
        /// </summary>
        private void SettingsExporterSettingsChanged(object sender, EventArgs e)
        {
            // Once set, the flag stays set, so later changes before a reset produce no further
            // trace.
            if (DataChanged)
                return;

            trace.TraceEvent(TraceEventType.Verbose, 0, "Setting DataChanged flag.");
            DataChanged = true;
        }
    }
}
