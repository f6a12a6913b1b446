/*
 * Watches disk add and remove notifications from the file-system disk manager and posts a user
 * message for each. The showDiskRemoved flag records that the disk holding the server's current
 * SortReference path was removed. It is set on that removal and cleared only when a disk whose
 * drive prefixes that path is added back and the file exists again.
 */
using System;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class DriveDesignerServerLayout
    {
        private bool showDiskRemoved;

        public DriveDesignerServerLayout()
        {
            FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
            FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
        }

        private void OnDiskAdded(string drive)
        {
            string driveName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string message = "Disk " + driveName + " has been added";
            // For example, with SortReference "E:\shows\a" and drive "E:", the flag is cleared
            // only if that file is present again.
            if (this.showDiskRemoved &&
                Singleton<StubProviderServerLayout>.Instance.Server.State.SortReference.StartsWith(drive) &&
                System.IO.File.Exists(Singleton<StubProviderServerLayout>.Instance.Server.State.SortReference))
            {
                this.showDiskRemoved = false;
            }

            ToolboxScopeServerLayout.QuoteReference(new PRIRORA.NetworkTypes.MsgEventArgs(message, 15));
        }

        private void OnDiskRemoved(string drive)
        {
            string driveName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string message = "Disk " + driveName + " has been removed";
            ToolboxScopeServerLayout.QuoteReference(new PRIRORA.NetworkTypes.MsgEventArgs(message, 15));
            // The flag ensures the warning and trace appear once per removal, until a matching add
            // clears it; the plain removal message is sent every time.
            if (Singleton<StubProviderServerLayout>.Instance.Server.State.SortReference.StartsWith(drive) &&
                !this.showDiskRemoved)
            {
                this.showDiskRemoved = true;
                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(
                    System.Diagnostics.TraceEventType.Information, 0,
                    "UsbDiskMon: The disk containing the current show has been removed.");
                ToolboxScopeServerLayout.QuoteReference(new WarningMsgEventArgs(
                    "The disk containing the current show has been removed. The system will not attempt to load any show during next boot.",
                    15));
            }
        }
    }
}
