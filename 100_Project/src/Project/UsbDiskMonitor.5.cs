using System;
using System.Diagnostics;
using System.IO;

using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;

using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Detects USB disks being attached/removed.
    /// </summary>
    internal class UsbDiskMonitor
    {
        private bool currentShowDiskRemoved;

        /// <summary>
        /// We hook up the USBDisk event handlers, and, on attach, we write a status message
        /// after checking whether the current show is on the attached disk (if it is, then
        /// we clear the removed-disk marker if it is set) or NOT.
        /// Ditto for a USB disk remove, where the only action we take is to set
        /// the removed-disk marker.
        /// </summary>
        public UsbDiskMonitor()
        {
            FileSystemFuncs.DiskMgr.DiskAddHandler +=
              new DiskManager.DiskChangeHandler(OnDiskAdded);
            FileSystemFuncs.DiskMgr.DiskRemHandler +=
              new DiskManager.DiskChangeHandler(OnDiskRemoved);
        }



        static readonly SeverityTraceSource log
            = new SeverityTraceSource("UsbDiskMon", SourceLevels.Information);

        /// <summary>
        /// Handles a disk being attached.
        /// </summary>
        /// <param name="drivePath">The path of the attached drive.</param>
        private void OnDiskAdded(string drivePath)
        {
            string drivename = FileSystemFuncs.DiskMgr.GetDriveUserName(drivePath);

            string message = "Disk " + drivename + " has been added";

            // The removed-disk marker is cleared only when the current show's path lies on the new
            // drive and the show file exists again. Attaching any other disk leaves it set.
            if (currentShowDiskRemoved &&
                Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drivePath) &&
                File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
            {
                currentShowDiskRemoved = false;
            }

            // The added message is shown whether or not the marker changed.
            StatusBar.SendMessage(new MsgEventArgs(message,
                 MsgAssignerArgs.StatusMessageDuration.SM_DURATION_LONGER));
        }

        /// <summary>
        /// Handles a disk being removed.
        /// </summary>
        /// <param name="drivePath">The path of the removed drive.</param>
        private void OnDiskRemoved(string drivePath)
        {
            string drivename = FileSystemFuncs.DiskMgr.GetDriveUserName(drivePath);
            StatusBar.SendMessage(new MsgEventArgs("Disk " + drivename + " has been removed",
                 MsgAssignerArgs.StatusMessageDuration.SM_DURATION_LONGER));

            // The prefix test and the marker together make the warning appear once per removal,
            // until a re-attach clears the marker.
            if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drivePath) &&
                !currentShowDiskRemoved)
            {
                currentShowDiskRemoved = true;
                log.TraceEvent(TraceEventType.Information, 0,
                                                        "UsbDiskMon: The disk containing the current show has been removed.");
                StatusBar.SendMessage(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show if the USB disk is missing during next boot.",
                     MsgAssignerArgs.StatusMessageDuration.SM_DURATION_LONGER));
            }
        }
    }
}
