using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    internal class CurrentDrives
    {
        private const String SystemDrivePrefix = "SYS";
        private const string HardDrivePrefix = "HD";
       
        private const string DefaultDrivePrefix = "DSK";

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("CurrentDrives", true);
        
        //
        // The main drive (C:) and the console drive. The console drive can be C:
        //
        private DriveInfo mainDrive;
        private DriveInfo consoleDrive;

        private readonly Dictionary<String, DriveStatusInfo> drives =
            new Dictionary<String, DriveStatusInfo>();

        private readonly object drivesLock = new object();

        //
        // Get the Windows 'start' (main) and 'console' drives
        //
        public string MainDriveName
        {
            // Both names are null until Initialize has run, so this throws if read earlier.
            get { return mainDrive.Name; }
        }

        public string ConsoleDriveName
        {
            get { return consoleDrive.Name; }
        }
       
        /// <summary>
        /// Must run before RefreshDrives, since naming and the usability test read mainDrive and
        /// consoleDrive; throws if no C:\ drive exists.
        /// </summary>
        public void Initialize()
        {
            var allDrives = DriveInfo.GetDrives();
            //
            // Get the Windows start/main driver (by convention this will be C:)
            //
            var index = Array.FindIndex(allDrives, x => x.Name == "C:\\");
            if (index >= 0)
            {
                mainDrive = allDrives[index];
                //
                // Console drive is the main drive when not running on a console
                //
                if (ProcessUtil.IsOnAConsole && index + 1 < allDrives.Length)
                {
                    // On a console the console drive is the entry right after C: in the GetDrives
                    // order; if C: is the last entry the main drive is used.
                    consoleDrive = allDrives[index + 1];
                }
                else
                {
                    consoleDrive = mainDrive;
                }
            }
            else
            {
                // Can't find the 'start' drive?
                traceSource.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        //
        // Assume that all disks have been disconnected. As disks are queried at regular intervals
        // and noted as available prior to the query, only disks which are physically disconnected
        // will remain disconnected.
        //
        public void MarkAllUnavailable()
        {
            lock (drivesLock)
            {
                foreach (var statusInfoPair in drives)
                {
                    statusInfoPair.Value.IsAvailable = false;
                }
            }
        }

        //
        // Add or update disk drives to keep the dictionary up to date with available disks.
        //
        public void RefreshDrives()
        {
            // All entries are cleared before the walk so that a drive missing from this GetDrives
            // call stays unavailable. The clear runs under the same lock as the walk, so a reader
            // never sees every drive unavailable before the walk runs.
            DriveInfo[] systemDrives;
            // Lock as we walk the collection.
            lock (drivesLock)
            {
                MarkAllUnavailable();
                systemDrives = DriveInfo.GetDrives();
                foreach (var entries in systemDrives)
                {
                    UpdateDrive(entries);
                }
            }
        }

        //
        // Translate a drive name to its user name (SYS, HD1 etc.), so that we don't
        // have to expose the drive letters to the user.
        // Used for gui and logging only!
        //
        public String GetUserName(string driveName)
        {
            lock (drivesLock)
            {
                DriveStatusInfo entries;
                if (drives.TryGetValue(GetDriveKey(driveName), out entries))
                {
                    return entries.UserName;
                }
            }
            // Unknown drive letters fall back to DSK, so callers always get a name.
            return DefaultDrivePrefix;
        }

        //
        // Return a list of system drives that are available for reading and writing.
        //
        public List<DriveStatusInfo> GetAvailableDrives()
        {
            lock (drivesLock)
            {
                var menuEntries = drives.Values.Where(x => x.IsAvailable).ToList();
                // ToList copies the matching entries under the lock, but the entries themselves
                // are shared and can still change on a later refresh.
                return menuEntries;
            }
        }

        private void UpdateDrive(DriveInfo drive)
        {
            try
            {
                //
                // This is called a high frequency, so the test will be optimized out when we're not
                // tracing anyway
                //
                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "UpdateDrive called with type={0} name={1} isready={2}", drive.DriveType, drive.Name,
                        drive.IsReady);
                }

                // Drives are keyed by their first two characters, e.g. "E:\" becomes "E:", so one
                // entry per drive letter is kept across refreshes.
                var upperCase = GetDriveKey(drive.Name);

                if (drives.ContainsKey(upperCase))
                {
                    // Drive exists
                    drives[upperCase].SystemDriveInfo = drive;
                    drives[upperCase].IsAvailable = IsDriveUsable(drive);
                    traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}",
                        drives[upperCase].SystemDriveInfo.Name,
                        drives[upperCase].UserName, 
                        drives[upperCase].IsAvailable);
                }
                else
                {
                    // Drive doesn't exist
                    var innerMenuEntry = new DriveStatusInfo(drive);
                    innerMenuEntry.UserName = CreateUserName(drive);
                    innerMenuEntry.IsAvailable = IsDriveUsable(drive);
                    drives[upperCase] = innerMenuEntry;
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "UpdateDrive added {0} {1}", innerMenuEntry.SystemDriveInfo.Name,
                        innerMenuEntry.UserName);
                }
            }
            catch (Exception exception)
            {
                // A failure on one drive is only logged, so the refresh goes on with the other
                // drives and that drive keeps whatever state it already had.
                traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", exception);
            }
        }

        private string GetDrivePrefix(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return HardDrivePrefix;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
            }
            return DefaultDrivePrefix;
        }

        private String CreateUserName(DriveInfo drive)
        {
            // Numbering counts the entries already added with this type, so names depend on
            // discovery order: the first USB drive found is USB1, the next USB2. Entries are never
            // removed, so a reconnected drive keeps its name.
            int count = CountDrivesOfType(drive.DriveType) + 1;
            if (drive.DriveType == DriveType.Fixed)
            {
                // On a console, C: is shown as SYS and the console drive as plain HD; other fixed
                // drives get HD plus the count, which includes C: and the console drive, so the
                // first extra fixed drive is HD3.
                if (ProcessUtil.IsOnAConsole && drive.Name == MainDriveName)
                {
                    return SystemDrivePrefix;
                }
                // Off a console the console drive is C:, so C: is named HD.
                if (drive.Name == ConsoleDriveName)
                {
                    return HardDrivePrefix;
                }
                return HardDrivePrefix + count;
            }

            return GetDrivePrefix(drive.DriveType) + count;
        }

        private int CountDrivesOfType(DriveType driveType)
        {
            var count = drives.Values.Count(innerPath => innerPath.AddedDriveType == driveType);
            return count;
        }

        //
        // Is the disk ready to be used?
        //
        private bool IsDriveUsable(DriveInfo drive)
        {
            var isAvailableRemovable = drive.DriveType == DriveType.Removable;
            bool isAvailableFixed;
            if (ProcessUtil.IsOnAConsole)
            {
                // On a console the console drive is the only fixed drive that can be usable; off a
                // console any fixed drive whose root lacks the read-only attribute qualifies.
                isAvailableFixed = (drive.DriveType == DriveType.Fixed && drive.Name == consoleDrive.Name);
            }
            else
            {
                isAvailableFixed = (drive.DriveType == DriveType.Fixed) &&
                                   (drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;
            }
            bool isAvailableNetwork = drive.DriveType == DriveType.Network;
            // IsReady is checked last; a not-ready drive is never listed, whatever its type.
            return (isAvailableRemovable || isAvailableFixed || isAvailableNetwork) && drive.IsReady;
        }

        private String GetDriveKey(String driveName)
        {
            // Throws if driveName is shorter than two characters; GetUserName passes its argument
            // straight through.
            return driveName.Substring(0, 2).ToUpperInvariant();
        }
    }
}
