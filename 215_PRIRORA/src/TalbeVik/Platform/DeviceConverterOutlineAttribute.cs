using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.Platform
{
    /// <summary>
    /// Represents available hard drives of the system.
    /// </summary>
    class DeviceConverterOutlineAttribute
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("CurrentDrives");

        private const string SystemAlias = "SYS";

        private const string HardDiskAlias = "HD";

        private const string UnknownAlias = "DSK";

        /// <summary>
        /// Gets the name of the system drive.
        /// </summary>
        public string BuildMethod
        {
            get { return systemDrive.Name; }
        }

        /// <summary>
        /// Gets the name of the device to edit text files.
        /// </summary>
        public string EditTextFile
        {
            get { return writeDrive.Name; }
        }

        /// <summary>
        /// Detects and stores the system drive (C:) and the drive to write to.
        /// </summary>
        public void DetachDirectory()
        {
            var devices = DriveInfo.GetDrives();

            // DriveInfo names end with a backslash, so only the exact root "C:\\" counts as the
            // system drive.
            var sysIndex = Array.FindIndex(devices, device => device.Name == "C:\\");

            if (sysIndex >= 0)
            {
                systemDrive = devices[sysIndex];
                // On Windows 7 the write drive is the entry right after C: in the order GetDrives
                // returns; on other platforms C: itself is written to.
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Windows7 && sysIndex + 1 < devices.Length)
                {
                    // On Windows 7 we use the second part of the windows partition to write to
                    // (To ensure writes will work, it might only work if shadow copy service is enabled)
                    writeDrive = devices[sysIndex + 1];
                }
                else
                {
                    writeDrive = systemDrive;
                }
            }
            else
            {
                // The system drive is required, so a missing C: is logged as critical and stops
                // detection with an exception.
                traceSource.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        /// <summary>
        /// Mark all disk drives unavailable. <see cref="UpdateDrive"/> will take care of adding the drive once CloseAssistant
        /// is called.
        /// </summary>
        public void SaveAssembly()
        {
            lock (drivesLock)
            {
                // Entries are never removed, only flagged, so a drive that comes back reuses its
                // key and keeps the alias it was first given.
                foreach (var driveStatus in drives) driveStatus.Value.IsAvailable = false;
            }
        }

        /// <summary>
        /// Adds newly attached drives, removes stale available drives.
        /// </summary>
        public void CloseAssistant()
        {
            // Everything is marked unavailable first, so drives that GetDrives no longer reports
            // stay unavailable after the rescan.
            lock (drivesLock)
            {
                SaveAssembly();
                foreach (var driveInfo in DriveInfo.GetDrives())
                    UpdateDrive(driveInfo);
            }
        }

        /// <summary>
        /// Returns the alias of the drive with the specified name or the generic disk alias if there is no drive with such name.
        /// </summary>
        public string ReduceOptions(string driveName)
        {
            lock (drivesLock)
            {
                DriveStatusInfo driveStatusInfo;
                // The lookup uses only the first two characters, so "D:\\" and "D:" find the same
                // entry.
                if (drives.TryGetValue(GetDriveKey(driveName), out driveStatusInfo))
                {
                    return driveStatusInfo.UserName;
                }
            }
            // Unknown drive names get the generic DSK alias rather than null.
            return UnknownAlias;
        }

        /// <summary>
        /// Refreshes the availability of the known drives and returns those which are available.
        /// </summary>
        public List<DriveStatusInfo> DisconnectPackage()
        {
            lock (drivesLock)
            {
                // Availability is recomputed on every call, because readiness and attributes can
                // change while a drive stays listed.
                drives.Values.ForEach(UpdateAvailability);
                return drives.Values.Where(status => status.IsAvailable).ToList();
            }
        }

        private void UpdateDrive(DriveInfo drive)
        {
            try
            {
                // This check avoids querying IsReady, which touches the device, when nothing would
                // be traced.
                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", drive.DriveType, drive.Name, drive.IsReady);
                }

                var driveKey = GetDriveKey(drive.Name);
                // A known drive keeps its existing alias; only its DriveInfo and availability are
                // refreshed.
                if (drives.ContainsKey(driveKey))
                {
                    drives[driveKey].SystemDriveInfo = drive;
                    drives[driveKey].IsAvailable = IsDriveAvailable(drive);
                    traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", drives[driveKey].SystemDriveInfo.Name, drives[driveKey].UserName, drives[driveKey].IsAvailable);
                }
                else
                {
                    var info = new DriveStatusInfo(drive);
                    info.UserName = CreateAlias(drive);
                    info.IsAvailable = IsDriveAvailable(drive);
                    drives[driveKey] = info;
                    traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", info.SystemDriveInfo.Name, info.UserName);
                }
            }
            catch (Exception ex)
            {
                // A failure on one drive is logged and swallowed, so the remaining drives in the
                // scan are still processed.
                traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        /// <summary>
        /// Returns an alias for the drives without label depending on its type.
        /// </summary>
        private string GetTypeAlias(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return HardDiskAlias;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return UnknownAlias;
            }
        }

        private string CreateAlias(DriveInfo drive)
        {
            // The number is the count of known entries of the same type plus one, unavailable ones
            // included, so numbers are not reused. For example, with two USB drives already known,
            // the next one becomes "USB3".
            var count = CountDrivesOfType(drive.DriveType) + 1;
            if (drive.DriveType == DriveType.Fixed)
            {
                // On Windows 7 the C: drive gets SYS. The write drive gets plain HD, and any other
                // fixed drive gets HD with a number, such as "HD2".
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Windows7 &&
                    drive.Name == BuildMethod
                    )
                {
                    return SystemAlias;
                }
                return drive.Name == EditTextFile ? HardDiskAlias : HardDiskAlias + count;
            }
            return GetTypeAlias(drive.DriveType) + count;
        }

        private int CountDrivesOfType(DriveType driveType)
        {
            // Counts every stored entry of the type, available or not.
            return drives.Values.Count(status => status.AddedDriveType == driveType);
        }

        private bool IsDriveAvailable(DriveInfo drive)
        {
            try
            {
                var isRemovable = drive.DriveType == DriveType.Removable;
                bool isSys;
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Windows7)
                {
                    // On Windows 7 only the chosen write drive counts as a fixed saving location.
                    isSys = drive.DriveType == DriveType.Fixed && drive.Name == writeDrive.Name;
                }
                else
                {
                    // we consider all RW formatted and attached drives as a 'system device' which is used as a primary saving location for item
                    isSys = drive.DriveType == DriveType.Fixed && (drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;
                }
                var isNetwork = drive.DriveType == DriveType.Network;
                // A drive of an accepted type must also be ready, so a card reader with no media
                // is reported unavailable.
                return (isRemovable || isSys || isNetwork) && drive.IsReady;
            }
            catch (Exception)
            {
                // Any exception while probing, such as a drive removed mid-query, makes the drive
                // unavailable instead of failing the caller.
                return false;
            }
        }

        /// <summary>
        /// For example, "C:\\" becomes "C:". A name shorter than two characters makes Substring
        /// throw.
        /// </summary>
        private string GetDriveKey(string driveName)
        {
            // Drive name in .NET is a string like "C:\", while in WIN32 API it's in the form of "C:"
            return driveName.Substring(0, 2).ToUpperInvariant();
        }

        private void UpdateAvailability(DriveStatusInfo status)
        {
            status.IsAvailable = IsDriveAvailable(status.SystemDriveInfo);
        }

        /// <summary>
        /// The system drive (C:).
        /// </summary>
        private DriveInfo systemDrive;

        /// <summary>
        /// The name of volume which we write to on Windows7
        /// </summary>
        private DriveInfo writeDrive;

        /// <summary>
        /// Dictionary containing the map between drive path ("C:") and drive status.
        /// </summary>
        private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();

        /// <summary>
        /// Object used to protect <see cref="drives"/>.
        /// </summary>
        private readonly object drivesLock = new object();
    }
}
