using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.Platform
{
    internal class ServerHelper
    {
        private readonly object syncRoot;

        private readonly Dictionary<string, DriveStatusInfo> driveCache;

        private DriveInfo _systemDrive;

        private DriveInfo _specialDrive;

        private static readonly SeverityTraceSource TraceSource;

        private const string SystemUserName = "SYS";

        private const string FixedDriveUserName = "HD";

        private const string DefaultUserName = "DSK";

        public ServerHelper()
        {
            driveCache = new Dictionary<string, DriveStatusInfo>();
            syncRoot = new object();
        }

        public string SystemDriveName
        {
            get { return _systemDrive.Name; }
        }

        public string SpecialDriveName
        {
            get { return _specialDrive.Name; }
        }

        public void UpdateSpecialDrives()
        {
            var drives = DriveInfo.GetDrives();
            var num = Array.FindIndex(drives, drive => drive.Name == "C:\\");
            if (num >= 0)
            {
                _systemDrive = drives[num];
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Win7 && num + 1 < drives.Length)
                {
                    _specialDrive = drives[num + 1];
                }
                else
                {
                    _specialDrive = _systemDrive;
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        public void ResetDriveAvailability()
        {
            lock (syncRoot)
            {
                MarkAllDrivesUnavailable();
                foreach (var consoleDrive in DriveInfo.GetDrives())
                {
                    UpdateDrive(consoleDrive);
                }
            }
        }

        public string GetDriveUserName(string path)
        {
            lock (syncRoot)
            {
                if (driveCache.TryGetValue(GetDriveKey(path), out var driveStatusInfo))
                {
                    return driveStatusInfo.UserName;
                }
            }
            return DefaultUserName;
        }

        public List<DriveStatusInfo> GetAvailableDrives()
        {
            lock (syncRoot)
            {
                driveCache.Values.ForEach(RefreshAvailability);
                return driveCache.Values.Where((DriveStatusInfo drive) => drive.IsAvailable).ToList();
            }
        }

        public void MarkAllDrivesUnavailable()
        {
            lock (syncRoot)
            {
                foreach (var item in driveCache)
                {
                    item.Value.IsAvailable = false;
                }
            }
        }

        static ServerHelper()
        {
            TraceSource = new SeverityTraceSource("CurrentDrives");
        }

        private void UpdateDrive(DriveInfo drive)
        {
            try
            {
                if (TraceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", drive.DriveType, drive.Name, drive.IsReady);
                }
                var key = GetDriveKey(drive.Name);
                if (driveCache.ContainsKey(key))
                {
                    driveCache[key].SystemDriveInfo = drive;
                    driveCache[key].IsAvailable = IsDriveAvailable(drive);
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", driveCache[key].SystemDriveInfo.Name, driveCache[key].UserName, driveCache[key].IsAvailable);
                    return;
                }
                DriveStatusInfo driveStatusInfo = new DriveStatusInfo(drive);
                driveStatusInfo.UserName = CreateUserName(drive);
                driveStatusInfo.IsAvailable = IsDriveAvailable(drive);
                driveCache[key] = driveStatusInfo;
                TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", driveStatusInfo.SystemDriveInfo.Name, driveStatusInfo.UserName);
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        private string GetDriveTypePrefix(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return FixedDriveUserName;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return DefaultUserName;
            }
        }

        private string CreateUserName(DriveInfo drive)
        {
            var value = CountDrivesOfType(drive.DriveType) + 1;
            if (drive.DriveType == DriveType.Fixed)
            {
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Win7 && drive.Name == SystemDriveName)
                {
                    return SystemUserName;
                }
                if (!(drive.Name == SpecialDriveName))
                {
                    return FixedDriveUserName + value;
                }
                return FixedDriveUserName;
            }
            return GetDriveTypePrefix(drive.DriveType) + value;
        }

        private int CountDrivesOfType(DriveType driveType)
        {
            return driveCache.Values.Count((drive) => drive.AddedDriveType == driveType);
        }

        private bool IsDriveAvailable(DriveInfo drive)
        {
            try
            {
                var flag = drive.DriveType == DriveType.Removable;
                bool flag2;
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Win7)
                {
                    flag2 = drive.DriveType == DriveType.Fixed && drive.Name == _specialDrive.Name;
                }
                else
                {
                    flag2 = drive.DriveType == DriveType.Fixed && (drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;
                }
                var flag3 = drive.DriveType == DriveType.Network;
                return (flag || flag2 || flag3) && drive.IsReady;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string GetDriveKey(string path)
        {
            return path.Substring(0, 2).ToUpperInvariant();
        }

        private void RefreshAvailability(DriveStatusInfo driveStatus)
        {
            driveStatus.IsAvailable = IsDriveAvailable(driveStatus.SystemDriveInfo);
        }
    }
}
