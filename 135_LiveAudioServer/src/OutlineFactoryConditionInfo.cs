/*
 * Makes offline-configured network devices part of a snapshot. CurrentSnapshot exports their
 * settings, LoadSnapshot applies a saved collection through the applier, and ClearSnapshotableData
 * deletes the offline configurations. The exporter's SettingsChanged event sets DataChanged, and
 * ResetDataChanged clears it, so the snapshot owner can tell whether the settings changed since it
 * last cleared the flag.
 */
namespace LiveAudioServer
{
    using PRIRORA.Severity;
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using PRIRORA.SolraLor;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OutlineFactoryConditionInfo : ISnapshotable<OfflineDeviceSettingsCollection>
    {
        readonly OfflineDeviceSettingsExporter settingsExporter;
        readonly IConfiguresOfflineDevices devicesConfigurer;
        readonly IAppliesOfflineDevicesSettings settingsApplier;

        [ImportingConstructor]
        OutlineFactoryConditionInfo(OfflineDeviceSettingsExporter exporter,
            IConfiguresOfflineDevices configurer,
            IAppliesOfflineDevicesSettings applier)
        {
            this.settingsExporter = exporter;
            this.devicesConfigurer = configurer;
            this.settingsApplier = applier;

            this.settingsExporter.SettingsChanged +=
                this.OnSettingsChanged;
        }

        static readonly TraceSource trace = new SeverityTraceSource(
            "LiveAudioServer.IO.OfflineDanteDevicesSnapshotter",
            SourceLevels.Information);

        public bool DataChanged { get; private set; }

        void IHasMutableData.ResetDataChanged()
        {
            // Both flag updates return early when the flag already has the target value, so the
            // verbose trace is written only when the flag actually flips.
            if (!this.DataChanged)
                return;

            trace.TraceEvent(TraceEventType.Verbose, 0,
                "Clearing DataChanged flag.");
            this.DataChanged = false;
        }

        public void ClearSnapshotableData()
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                "Deleting all offline-configured Dante devices.");
            this.devicesConfigurer.DeleteAllConfigurations();
        }

        public OfflineDeviceSettingsCollection CurrentSnapshot
        {
            get
            {
                return this.settingsExporter.Settings;
            }
        }

        public bool LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
        {
            // An empty collection is reported as success without touching the devices, so loading
            // an empty snapshot leaves the current offline configurations in place rather than
            // deleting them; both paths return true.
            if (!snapshot.Any())
                return true;

            trace.TraceEvent(TraceEventType.Information, 0,
                "Applying settings to offline-configured Dante devices.");
            this.settingsApplier.ApplySettings(snapshot);

            return true;
        }

        void OnSettingsChanged(object sender, EventArgs e)
        {
            if (DataChanged)
                return;

            trace.TraceEvent(TraceEventType.Verbose, 0,
                "Setting DataChanged flag.");
            DataChanged = true;
        }
    }
}
