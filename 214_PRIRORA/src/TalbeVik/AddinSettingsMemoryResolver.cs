/*
 * Keeps a lock-guarded table of the machine's drives, keyed by the upper-cased first two
 * characters of each drive name, with a short label and an availability flag for each entry.
 * SearchDrives must run first: it picks C:\ as the system drive and, on a console, the next
 * enumerated drive as the work drive, and the labelling and availability checks read both choices.
 * UpdateDrives flags every known entry unavailable, then re-enumerates the drives, refreshing
 * existing entries and adding new ones with the next numbered label for their type. Entries are
 * never removed, so a drive that comes back keeps its label, and lookups read the table under the
 * same lock.
 */
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PRIRORA.TalbeVik
{
    internal class CurrentDrives
    {
        private const string SystemLabel = "SYS";

        private const string HardDiskLabel = "HD";

        private const string DefaultLabel = "DSK";
        private DriveInfo systemDrive;

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("CurrentDrives");

        private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();
        private DriveInfo workDrive;
        private readonly object drivesLock = new object();

        public string SystemDrive => systemDrive.Name;

        public string WorkDrive => workDrive.Name;

        public void SearchDrives()
        {
            // find out the boot drive
            var sysInfo = DriveInfo.GetDrives();
            // The match is exact and case-sensitive on "C:\\", so a C: drive reported under any
            // other spelling is not found.
            var idx = Array.FindIndex(sysInfo, a => a.Name == "C:\\");
            if (idx >= 0)
            { 
                // usually this would be the main drive
                systemDrive = sysInfo[idx];

                // if we are in prod mode and have a drive
                if (ProcessUtil.IsOnAConsole && idx + 1 < sysInfo.Length)
                {
                    // The work drive is whatever GetDrives lists right after C:; with C:\ and D:\
                    // it is D:\, and if C: is last the system drive doubles as the work drive.
                    workDrive = sysInfo[idx + 1];
                }
                else
                {
                    workDrive = systemDrive;
                }

            }
            else
            {
                Tracer.TraceEvent(
                    TraceEventType.Critical,
                    0,
                    "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        public void UpdateDrives()
        {
            lock (drivesLock)
            {
                // Entries are flagged unavailable rather than removed, so only drives enumerated
                // again become available. Monitor locks are reentrant, so the nested lock in
                // ClearDrives does not deadlock.
                ClearDrives();
                foreach (var a in DriveInfo.GetDrives())
                {
                    UpdateDrive(a);
                }
            }
        }

        public void ClearDrives()
        {
            lock(drivesLock)
            {
                foreach (var o in drives) 
                {
                    o.Value.IsAvailable = false;
                }
            }
        }

        public string GetCurrentLabel(string key)
        {

            lock (drivesLock)
            {
                // Only the first two characters matter, so "e:\\data" looks up "E:"; a known entry
                // returns its label even while unavailable, and an unknown key gets DefaultLabel.
                if(drives.TryGetValue(ExtractTwoCharSubstring(key), out var dsi))
                    return dsi.UserName;
            }

            return DefaultLabel;
        }

        public List<DriveStatusInfo> GetCurrentList()
        {
            lock (drivesLock)
            {
                return drives.Values.Where(a => a.IsAvailable).ToList();
            }
        }

        /// <summary>
        /// Takes no lock itself and relies on UpdateDrives holding drivesLock while it runs.
        /// </summary>
        private void UpdateDrive(DriveInfo d)
        {
            try
            {
                if (Tracer.Switch.ShouldTrace(TraceEventType.Information))
                    Tracer.TraceEvent(TraceEventType.Information, 0,
                        "UpdateDrive called with type={0} name={1} isready={2}",
                        d.DriveType, d.Name, d.IsReady);
                var key = ExtractTwoCharSubstring(d.Name);
                if (drives.ContainsKey(key))
                {
                    // SystemDriveInfo is replaced before availability is checked, so if
                    // IsAvailableDrive throws, the entry keeps the false flag that ClearDrives
                    // left.
                    drives[key].SystemDriveInfo = d;
                    drives[key].IsAvailable = IsAvailableDrive(d);
                    Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", drives[key].SystemDriveInfo.Name, drives[key].UserName, drives[key].IsAvailable);
                }
                else
                {
                    var dsi = new DriveStatusInfo(d) {UserName = GetNextLabel(d)};
                    dsi.IsAvailable = IsAvailableDrive(d);
                    drives[key] = dsi;
                    Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", dsi.SystemDriveInfo.Name, dsi.UserName);
                }
            }
            catch (Exception e)
            {
                // A failure on one drive is only logged, so enumeration goes on with the remaining
                // drives.
                Tracer.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", e);
            }
        }

        /// <summary>
        /// Returns the base label that identifies the actual drive type.
        /// Example: For a Flash drive, it's USB, for network drives it's NET.
        /// </summary>
        private string GetBaseLabel(DriveType t)
        {
            switch (t)
            {
                case DriveType.Fixed:
                    return HardDiskLabel;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                // Other types, such as Ram or Unknown, get DefaultLabel.
                default:
                    return DefaultLabel;
            }
        }

        private string GetNextLabel(DriveInfo d)
        {
            // The number is one more than the recorded entries whose AddedDriveType matches,
            // unavailable ones included; the first removable drive becomes USB1 and the next USB2.
            var portNum = GetCount(d.DriveType) + 1;

            if (d.DriveType == DriveType.Fixed)
            {
                // The system and work drives get unnumbered labels; off a console the work drive
                // is the system drive, so C: is labelled HD.
                if (ProcessUtil.IsOnAConsole && d.Name == SystemDrive)
                {
                    return SystemLabel;
                }
                if (d.Name == WorkDrive)
                {
                    return HardDiskLabel;
                }
                return HardDiskLabel + portNum; // HD
            }

            return GetBaseLabel(d.DriveType) + portNum;

        }

        private int GetCount(DriveType t)
        {
            return drives.Values.Count(a => a.AddedDriveType == t);
        }

        private bool IsAvailableDrive(DriveInfo d)
        {
            var flash = d.DriveType == DriveType.Removable;
            bool mainDrive;
            // On a console the work drive is the only fixed disk that qualifies; otherwise any
            // fixed disk whose root is not read-only does. Removable and network drives always
            // qualify, and every drive must report IsReady.
            if (ProcessUtil.IsOnAConsole)
            {
                mainDrive = d.DriveType == DriveType.Fixed &&
                           d.Name == workDrive.Name;
            }
            else
            {
                mainDrive = d.DriveType == DriveType.Fixed &&
                           (d.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;
            }
            var network = d.DriveType == DriveType.Network;
            return (flash || mainDrive || network) && d.IsReady;
        }

        private string ExtractTwoCharSubstring(string s)
        {
            // A string shorter than two characters makes Substring throw
            // ArgumentOutOfRangeException.
            return s.Substring(0, 2).ToUpperInvariant();
        }
    }

    /// <summary>
    /// Derives from FileOpException, so handlers for that type also catch it; each constructor just
    /// forwards to the base.
    /// </summary>
    internal class DriveException : FileOpException
    {
        public DriveException()
        {
        }

        public DriveException(string message) : base(message)
        {
        }

        public DriveException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
