/*
 * Keeps a table of the machine's drives, keyed by the upper-cased first two characters of the root
 * path, with a short label and an availability flag per drive. Initialize must run first: it fixes
 * the C: drive and a system drive, which later drive labelling and availability checks compare
 * against. Refresh then clears every availability flag and re-reads each present drive through
 * UpdateDrive, adding new entries and updating existing ones. Lookups by file name and the list of
 * available drives read the same dictionary, and every public access takes the same lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    internal class CurrentDrives
    {
        #region Statics

        /// <summary>
        /// Labels: "SYS" marks C: when the CloseForm flag is set, "HD" is the fixed-drive prefix,
        /// and "DSK" covers unknown drive types and file names whose drive has no entry.
        /// </summary>
        private const string DiskNamePartOs = "SYS";
        private const string DiskNamePartFixed = "HD";
        private const string DiskNameNotAvailable = "DSK";

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("CurrentDrives");

        #endregion

        #region Properties

        public string DriveCName {
            get { return driveC.Name; }
        }

        public string SysDriveName {
            get { return driveSys.Name; }
        }

        #endregion

        #region Public methods

        public void Initialize()
        {
            // Throws InvalidOperationException if no drive root equals exactly "C:\", so the
            // properties and later labelling can rely on driveC and driveSys.
            var drives = DriveInfo.GetDrives();

            var indexInDrives = Array.FindIndex(drives, x => x.Name == "C:\\");
            if (indexInDrives >= 0)
            {
                driveC = drives[indexInDrives];

                // adjust sys drive name to that of windows, c, d or some other drive name
                driveSys = ProcessUtil.CloseForm && indexInDrives + 1 < drives.Length ? drives[indexInDrives + 1] : driveC;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        /// <summary>
        /// Takes the lock itself, so it can be called on its own or from Refresh, where the already
        /// held lock is simply re-entered.
        /// </summary>
        public void MarkAllUnavailable()
        {
            lock (locker)
            {
                foreach (var kvp in drives)
                {
                    kvp.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Entries for drives that are gone stay in the table with IsAvailable false, because
        /// entries are never removed.
        /// </summary>
        public void Refresh()
        {
            lock (locker)
            {
                MarkAllUnavailable();
                foreach (var drive in DriveInfo.GetDrives())
                {
                    UpdateDrive(drive);
                }
            }
        }

        /// <summary>
        /// Only the first two characters of fileName are used, so "c:\data\a.txt" finds the "C:"
        /// entry; a name shorter than two characters makes Substring throw.
        /// </summary>
        public string GetDriveUserName(string fileName)
        {
            lock (locker)
            {
                DriveStatusInfo value;
                if (drives.TryGetValue(GetDriveKey(fileName), out value))
                {
                    return value.UserName;
                }
            }

            return DiskNameNotAvailable;
        }

        /// <summary>
        /// Returns a new list built under the lock, so callers can iterate it while a later Refresh
        /// changes the table.
        /// </summary>
        public List<DriveStatusInfo> GetAvailableDrives()
        {
            lock (locker)
            {
                return drives.Values.Where(x => x.IsAvailable).ToList();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Called under the lock from Refresh; any exception is logged and swallowed, so one
        /// failing drive does not stop the others from being read.
        /// </summary>
        private void UpdateDrive(DriveInfo drive)
        {
            try
            {
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", drive.DriveType, drive.Name, drive.IsReady);
                }

                var driveName = GetDriveKey(drive.Name);

                // An existing entry keeps its UserName, so a drive's label stays the same across
                // refreshes and only its DriveInfo and availability change.
                if (drives.ContainsKey(driveName))
                {
                    drives[driveName].SystemDriveInfo = drive;
                    drives[driveName].IsAvailable = IsDriveAvailable(drive);

                    trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}",
                        drives[driveName].SystemDriveInfo.Name,
                        drives[driveName].UserName,
                        drives[driveName].IsAvailable);
                }
                else
                {
                    var dui = new DriveStatusInfo(drive) { UserName = CreateUserName(drive), IsAvailable = IsDriveAvailable(drive) };
                    drives[driveName] = dui;

                    trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", dui.SystemDriveInfo.Name, dui.UserName);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        private string GetDriveTypeNamePart(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return DiskNamePartFixed;

                case DriveType.Network:
                    return "NET";

                case DriveType.Removable:
                    return "USB";

                case DriveType.CDRom:
                    return "CD";

                default:
                    return DiskNameNotAvailable;
            }
        }

        /// <summary>
        /// The number suffix is one more than the count of existing entries whose AddedDriveType
        /// matches; with two such removable entries already recorded, the next removable drive
        /// becomes "USB3".
        /// </summary>
        private string CreateUserName(DriveInfo drive)
        {
            var driveSequenceNumber = CountDrivesOfType(drive.DriveType) + 1;

            // When CloseForm is false, driveSys is driveC, so C: gets plain "HD" and a second
            // fixed drive gets "HD" plus its count, e.g. "HD2" if C: was recorded as fixed.
            if (drive.DriveType == DriveType.Fixed)
            {
                if (ProcessUtil.CloseForm && drive.Name == DriveCName)
                {
                    return DiskNamePartOs;
                }
                else if (drive.Name == SysDriveName)
                {
                    return DiskNamePartFixed;
                }
                else
                {
                    return DiskNamePartFixed + driveSequenceNumber;
                }
            }
            return GetDriveTypeNamePart(drive.DriveType) + driveSequenceNumber;
        }

        private int CountDrivesOfType(DriveType driveType)
        {
            return drives.Values.Count(x => x.AddedDriveType == driveType);
        }

        /// <summary>
        /// Removable and network drives qualify, and a fixed drive qualifies only if it is the
        /// system drive (CloseForm set) or has no ReadOnly attribute on its root (otherwise); every
        /// drive must also report IsReady.
        /// </summary>
        private bool IsDriveAvailable(DriveInfo drive)
        {
            // Mac only true for removeable
            var drivesForMac = drive.DriveType == DriveType.Removable;

            bool drivesForWindows;
            if (ProcessUtil.CloseForm)
            {
                drivesForWindows = drive.DriveType == DriveType.Fixed && drive.Name == driveSys.Name;
            }
            else
            {
                drivesForWindows = drive.DriveType == DriveType.Fixed && ((drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
            }
            
            var userNetwork = drive.DriveType == DriveType.Network;

            return (drivesForMac || drivesForWindows || userNetwork) && drive.IsReady;
        }

        private string GetDriveKey(string path)
        {
            return path.Substring(0, 2).ToUpperInvariant();
        }

        #endregion

        #region Fields

        private DriveInfo driveC;
        private DriveInfo driveSys;

        /// <summary>
        /// Drive key such as "C:" to status entry; guarded by locker.
        /// </summary>
        private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();
        private readonly object locker = new object();

        #endregion
    }
}
