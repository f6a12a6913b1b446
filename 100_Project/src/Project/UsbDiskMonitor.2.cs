/*
 * Reports disk arrivals and removals on the status bar by subscribing to the disk manager's add
 * and remove events when constructed. Removing the drive whose name prefixes the current project
 * path also logs a trace entry and shows a warning once. A later addition of that drive clears the
 * flag again, but only if the project file exists there.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using System.Diagnostics;
using PRIRORA.RalneRen.Platform.FileSystem;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace Project
{
    class UsbDiskMonitor
    {
        /// <summary>
        /// Set when the current project's drive is removed, so the warning is not repeated until
        /// the project file is seen again on an added drive.
        /// </summary>
        private bool showDiskRemoved;

        public UsbDiskMonitor()
        {
            FileSystemFuncs.DiskMgr.DiskAddHandler += new DiskManager.DiskChangeHandler(OnDiskAdded);
            FileSystemFuncs.DiskMgr.DiskRemHandler += new DiskManager.DiskChangeHandler(OnDiskRemoved);
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);

        void OnDiskAdded(string drive)
        {
            string driveName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);

            string message = "Disk " + driveName + " has been added";

            // Both checks are needed, because the prefix match alone would clear the flag even
            // when the re-added disk lacks the project file.
            if (showDiskRemoved && Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
            {
                showDiskRemoved = false; 
            }

            StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Short));
        }

        void OnDiskRemoved(string drive)
        {
            string driveName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string message = "Disk " + driveName + " has been removed";

            StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Short));

            // The flag check lets a second removal of the project drive pass without a new warning
            // until an addition has reset it.
            if ((Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive)) && (showDiskRemoved == false))
            {
                showDiskRemoved = true;
                UsbDiskMonitor.trace.TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
                StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.", MsgAssignerArgs.StatusMessageDuration.Short));
            }
        }
    }
}
