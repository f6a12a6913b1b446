/*
 * Adapts the offline Dante device settings to the snapshot mechanism. CurrentSnapshot reads the
 * exporter's settings, LoadSnapshot hands a non-empty collection to the applier, and
 * ClearSnapshotableData deletes every offline configuration. A dirty flag is set whenever the
 * exporter raises SettingsChanged and is cleared through IHasMutableData.ResetDataChanged. Both
 * flag paths return early when nothing would change, so the verbose trace lines mark only real
 * transitions.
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
	internal sealed class ConfigSerializerDatabaseEditor : ISnapshotable<OfflineDeviceSettingsCollection>, IHasMutableData
	{
		private readonly OfflineDeviceSettingsExporter
			_exporter;

		private readonly IConfiguresOfflineDevices
			_offlineConfigurer;

		private readonly IAppliesOfflineDevicesSettings
			_settingsApplier;

		[ImportingConstructor]
		private ConfigSerializerDatabaseEditor (
			OfflineDeviceSettingsExporter        exporter,
			IConfiguresOfflineDevices            configurer,
			IAppliesOfflineDevicesSettings       applier)
		{
			_exporter = exporter;
			_offlineConfigurer = configurer;
			_settingsApplier = applier;
			_exporter.SettingsChanged += SetDataIsChangedFlag;
		}

		/// <summary>
		/// The trace source name is a fixed string, so its output is configured under that name
		/// rather than under this class's name.
		/// </summary>
		private static readonly TraceSource
			_traceSource = new SeverityTraceSource ("LiveAudioServer.IO.OfflineDanteDevicesSnapshotter",
			                                        SourceLevels.Information);

		private bool
			_dataChanged;

		public bool DataChanged
		{
			get { return _dataChanged; }
			private set { _dataChanged = value; }
		}

		void IHasMutableData.ResetDataChanged ()
		{
			if (!DataChanged)
				return;

			_traceSource.TraceEvent (TraceEventType.Verbose,
			                         TraceId.Nothing,
			                         "Clearing DataChanged flag.");
			DataChanged = false;
		}

		public void ClearSnapshotableData ()
		{
			_traceSource.TraceEvent (TraceEventType.Information,
			                         TraceId.Nothing,
			                         "Deleting all offline-configured Dante devices.");
			_offlineConfigurer.DeleteAllConfigurations ();
		}

		public OfflineDeviceSettingsCollection CurrentSnapshot
		{ get { return _exporter.Settings; } }

		public bool LoadSnapshot (OfflineDeviceSettingsCollection snapshot)
		{
			// An empty snapshot counts as loaded without touching the applier. A null snapshot
			// makes Any throw ArgumentNullException.
			if (!snapshot.Any ())
				return true;

			_traceSource.TraceEvent (TraceEventType.Information,
			                         TraceId.Nothing,
			                         "Applying settings to offline-configured Dante devices.");
			_settingsApplier.ApplySettings (snapshot);
			// Success is always reported once the applier returns, so failures surface only as
			// exceptions from ApplySettings.
			return true;
		}

		private void SetDataIsChangedFlag (object sender, EventArgs e)
		{
			if (DataChanged)
				return;

			_traceSource.TraceEvent (TraceEventType.Verbose,
			                         TraceId.Nothing,
			                         "Setting DataChanged flag.");
			DataChanged = true;
		}
	}
}
