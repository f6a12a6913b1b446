/*
 * Posts status bar messages when the disk manager reports a disk added or removed, and tracks
 * whether the drive holding the current project path has gone. Handlers are attached in the
 * constructor.
 */
using System;
using System.Diagnostics;
using System.IO; 
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using  PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace Project
{
    class UsbDiskMonitor 
    {
        /// <summary>
        /// Set when the project's drive is removed, and cleared only when that drive returns with
        /// the project file present; while it is set, repeat removal warnings are suppressed.
        /// </summary>
        private bool showDiskRemoved;
        public UsbDiskMonitor() : base()
        {
            FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
            FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
        }

        #region Logs
        private static SeverityTraceSource log =
           new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);
        #endregion Logs

        private void OnDiskAdded(string drive)
        {
            string driveName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string message = "Disk " + driveName + " has been added";

            // StartsWith treats the drive string as a prefix of the project path, so a drive E:\
            // matches E:\Shows\a.show. If the file is still missing, the flag stays set and a
            // later removal of that drive posts no new warning.
            if (showDiskRemoved && Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) &&
                File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
                // Drive removed earlier and then re-added while project load still queued
                showDiskRemoved = false;

            // The added message is posted whether or not the flag changed.
            StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long));
        }

        private void OnDiskRemoved(string drive)
        {
            string driveName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            StatusBar.SendMessage(new MsgEventArgs("Disk " + driveName + " has been removed", MsgAssignerArgs.StatusMessageDuration.Long));
            // Only the first removal of the project's drive warns; any other drive gets just the
            // removed message.
            if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && !showDiskRemoved)
            {
                // The drive containing the loaded show has been removed

                showDiskRemoved = true;
                log.TraceEvent(TraceEventType.Information, 0,
                                                       "UsbDiskMon: The disk containing the current show has been removed.");

                StatusBar.SendMessage(new WarningMsgEventArgs(
                    "The disk containing the current show has been removed. The system will not attempt to " +
                    "load any show if the USB disk is missing during next boot.", MsgAssignerArgs.StatusMessageDuration.Long));
            }
        }
    }
}
