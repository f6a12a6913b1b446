using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Options;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.Platform
{
    /// <summary>
    /// a handler of drive changes eg. connect a new usb stick, to keep track of which drive is which drive
    /// </summary>
    class CurrentDrives
    {
        private const string SystemDriveLabel = "SYS"; // we call the OS drive that
        private const string HardDriveLabel = "HD"; // regular drive name
        private const string DefaultDriveLabel = "DSK";

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CurrentDrives");

        private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>(); // disk drive is not the same as drive name. device has 1 disk drive and N drives
        private readonly object drivesLock = new object();

        private DriveInfo systemDrive; // system partition
        private DriveInfo windowsDrive; // windows partition is different from system partition on mac

        /// <summary>
        /// default constructor
        /// </summary>
        public CurrentDrives()
        {
        }

        /// <summary>
        /// Disk name of partition where the OS is installed
        /// </summary>
        public string SystemDriveName
        {
            // Throws NullReferenceException until InitializeSystemDrives has run and found C:.
            get => this.systemDrive.Name;
        }

        public string WindowsDriveName
        {
            // Same as SystemDriveName except on OSX, where it is the drive listed right after C:.
            get => this.windowsDrive.Name;
        }

        /// <summary>
        /// to get partitions at the start when the drive changed event is not available
        /// </summary>
        public void InitializeSystemDrives()
        {
            DriveInfo[] devices = DriveInfo.GetDrives();
            int index = Array.FindIndex(devices, device => (device.Name == "C:\\" || device.Name == "/"));
            if (index >= 0)
            {

                this.systemDrive = devices[index];

                // if platform is osx, TE-4867
                // ensure windows partition is r/w 
                // but system is r/o
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.MacOS && index + 1 < devices.Length)
                {
                    // Takes the next entry in GetDrives order; if C: is listed last, C: itself is
                    // used.
                    this.windowsDrive = devices[index + 1];
                }
                else
                {
                    this.windowsDrive = this.systemDrive;
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                // Without C: neither partition is set, and both name properties and the OSX
                // writability check depend on them.
                throw new InvalidOperationException(@"Cannot find C: disk drive!");
            }
        }

        /// <summary>
        /// sets the availability to false at the start without removing the drive name
        /// </summary>
        public void MarkAllUnavailable()
        {
            lock (this.drivesLock)
            {
                foreach (KeyValuePair<string, DriveStatusInfo> entry in this.drives)
                {
                    // Entries are never removed, so a drive that comes back under the same letter
                    // keeps its old user name.
                    entry.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// updates the list of drives available by detecting all drives on system
        /// </summary>
        public void RefreshDrives()
        {
            // Marking runs under the refresh lock, so GetAvailableDrives never sees every entry
            // as unavailable in between.
            lock (this.drivesLock)
            {
                this.MarkAllUnavailable();
                foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
                {
                    // Any drive letter missing from this pass stays marked unavailable until it is
                    // seen again.
                    this.UpdateDrive(driveInfo);
                }
            }
        }

        /// <summary>
        /// get the user facing name of a drive eg. HD, HD2, USB1
        /// </summary>
        /// <param name="driveName">Drive name</param>
        /// <returns>device name</returns>
        public string GetDriveUserName(string driveName)
        {
            lock (this.drivesLock)
            {
                // Lookup is by the first two characters, so "D:\" and "D:\folder" resolve to the
                // same entry.
                if (this.drives.TryGetValue(this.GetDriveKey(driveName), out DriveStatusInfo status))
                {
                    return status.UserName;
                }
            }

            // Unknown drives fall back to DSK with no number.
            return DefaultDriveLabel;
        }

        /// <summary>
        /// to return list of disk drives available to application to write to
        /// </summary>
        /// <returns>list of available disk drives</returns>
        public List<DriveStatusInfo> GetAvailableDrives()
        {
            lock (this.drivesLock)
            {
                // Writability is checked again on every call because a drive can become not ready
                // or read only after the last refresh.
                this.drives.Values.ForEach(this.UpdateAvailability);
                return this.drives.Values.Where(status => status.IsAvailable).ToList();
            }
        }

        /// <summary>
        /// update drive status like name
        /// </summary>
        /// <param name="driveInfo">disk drive name</param>
        private void UpdateDrive(DriveInfo driveInfo)
        {
            try
            {
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    trace.TraceEvent(TraceEventType.Information, 0, @"UpdateDrive called with type={0} name={1} isready={2}", driveInfo.DriveType, driveInfo.Name, driveInfo.IsReady);
                }

                // Throws for names shorter than two characters; the catch below then logs the
                // error and skips the drive.
                string key = this.GetDriveKey(driveInfo.Name);

                // check if the key, first 2 characters of disk drive already exists
                if (this.drives.ContainsKey(key))
                {
                    // don't touch user name, updated only on start
                    this.drives[key].SystemDriveInfo = driveInfo;
                    // An existing entry keeps the UserName it got when first added; only the
                    // DriveInfo and availability change.
                    this.drives[key].IsAvailable = this.IsWritable(driveInfo);
                    trace.TraceEvent(TraceEventType.Information, 0, @"UpdateDrive updated {0} {1} {2}", this.drives[key].SystemDriveInfo.Name, this.drives[key].UserName, this.drives[key].IsAvailable);
                }
                else
                {
                    // we are adding a listener for a drive not seen before eg. HD3
                    DriveStatusInfo drive = new DriveStatusInfo(driveInfo);
                    drive.UserName = this.GenerateUserName(driveInfo);
                    drive.IsAvailable = this.IsWritable(driveInfo);
                    // The name is generated before the entry is inserted, so the count in
                    // GenerateUserName does not include this drive.
                    this.drives[key] = drive;
                    trace.TraceEvent(TraceEventType.Information, 0, @"UpdateDrive added {0} {1}", drive.SystemDriveInfo.Name, drive.UserName);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown so that one bad drive does not stop
                // RefreshDrives from updating the others.
                trace.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        /// <summary>
        /// file store eg. USB is a 'removable', not a disk or drive though it stores files
        /// designates drive name 'USB' instead of 'DSK2'
        /// </summary>
        /// <param name="driveType">file store</param>
        /// <returns>drive name to use for file store</returns>
        private string GetDriveTypePrefix(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return HardDriveLabel;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return DefaultDriveLabel;
            }
        }

        /// <summary>
        /// generate drive name to use
        /// </summary>
        /// <param name="driveInfo">file path</param>
        /// <returns>drive name</returns>
        private string GenerateUserName(DriveInfo driveInfo)
        {
            // Numbering counts the entries already stored for this type, including unavailable
            // ones, so the first USB becomes USB1 and the next one USB2.
            int sequence = this.CountDrivesOfType(driveInfo.DriveType) + 1;
            if (driveInfo.DriveType == DriveType.Fixed)
            {
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.MacOS && driveInfo.Name == this.SystemDriveName)
                {
                    // On OSX the C: partition is labelled SYS rather than HD.
                    return SystemDriveLabel;
                }
                else
                {
                    if (driveInfo.Name != this.WindowsDriveName)
                    {
                        // The count includes the Windows drive, so a second fixed drive seen after
                        // it becomes HD2. If it is seen first, it becomes HD1.
                        return HardDriveLabel + sequence;
                    }
                    else
                    {
                        // TE-3731 we save the first drive as HD, not HD1
                        return HardDriveLabel;
                    }
                }
            }

            // Network, removable, CD and any other type get their prefix plus the sequence, for
            // example NET1 or CD1.
            return this.GetDriveTypePrefix(driveInfo.DriveType) + sequence;
        }

        /// <summary>
        /// find how many drives of that type already exists
        /// </summary>
        /// <param name="driveType">drive type Fixed = HD for hard drive, removable=USB for USB stick</param>
        /// <returns>count of drives</returns>
        private int CountDrivesOfType(DriveType driveType)
        {
            // Counts by AddedDriveType rather than by the current DriveInfo.
            return this.drives.Values.Count(a => a.AddedDriveType == driveType);
        }

        /// <summary>
        /// check if drive is writeable
        ///
        /// don't check if drive is fixed because network drive is not fixed!
        /// </summary>
        /// <param name="driveInfo">drive info</param>
        /// <returns>true or false</returns>
        private bool IsWritable(DriveInfo driveInfo)
        {
            try
            {
                bool isRemovable = driveInfo.DriveType == DriveType.Removable; // usb sticks are writeable
                bool isWritableFixed;

                // The windowsDrive field must already be set by InitializeSystemDrives, otherwise
                // the exception is caught and the drive is reported not writable.
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.MacOS)
                {
                    // on mac only the windows partition is writeable
                    isWritableFixed = driveInfo.DriveType == DriveType.Fixed && driveInfo.Name == this.windowsDrive.Name;
                }
                else
                {
                    // on windows treat every fixed drive whose root is not read only as writeable
                    isWritableFixed = driveInfo.DriveType == DriveType.Fixed && ((driveInfo.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
                }

                // Network drives skip the read only attribute check entirely.
                bool isNetwork = driveInfo.DriveType == DriveType.Network; // don't check file attribute because it might be a home dir

                // A drive that is not ready is never reported writable, whatever its type.
                return (isRemovable || isWritableFixed || isNetwork) && driveInfo.IsReady;
            }
            catch (Exception)
            {
                // Any failure, such as a drive disappearing mid-check, counts as not writable.
                return false;
            }
        }

        /// <summary>
        /// return first 2 characters of drive name (C:\)
        /// </summary>
        /// <param name="driveName">drive name</param>
        /// <returns>first 2 characters</returns>
        private string GetDriveKey(string driveName)
        {
            // For example "E:\" gives the key "E:".
            return driveName.Substring(0, 2).ToUpperInvariant();
        }

        /// <summary>
        /// check if drive is read/write
        /// </summary>
        /// <param name="status">drive</param>
        private void UpdateAvailability(DriveStatusInfo status)
        {
            // Called under drivesLock from GetAvailableDrives.
            status.IsAvailable = this.IsWritable(status.SystemDriveInfo);
        }
    }
}
