/*
 * Listens for disks being added or removed, and posts a status bar message naming the drive each
 * time. The showDiskRemoved flag records whether the disk holding the current project path was
 * removed. A removal sets the flag and posts a warning when the drive string is a prefix of the
 * project path. A later addition of such a drive clears the flag once the project file exists
 * again. While the flag is set, further removals of that drive post no second warning.
 */
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using System;
using PRIRORA.NetworkTypes;
using PRIRORA;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.ProjectLib;

namespace Project
{
    class PluginEventArgsDirectoryManager
    {
        public PluginEventArgsDirectoryManager()
        {
            // The handlers are attached at construction, so events are handled from the moment the
            // instance exists.
            FileSystemFuncs.DiskMgr.DiskAddHandler += new DiskManager.DiskChangeHandler(OnDiskAdded);
            FileSystemFuncs.DiskMgr.DiskRemHandler += new DiskManager.DiskChangeHandler(OnDiskRemoved);
        }

        /// <summary>
        /// Defaults to false; it stays true from the warning until the project's disk comes back.
        /// </summary>
        bool showDiskRemoved;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("UsbDiskMon", System.Diagnostics.SourceLevels.Information);

        void OnDiskAdded(string drive)
        {
            string uname = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string msg = "Disk " + uname + " has been added";

            if (showDiskRemoved)
            {
                // This is a plain string prefix test. For example, drive "E:\" matches a
                // ProjectPath of "E:\shows\a".
                if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive)
                    && System.IO.File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
                {
                    // The flag is cleared only when the file is reachable again, not just when a
                    // matching drive appears.
                    showDiskRemoved = false;
                }
            }

            // The "added" message is posted whether or not the flag changed.
            StatusBar.SendMessage(new MsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.MEDIUM, new Guid()));
        }

        void OnDiskRemoved(string drive)
        {
            string uname = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string msg = "Disk " + uname + " has been removed";

            StatusBar.SendMessage(new MsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.MEDIUM, new Guid()));

            // The showDiskRemoved == false test posts the warning only once per removal of the
            // project's disk.
            if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && showDiskRemoved == false)
            {
                showDiskRemoved = true;

                ((System.Diagnostics.TraceSource)trace).TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
                StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.", MsgAssignerArgs.StatusMessageDuration.MEDIUM, new Guid()));
            }
        }
    }
}
