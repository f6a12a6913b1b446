/*
 * Collects health status for network adapters and power supplies and hands it to DataCache on
 * demand. The constructor registers one callback per SysHealthInfoType, and each callback computes
 * the current status when called. Adapter status comes from the latest connection-status list
 * received through an assigner control, matched against the adapter that each
 * NetworkAdapterDataSource currently has selected. PSU status is read straight from its
 * PsuDataSource. Dante adapters are always covered, while OCP, studio integration and the four
 * PSUs are covered only in the broadcast family.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.SystemHealth
{
	public class HealthDataSource : Singleton<HealthDataSource>
	{
		private static readonly SeverityTraceSource manager = new SeverityTraceSource("HealthDataSource", SourceLevels.Information);
		/// <summary>
		/// Latest list from ProcessStream; it is null until the first matching event arrives, and
		/// while null every adapter status is Unknown.
		/// </summary>
		private IReadOnlyList<AdapterConnectionStatusLedValueEventArgs> adaptersConnectionStatus;
		/// <summary>
		/// The OCP, studio integration and PSU sources stay null outside the broadcast family; only
		/// the callbacks registered in that same branch read them.
		/// </summary>
		private NetworkAdapterDataSource ocpPrimaryAdapterSelection;
		private NetworkAdapterDataSource ocpSecondaryAdapterSelection;
		private NetworkAdapterDataSource dantePrimaryAdapterSelection;
		private NetworkAdapterDataSource danteSecondaryAdapterSelection;
		private NetworkAdapterDataSource studioIntegrationAdapterSelection;
		private PsuDataSource mainDspMainPsu;
		private PsuDataSource mainDspBackupPsu;
		private PsuDataSource backupDspMainPsu;
		private PsuDataSource backupDspBackupPsu;

		public HealthDataSource()
		{
			manager.TraceEvent(TraceEventType.Verbose, "Creating HealthDataSource");
			EventAssignerControl adapterStatus = new EventAssignerControl("HealthDataSource.AdaptersConnectionStatusList",
				AssignerRegularity.PerConsole, 0, 0);
			// The handler is attached before the control is assigned by name, so it is already in
			// place for any value delivered once the assignment is made.
			adapterStatus.DisplayChanged += ProcessStream;
			Assigner.TheAssigner.AssignByName(adapterStatus, "AdaptersConnectionStatusList", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

			dantePrimaryAdapterSelection = new NetworkAdapterDataSource("DantePrimary AdapterSelection", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
			danteSecondaryAdapterSelection = new NetworkAdapterDataSource("DanteSecondary AdapterSelection", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

			DataCache.Instance.RegisterLocalDataSource(SysHealthInfoType.DanteNicPrimary, UpdateOptions);
			DataCache.Instance.RegisterLocalDataSource(SysHealthInfoType.DanteNicSecondary, SaveBitmap);

			if (Options.Options.IsBroadcastFamily)
			{
				ocpPrimaryAdapterSelection = new NetworkAdapterDataSource("OcpPrimary AdapterSelection", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
				ocpSecondaryAdapterSelection = new NetworkAdapterDataSource("OcpSecondary AdapterSelection", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
				studioIntegrationAdapterSelection = new NetworkAdapterDataSource("StudioIntegration AdapterSelection", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

				DataCache.Instance.RegisterLocalDataSource(SysHealthInfoType.OcpNicPrimary, HideDrive);
				DataCache.Instance.RegisterLocalDataSource(SysHealthInfoType.OcpNicSecondary, GenerateAddin);
				DataCache.Instance.RegisterLocalDataSource(SysHealthInfoType.StudioIntegrationNic, PrintDisk);

				mainDspMainPsu = new PsuDataSource("MainDspMainPsu", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
				mainDspBackupPsu = new PsuDataSource("MainDspBackupPsu", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
				backupDspMainPsu = new PsuDataSource("BackupDspMainPsu", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
				backupDspBackupPsu = new PsuDataSource("BackupDspBackupPsu", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

				DataCache.Instance.RegisterLocalDataSource(SysHealthInfoType.MainDspMainPsu, CloseBuilder);
				DataCache.Instance.RegisterLocalDataSource(SysHealthInfoType.MainDspBackupPsu, ConnectCommand);
				DataCache.Instance.RegisterLocalDataSource(SysHealthInfoType.BackupDspMainPsu, BuildAssistant);
				DataCache.Instance.RegisterLocalDataSource(SysHealthInfoType.BackupDspBackupPsu, JoinNetwork);
			}
		}

		private void ProcessStream(object sender, ValueEventArgs e)
		{
			// Other event types are ignored, and the previous list is kept.
			if (!(e is AdaptersConnectionStatusListValueEventArgs castEvent))
			{
				return;
			}

			// The reference is replaced as a whole, so each lookup sees one complete list rather
			// than a partly updated one.
			adaptersConnectionStatus = castEvent.AdaptersConnectionStatus;
			manager.TraceEvent(TraceEventType.Verbose, $"OnAdapterInfoHasChanged Set args to '{adaptersConnectionStatus}'");
		}

		/// <summary>
		/// Maps an adapter id to a status. It returns Unknown when no adapter is selected or no
		/// list has arrived, and Bad when the adapter is missing from the list or its LED is not
		/// On, including a null LED value. Otherwise it returns Good. SingleOrDefault throws
		/// InvalidOperationException if two entries share the id.
		/// </summary>
		private SysHealthStatusData BatchBuildMenuItem(string adapterId)
		{
			if (string.IsNullOrEmpty(adapterId) || this.adaptersConnectionStatus == null)
			{
				return SysHealthStatusData.Unknown;
			}

			AdapterConnectionStatusLedValueEventArgs status = this.adaptersConnectionStatus.SingleOrDefault(x => x.AdapterUniqueIdentifier == adapterId);
			if (status?.LedValue?.LedStatus != LedStatus.On)
			{
				return SysHealthStatusData.Bad;
			}

			return SysHealthStatusData.Good;
		}

		/// <summary>
		/// Each callback reads the selection's UniqueAdapterId when it is called, so a newly
		/// selected adapter is used on the next call without re-registering.
		/// </summary>
		private SysHealthDataType UpdateOptions() => BatchBuildMenuItem(this.dantePrimaryAdapterSelection.UniqueAdapterId);
		private SysHealthDataType SaveBitmap() => BatchBuildMenuItem(this.danteSecondaryAdapterSelection.UniqueAdapterId);
		private SysHealthDataType HideDrive() => BatchBuildMenuItem(this.ocpPrimaryAdapterSelection.UniqueAdapterId);
		private SysHealthDataType GenerateAddin() => BatchBuildMenuItem(this.ocpSecondaryAdapterSelection.UniqueAdapterId);
		private SysHealthDataType PrintDisk() => BatchBuildMenuItem(this.studioIntegrationAdapterSelection.UniqueAdapterId);
		/// <summary>
		/// PSU callbacks pass through whatever status the matching PsuDataSource holds at call
		/// time.
		/// </summary>
		private SysHealthDataType CloseBuilder() => this.mainDspMainPsu.SysHealthStatusData;
		private SysHealthDataType ConnectCommand() => this.mainDspBackupPsu.SysHealthStatusData;
		private SysHealthDataType BuildAssistant() => this.backupDspMainPsu.SysHealthStatusData;
		private SysHealthDataType JoinNetwork() => this.backupDspBackupPsu.SysHealthStatusData;
	}
}
