using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Keeps one record per drive letter, giving each a short user name and an availability flag.
    /// Access to the dictionary is guarded by m_lock.
    /// </summary>
    internal class CurrentDrives
    {
        /// <summary>
        /// The name given to the system drive.
        /// </summary>
        private const string NewSysDriveName = "SYS";

        /// <summary>
        /// The file type code for a hard disk.
        /// </summary>
        private const string NewFixedDriveCode = "HD";

        /// <summary>
        /// The file type code for "other".
        /// </summary>
        private const string NewOtherDriveCode = "DSK";

        /// <summary>
        /// Drive records keyed by drive letter.
        /// </summary>
        private readonly Dictionary<string, PRIRORA.TalbeVik.FileSystem.DriveStatusInfo> diskManagerDic = new Dictionary<string, PRIRORA.TalbeVik.FileSystem.DriveStatusInfo>();

        /// <summary>
        /// Object used to lock access to the diskManagerDic.
        /// </summary>
        private readonly object m_lock = new object();

        private DriveInfo systemUserDrive;
        private DriveInfo systemDataDrive;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CurrentDrives");

        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentDrives"/> class.
        /// </summary>
        public CurrentDrives()
        {
        }

        /// <summary>
        /// This throws a NullReferenceException until InitializeSystemDrives has succeeded.
        /// </summary>
        public string SystemDriveName
        {
            get
            {
                return this.systemUserDrive.Name;
            }
        }

        public string UserDataDriveName
        {
            get
            {
                return this.systemDataDrive.Name;
            }
        }

        /// <summary>
        /// Records the C: drive as the system drive.
        /// </summary>
        public void InitializeSystemDrives()
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            int index = System.Array.FindIndex(drives, w => w.Name == @"C:\");
            if (index >= 0)
            {
                this.systemUserDrive = drives[index];
                if (PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole && index + 1 < drives.Length)
                {
                    // The data drive is taken to be the next entry after C: in GetDrives order. If
                    // C: is the last entry, C: itself is used.
                    this.systemDataDrive = drives[index + 1];
                }
                else
                {
                    this.systemDataDrive = this.systemUserDrive;
                }
            }
            else
            {
                CurrentDrives.trace.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        /// <summary>
        /// Reset Available flag of every disk record.
        /// </summary>
        public void ResetAvailability()
        {
            lock (this.m_lock)
            {
                foreach (var de in this.diskManagerDic)
                {
                    de.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Set property values of the drives provided by the enumerator
        /// and reset the available flag for inserted drives.
        /// </summary>
        public void RefreshDrives()
        {
            // Every record is first marked unavailable, and UpdateDrive then sets the flag again
            // only for drives that GetDrives still returns, under one lock so no reader sees the
            // records in between.
            lock (this.m_lock)
            {
                this.ResetAvailability();
                var drives = DriveInfo.GetDrives();
                foreach (var d in drives)
                {
                    this.UpdateDrive(d);
                }
            }
        }

        /// <summary>
        /// Return name for the user.
        /// </summary>
        /// <param name="nameInstance">Drive name like "C:\"</param>
        /// <returns>User displayable name.</returns>
        public string GetUserName(string nameInstance)
        {
            lock (this.m_lock)
            {
                if (this.diskManagerDic.ContainsKey(ExtractKey(nameInstance)))
                {
                    return this.diskManagerDic[ExtractKey(nameInstance)].UserName;
                }
            }

            // An unknown drive gets the generic "DSK" code. ExtractKey throws when the name is
            // shorter than two characters.
            return NewOtherDriveCode;
        }

        /// <summary>
        /// Provide a list of all inserted drives.
        /// </summary>
        /// <returns>List of drives.</returns>
        public List<PRIRORA.TalbeVik.FileSystem.DriveStatusInfo> GetAvailableDrives()
        {
            lock (this.m_lock)
            {
                FileToken.ViewFunction(this.diskManagerDic.Values, this.UpdateAvailability);

                // Availability is re-evaluated under the lock just before filtering, so the list
                // reflects the current readiness of each drive.
                return this.diskManagerDic.Values.Where(d => d.IsAvailable).ToList();
            }
        }

        /// <summary>
        /// Review the properties of the drive and update them
        /// as needed.
        /// </summary>
        /// <param name="i">Drive to update.</param>
        private void UpdateDrive(DriveInfo i)
        {
            try
            {
                if (trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                {
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        0,
                        "UpdateDrive called with type={0} name={1} isready={2}",
                        i.DriveType,
                        i.Name,
                        i.IsReady);
                }

                String key = ExtractKey(i.Name);
                if (this.diskManagerDic.ContainsKey(key))
                {
                    // A record that already exists keeps the user name it was first given, so
                    // names stay stable across removal and reinsertion.
                    this.diskManagerDic[key].SystemDriveInfo = i;
                    this.diskManagerDic[key].IsAvailable = this.IsDriveUsable(i);
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        0,
                        "UpdateDrive updated {0} {1} {2}",
                        this.diskManagerDic[key].SystemDriveInfo.Name,
                        this.diskManagerDic[key].UserName,
                        this.diskManagerDic[key].IsAvailable);
                }
                else
                {
                    var di = new PRIRORA.TalbeVik.FileSystem.DriveStatusInfo(i);
                    di.UserName = this.CreateUserName(i);
                    di.IsAvailable = this.IsDriveUsable(i);
                    this.diskManagerDic[key] = di;
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        0,
                        "UpdateDrive added {0} {1}",
                        di.SystemDriveInfo.Name,
                        di.UserName);
                }
            }
            catch (System.Exception e)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateDrive threw {0}", e);
            }
        }

        /// <summary>
        /// Interpret a <see cref="DriveType"/> as a displayable name.
        /// </summary>
        /// <param name="dt">The type to interpret.</param>
        /// <returns>The name of the type.</returns>
        private string GetDriveTypeCode(DriveType dt)
        {
            switch (dt)
            {
                case DriveType.Fixed:
                    return CurrentDrives.NewFixedDriveCode;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return CurrentDrives.NewOtherDriveCode;
            }
        }

        /// <summary>
        /// Find a new name for the indicated drive.
        /// </summary>
        /// <param name="driveInfo">The drive to name.</param>
        /// <returns>New name.</returns>
        private string CreateUserName(DriveInfo driveInfo)
        {
            // The count includes records for removed drives, so the numbering keeps increasing;
            // for example, a second USB stick gets "USB2" even if the first has been removed.
            int count = this.CountDrives(driveInfo.DriveType) + 1;

            if (driveInfo.DriveType == DriveType.Fixed)
            {
                if (PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole && driveInfo.Name == this.SystemDriveName)
                {
                    return CurrentDrives.NewSysDriveName;
                }
                else if (driveInfo.Name == this.UserDataDriveName)
                {
                    return NewFixedDriveCode;
                }
                else
                {
                    return NewFixedDriveCode + count;
                }
            }

            return this.GetDriveTypeCode(driveInfo.DriveType) + count;
        }

        /// <summary>
        /// Count the disks of a particular type.
        /// </summary>
        /// <param name="dt">The <see cref="DriveType"/> to count.</param>
        /// <returns>The count.</returns>
        private int CountDrives(DriveType dt)
        {
            return this.diskManagerDic.Values.Count(i => i.AddedDriveType == dt);
        }

        /// <summary>
        /// Determine if this drive should be treated as an available drive.
        /// </summary>
        /// <param name="i">The drive to examine.</param>
        /// <returns>True if it should be used, false if not.</returns>
        private bool IsDriveUsable(DriveInfo i)
        {
            try
            {
                bool driveIsRemovable = i.DriveType == DriveType.Removable;
                bool driveOnFixedDiskNotWriteProtected;
                if (PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole)
                {
                    // Under ProcessUtil.IsOnAConsole, the only fixed drive that is usable is the data
                    // drive; the read-only attribute is not checked.
                    driveOnFixedDiskNotWriteProtected = i.DriveType == DriveType.Fixed &&
                        i.Name == this.systemDataDrive.Name;
                }
                else
                {
                    driveOnFixedDiskNotWriteProtected = i.DriveType == DriveType.Fixed &&
                        ((i.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
                }

                bool driveIsNetworkMapping = i.DriveType == DriveType.Network;

                return (driveIsRemovable ||
                        driveOnFixedDiskNotWriteProtected ||
                        driveIsNetworkMapping) &&
                                i.IsReady;
            }
            catch (Exception)
            {
                // A failure reading attributes or readiness, for example on a vanished drive, is
                // treated as unusable.
                return false;
            }
        }

        /// <summary>
        /// The method extracts the drive letter from the Name of a drive
        /// </summary>
        /// <param name="nameInstance">The drive name</param>
        /// <returns> A substring with the drive letter and the : char </returns>
        private string ExtractKey(string nameInstance)
        {
           // Names such as "C:\" and "c:" are reduced to their first two characters, upper-cased,
           // so "c:" and "C:" give the same key.
           return nameInstance.Substring(0, 2).ToUpperInvariant();
        }

        /// <summary>
        /// Update the availability of a single drive.
        /// </summary>
        /// <param name="d">The drive record to update.</param>
        private void UpdateAvailability(PRIRORA.TalbeVik.FileSystem.DriveStatusInfo d)
        {
            d.IsAvailable = this.IsDriveUsable(d.SystemDriveInfo);
        }
    }
}
