using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.FileSystem;

namespace PRIRORA.TalbeVik
{
    internal class MenuItemTable
    {
        const string SystemDriveName = "SYS";
        const string HardDriveName = "HD";
        const string DefaultDriveName = "DSK";

        private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo> ();
        private readonly object drivesLock = new object ();

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource ("CurrentDrives", true);

        private DriveInfo systemDrive;
        private DriveInfo dataDrive;

        private static Predicate<DriveInfo> isCDrivePredicate;
        private static Func<DriveStatusInfo, bool> isAvailableFunc;

        public MenuItemTable ()
        {
        }   // end of MenuItemTable

        public string RegisterMenu
        {
            get
            {
                return systemDrive.Name;
            }   // end of get
        }   // end of RegisterMenu

        public string ToggleDevice
        {
            get
            {
                return dataDrive.Name;
            }   // end of get
        }   // end of ToggleDevice

        public void AllocateCommand()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives ();
            DriveInfo[] searchDrives = allDrives;

            if (isCDrivePredicate == null) isCDrivePredicate = IsCDrive;

            int index = Array.FindIndex (searchDrives, isCDrivePredicate);
            if (index >= 0)
            {
                systemDrive = allDrives[index];
                if (ProcessUtil.SelectPartition && index + 1 < allDrives.Length)
                    dataDrive = allDrives[index + 1];
                else
                    dataDrive = systemDrive;
                return;                
            }
            traceSource.TraceEvent (
                TraceEventType.Critical, 
                0, 
                "Cannot find the 'C:' disk drive!");
            // No C: drive is fatal: RegisterMenu and ToggleDevice dereference systemDrive and
            // dataDrive, so they throw until this method has succeeded.
            throw new InvalidOperationException ("Cannot find C: disk drive!");
        }   // end of AllocateCommand

        public void PrintGroup()
        {
            lock (drivesLock)
            {
                foreach (KeyValuePair<string, DriveStatusInfo> pair in drives)
                {
                    pair.Value.IsAvailable = false;
                }   // end of foreach
            }   // end of lock
        }   // end of PrintGroup

        /// <summary>
        /// Update the combination of available drives and known drives.
        /// Called once upon startup and when a volume change is detected.
        /// </summary>
        public void LoadClient()
        {
            // Entries are never removed; every known drive is first marked unavailable so that
            // drives missing from this scan stay in the table but drop out of ShowIcon.
            PrintGroup();

            // Must run after AllocateCommand, since labelling and the writable check read the
            // system and data drives.
            lock (drivesLock)
            {
                DriveInfo[] allDrives = DriveInfo.GetDrives ();
                foreach (DriveInfo drive in allDrives)
                {
                    UpdateDrive (drive);
                }   // end of foreach
            }   // end of lock
        }   // end of LoadClient

        /// <summary>
        /// Predefined drive name (system, hard, network, etc) by the passed in drive name
        /// </summary>
        /// <param name="driveName"></param>
        /// <returns></returns>
        public string BuildServer(string driveName)
        {
            lock (drivesLock)
            {
                // The name is reduced to its drive letter and colon, so "D:" and "D:\" find the
                // same entry.
                if (drives.TryGetValue (NormalizeDriveName(driveName), out DriveStatusInfo info))
                    return info.UserName;
            }   // end of lock

            // Unknown drives get the generic DSK label rather than null.
            return DefaultDriveName;
        }   // end of BuildServer

        /// <summary>
        /// List of available drives
        /// </summary>
        /// <returns></returns>
        public List<DriveStatusInfo> ShowIcon()
        {
            lock (drivesLock)
            {
                var values = drives.Values;
                // The delegate is cached in a static field and built only on first use.
                if (isAvailableFunc == null) isAvailableFunc = IsDriveAvailable;

                // ToList makes a copy inside the lock, so callers can enumerate it after the lock
                // is released; the entries themselves are shared and may change on a later
                // refresh.
                return values.Where (isAvailableFunc).ToList ();
            }   // end of lock
        }   // end of ShowIcon

        /// <summary>
        /// Update drive
        /// </summary>
        /// <param name="drive"></param>
        private void UpdateDrive(DriveInfo drive)
        {
            try
            {
                // The check is for Information but the event is written at Verbose, so this
                // message appears only when the switch allows both levels.
                if (traceSource.Switch.ShouldTrace (TraceEventType.Information))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "UpdateDrive called with type={0} name={1} isready={2}",
                        drive.DriveType,
                        drive.Name,
                        drive.IsReady);
                }

                // Map the drive name to our encoded version
                string key = NormalizeDriveName (drive.Name);

