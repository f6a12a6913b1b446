/*
 * Two shared MEF parts handle live-server I/O state. LiveServerBootstrapComponent subscribes to
 * the local MADI controller's sample-rate and snapshot-cleared events and passes each one to a
 * base-class method, ChangeSampleRate or Clean. OfflineDanteDevicesSnapshotter puts offline Dante
 * device settings behind the snapshot interfaces. Reads go to the settings exporter, loads go to
 * the settings applicator, and clears go to the device configurator. A DataChanged flag is raised
 * by the exporter's SettingsChanged event and lowered only through ResetDataChanged.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Madi.GenericControl;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib.Composition;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace LiveAudioServer
{
    /// <summary>
    /// With the Shared creation policy, MEF gives every importer in a container the same instance,
    /// so the constructor's event subscriptions happen once per container.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LiveServerBootstrapComponent : BulkIOControlBootstrapComponent, IServerBootstrapComponent
    {
        #region Constructors

        /// <summary>
        /// The constructor is private, so only MEF builds this part. The imported controller goes
        /// to the base constructor and also supplies the two events subscribed below.
        /// </summary>
        [ImportingConstructor]
        private LiveServerBootstrapComponent([Import] GlobalMadiBufferCardsController localMadi)
            : base(localMadi)
        {
            localMadi.SampleRateChanged += LocalMadiOnSampleRateChanged;
            localMadi.ClearedSnapshotData += LocalMadiOnClearedSnapshotData;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only the new rate from the event args is passed on; the sender is ignored.
        /// </summary>
        private void LocalMadiOnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            ChangeSampleRate(e.SampleRate);
        }

        /// <summary>
        /// When the MADI controller clears its snapshot data, this runs the base Clean in step with
        /// it.
        /// </summary>
        private void LocalMadiOnClearedSnapshotData(object sender, EventArgs eventArgs)
        {
            Clean();
        }

        #endregion
    }

    /// <summary>
    /// An Export with no contract type exports under this concrete class, which lets
    /// LiveProjectItem import it by class. Because the part is Shared, every importer reads and
    /// resets the same DataChanged flag.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineDanteDevicesSnapshotter : ISnapshotable<OfflineDeviceSettingsCollection>, ISnapshotable, IHasMutableData
    {
        #region Constructors

        [ImportingConstructor]
        private OfflineDanteDevicesSnapshotter(OfflineDeviceSettingsExporter deviceSettingsExporter,
                                               IConfiguresOfflineDevices offlineDeviceConfigurator,
                                               IAppliesOfflineDevicesSettings offlineDevicesSettingsApplicator)
        {
            _deviceSettingsExporter = deviceSettingsExporter;
            _offlineDeviceConfigurator = offlineDeviceConfigurator;
            _offlineDevicesSettingsApplicator = offlineDevicesSettingsApplicator;

            // Subscribing in the constructor means any exporter change after composition marks the
            // data as changed.
            _deviceSettingsExporter.SettingsChanged += DeviceSettingsExporterOnSettingsChanged;
        }
        #endregion

        #region Private Fields

        private readonly OfflineDeviceSettingsExporter _deviceSettingsExporter;
        private readonly IConfiguresOfflineDevices _offlineDeviceConfigurator;
        private readonly IAppliesOfflineDevicesSettings _offlineDevicesSettingsApplicator;

        private static readonly TraceSource Trace = new SeverityTraceSource("LiveAudioServer.IO.OfflineDanteDevicesSnapshotter", true);
        /// <summary>
        /// The flag is set to true only by SettingsChanged and set to false only by
        /// ResetDataChanged. Neither LoadSnapshot nor ClearSnapshotableData touches it directly.
        /// </summary>
        private bool _dataChanged;

        #endregion

        #region ISnapshotable

        public bool DataChanged
        {
            get { return _dataChanged; }
            private set { _dataChanged = value; }
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can be called only through an
        /// IHasMutableData reference. The early return avoids logging when the flag is already
        /// clear.
        /// </summary>
        void IHasMutableData.ResetDataChanged()
        {
            if (!DataChanged)
                return;

            Trace.TraceEvent(TraceEventType.Information, 0, "Clearing DataChanged flag.");

            DataChanged = false;
        }

        /// <summary>
        /// Deletion is handed to the configurator, and DataChanged is not changed here; it changes
        /// only if the exporter raises SettingsChanged as a result.
        /// </summary>
        public void ClearSnapshotableData()
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "ClearSnapshotableData: deleting all configurations.");

            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Deleting all offline-configured Dante devices.");
            _offlineDeviceConfigurator.DeleteAllConfigurations();
        }

        /// <summary>
        /// The exporter's Settings object is returned as is, with no copy made here.
        /// </summary>
        public OfflineDeviceSettingsCollection CurrentSnapshot
        {
            get { return _deviceSettingsExporter.Settings; }
        }

        /// <summary>
        /// An empty collection returns true without calling the applicator, so existing offline
        /// devices are left in place. The method returns true on every path, so failures reach
        /// callers only as exceptions from ApplySettings. A null snapshot makes Any throw
        /// ArgumentNullException.
        /// </summary>
        public bool LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
        {
            if (!snapshot.Any())
                return true;

            Trace.TraceEvent(TraceEventType.Information, 0, "Applying settings to devices.");

            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Applying settings to offline-configured Dante devices.");
            _offlineDevicesSettingsApplicator.ApplySettings(snapshot);

            return true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The guard means repeated SettingsChanged events log and set the flag only on the first
        /// change from false to true.
        /// </summary>
        private void DeviceSettingsExporterOnSettingsChanged(object sender, EventArgs e)
        {
            if (DataChanged)
                return;

            Trace.TraceEvent(TraceEventType.Information, 0, "Setting DataChanged flag.");

            DataChanged = true;
        }

        #endregion
    }
}
