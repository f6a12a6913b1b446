using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
    /// <summary>
    /// Reports disk add and remove events on the status bar and tracks whether the disk holding the
    /// current show is absent.
    /// </summary>
    internal class StoreSiteDatabaseEditor
    {
        /// <summary>
        /// True from the first removal of the show's disk until that disk returns with the show
        /// file present; stops the warning repeating.
        /// </summary>
        bool showDiskRemoved;
        public StoreSiteDatabaseEditor()
        {
            DiskManager diskMgr = FileSystemFuncs.DiskMgr;
            diskMgr.DiskAddHandler += new DiskManager.DiskChangeHandler(OnDiskAdded);
            DiskManager diskMgr1 = FileSystemFuncs.DiskMgr;
            diskMgr1.DiskRemHandler += new DiskManager.DiskChangeHandler(OnDiskRemoved);
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);

        /// <summary>
        /// This method will check if the disk that was mounted contains
        ///  the current show. If the show file is found again, the
        ///  removal state is cleared.
        /// </summary>
        /// <param name="diskName">The name of the disk that was added.</param>
        private void OnDiskAdded(string diskName)
        {
            string name = FileSystemFuncs.DiskMgr.GetDriveUserName(diskName);

            MsgEventArgs msg = new MsgEventArgs("Disk " + name + " has been added", MsgAssignerArgs.StatusMessageDuration.SHORT, default(Guid));

            // Both the path prefix and the file must match, so re-adding the same disk without the
            // show file keeps the removal state set.
            if (showDiskRemoved == true && Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(diskName) && File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
            {
                showDiskRemoved = false;
            }
            StatusBar.SendMessage(msg);
        }

        /// <summary>
        /// This method will check if the disk that was unmounted contains
        ///  the current show. If it does, the removal is logged and a
        ///  warning is shown.
        /// </summary>
        /// <param name="diskName">The name of the disk that was removed.</param>
        private void OnDiskRemoved(string diskName)
        {
            string name = FileSystemFuncs.DiskMgr.GetDriveUserName(diskName);

            MsgEventArgs msg = new MsgEventArgs("Disk " + name + " has been removed", MsgAssignerArgs.StatusMessageDuration.SHORT, default(Guid));

            StatusBar.SendMessage(msg);
            // StartsWith compares the raw path, so a disk name that is a prefix of another drive's
            // path also matches.
            if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(diskName) && showDiskRemoved == false)
            {
                showDiskRemoved = true;
                traceSource.TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
                StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.", MsgAssignerArgs.StatusMessageDuration.SHORT, default(Guid)));
            }
        }
    }
}
