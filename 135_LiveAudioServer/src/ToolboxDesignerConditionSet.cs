/*
 * Lets the snapshot system save, clear and restore offline-configured Dante device settings as a
 * shared MEF part. CurrentSnapshot reads the exporter's settings, and LoadSnapshot hands a
 * non-empty collection to the settings applier. ClearSnapshotableData deletes every offline
 * configuration through the configurer. The exporter's SettingsChanged sets DataChanged, which
 * stays set until ResetDataChanged clears it, so several changes between resets count as one.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

using PRIRORA.Severity;
#pragma warning disable 1591

#pragma warning disable 169

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ToolboxDesignerConditionSet : ISnapshotable<OfflineDeviceSettingsCollection>, ISnapshotable, IHasMutableData
    {
        private readonly OfflineDeviceSettingsExporter _exporter;
        private readonly IConfiguresOfflineDevices _configurer;
        private readonly IAppliesOfflineDevicesSettings _settingsApplier;
        private bool _dataChanged;

        [ImportingConstructor]
        private ToolboxDesignerConditionSet(OfflineDeviceSettingsExporter exporter, IConfiguresOfflineDevices configurer, IAppliesOfflineDevicesSettings settingsApplier)
        {
            _exporter = exporter;
            _configurer = configurer;
            _settingsApplier = settingsApplier;

            _exporter.SettingsChanged += OnSettingsChanged;
        }

        private static readonly TraceSource Tracer = new SeverityTraceSource("LiveAudioServer.IO.OfflineDanteDevicesSnapshotter", SourceLevels.Information);

        public bool DataChanged
        {
            get { return _dataChanged; }
            private set { _dataChanged = value; }
        }

        void IHasMutableData.ResetDataChanged()
        {
            // Clearing an already clear flag returns early, so the trace appears only on a real
            // reset.
            if(!DataChanged)
                return;

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Clearing DataChanged flag.");
            DataChanged = false;
        }

        public void ClearSnapshotableData()
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "Deleting all offline-configured Dante devices.");

            // Remove everything that has been configured offline.
            _configurer.DeleteAllConfigurations();
        }

        public OfflineDeviceSettingsCollection CurrentSnapshot
        {
            get { return _exporter.Settings; }
        }

        /// <summary>
        /// An empty snapshot returns true without calling the applier, so existing offline
        /// configurations are left as they are rather than cleared.
        /// </summary>
        public bool LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
        {
            if(!snapshot.Any())
                return true;

            Tracer.TraceEvent(TraceEventType.Information, 0, "Applying settings to offline-configured Dante devices.");

            _settingsApplier.ApplySettings(snapshot);
            // Reports success once the applier returns; there is no other outcome here.
            return true;
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            // Only the first change after a reset is traced; later ones return here until
            // ResetDataChanged runs.
            if(DataChanged)
                return;

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Setting DataChanged flag.");
            DataChanged = true;
        }
    }
}
