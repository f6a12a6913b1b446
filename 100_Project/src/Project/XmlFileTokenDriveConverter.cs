/*
 * Watches disk add and remove events and reports each one on the status bar. A flag records that
 * the drive holding the current project path was removed. The flag clears when a disk on that path
 * is added again and the project file exists.
 */
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.Severity;

namespace Project
{
	class XmlFileTokenDriveConverter
	{
		/// <summary>
		/// Set when the project's drive is removed; it keeps the removal warning from repeating
		/// until the drive returns.
		/// </summary>
		private bool diskRemoved = false;

		public XmlFileTokenDriveConverter()
		{
			FileSystemFuncs.DiskMgr.DiskAddHandler += CheckDisk;
			FileSystemFuncs.DiskMgr.DiskRemHandler += DiskRemoved;
		}

		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);

		private void CheckDisk(string driveLetter)
		{
			var name = FileSystemFuncs.DiskMgr.GetDriveUserName(driveLetter);
			var message = "Disk " + name + " has been added";
			// The flag clears only if the project path starts with this drive letter and the file
			// is present again.
			if (diskRemoved && Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(driveLetter) && File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
			{
				diskRemoved = false;
			}
			StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long));
		}

		private void DiskRemoved(string driveLetter)
		{
			var name = FileSystemFuncs.DiskMgr.GetDriveUserName(driveLetter);
			StatusBar.SendMessage(new MsgEventArgs("Disk " + name + " has been removed", MsgAssignerArgs.StatusMessageDuration.Long));
			// The prefix test is a plain string match of the project path against the drive
			// letter.
			if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(driveLetter) && !diskRemoved)
			{
				diskRemoved = true;
				TraceSource.TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
				StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.", MsgAssignerArgs.StatusMessageDuration.Long));
			}
		}
	}
}
