/*
 * Watches for disks being added and removed, and posts a status bar message for each one. It also
 * raises a single warning when the disk holding the current project path goes away. The
 * constructor hooks both handlers to the disk manager. The showDiskRemoved flag links them: a
 * removal sets it so the warning is not repeated, and a later arrival that brings the project file
 * back clears it.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace Project
{
    using PRIRORA.ProjectLib;

    internal class DeviceScopeOutlineAttribute
    {
        public DeviceScopeOutlineAttribute()
        {
            FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
            FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);
        /// <summary>
        /// True from the removal warning until the project file is found again on an added disk;
        /// while true, no further removal warning is raised.
        /// </summary>
        private bool showDiskRemoved;

        private void OnDiskAdded(string diskPath)
        {
            string drive = FileSystemFuncs.DiskMgr.GetDriveUserName(diskPath);
            string msg = "Disk " + drive + " has been added";
            // The flag is cleared only when the added disk path is a prefix of the project path
            // and the file exists, e.g. disk "E:\" with project "E:\Shows\a.show"; the added-disk
            // message is posted either way.
            if (showDiskRemoved && Singleton<Project>.Instance.Server.State.ProjectPath.StartsWith(diskPath) && File.Exists(Singleton<Project>.Instance.Server.State.ProjectPath))
            {
                showDiskRemoved = false;
            }
            StatusBar.SendMessage(new MsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.Medium, Guid.Empty));
        }

        private void OnDiskRemoved(string diskPath)
        {
            string drive = FileSystemFuncs.DiskMgr.GetDriveUserName(diskPath);
            StatusBar.SendMessage(new MsgEventArgs("Disk " + drive + " has been removed", MsgAssignerArgs.StatusMessageDuration.Medium, Guid.Empty));

            // The !showDiskRemoved test makes the trace and warning fire once per loss, even if
            // the removal is reported again before the file returns.
            if (Singleton<Project>.Instance.Server.State.ProjectPath.StartsWith(diskPath) && !showDiskRemoved)
            {
                showDiskRemoved = true;
                Trace.TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
                StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.", MsgAssignerArgs.StatusMessageDuration.Medium, Guid.Empty));
            }
        }
    }
}
