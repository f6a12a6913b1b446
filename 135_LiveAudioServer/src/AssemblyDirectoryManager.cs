/*
 * Bridges offline Dante device settings into a snapshot mechanism. The current snapshot is read
 * from the settings exporter, loading a snapshot hands it to the settings applier, and clearing
 * deletes every offline device configuration. A dirty flag is raised whenever the exporter reports
 * a settings change and stays raised until ResetDataChanged clears it, so the owner can tell
 * whether anything changed since its last reset.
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
    /// This decoupling class manages snapshot importing/exporting of device settings.
    /// While redundant in essence, this is a very simple solution necessary to avoid assembly
    /// loading dependency issues.
    /// </summary>
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export]
    sealed class AssemblyDirectoryManager : ISnapshotable<OfflineDeviceSettingsCollection>, IHasMutableData
        {
        private static readonly TraceSource TheTrace = new SeverityTraceSource ("LiveAudioServer.IO.OfflineDanteDevicesSnapshotter", SourceLevels.Information);

        private readonly OfflineDeviceSettingsExporter settingsSnooper;

        private readonly IConfiguresOfflineDevices offlineDevicesConfig;

        private readonly IAppliesOfflineDevicesSettings settingsApplier;

        [ImportingConstructor]
        private AssemblyDirectoryManager (OfflineDeviceSettingsExporter settingsSnooper, IConfiguresOfflineDevices offlineDevicesConfig, IAppliesOfflineDevicesSettings settingsApplier)
            {
            this.settingsSnooper = settingsSnooper;
            this.offlineDevicesConfig = offlineDevicesConfig;
            this.settingsApplier = settingsApplier;
            // Subscribing in the constructor means every settings change reported from
            // construction onward marks the data as changed.
            this.settingsSnooper.SettingsChanged += this.HandleSettingsChanged;
            }

        public bool DataChanged { get; private set; }

        void IHasMutableData.ResetDataChanged()
            {
            // Returning early when the flag is already clear keeps the verbose trace to real
            // transitions.
            if (!this.DataChanged)
                {
                return;
                }

            TheTrace.TraceEvent (TraceEventType.Verbose, 0, "Clearing DataChanged flag.");
            this.DataChanged = false;
            }

        public void ClearSnapshotableData()
            {
            TheTrace.TraceEvent (TraceEventType.Information, 0, "Deleting all offline-configured Dante devices.");
            this.offlineDevicesConfig.DeleteAllConfigurations();
            }

        public OfflineDeviceSettingsCollection CurrentSnapshot => this.settingsSnooper.Settings;

        public bool LoadSnapshot (OfflineDeviceSettingsCollection snapshot)
            {
            // An empty collection is accepted without calling the applier, and a null snapshot
            // would make Any throw ArgumentNullException. Both the empty and the applied paths
            // report success.
            if (!snapshot.Any())
                {
                return true;
                }

            TheTrace.TraceEvent (TraceEventType.Information, 0, "Applying settings to offline-configured Dante devices.");
            this.settingsApplier.ApplySettings (snapshot);
            return true;
            }

        private void HandleSettingsChanged (object sender, EventArgs e)
            {
            // Only a false-to-true transition is traced; repeated change notifications leave the
            // flag set and do nothing else.
            if (this.DataChanged)
                {
                return;
                }

            TheTrace.TraceEvent (TraceEventType.Verbose, 0, "Setting DataChanged flag.");
            this.DataChanged = true;
            }
        }
    }
