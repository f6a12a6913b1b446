using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using PRIRORA.NetworkTypes;

[assembly: AssemblyVersion(VersionInfo.AssemblyVersion)]
#if __MonoCS__
[assembly: AssemblyInformationalVersion(VersionInfo.ClientInformationalVersion)]
#else
[assembly: AssemblyFileVersion( VersionInfo.AssemblyVersion )]
[assembly: AssemblyInformationalVersion( VersionInfo.ClientInformationalVersion )]
#endif

namespace Project
{

    /// <summary>
    /// Reports disks being added and removed, and watches for removal of the disk holding the current show.
    /// </summary>
    class AssemblyAttribute
    {
        /// <summary>
        /// Whether shutdown has been forced since media went away.
        /// </summary>
        private bool shutdownForced;
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyAttribute"/> class.
        /// </summary>
        public AssemblyAttribute()
        {
            //enable disk add remove support
            FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
            FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
        }


        /// <summary>
        /// Disks the added.
        /// </summary>
        /// <param name="drive">The drive.</param>
        private void OnDiskAdded(string drive)
        {
            string name = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string message = "Disk " + name + " has been added";

            if (shutdownForced && Singleton<ClientResolver>.Instance.Server.State.DisableNode.StartsWith(drive) && File.Exists(Singleton<ClientResolver>.Instance.Server.State.DisableNode))
            {
                shutdownForced = false;
            }
            StatusBar.NetworkConverterPaneSite.AttachAssistant(new MsgEventArgs(message, 15));
        }

        /// <summary>
        /// Disks the removed.
        /// </summary>
        /// <param name="drive">The drive.</param>
        private void OnDiskRemoved(string drive)
        {
            // whether media has been removed
            string name = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string message = "Disk " + name + " has been removed";
            StatusBar.NetworkConverterPaneSite.AttachAssistant(new MsgEventArgs(message, 15));

            if (Singleton<ClientResolver>.Instance.Server.State.DisableNode.StartsWith(drive) && !shutdownForced)
            {
                shutdownForced = true;
                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
                StatusBar.NetworkConverterPaneSite.AttachAssistant(new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show during next boot.", 15));
            }
        }
    }
}
