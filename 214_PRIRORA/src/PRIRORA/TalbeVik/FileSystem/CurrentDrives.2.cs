using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// Maintains the list of drives
    /// </summary>
    internal class CurrentDrives
    {
        #region Private Fields
        private const string SystemDriveAlias = "SYS";
        private const string HostDiskAlias = "HD";
        private const string UnknownAlias = "DSK";

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("CurrentDrives", true);

        private DriveInfo systemDriveInfo;
        private DriveInfo controlDriveInfo;
        private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();
        private readonly object drivesLock = new object();
        #endregion

        #region Public Properties
        public string SystemDrive { get { return systemDriveInfo.Name; } }
        public string ControlDrive { get { return controlDriveInfo.Name; } }
        #endregion

        #region Public Methods
        /// <summary>
        /// Finds the system drive and the control drive
        /// </summary>
        public void DiscoverDrives()
        {
            var drives = DriveInfo.GetDrives();
            // Drive names from DriveInfo carry a trailing backslash, so the match is against "C:\"
            // rather than "C:".
            var systemDrive = Array.FindIndex(drives, d => d.Name == @"C:\");
            if (systemDrive >= 0)
            {
                systemDriveInfo = drives[systemDrive];
                if (ProcessUtil.IsOnAConsole)
                {
                    // On a console the control drive is the first fixed drive that follows C: in the
                    // array returned by GetDrives; if there is none, the system drive is used.
                    controlDriveInfo = drives.Skip(systemDrive + 1).FirstOrDefault(d => d.DriveType == DriveType.Fixed) ?? systemDriveInfo; // the fixed drive following the system drive
                }
                else
                {
                    // Off a console the system drive also serves as the control drive, so both
                    // properties return the same name.
                    controlDriveInfo = systemDriveInfo;
                }
            }
            else
            {
                Tracer.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        /// <summary>
        /// Marks all drives as not present. Call this first.
        /// </summary>
        public void PrepareForDiscover()
        {
            lock (drivesLock)
            {
                foreach (var item in drives)
                {
                    // mark as not present
                    item.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Lists all drives present on the machine.
        /// </summary>
        public void ListAllDrives()
        {
            // Existing entries are first marked unavailable so drives that have gone away stay in
            // the table but drop out of the available list.
            this.PrepareForDiscover();
            lock (drivesLock)
            {
                var allDrivesAndNetwork = DriveInfo.GetDrives();
                foreach (var driveInfo in allDrivesAndNetwork)
                {
                    UpdateDrive(driveInfo);
                }
            }
        }

        /// <summary>
        /// Returns the alias of the DriveInfo
        /// </summary>
        public string GetDriveAlias(string driveName)
        {
            // Lookups are keyed by the two-character form, so "E:\" and "E:" resolve to the same
            // entry.
            var alias = FindDrive(driveName);
            lock (drivesLock)
            {
                DriveStatusInfo value;
                if (drives.TryGetValue(alias, out value))
                {
                    return value.UserName;
                }
            }

            // A drive never seen by ListAllDrives gets the generic alias rather than null.
            return UnknownAlias;
        }

        /// <summary>
        /// Returns a list of all removable and network drives
        /// </summary>
        public List<DriveStatusInfo> GetRemovableAndNetworkDrives()
        {
            // get local and network drives
            // active local and network and removable and DUT
            lock (drivesLock)
            {
                return drives.Values.Where(d => d.IsAvailable).ToList();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Updates the drives table when the drive arrives
        /// </summary>
        private void UpdateDrive(DriveInfo driveInfo)
        {
            try
            {
                if (Tracer.Switch.ShouldTrace(TraceEventType.Information))
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", driveInfo.DriveType, driveInfo.Name, driveInfo.IsReady);
                }

                var driveName = FindDrive(driveInfo.Name);
                // Entries are never removed; a returning drive keeps its first alias and only its
                // DriveInfo and availability change.
                if (drives.ContainsKey(driveName))
                {
                    drives[driveName].SystemDriveInfo = driveInfo;
                    drives[driveName].IsAvailable = DriveIsPartOfTest(driveInfo);
                    Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", drives[driveName].SystemDriveInfo.Name, drives[driveName].UserName, drives[driveName].IsAvailable);
                }
                else
                {
                    var info = new DriveStatusInfo(driveInfo);
                    info.UserName = GetFriendlyName(driveInfo);
                    info.IsAvailable = DriveIsPartOfTest(driveInfo);
                    drives[driveName] = info;
                    Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", info.SystemDriveInfo.Name, info.UserName);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        /// <summary>
        /// Generates short description for a drive.
        /// </summary>
        private string GetBriefDescription(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return HostDiskAlias;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
            }

            return UnknownAlias;
        }

        /// <summary>
        /// Generate the friendly name from the DriveInfo data.
        /// </summary>
        private string GetFriendlyName(DriveInfo driveInfo)
        {
            // The number comes from how many drives of this type are already in the table, so
            // aliases depend on discovery order; the third removable drive found becomes "USB3".
            var count = FindDrivesByType(driveInfo.DriveType) + 1;
            if (driveInfo.DriveType == DriveType.Fixed)
            {
                // special cases for local system drives
                if (ProcessUtil.IsOnAConsole && driveInfo.Name == SystemDrive)
                {
                    // we are running on a console and this is the system drive
                    return SystemDriveAlias;
                }
                else if (driveInfo.Name == ControlDrive)
                {
                    // this is the control drive
                    return HostDiskAlias;
                }
                else
                {
                    // this is another fixed drive
                    return HostDiskAlias + count;
                }
            }
            else
            {
                // other local and remote drives
                return GetBriefDescription(driveInfo.DriveType) + count;
            }
        }

        /// <summary>
        /// Helps with GUI driver list generation.
        /// </summary>
        private int FindDrivesByType(DriveType driveType)
        {
            // Counts every entry ever added, including ones now unavailable, so numbers are not
            // reused after a drive leaves.
            return drives.Values.Count(d => d.AddedDriveType == driveType);
        }

        /// <summary>
        /// Determines if the drive is part of the test!
        /// </summary>
        private bool DriveIsPartOfTest(DriveInfo driveInfo)
        {
            var isRemovable = driveInfo.DriveType == DriveType.Removable;
            bool isC;

            if (ProcessUtil.IsOnAConsole)
            {
                // On a console only the control drive counts among fixed drives.
                isC = driveInfo.DriveType == DriveType.Fixed && driveInfo.Name == ControlDrive;
            }
            else
            {
                // Off a console any fixed drive whose root is not read-only counts.
                isC = driveInfo.DriveType == DriveType.Fixed && !driveInfo.RootDirectory.Attributes.HasFlag(FileAttributes.ReadOnly);
            }

            var isNetwork = driveInfo.DriveType == DriveType.Network;
            // A drive that is not ready is excluded even if its type qualifies.
            return (isRemovable || isC || isNetwork) && driveInfo.IsReady;
        }

        /// <summary>
        /// Normalizes drive strings to two character format
        /// </summary>
        private string FindDrive(string driveName)
        {
            // use the drive string basically and ignore host pc parts of the network path
            return driveName.Substring(0, 2).ToUpperInvariant();
        }
        #endregion
    }
}
