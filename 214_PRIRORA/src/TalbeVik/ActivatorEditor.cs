namespace PRIRORA.TalbeVik
{
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.FileSystem;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Utility class to determine the local drive names and their labels.
    /// </summary>
    internal class ActivatorEditor
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CurrentDrives", true);
        private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();
        private readonly object drivesLock = new object();

        public ActivatorEditor()
        {
        }

        private const string SystemLabel = "SYS";
        private const string HardDiskLabel = "HD";
        private const string DefaultLabel = "DSK";

        /// <summary>
        /// Returns the name of the system drive.
        /// </summary>
        public string ChangeFile
        {
            get { return systemDrive.Name; }
        }

        /// <summary>
        /// Returns the name of the clone drive.
        /// </summary>
        public string CloneDirectory
        {
            get { return cloneDrive.Name; }
        }

        /// <summary>
        /// Locates the system drive and the clone drive.
        /// </summary>
        public void UncheckNode()
        {
            var locations = DriveInfo.GetDrives();
            int idx = Array.FindIndex(locations, IsSystemDrive);
            if (idx >= 0)
            {
                systemDrive = locations[idx];
                if (PRIRORA.UtilsLib.ProcessUtil.ChangeTemplate && idx + 1 < locations.Length)
                {
                    // Assumes the clone drive is the entry right after C: in the order
                    // DriveInfo.GetDrives returns; if C: is the last entry, C: itself is used.
                    cloneDrive = locations[idx + 1];
                }
                else
                {
                    cloneDrive = systemDrive;
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        /// <summary>
        /// Marks the collection of drives known by the host as unavailable until the full drive
        /// collection is re-synchronized by calling <see cref="IncreaseOutline"/>.
        /// </summary>
        public void RegisterEditor()
        {
            lock (drivesLock)
            {
                foreach (KeyValuePair<string, DriveStatusInfo> entry in drives)
                {
                    entry.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Synchronizes the collection of drives by examining those added and removed at the system
        /// level since it was last examined.  If a drive is added or removed will attempt to identify it.
        /// </summary>
        public void IncreaseOutline()
        {
            // Every known drive is first marked unavailable; only drives that GetDrives still
            // reports are marked available again, so removed drives stay in the dictionary but are
            // filtered out by IncreaseCondition.
            RegisterEditor();
            DriveInfo[] systemDrives;
            lock (drivesLock)
            {
                // Enumeration runs inside the lock so that label numbering in GetUserName sees a
                // consistent count while drives are added.
                systemDrives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in systemDrives)
                {
                    UpdateDrive(drive);
                }
            }
        }

        /// <summary>
        /// Returns the user name of the drive with the specified name, or the default label if the drive is unknown.
        /// </summary>
        /// <param name="driveName">The name of the drive</param>
        /// <returns>The user name of the drive</returns>
        public string DisposeToolbar(string driveName)
        {
            DriveStatusInfo status;
            lock (drivesLock)
            {
                // Unknown names return DSK; a known but unavailable drive still returns its stored
                // label.
                if (drives.TryGetValue(NormalizeDriveName(driveName), out status))
                {
                    return status.UserName;
                }
            }
            return DefaultLabel;
        }

        /// <summary>
        /// a list of all the drives known by the host that are currently reported as available.
        /// </summary>
        /// <returns>a list of all the available drives</returns>
        public List<DriveStatusInfo> IncreaseCondition()
        {
            List<DriveStatusInfo> result;
            lock (drivesLock)
            {
                // Returns a copy built under the lock, so callers can enumerate it while
                // IncreaseOutline runs; the DriveStatusInfo objects themselves are shared.
                result = drives.Values.Where(IsDriveAvailable).ToList();
            }
            return result;
        }

        /// <summary>
        /// Processes a system level DriveInfo, creating a <see cref="DriveStatusInfo"/> if required,
        /// and updating its availability.
        /// </summary>
        /// <param name="drive">The drive info to update the host level list from</param>
        private void UpdateDrive(DriveInfo drive)
        {
            // A failure on one drive is logged and the loop moves on, so one faulty drive cannot
            // stop the others from being synchronized.
            try
            {
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}",
                        drive.DriveType,
                        drive.Name,
                        drive.IsReady);
                }
                string key = NormalizeDriveName(drive.Name);
                if (drives.ContainsKey(key))
                {
                    // The DriveInfo is replaced but UserName is kept, so a drive returning under
                    // the same letter keeps its first label even if its type changed.
                    drives[key].SystemDriveInfo = drive;
                    drives[key].IsAvailable = ProcessDrive(drive);
                    trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}",
                        drives[key].SystemDriveInfo.Name,
                        drives[key].UserName,
                        drives[key].IsAvailable);
                }
                else
                {
                    DriveStatusInfo status = new DriveStatusInfo(drive);
                    status.UserName = GetUserName(drive);
                    status.IsAvailable = ProcessDrive(drive);
                    // The key holds only the letter and colon, e.g. "E:\" becomes "E:", so lookups
                    // by "E:" or "E:\" find the same entry.
                    drives[key] = status;

                    trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}",
                        status.SystemDriveInfo.Name,
                        status.UserName);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        /// <summary>
        /// Determines the label prefix for the specified drive type.
        /// </summary>
        /// <param name="driveType">The drive type to check</param>
        /// <returns>The label prefix for the drive type</returns>
        private string GetDriveTypePrefix(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return HardDiskLabel;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return DefaultLabel;
            }
        }

        /// <summary>
        /// Determine the user name for the specified <see cref="DriveInfo"/>
        /// </summary>
        /// <param name="drive">The drive to get the user name for</param>
        /// <returns>The user name</returns>
        private string GetUserName(DriveInfo drive)
        {
            // The number is one more than the drives of this type already recorded, so labels
            // depend on the order drives are first seen: a second USB drive gets "USB2". Labels
            // are set once and never renumbered when a drive goes away.
            int index = CountDrivesOfType(drive.DriveType) + 1;
            if (drive.DriveType == DriveType.Fixed)
            {
                // ChangeFile and CloneDirectory dereference systemDrive and cloneDrive, so
                // UncheckNode must run before the first IncreaseOutline, or this throws and
                // UpdateDrive's catch skips the drive.
                if (PRIRORA.UtilsLib.ProcessUtil.ChangeTemplate && drive.Name == ChangeFile)
                {
                    return SystemLabel;
                }
                else if (drive.Name == CloneDirectory)
                {
                    // When ChangeTemplate is off the clone drive is C: itself, so C: gets the bare
                    // "HD" label and other fixed drives get numbered "HD" labels.
                    return HardDiskLabel;
                }
                else
                {
                    return HardDiskLabel + index;
                }
            }
            else
            {
                return GetDriveTypePrefix(drive.DriveType) + index;
            }
        }

        /// <summary>
        /// Get the number of the drive type in the list.
        /// </summary>
        /// <param name="driveType">The type of drive</param>
        /// <returns>The number of the drive type in the list</returns>
        private int CountDrivesOfType(DriveType driveType)
        {
            // Counts every recorded drive, available or not, so a removed drive still takes up its
            // number.
            return drives.Values.Count(d => d.AddedDriveType == driveType);
        }

        /// <summary>
        /// Determines if the specified <see cref="DriveInfo"/> should be processed.
        /// </summary>
        /// <param name="drive">The DriveInfo to check</param>
        /// <returns>True if it should be processed; False if not</returns>
        private bool ProcessDrive(DriveInfo drive)
        {
            bool isRemovable = drive.DriveType == DriveType.Removable;
            bool isFixed = false;
            if (PRIRORA.UtilsLib.ProcessUtil.ChangeTemplate)
            {
                // When ChangeTemplate is set, the clone drive is the only fixed drive counted as
                // usable, so C: and any other fixed disk are reported unavailable.
                isFixed = (drive.DriveType == DriveType.Fixed && drive.Name == cloneDrive.Name);
            }
            else
            {
                // Otherwise a fixed drive is usable only when its root directory lacks the
                // read-only attribute; reading RootDirectory.Attributes can throw for a drive that
                // is not ready, and UpdateDrive's catch then leaves that drive out.
                isFixed = (drive.DriveType == DriveType.Fixed && ((drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0));
            }
            bool isNetwork = drive.DriveType == DriveType.Network;
            // IsReady is checked last, so a removable, network or fixed drive with no media still
            // counts as unavailable.
            return (isRemovable || isFixed || isNetwork) && drive.IsReady;
        }

        /// <summary>
        /// Takes the first two characters of the drive name to make them comparable.
        /// </summary>
        /// <param name="driveName">The drive name to correct</param>
        /// <returns>a trimmed volume name</returns>
        private string NormalizeDriveName(string driveName)
        {
            // Expects at least two characters; a shorter or null name throws, and DisposeToolbar
            // passes that exception on to its caller.
            return driveName.Substring(0, 2).ToUpperInvariant();
        }

        private static bool IsSystemDrive(DriveInfo drive)
        {
            // Matches only the exact name "C:\", so a system installed on another letter is not
            // found and UncheckNode throws.
            return drive.Name == @"C:\";
        }

        private static bool IsDriveAvailable(DriveStatusInfo status)
        {
            return status.IsAvailable;
        }

        private DriveInfo systemDrive;
        private DriveInfo cloneDrive;
    }
}
