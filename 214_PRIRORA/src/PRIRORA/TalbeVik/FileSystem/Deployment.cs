using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// The Deployment class manages the 'CurrentDrives' system.
    /// </summary>
    /// <remarks>
    /// It tracks removable drives that can be used for Save/Restore and detects
    /// that a drive has been removed.
    /// </remarks>
    internal class Deployment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Deployment"/> class.
        /// </summary>
        public Deployment()
        {
        }

        /// <summary>
        /// Gets the CurrentDrives trace source.
        /// </summary>
        /// <value>The CurrentDrives trace source.</value>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("CurrentDrives");

        /// <summary>
        /// Gets the name of the drive we use as the main system drive.
        /// </summary>
        /// <value>The name of the system drive.</value>
        public string SystemDriveName { get { return systemDrive.Name; } }

        /// <summary>
        /// Gets the name of the drive we use as the boot drive.
        /// </summary>
        /// <value>The name of the boot drive.</value>
        public string BootDriveName { get { return bootDrive.Name; } }

        /// <summary>
        /// Gets the string we use in key names for fixed drives.
        /// </summary>
        /// <value>The string for fixed drives.</value>
        private const string fixedDrive = "HD";

        /// <summary>
        /// Gets the string we use in key names for the main system drive.
        /// </summary>
        /// <value>The string for the main system drive.</value>
        private const string mainDrive = "SYS";

        /// <summary>
        /// Gets the string we use in key names for unknown drives.
        /// </summary>
        /// <value>The string for unknown drives.</value>
        private const string unknownDrive = "DSK";

        /// <summary>
        /// Gets the system drive. We expect this to always be C:.
        /// </summary>
        /// <value>The system drive.</value>
        private DriveInfo systemDrive;

        /// <summary>
        /// Gets the boot drive. We expect this to be the drive listed after the system drive.
        /// </summary>
        /// <value>The boot drive.</value>
        private DriveInfo bootDrive;

        /// <summary>
        /// Gets the current drives.
        /// </summary>
        /// <value>The current drives.</value>
        private readonly Dictionary<string, DriveStatusInfo> currentDrives = new Dictionary<string, DriveStatusInfo>();

        /// <summary>
        /// Gets the locking object.
        /// </summary>
        /// <value>The locking object.</value>
        private readonly object driveLock = new object();

        /// <summary>
        /// Gets the system drive.
        /// </summary>
        /// <exception cref="InvalidOperationException">We cannot find the C: disk drive.</exception>
        public void GetSystemDrive()
        {
            DriveInfo[] systemDrives = DriveInfo.GetDrives();
            // DriveInfo.Name for a local drive carries a trailing backslash, so the match is
            // against "C:\\" rather than "C:".
            int posC = Array.FindIndex(systemDrives, drv => drv.Name == "C:\\");
            if (posC >= 0)
            {
                systemDrive = systemDrives[posC];
                // With SaveIcon set, the boot drive is whichever drive GetDrives lists straight
                // after C:. If C: is the last entry, C: itself is used as the boot drive.
                if (ProcessUtil.SaveIcon && posC + 1 < systemDrives.Length)
                    bootDrive = systemDrives[posC + 1];
                else
                    bootDrive = systemDrive;
            }
            else
            {
                TraceSource.TraceEvent(
                    TraceEventType.Critical,
                    0,
                    "Cannot find the 'C:' disk drive!");
                // This runs after the trace so the Critical event is recorded before callers see
                // the exception. SystemDriveName and BootDriveName dereference null until this
                // method has succeeded.
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }
        

        /// <summary>
        /// Starts to update the drive records by indicating that nothing is connected.
        /// </summary>
        public void StartUpdatingRecords()
        {
            lock (driveLock)
            {
                foreach (var drive in currentDrives)
                {
                    // Every known drive is marked unavailable first, so a drive that has been
                    // removed stays unavailable because GetDrives no longer reports it. Entries
                    // are never deleted, which keeps each drive's user name the same if it is
                    // reconnected.
                    drive.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Updates the drive records.
        /// </summary>
        public void UpdateDrives()
        {
            // This takes driveLock and releases it before the lock below, so another caller can
            // read the dictionary briefly while every drive shows as unavailable.
            StartUpdatingRecords();
            lock (driveLock)
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (var drive in drives)
                {
                    UpdateDrive(drive);
                }
            }
        }

        /// <summary>
        /// Gets the user name of the drive with the specified name.
        /// </summary>
        /// <param name="name">The name of the drive.</param>
        /// <returns>The user name of the drive with the specified name or "DSK" if we cannot find it.</returns>
        public string GetDriveWithName(string name)
        {
            lock (driveLock)
            {
                DriveStatusInfo result;
                // The name is cut to its first two characters, so "E:" and "E:\\" find the same
                // entry. A name shorter than two characters throws ArgumentOutOfRangeException
                // from Substring.
                if (currentDrives.TryGetValue(DriveNameToKeyString(name), out result))
                    return result.UserName;
            }
            // An unknown drive gets "DSK", the same label DriveTypeToName gives to drive types it
            // does not recognise.
            return unknownDrive;
        }

        /// <summary>
        /// Gets a list of available drives.
        /// </summary>
        /// <returns>A list of the drives that are currently available.</returns>
        public List<DriveStatusInfo> AvailableDrives()
        {
            lock (driveLock)
            {
                // Availability is rechecked under the lock before filtering, so a drive that
                // became unready since the last UpdateDrives is left out.
                ConditionFactory.ReduceBuilder<DriveStatusInfo>(currentDrives.Values, RefreshAvailability);
                // ToList copies the result, so callers can enumerate it after the lock is
                // released.
                return currentDrives.Values.Where(info => info.IsAvailable).ToList();
            }
        }

        /// <summary>
        /// Update the drive details for a drive
        /// </summary>
        /// <param name="drive">The drive to update.</param>
        private void UpdateDrive(DriveInfo drive)
        {
            try
            {
                // The check skips building this message when Information tracing is off. Reading
                // IsReady on a drive that is not ready is still cheap.
                if (TraceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", drive.DriveType, drive.Name, drive.IsReady);
                }
                var driveKey = DriveNameToKeyString(drive.Name);
                // An existing key keeps its user name and only refreshes the DriveInfo and
                // availability, so labels never change across updates.
                if (currentDrives.ContainsKey(driveKey))
                {
                    currentDrives[driveKey].SystemDriveInfo = drive;
                    currentDrives[driveKey].IsAvailable = IsAvailableDrive(drive);
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}",
                        currentDrives[driveKey].SystemDriveInfo.Name, currentDrives[driveKey].UserName, currentDrives[driveKey].IsAvailable);
                }
                else
                {
                    var drvInfo = new DriveStatusInfo(drive);
                    // The name must be made before the new entry is stored, because CountDriveType
                    // counts the entries already present. For example, with two Removable drives
                    // known, the third becomes "USB3".
                    drvInfo.UserName = MakeUserNameForDrive(drive);
                    drvInfo.IsAvailable = IsAvailableDrive(drive);
                    currentDrives[driveKey] = drvInfo;
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}",
                        drvInfo.SystemDriveInfo.Name, drvInfo.UserName);
                }
            }
            catch (Exception ex)
            {
                // A failure on one drive is logged and swallowed, so the rest of the drives in
                // UpdateDrives are still processed.
                TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        /// <summary>
        /// Turns a drive type into the string we use in logical names.
        /// </summary>
        /// <param name="t">The drive type to analyse.</param>
        /// <returns>The string value that represents the drive type.</returns>
        private string DriveTypeToName(DriveType t)
        {
            switch (t)
            {
                case DriveType.Fixed: return fixedDrive;
                case DriveType.Network: return "NET";
                case DriveType.Removable: return "USB";
                case DriveType.CDRom: return "CD";
                default: return unknownDrive;
            }
        }

        /// <summary>
        /// Makes the user name for drive.
        /// </summary>
        /// <param name="drive">The drive to generate a username for.</param>
        /// <returns>A username for the drive.</returns>
        private string MakeUserNameForDrive(DriveInfo drive)
        {
            // try to generate a proper drive name, but if not then
            // just use 'dsk' so that users can use the EnableDrive etc options
            // to force the issue.
            var num = CountDriveType(drive.DriveType) + 1;
            if (drive.DriveType == DriveType.Fixed)
            {
                // With SaveIcon set, C: is labelled "SYS" and the following boot drive is labelled
                // "HD". Without it, the boot drive is C: itself, which is labelled "HD".
                if (ProcessUtil.SaveIcon && drive.Name == SystemDriveName)
                    return mainDrive;
                else if (drive.Name == BootDriveName)
                    return fixedDrive;
                else
                    return fixedDrive + num;
            }
            else
                return DriveTypeToName(drive.DriveType) + num;
        }

        /// <summary>
        /// Counts the drive type.
        /// </summary>
        /// <param name="driveType">Type of the drive.</param>
        /// <returns>The number of known drives of this type.</returns>
        private int CountDriveType(DriveType driveType)
        {
            // This counts by the type recorded when the drive was first added, so numbering
            // follows insertion order. After "HD" or "SYS" has been taken, the next fixed drive
            // can still be numbered "HD2".
            return currentDrives.Values.Count(info => info.AddedDriveType == driveType);
        }

        /// <summary>
        /// Determines if this is an available drive. Removable, network and fixed drives must be ready
        /// in their current state; fixed drives must be the boot drive or, when not using a separate
        /// boot drive, must not be read-only. We do not save to CDRoms, so we ignore them.
        /// </summary>
        /// <param name="drive">Drive.</param>
        /// <returns>
        ///   <c>true</c> if the specified drive is available; otherwise, <c>false</c>.</returns>
        private bool IsAvailableDrive(DriveInfo drive)
        {
            try
            {
                var usualDrive = drive.DriveType == DriveType.Removable;
                bool systemDrive;
                // With SaveIcon set, the only fixed drive allowed is the boot drive. Otherwise,
                // any fixed drive whose root directory is not read-only is allowed.
                if (ProcessUtil.SaveIcon)
                    systemDrive = (drive.DriveType == DriveType.Fixed) && (drive.Name == this.bootDrive.Name);
                else
                    systemDrive = (drive.DriveType == DriveType.Fixed) && ((drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
                var networkDrive = drive.DriveType == DriveType.Network;
                // IsReady is checked last. CD-ROM and unknown drive types are never available.
                return (usualDrive || systemDrive || networkDrive) && drive.IsReady;
            }
            catch (Exception)
            {
                // An I/O error while reading attributes, for example on a disconnected network
                // drive, counts as unavailable instead of failing the caller.
                return false;
            }
        }

        /// <summary>
        /// Not all drive names are 3 characters long. (like 'C:\ ')
        /// </summary>
        /// <param name="name">The name of the drive to convert.</param>
        /// <returns>The name of the drive, truncated to be 2 characters long.</returns>
        private string DriveNameToKeyString(string name)
        {
            // "C:\\" becomes "C:", so keys are always exactly two characters.
            return name.Substring(0, 2).ToUpperInvariant();
        }

        /// <summary>
        /// Refreshes whether a drive is available.
        /// </summary>
        /// <param name="info">The information about the drive to check.</param>
        private void RefreshAvailability(DriveStatusInfo info)
        {
            info.IsAvailable = IsAvailableDrive(info.SystemDriveInfo);
        }

    }
}
