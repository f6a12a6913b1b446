/*
 * Subscribes to disk add and remove events on construction and posts a status message for each
 * event. A flag records that the drive holding the current project path was removed. While the
 * flag is set, further removals of that drive post no warning. The flag is cleared only when a
 * disk is added whose drive prefixes the project path and the project file exists again.
 */
namespace Project
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using PRIRORA.NetworkTypes;
	using PRIRORA.ProjectLib;
	using PRIRORA.Severity;
	using PRIRORA.TalbeVik.Platform.FileSystem;
	using PRIRORA.StatusBarLib;
	using PRIRORA.UtilsLib;

	internal class UsbDiskMonitor
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);
		/// <summary>
		/// Set on the first removal of the project's drive. Cleared on re-add only if the project
		/// file is found.
		/// </summary>
		private bool showDiskRemoved;

		public UsbDiskMonitor() {
			FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
			FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
		}

		private void OnDiskAdded(string drive) {
			var driveName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);

			var message = "Disk " + driveName + " has been added";
			// StartsWith is a plain string prefix test of the drive against the project path.
			if (showDiskRemoved && Singleton<Project>.Instance.Server.State.ProjectPath.StartsWith(drive)
				&& File.Exists(Singleton<Project>.Instance.Server.State.ProjectPath)) {
				showDiskRemoved = false;
			}
			// The "added" message is posted whether or not the flag was cleared.
			StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long, new Guid()));
		}

		private void OnDiskRemoved(string drive) {
			var driveName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
			StatusBar.SendMessage(new MsgEventArgs("Disk " + driveName + " has been removed", MsgAssignerArgs.StatusMessageDuration.Long, new Guid()));

			// The flag check lets the warning and trace fire once until the project disk returns.
			if (Singleton<Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && !showDiskRemoved) {
				showDiskRemoved = true;
				((TraceSource)UsbDiskMonitor.trace).TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
				StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.", MsgAssignerArgs.StatusMessageDuration.Long, new Guid()));
			}
		}
	}
}
