namespace PRIRORA.TalbeVik
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Class to track the current drives attached to the SYSTEM.
    /// </summary>
    internal class CurrentDrives
    {
        /// <summary>Drive type system drive</summary>
        private const string SystemPrefix = "SYS";

        /// <summary>Drive type hard disk drive</summary>
        private const string HdPrefix = "HD";

        /// <summary>Drive type DATA</summary>
        private const string DataPrefix = "DSK";

        /// <summary>Trace source used for printing information</summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("CurrentDrives", true);


        /// <summary>Container drive on the SYSTEM.</summary>
        private DriveInfo systemDrive;

        /// <summary>
        ///     Indicates the current DSK drive instance on console
        /// </summary>
        private DriveInfo dataDrive;

        /// <summary>Lock for the dictionary.</summary>
        private readonly object driveStatusLock = new object();

        /// <summary>Drive status dictionary.</summary>
        private readonly Dictionary<string, DriveStatusInfo> driveStatuses = new Dictionary<string, DriveStatusInfo>();

        /// <summary>
        ///     Gets the system drive name.
        /// </summary>
        public string SystemDriveName
        {
            // Null until Initialize has found the system drive, so reading this earlier throws.
            get { return systemDrive.Name; }
        }

        /// <summary>
        ///     Gets the Data drive name.
        /// </summary>
        public string DataDriveName
        {
            // Null until Initialize runs; off a console it names the same drive as
            // SystemDriveName.
            get { return dataDrive.Name; }
        }

        /// <summary>
        ///     Get drive information from system
        /// </summary>
        public void Initialize()
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            // The system drive is matched only by the exact root "C:\", so a missing C: fails
            // startup.
            int index = Array.FindIndex(drives, IsSystemDrive);

            if (index >= 0)
            {
                systemDrive = drives[index];

                // Data drive is the drive after system drive when console is running in PIW env.
                if (ProcessUtil.IsOnAConsole && index + 1 < drives.Length)
                {
                    // Relies on GetDrives order: the drive listed right after C: is taken as the
                    // data drive; if C: is the last drive listed, C: itself is used.
                    dataDrive = drives[index + 1];
                }
                else
                {
                    dataDrive = systemDrive;
                }
            }
            else
            {
                Console.WriteLine(@"Cannot find system disk!");

                // Initialize throws rather than leaving the drive fields null, since the name
                // properties and naming rules read them.
                throw new InvalidOperationException("Cannot find system disk!");
            }
        }

        /// <summary>
        ///     Update all drives to be unavailable.
        ///     Only drives with updated infromation will be marked as available.
        /// </summary>
        public void MarkAllUnavailable()
        {
            // Update drive information in dictionary.
            lock (driveStatusLock)
            {
                foreach (KeyValuePair<string, DriveStatusInfo> item in driveStatuses)
                {
                    // Entries are never removed, so a drive that has gone keeps its user name and
                    // only turns unavailable.
                    item.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        ///     Keep the current drives's information in the dictionary.
        /// </summary>
        public void UpdateDrives()
        {
            // Update drive information in dictionary.
            lock (driveStatusLock)
            {
                // Every entry is cleared first so a drive absent from this scan stays unavailable;
                // the lock is held across both steps.
                MarkAllUnavailable();

                // Get all the drives.
                DriveInfo[] drives = DriveInfo.GetDrives();

                foreach (DriveInfo drive in drives)
                {
                    // update on the info we care about
                    UpdateDrive(drive);
                }
            }
        }

        /// <summary>
        ///     Return the user name of a drive.
        /// </summary>
        /// <param name="driveName">Drive's letter</param>
        /// <returns>Drive's user name, DSK if no drive found</returns>
        public string GetDriveUserName(string driveName)
        {
            lock (driveStatusLock)
            {
                DriveStatusInfo currentDriveStatus;

                // Lookup uses the first two characters, so "E:" and "E:\" reach the same entry; a
                // name shorter than two characters throws.
                if (driveStatuses.TryGetValue(GetDriveKey(driveName), out currentDriveStatus))
                {
                    return currentDriveStatus.UserName;
                }
            }

            // An unknown drive gets the bare data prefix, with no number.
            return DataPrefix;
        }

        /// <summary>
        ///     Return the drives that are currently available.
        /// </summary>
        /// <returns>List of available drives.</returns>
        public List<DriveStatusInfo> GetAvailableDrives()
        {
            lock (driveStatusLock)
            {
                // ToList copies the entries inside the lock, but the DriveStatusInfo objects are
                // shared and can change after return.
                return driveStatuses.Values.Where(IsDriveStatusAvailable).ToList();
            }
        }

        /// <summary>
        ///     Update the drive information.
        /// </summary>
        /// <param name="drive">newly created drive info</param>
        private void UpdateDrive(DriveInfo drive)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", drive.DriveType, drive.Name, drive.IsReady);
            string driveKey = GetDriveKey(drive.Name);
            // The caller must hold driveStatusLock; this method takes no lock itself.
            if (driveStatuses.ContainsKey(driveKey))
            {
                // Drive exist, update the drive info and mark it as available.
                driveStatuses[driveKey].SystemDriveInfo = drive;
                driveStatuses[driveKey].IsAvailable = IsDriveAvailable(drive);
                // An existing entry keeps its first user name even if the drive type changed.
                Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", driveStatuses[driveKey].SystemDriveInfo.Name, driveStatuses[driveKey].UserName, driveStatuses[driveKey].IsAvailable);
                return;
            }

            // new drive occurs, add it.
            var newDriveStatus = new DriveStatusInfo(drive)
            {
                UserName = GetNewDriveName(drive),
                IsAvailable = IsDriveAvailable(drive)
            };

            // Add it to the dictionary.
            driveStatuses[driveKey] = newDriveStatus;

            // The user name is fixed when a drive is first seen and stays stable across rescans.
            Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", newDriveStatus.SystemDriveInfo.Name, newDriveStatus.UserName);
        }

        /// <summary>
        ///     The drive's user name would be prefixed with NET, USB, CD, HD, DSK
        /// </summary>
        /// <param name="driveType">Drive type</param>
        /// <returns>userName</returns>
        private string GetDrivePrefix(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    // Fixed drives are named in GetNewDriveName and reach this only for the HD
                    // prefix.
                    return HdPrefix;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
            }

            // Unknown, NoRootDirectory and Ram drive types fall back to the data prefix.
            return DataPrefix;
        }

        /// <summary>
        ///     Calculate the new drive's new name.
        /// </summary>
        /// <param name="drive">target drive.</param>
        /// <returns>Drive name.</returns>
        private string GetNewDriveName(DriveInfo drive)
        {
            // Numbering counts all known drives of the type, available or not; with two USB
            // entries already stored the next one is "USB3", so numbers are never reused.
            int n = CountDrivesOfType(drive.DriveType) + 1;

            if (drive.DriveType == DriveType.Fixed)
            {
                // Off a console the system and data drive are the same, so C: is named "HD" rather
                // than "SYS".
                if (ProcessUtil.IsOnAConsole && drive.Name == SystemDriveName)
                {
                    return SystemPrefix;
                }

                // The data drive gets the bare "HD"; other fixed drives are numbered, and the
                // system and data drives still count, so the first extra one is usually "HD3".
                if (drive.Name == DataDriveName)
                {
                    return HdPrefix;
                }

                return HdPrefix + n;
            }

            return GetDrivePrefix(drive.DriveType) + n;
        }

        /// <summary>
        ///     Return the same type drive number
        /// </summary>
        /// <param name="driveType">target drive</param>
        /// <returns>number of drives with same type</returns>
        private int CountDrivesOfType(DriveType driveType)
        {
            // Compares the type recorded when each entry was added, so later type changes do not
            // affect numbering.
            int result = driveStatuses.Values.Count(s => s.AddedDriveType == driveType);
            
            return result;
        }

        /// <summary>
        ///     Check if the disk is available.
        /// </summary>
        /// <param name="drive">Target drive.</param>
        /// <returns>Available to use.</returns>
        private bool IsDriveAvailable(DriveInfo drive)
        {
            bool removableDrive = drive.DriveType == DriveType.Removable;
            bool hardDiskDrive;
            if (ProcessUtil.IsOnAConsole)
            {
                // On a console the only usable fixed drive is the data drive, so the system drive
                // is never offered.
                hardDiskDrive = (drive.DriveType == DriveType.Fixed) && (drive.Name == DataDriveName);
            }
            else 
            {
                // Off a console any ready fixed drive whose root is not read-only counts; the
                // attributes are read only once the drive is ready.
                hardDiskDrive = (drive.DriveType == DriveType.Fixed) && drive.IsReady && (drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;
            }
            
            bool networkDrive = drive.DriveType == DriveType.Network;

            // CD drives are never available, whatever their state.
            return (removableDrive || hardDiskDrive || networkDrive) && drive.IsReady;
        }

        private string GetDriveKey(string driveName)
        {
            // Key is the drive letter plus colon, e.g. "D:\" becomes "D:".
            return driveName.Substring(0, 2).ToUpperInvariant();
        }

        private static bool IsSystemDrive(DriveInfo drive)
        {
            return drive.Name == "C:\\";
        }

        private static bool IsDriveStatusAvailable(DriveStatusInfo driveStatus)
        {
            return driveStatus.IsAvailable;
        }
    }
}
