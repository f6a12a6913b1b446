/*
 * Reports disk insertions and removals on the status bar, using disk manager events that it
 * subscribes to on construction. A flag records that the disk holding the current show was
 * removed. This way the extra warning is shown once per removal rather than on every event.
 */
using System.Diagnostics;
using System.IO;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;


namespace Project
{
	/// <summary>
	/// <see cref="DiskManager"/> facade.
	/// </summary>
	internal class TreeNodeTableActivityQueue
	{
		private static readonly SeverityTraceSource Source = new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);

		/// <summary>
		/// Set on the first removal of the show's disk. Cleared only when a disk is added whose
		/// drive prefixes the show path and the show file exists again.
		/// </summary>
		private bool _showDiskRemoved;

		/// <summary>
		/// Create a new <see cref="TreeNodeTableActivityQueue"/>.
		/// </summary>
		public TreeNodeTableActivityQueue()
		{
			FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
			FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
		}

		private void OnDiskAdded(string drive)
		{
			var label = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
			var message = "Disk " + label + " has been added";

			// The drive match is a plain string prefix test on the project path.
			if (_showDiskRemoved && Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) &&
				File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
			{
				_showDiskRemoved = false;
			}

			// The added message is sent whether or not the flag changed.
			StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Brief, default));
		}

		private void OnDiskRemoved(string drive)
		{
			string label = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
			StatusBar.SendMessage(new MsgEventArgs("Disk " + label + " has been removed", MsgAssignerArgs.StatusMessageDuration.Brief, default));

			// The warning appears only while the flag is clear, so repeated removal events for the
			// show's disk produce just the generic message.
			if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && (_showDiskRemoved == false))
			{
				_showDiskRemoved = true;
				Source.TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
				StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.", MsgAssignerArgs.StatusMessageDuration.Brief, default));
			}
		}
	}
}
