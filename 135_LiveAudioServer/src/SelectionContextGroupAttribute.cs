/*
 * One shared instance makes offline device settings snapshotable. CurrentSnapshot reads the
 * exporter's settings live, LoadSnapshot applies a snapshot through the applier, and
 * ClearSnapshotableData deletes all configurations through the configurer. DataChanged is set by
 * the exporter's SettingsChanged event and cleared only by ResetDataChanged.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace LiveAudioServer
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SelectionContextGroupAttribute : ISnapshotable<OfflineDeviceSettingsCollection>
	{
		private readonly OfflineDeviceSettingsExporter m_Exporter;
		private readonly IConfiguresOfflineDevices m_Configurer;
		private readonly IAppliesOfflineDevicesSettings m_Applier;
		private bool m_DataChanged;

		[ImportingConstructor]
		private SelectionContextGroupAttribute(OfflineDeviceSettingsExporter exporter, IConfiguresOfflineDevices configurer, IAppliesOfflineDevicesSettings applier)
		{
			m_Exporter = exporter;
			m_Configurer = configurer;
			m_Applier = applier;
			m_Exporter.SettingsChanged += HandleSettingsChanged;
		}

		private static readonly TraceSource sm_Log = new SeverityTraceSource("LiveAudioServer.IO.OfflineDanteDevicesSnapshotter", SourceLevels.Information);

		public bool DataChanged
		{
			get { return m_DataChanged; }
			private set { m_DataChanged = value; }
		}

		void IHasMutableData.ResetDataChanged()
		{
			// The guard limits logging to real transitions, so clearing a flag that is already
			// clear does nothing.
			if (!DataChanged)
			{
				return;
			}

			sm_Log.TraceEvent(TraceEventType.Verbose, 0, "Clearing DataChanged flag.");
			DataChanged = false;
		}

		public void ClearSnapshotableData()
		{
			sm_Log.TraceEvent(TraceEventType.Information, 0, "Deleting all offline-configured Dante devices.");
			m_Configurer.DeleteAllConfigurations();
		}

		public OfflineDeviceSettingsCollection CurrentSnapshot
		{
			get { return m_Exporter.Settings; }
		}

		/// <summary>
		/// Both paths return true, so callers cannot tell an empty snapshot from an applied one.
		/// Nothing is cleared before the settings are applied.
		/// </summary>
		public bool LoadSnapshot(OfflineDeviceSettingsCollection snapshot)
		{
			// don't bother with any of this if there aren't any devices in the snapshot.
			if (!snapshot.Any())
			{
				return true;
			}

			sm_Log.TraceEvent(TraceEventType.Information, 0, "Applying settings to offline-configured Dante devices.");
			m_Applier.ApplySettings(snapshot);
			return true;
		}

		private void HandleSettingsChanged(object _, EventArgs __)
		{
			// SettingsChanged events that arrive while the flag is already set are ignored, so
			// only the first change after a reset is logged.
			if (DataChanged)
			{
				return;
			}

			sm_Log.TraceEvent(TraceEventType.Verbose, 0, "Setting DataChanged flag.");
			DataChanged = true;
		}
	}
}
