/*
 * Keeps a table of the machine's drives keyed by drive letter, giving each a short display name
 * and an availability flag. Initialize must run first: it fixes C: as the source and, when
 * ProcessUtil.IncreaseDisk is set, the next listed drive as the destination, and both naming and
 * usability checks read these. Refresh marks every entry unavailable, then re-reads the system
 * drives and updates or adds entries under one lock. Entries are never removed, so vanished drives
 * stay named but drop out of GetAvailableDrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using System.IO;

namespace PRIRORA.TalbeVik
{
    internal class CurrentDrives
    {
        private const string HardDiskPrefix = "HD";        // HardDisk
        private const string SystemDriveName = "SYS";   // System
        private const string UnknownPrefix = "DSK";        // Unknown
        /// <summary>
        /// Keys are the uppercased first two characters of a drive or path, e.g. "C:", as built by
        /// GetDriveKey.
        /// </summary>
        private readonly Dictionary<string, DriveStatusInfo> _drives = new Dictionary<string, DriveStatusInfo>();
        private readonly object _drivesLock = new object();
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("CurrentDrives", true);
        private DriveInfo _sourceDrive;       // 'C:\'
        private DriveInfo _destinationDrive; // 'D:\' or same as sourceMountpoint
        /// <summary>
        /// Reading either mountpoint before Initialize throws NullReferenceException, because the
        /// backing DriveInfo is still null.
        /// </summary>
        public string SourceMountpoint => _sourceDrive.Name;

        public string DestinationMountpoint => _destinationDrive.Name;

        public void Initialize()
        {
            var drives = DriveInfo.GetDrives();
            int index = Array.FindIndex(drives, IsCDrive);
            if (index >= 0)
            {
                _sourceDrive = drives[index];
                // With separate disks the destination is taken as the drive listed right after C:,
                // or C: itself when C: is the last entry.
                _destinationDrive = ProcessUtil.IncreaseDisk && index + 1 < drives.Length ? drives[index + 1] : _sourceDrive;
            }
            else
            {
                // This should never happen...
                Log.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        public void MarkAllUnavailable()
        {
            lock (_drivesLock)
            {
                foreach (var driveStatusInfo in _drives)
                    driveStatusInfo.Value.IsAvailable = false;
            }
        }

        public void Refresh()
        {
            DriveInfo[] drives;
            lock (_drivesLock)
            {
                // C# locks are reentrant for the owning thread, so this nested lock on _drivesLock
                // does not deadlock.
                MarkAllUnavailable();
                drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives) UpdateDrive(drive);
            }
        }

        public string GetUserName(string path)
        {
            // A path whose drive has not been seen by Refresh yields the unknown prefix "DSK".
            lock (_drivesLock)
                return _drives.TryGetValue(GetDriveKey(path), out var value) ? value.UserName : UnknownPrefix;
        }

        public List<DriveStatusInfo> GetAvailableDrives()
        {
            List<DriveStatusInfo> result;
            // The list is a fresh copy, but its entries are the shared objects, so a later Refresh
            // still changes their IsAvailable.
            lock (_drivesLock)
                result = _drives.Values.Where(info => info.IsAvailable).ToList();
            return result;
        }

        private void UpdateDrive(DriveInfo drive)
        {
            try
            {
                if (Log.Switch.ShouldTrace(TraceEventType.Information))
                    Log.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", drive.DriveType, drive.Name, drive.IsReady);
                string key = GetDriveKey(drive.Name);
                // A known drive keeps the UserName it got when first added; only its DriveInfo and
                // availability are refreshed.
                if (_drives.ContainsKey(key))
                {
                    _drives[key].SystemDriveInfo = drive;
                    _drives[key].IsAvailable = IsDriveUsable(drive);
                    Log.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", _drives[key].SystemDriveInfo.Name, _drives[key].UserName, _drives[key].IsAvailable);
                }
                else
                {
                    var statusInfo = new DriveStatusInfo(drive);
                    statusInfo.UserName = CreateUserName(drive);
                    statusInfo.IsAvailable = IsDriveUsable(drive);
                    _drives[key] = statusInfo;
                    Log.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", statusInfo.SystemDriveInfo.Name, statusInfo.UserName);
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        private string GetTypePrefix(DriveType type)
        {
            switch (type)
            {
                case DriveType.Fixed:
                    return HardDiskPrefix;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return UnknownPrefix;
            }
        }

        private string CreateUserName(DriveInfo drive)
        {
            // The number counts entries already stored with the same AddedDriveType, so it depends
            // on discovery order. With two such entries the number is 3, giving "USB3" for a
            // removable drive.
            int number = CountDrivesOfType(drive.DriveType) + 1;
            if (drive.DriveType == DriveType.Fixed)
            {
                if (ProcessUtil.IncreaseDisk && drive.Name == SourceMountpoint)
                    return SystemDriveName;
                // With IncreaseDisk, C: is "SYS", the destination is plain "HD", and other fixed
                // drives are numbered. Without it the destination is C:, so C: becomes "HD", and a
                // fixed D: added after one other fixed entry becomes "HD2".
                return drive.Name != DestinationMountpoint ? HardDiskPrefix + number : HardDiskPrefix;
            }

            return GetTypePrefix(drive.DriveType) + number;
        }

        private int CountDrivesOfType(DriveType type)
        {
            int count = _drives.Values.Count(info => info.AddedDriveType == type);
            return count;
        }

        private bool IsDriveUsable(DriveInfo drive)
        {
            bool isRemovable = drive.DriveType == DriveType.Removable;
            // With IncreaseDisk only the chosen destination counts among fixed drives. Otherwise
            // any fixed drive whose root lacks the ReadOnly attribute counts.
            bool isWritableFixed = ProcessUtil.IncreaseDisk
                ? drive.DriveType == DriveType.Fixed && drive.Name == _destinationDrive.Name
                : drive.DriveType == DriveType.Fixed &&
                  (drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;
            bool isNetwork = drive.DriveType == DriveType.Network;
            return (isRemovable || isWritableFixed || isNetwork) && drive.IsReady;
        }

        private string GetDriveKey(string path)
        {
            // For example "d:\data" gives "D:". A string shorter than two characters makes
            // Substring throw ArgumentOutOfRangeException.
            return path.Substring(0, 2).ToUpperInvariant();
        }

        private static bool IsCDrive(DriveInfo drive)
        {
            // The comparison is exact and case-sensitive against the name DriveInfo reports.
            return drive.Name == "C:\\";
        }
    }

    /// <summary>
    /// A drive-specific FileOpException whose constructors only forward to the base.
    /// </summary>
    internal class DriveException : FileOpException
    {
        public DriveException()
        {
        }

        public DriveException(string message) : base(message)
        {
        }

        public DriveException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