                // If this is a known drive then update our data
                if (drives.ContainsKey (key))
                {
                    // The existing entry keeps its label; only the system drive object and
                    // availability are refreshed.
                    drives[key].SystemDriveInfo = drive;
                    drives[key].IsAvailable = IsRemovableNonRomDrive (drive);

                    traceSource.TraceEvent(
                         TraceEventType.Verbose,
                         0,
                         "UpdateDrive updated {0} {1} {2}",
                         drives[key].SystemDriveInfo.Name,
                         drives[key].UserName,
                         drives[key].IsAvailable);

                }
                else
                {
                    // Otherwise add this new drive info to our table
                    DriveStatusInfo info = new DriveStatusInfo(drive);
                    info.UserName = DriveName (drive);
                    info.IsAvailable = IsRemovableNonRomDrive (drive);
                    drives[key] = info;
                    traceSource.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "UpdateDrive added {0} {1}",
                        info.SystemDriveInfo.Name,
                        info.UserName);
                }   // end of else
            }   // end of try
            catch (Exception ex)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "UpdateDrive threw {0}", 
                    ex);
            }   // end of catch
        }   // end of UpdateDrive

        private string GetDriveTypeName(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return HardDriveName;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return DefaultDriveName;
            }   // end of switch
        }   // end GetDriveTypeName

        private string DriveName(DriveInfo drive)
        {
            // The number is one more than the count of entries already of this type, so labels
            // depend on scan order, e.g. two removable drives found in turn become USB1 and USB2.
            // Labels are fixed on first sight and kept across refreshes.
            int i = DriveTypeCount (drive.DriveType) + 1;

            // Check if we have a fixed hard drive
            if (drive.DriveType == DriveType.Fixed)
            {
                // Under SelectPartition, C: is labelled SYS and the data drive gets the bare HD
                // label; otherwise C: itself is the data drive and becomes HD. Other fixed drives
                // get a number, so with one HD already counted the next fixed drive is HD2.
                if (ProcessUtil.SelectPartition &&
                    drive.Name == RegisterMenu)
                    return SystemDriveName;
                else if (drive.Name == ToggleDevice)
                    return HardDriveName;
                else
                    return HardDriveName + i;
            }   // end of else
            else
            {
                return GetDriveTypeName(drive.DriveType) + i;
            }   // end of else
        }   // end of DriveName

        /// <summary>
        /// Get number of drives from the existing list with the drive type
        /// </summary>
        /// <param name="driveType"></param>
        /// <returns></returns>
        private int DriveTypeCount(DriveType driveType)
        {
            var count = drives.Values.Count(info =>
            info.AddedDriveType == driveType);
            return count;
        }   // end of DriveTypeCount

        /// <summary>
        /// Check whether the passed in Drive is any of these: removable, non-readonly, or network drive
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        private bool IsRemovableNonRomDrive(DriveInfo drive)
        {
            bool isRemovable =
                drive.DriveType == DriveType.Removable;
            bool isWritableFixed;
            // Under SelectPartition only the data drive counts as a writable fixed drive, whatever
            // its attributes; otherwise any fixed drive whose root is not read-only qualifies. CD
            // drives never count as available.
            if (ProcessUtil.SelectPartition)
                isWritableFixed =
                    drive.DriveType == DriveType.Fixed &&
                    drive.Name == dataDrive.Name;
            else
                isWritableFixed =
                    drive.DriveType == DriveType.Fixed &&
                    (drive.RootDirectory.Attributes
                    & FileAttributes.ReadOnly) == 0;
                    
            bool isNetwork =
                drive.DriveType == DriveType.Network;

            return (isRemovable || isWritableFixed ||
                isNetwork) && drive.IsReady;
        }   // end of IsRemovableNonRomDrive

        /// <summary>
        /// Drive.Name is like "C:\", we use its first two characters ("C:") as the key.
        /// </summary>
        /// <param name="driveName"></param>
        /// <returns></returns>
        private string NormalizeDriveName(string driveName)
        {
            // Assumes the name has at least two characters, as a root like "C:\" does; a shorter
            // name throws, and UpdateDrive logs that and skips the drive.
            return driveName.Substring(0, 2).ToUpperInvariant();
        }   // end of NormalizeDriveName

        private static bool IsCDrive(DriveInfo drive)
        {
            return drive.Name == "C:\\";
        }   // end of IsCDrive

        private static bool IsDriveAvailable(DriveStatusInfo info)
        {
            return info.IsAvailable;
        }   // end of IsDriveAvailable
    }   // end of MenuItemTable
}   // end of namespace TalbeVik
