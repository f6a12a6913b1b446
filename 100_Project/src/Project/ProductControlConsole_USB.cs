/*
 * Watches disk add and remove events from the file system's disk manager and posts a status bar
 * message for each. It also tracks whether the disk holding the current show's project path is
 * gone. Removing that disk sets a flag, logs a trace event and posts a warning once. A later add
 * clears the flag only if the project path starts with the added drive and the project file
 * exists, so the next removal warns again.
 */
using System;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.Severity;
using System.Diagnostics;

namespace Project
{
	class UsbDiskMonitor
	{
		/// <summary>
		/// Set when the show's disk is removed, so repeated removals post only one warning until
		/// the show file is seen again.
		/// </summary>
		bool showDiskRemoved;
		/// <summary>
		/// Constructor to start the disk monitor.
		/// </summary>
		public UsbDiskMonitor()
		{
			// Events start arriving as soon as the monitor is constructed, and both handlers run
			// on a non-UI thread.
			FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
			FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
		}

		// ---------------------------------------------------------------------
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);
		/// <summary>
		/// Warning - This code is called on a non-UI thread.
		/// </summary>
		/// <param name="drive"></param>
		private void OnDiskAdded(string drive)
		{
			string driveUserName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);

			string message = "Disk " + driveUserName + " has been added";
			
			
			// check if removable disk contains the current show
			if (showDiskRemoved 
				&& Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive)
				&& System.IO.File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
			{
				// The file-exists check means another disk inserted at the same drive does not
				// re-arm the warning.
				showDiskRemoved = false;
			}
			StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Medium));
		}
		
		// ---------------------------------------------------------------------

		/// <summary>
		/// Warning - This code is called on a non-UI thread.
		/// </summary>
		/// <param name="drive"></param>
		private void OnDiskRemoved(string drive)
		{
			string driveUserName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);

			StatusBar.SendMessage(new MsgEventArgs("Disk " + driveUserName + " has been removed", MsgAssignerArgs.StatusMessageDuration.Medium));

			// The drive is matched as a plain prefix: drive "E:\" matches project path
			// "E:\shows\a.show".
			if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && !showDiskRemoved)
			{
				showDiskRemoved = true;
				traceSource.TraceEvent(TraceEventType.Information, (int)UsbDiskMonTraceId.ShowDiskRemoved, "UsbDiskMon: The disk containing the current show has been removed.");
				StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.", MsgAssignerArgs.StatusMessageDuration.Medium));
			}

		}
		
		// ---------------------------------------------------------------------
	}
	enum UsbDiskMonTraceId
	{
		ShowDiskRemoved,
		ShowDiskRestored

	}
}
