using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using PRIRORA.UtilsLib;

using PRIRORA.TalbeVik;

using PRIRORA.TalbeVik.Platform.FileSystem;

using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.Platform
{
    /// <summary>
    /// Keeps one entry per drive, keyed by its first two characters, so a drive seen once keeps its
    /// user name for the life of this object even after it goes away.
    /// </summary>
    class ConnectionTokenDriveConverter
    {
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("CurrentDrives");

        private const string SYSTEM_DRIVE_NAME = "SYS";
        private const string HARD_DISK_BASE_NAME = "HD";
        private const string UNKNOWN_NAME = "DSK";

        private DriveInfo _systemDrive;
        private DriveInfo _systemDriveWritable;

        private readonly Dictionary<string, DriveStatusInfo> _drives = new Dictionary<string, DriveStatusInfo>();
        private readonly object _lock = new object();

        public string SystemDriveName
        {
            get { return _systemDrive.Name; }
        }

        public string SystemDriveWritableName
        {
            get { return _systemDriveWritable.Name; }
        }

        public ConnectionTokenDriveConverter()
        {
        }

        public void UpdateCurrentDrives()
        {
            var drives = DriveInfo.GetDrives();

            // Only the exact root name "C:\" counts as the system drive; any other letter leaves
            // idx at -1 and the method throws below.
            var idx = Array.FindIndex(drives, d => d.Name == @"C:\");
            if (idx >= 0)
            {
                _systemDrive = drives[idx];

                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.SoftwareA && idx + 1 < drives.Length)
                {
                    // On SoftwareA the writable system drive is taken to be the drive listed right
                    // after C:; if C: is the last drive, C: itself is used.
                    _systemDriveWritable = drives[idx + 1];
                }
                else
                {
                    _systemDriveWritable = _systemDrive;
                }
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        public void SetAllDrivesAvailableFalse()
        {
            lock (_lock)
            {
                foreach (var pair in _drives)
                {
                    pair.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Every known drive is first marked unavailable, so a drive missing from the fresh list
        /// stays in the dictionary but is no longer reported.
        /// </summary>
        public void SaveCurrentDrives()
        {
            lock (_lock)
            {
                SetAllDrivesAvailableFalse();
                foreach (var drive in DriveInfo.GetDrives())
                {
                    UpdateDrive(drive);
                }
            }
        }

        public string GetDriveTypeName(string driveName)
        {
            lock (_lock)
            {
                DriveStatusInfo driveStatusInfo;
                if (_drives.TryGetValue(GetStorageKey(driveName), out driveStatusInfo))
                {
                    return driveStatusInfo.UserName;
                }
            }

            return UNKNOWN_NAME;
        }

        /// <summary>
        /// Availability is checked again here, so the result reflects the drives' state at call
        /// time, not at the last save.
        /// </summary>
        public List<DriveStatusInfo> GetCurrentDrives()
        {
            lock (_lock)
            {
                _drives.Values.ForEach(UpdateDriveAvailable);
                return _drives.Values.Where(d => d.IsAvailable).ToList();
            }
        }

        private void UpdateDrive(DriveInfo driveInfo)
        {
            // Any failure for one drive is logged and swallowed so the remaining drives in
            // SaveCurrentDrives are still processed.
            try
            {
                if (Logger.Switch.ShouldTrace(TraceEventType.Information))
                {
                    Logger.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", driveInfo.DriveType, driveInfo.Name, driveInfo.IsReady);
                }

                // Entries are keyed by the first two characters of the root, so "E:\" is stored
                // under "E:".
                var storageKey = GetStorageKey(driveInfo.Name);
                if (_drives.ContainsKey(storageKey))
                {
                    // An existing entry keeps the user name it got when first added; only the
                    // DriveInfo and availability are refreshed.
                    _drives[storageKey].SystemDriveInfo = driveInfo;
                    _drives[storageKey].IsAvailable = CheckAvailable(driveInfo);

                    Logger.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", _drives[storageKey].SystemDriveInfo.Name, _drives[storageKey].UserName, _drives[storageKey].IsAvailable);
                }
                else
                {
                    var d = new DriveStatusInfo(driveInfo)
                    {
                        UserName = GetDriveUserName(driveInfo),
                        IsAvailable = CheckAvailable(driveInfo)
                    };

                    _drives[storageKey] = d;

                    Logger.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", d.SystemDriveInfo.Name, d.UserName);
                }
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        private string GetDriveTypeName(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return HARD_DISK_BASE_NAME;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return UNKNOWN_NAME;
            }
        }

        private string GetDriveUserName(DriveInfo driveInfo)
        {
            // The suffix counts drives of the same type already in the dictionary, including ones
            // now unavailable, so the first USB drive becomes "USB1", the next "USB2".
            var countSuffix = GetAddedDriveTypeCount(driveInfo.DriveType) + 1;

            if (driveInfo.DriveType == DriveType.Fixed)
            {
                // need support for prirora-win7-32
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.SoftwareA && driveInfo.Name == SystemDriveName)
                {
                    return SYSTEM_DRIVE_NAME;
                }

                // special case
                if (driveInfo.Name == SystemDriveWritableName)
                {
                    return HARD_DISK_BASE_NAME;
                }

                return HARD_DISK_BASE_NAME + countSuffix;
            }

            return GetDriveTypeName(driveInfo.DriveType) + countSuffix;
        }

        private int GetAddedDriveTypeCount(DriveType driveType)
        {
            return _drives.Values.Count(d => d.AddedDriveType == driveType);
        }

        private bool CheckAvailable(DriveInfo driveInfo)
        {
            try
            {
                var isAvailable = false;

                var isRemovable = driveInfo.DriveType == DriveType.Removable;

                // hard drive
                bool isHardDrive;
                // On SoftwareA a fixed drive counts only if it is the writable system drive;
                // elsewhere any fixed drive whose root is not read-only counts.
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.SoftwareA)
                {
                    isHardDrive = driveInfo.DriveType == DriveType.Fixed && driveInfo.Name == _systemDriveWritable.Name;
                }
                else
                {
                    isHardDrive = driveInfo.DriveType == DriveType.Fixed && ((driveInfo.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
                }

                var isNetworkAvailable = driveInfo.DriveType == DriveType.Network;

                // should be ready
                isAvailable = (isRemovable || isHardDrive || isNetworkAvailable) && driveInfo.IsReady;

                return isAvailable;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Throws if the name is shorter than two characters.
        /// </summary>
        private string GetStorageKey(string key)
        {
            return key.Substring(0, 2).ToUpperInvariant();
        }

        private void UpdateDriveAvailable(DriveStatusInfo d)
        {
            d.IsAvailable = CheckAvailable(d.SystemDriveInfo);
        }
    }
}
