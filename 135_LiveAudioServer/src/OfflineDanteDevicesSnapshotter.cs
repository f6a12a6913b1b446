/*
 * Shared MEF snapshot participant for Dante devices configured offline. The current snapshot is
 * the exporter's settings, loading applies a non-empty collection through the applier, and
 * clearing deletes all offline configurations. The exporter's SettingsChanged event sets
 * DataChanged and ResetDataChanged clears it, so the flag marks settings changes since the last
 * reset.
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
	/// Manages importing and exporting Dante devices configured offline to snapshots.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class OfflineDanteDevicesSnapshotter : ISnapshotable<OfflineDeviceSettingsCollection>, ISnapshotable, IHasMutableData
	{
		private readonly OfflineDeviceSettingsExporter settingsExporter;
		private readonly IConfiguresOfflineDevices offlineDevicesConfigurator;
		private readonly IAppliesOfflineDevicesSettings offlineDevicesSettingsApplier;

		[ImportingConstructor]
		private OfflineDanteDevicesSnapshotter(OfflineDeviceSettingsExporter settingsExporter, IConfiguresOfflineDevices offlineDevicesConfigurator, IAppliesOfflineDevicesSettings offlineDevicesSettingsApplier)
		{
			this.settingsExporter = settingsExporter;
			this.offlineDevicesConfigurator = offlineDevicesConfigurator;
			this.offlineDevicesSettingsApplier = offlineDevicesSettingsApplier;
			this.settingsExporter.SettingsChanged += OnSettingsChanged;
		}

		private static readonly TraceSource traceSource = new SeverityTraceSource("LiveAudioServer.IO.OfflineDanteDevicesSnapshotter", SourceLevels.Information);

		private bool dataChanged;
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
		/// Traces only when the flag actually goes from true to false.
		/// </summary>
		void IHasMutableData.ResetDataChanged()
		{
			if (!DataChanged)
				return;

			traceSource.TraceEvent(TraceEventType.Verbose, 0, "Clearing DataChanged flag.");
			DataChanged = false;
		}

		public void ClearSnapshotableData()
		{
			traceSource.TraceEvent(TraceEventType.Information, 0, "Deleting all offline-configured Dante devices.");
			offlineDevicesConfigurator.DeleteAllConfigurations();
		}

		public OfflineDeviceSettingsCollection CurrentSnapshot
		{
			get 
			{ 
				return settingsExporter.Settings; 
			}
		}

		/// <summary>
		/// An empty snapshot returns true without applying anything, so it does not remove existing
		/// devices; ClearSnapshotableData does that. The snapshot must not be null.
		/// </summary>
		public bool LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
		{
			if (snapshot.Any() == false)
				return true;

			traceSource.TraceEvent(TraceEventType.Information, 0, "Applying settings to offline-configured Dante devices.");
			offlineDevicesSettingsApplier.ApplySettings(snapshot);
			// Returns true on every path.
			return true;
		}

		private void OnSettingsChanged(object sender, EventArgs e)
		{
			// An already set flag returns early, so repeated settings changes trace only once
			// until the next reset.
			if (DataChanged)
				return;

			traceSource.TraceEvent(TraceEventType.Verbose, 0, "Setting DataChanged flag.");
			DataChanged = true;
		}
	}
}
