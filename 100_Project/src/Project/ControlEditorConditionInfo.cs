/*
 * Watches disk add and remove events and posts a short status-bar message for each one. When a
 * removed drive holds the current project path, it also logs and posts a warning once, and a bool
 * remembers that warning until the same drive returns with the project file present. The
 * subscription happens in the constructor, so an instance reacts to disk changes as soon as it is
 * built.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    class ControlEditorConditionInfo
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);
		#region fields
	    /// <summary>
	    /// True after the project's disk was reported removed; it blocks repeat warnings and only
	    /// OnDiskAdded clears it.
	    /// </summary>
	    bool showDiskRemoved;
		#endregion
		
		#region constructors
		public ControlEditorConditionInfo()
		{
            var ddm = FileSystemFuncs.DiskMgr;
            ddm.DiskAddHandler += OnDiskAdded;
            ddm.DiskRemHandler += OnDiskRemoved;
		}
		#endregion

        #region methods
        void OnDiskAdded(string drive)
        {
            string driveName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string text = "Disk " + driveName + " has been added";
            // Clearing needs all three: a pending warning, the project path starting with the
            // added drive (a plain string prefix test) and the project file existing again, so
            // inserting some other disk leaves the flag set.
            if (showDiskRemoved && Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
            {
                showDiskRemoved = false;
            }
            StatusBar.SendMessage(new MsgEventArgs(text, StatusMessageDuration.Short));
        }

        void OnDiskRemoved(string drive)
        {
            string text = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            StatusBar.SendMessage(new MsgEventArgs("Disk " + text + " has been removed", StatusMessageDuration.Short));
            // The flag test limits the warning to once per removal.
            if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && !showDiskRemoved)
            {
                showDiskRemoved = true;
                trace.TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
                StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.", StatusMessageDuration.Short));
            }
        }
        #endregion
	}
}
