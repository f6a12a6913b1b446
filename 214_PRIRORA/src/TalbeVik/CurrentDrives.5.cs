using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    class CurrentDrives
    {
        #region drivefunctions

        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("CurrentDrives");

        // Known drives, keyed by drive letter
        readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();

        // "Read only" root drive at startup
        public string SystemDriveName { get { return systemDrive.Name; } }

        // Windows Embedded root drive at start up to match C,D,E,F,G,etc. (if more than 1 HDD)
        public string UserDataDriveName { get { return userDataDrive.Name; } }

        readonly object drivesLock = new object();

        // Assume the first drive is the system drive and the second is the user data drive
        DriveInfo systemDrive;
        DriveInfo userDataDrive;

        const string HardDriverDrives = "HD";
        const string SystemDrives = "SYS";
        const string DataDrives = "DSK";

        public void Initialize()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            int index = Array.FindIndex(allDrives, drive => drive.Name == @"C:\");
            if (index >= 0)
            {
                systemDrive = allDrives[index];  		    // DriveInfo for System Drive
                // On a console this takes the drive that follows C:; if C: is last, C: itself is
                // used.
                if (ProcessUtil.IsOnAConsole && index + 1 < allDrives.Length)
                    userDataDrive = allDrives[index + 1];	// DriveInfo for the User Data Drive
                else
                    userDataDrive = allDrives[index];
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Critical, 0, @"Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        // Sets the IsAvailable field to false for all the known drives
        // Next we re-update those list that are really available by checking all the drives.
        public void MarkAllUnavailable()
        {
            lock(drivesLock)
            {
                foreach (var entry in drives)
                {
                    entry.Value.IsAvailable = false;
                }
            }
        }

        public void Refresh()
        {
            // Entries are never removed, so a drive that has gone keeps its key and label but
            // shows as unavailable until it comes back. The marking runs under the same lock as the
            // rescan, so no reader sees every drive as unavailable in between.
            lock(drivesLock)
            {
                MarkAllUnavailable();
                foreach(var drive in DriveInfo.GetDrives())
                {
                    UpdateDrive(drive);
                }
            }
        }


        public string GetUserName(string driveName)
        {
            lock(drivesLock)
            {
                DriveStatusInfo driveStatus;
                if (drives.TryGetValue(GetDriveKey(driveName), out driveStatus))
                    return driveStatus.UserName;
            }
            // Drives that have never been seen get the generic data-drive label with no number.
            return DataDrives;
        }

        public List<DriveStatusInfo> GetAvailableDrives()
        {
            lock(drivesLock)
            {
                return drives.Values.Where(drive => drive.IsAvailable).ToList();
            }
        }

        void UpdateDrive(DriveInfo drive)
        {
            try
            {
                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                    traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}",
                        drive.DriveType, drive.Name, drive.IsReady);

                // Keys are the first two characters, such as "E:" from "E:\", so a drive
                // reappearing under the same letter keeps its first label.
                string key = GetDriveKey(drive.Name);

                if (drives.ContainsKey(key))
                {
                    drives[key].SystemDriveInfo = drive;
                    drives[key].IsAvailable = IsDriveAvailable(drive);
                    traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}",
                                                drives[key].SystemDriveInfo.Name, drives[key].UserName,
                                                drives[key].IsAvailable);
                }
                else
                {
                    // The label is fixed when the drive is first added and is not recomputed even
                    // if a later drive in that letter slot has another type.
                    DriveStatusInfo driveStatus = new DriveStatusInfo(drive);
                    driveStatus.UserName = CreateUserName(drive);
                    driveStatus.IsAvailable = IsDriveAvailable(drive);

                    drives[key] = driveStatus;

                    traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}",
                                                driveStatus.SystemDriveInfo.Name, driveStatus.UserName);

                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        string GetDriveTypePrefix(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:	        // Fixed drive such as a hard disk drive.
                    return HardDriverDrives;
                case DriveType.Network:         // Network drive.
                    return "NET";
                case DriveType.Removable:       // Removable drive such as a Universal Serial Bus (USB) flash drive.
                    return "USB";
                case DriveType.CDRom:	            // CD-ROM or DVD disk. 
                    return "CD";
                default:
                    return DataDrives;       // RAMDisk and unknown drives.
            }
        }

        string CreateUserName(DriveInfo drive)
        {
            // Numbering counts drives of the same type already known, so the third USB drive found
            // gets "USB3"; the order of first sight sets the number.
            var number = CountDrivesOfType(drive.DriveType) + 1;
            if (drive.DriveType == DriveType.Fixed)
            {
                if (ProcessUtil.IsOnAConsole)
                {
                    if (drive.Name == SystemDriveName)
                        return SystemDrives;
                }
                // The user data drive gets a bare "HD"; other fixed drives carry their count, so
                // one seen after two known fixed drives becomes "HD3".
                return drive.Name == UserDataDriveName ? HardDriverDrives : HardDriverDrives + number;	
            }
            return GetDriveTypePrefix(drive.DriveType) + number;
        }

        int CountDrivesOfType(DriveType driveType)
        {
            return drives.Values.Count(element => element.AddedDriveType == driveType);
        }

        bool IsDriveAvailable(DriveInfo drive)
        {
            var isRemovable = drive.DriveType == DriveType.Removable;
            bool output;

            if (ProcessUtil.IsOnAConsole)
            {
                // On a console the only fixed drive counted as usable is the user data drive.
                output = drive.DriveType == DriveType.Fixed && drive.Name == userDataDrive.Name;
            }
            else
            {
                // Off a console any fixed drive whose root folder is not read-only counts as
                // usable.
                output = drive.DriveType == DriveType.Fixed &&
                              ((drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
            }

            var isNetwork = drive.DriveType == DriveType.Network;

            // Removable and network drives count whatever their contents, but every drive must
            // also report IsReady.
            return (isRemovable || output || isNetwork) && drive.IsReady;
        }

        string GetDriveKey(string driveName)
        {
            // Throws for a name shorter than two characters.
            return driveName.Substring(0, 2).ToUpperInvariant();
        }
        #endregion
    }
}
