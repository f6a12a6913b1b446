/*
 * Keeps a registry of the machine's drives, keyed by the first two characters of each drive name,
 * and gives each drive a short label such as HD1 or USB2 plus an availability flag.
 * SetCriticalDrives picks the C: drive and the operating system drive. It must run before
 * UpdateDrives, because labelling and availability checks read both. UpdateDrives clears every
 * flag, then walks DriveInfo.GetDrives and adds or refreshes one entry per drive. Nothing ever
 * removes entries, so drives that disappear stay stored as unavailable. The methods that touch the
 * dictionary share one lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.TalbeVik
{
    class TeltanexEditor
    {
        const string OS = "SYS";
        const string HD = "HD";
        const string UNKNOWN = "DSK";

        /// <summary>
        /// co is the C: drive. m_drive is the drive treated as the operating system drive, which
        /// equals co unless ViewDialog selected the next drive.
        /// </summary>
        DriveInfo co;
        DriveInfo m_drive;
        /// <summary>
        /// Keyed through Key, so "c:\\" and "C:\\" map to the same entry.
        /// </summary>
        readonly Dictionary<string, DriveStatusInfo> dirs = new Dictionary<string, DriveStatusInfo>();
        readonly object LockObj = new object();

        static readonly SeverityTraceSource s_ts = new SeverityTraceSource("CurrentDrives");

        public TeltanexEditor()
        {
        }

        public string OSDrive { get { return co.Name; } }

        public string OperatingSystemDrive { get { return m_drive.Name; } }

        public void SetCriticalDrives()
        {
           DriveInfo[] drives = DriveInfo.GetDrives();
            // The match is exact on "C:\\", so a lowercase name would not be found and the method
            // would throw.
            int index = Array.FindIndex<DriveInfo>(drives, delegate(DriveInfo z) { return z.Name == "C:\\"; });
            if (index >= 0)
            {
                co = drives[index];
                // With ViewDialog set, the operating system drive is whichever entry GetDrives
                // returns right after C:, or C: itself when C: is last.
                if (ProcessUtil.ViewDialog && index + 1 < drives.Length)
                    m_drive = drives[index + 1];
                else
                    m_drive = co;
            }
            else
            {
                s_ts.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }

        }

        public void SetAllDrivesNotAvailable()
        {
            lock (LockObj)
            {
                foreach (var pair in dirs)
                {
                    pair.Value.IsAvailable = false;
                }
            }
        }
       
        public void UpdateDrives()
        {
            lock (LockObj)
            {
                // This runs first so that drives no longer returned by GetDrives end up
                // unavailable. Taking the same lock again here is allowed, because Monitor locks
                // are re-entrant.
                SetAllDrivesNotAvailable();
                DriveInfo[] infos = DriveInfo.GetDrives();
                foreach (DriveInfo info in infos)
                {
                    UpdateDrive(info);
                }
            }
        }

        //returns label for the drive, for example "USB1"
        public string GetLabel(string value)
        {
            lock (LockObj)
            {
                DriveStatusInfo dsi;
                // Key throws for values shorter than two characters. Unknown keys fall through to
                // the "DSK" label.
                if (dirs.TryGetValue(Key(value), out dsi)) return dsi.UserName;
            }
            return UNKNOWN;
        }

        public List<DriveStatusInfo> GetUpdatedDrives()
        {
            lock (LockObj)
            {
                
                global::Utils.AssemblyLayout.ExitStub<DriveStatusInfo>(dirs.Values, DesiredAvailablity);
                // Returns a new list, built under the lock, holding only entries whose flag is
                // set. Absent drives are left out of the list but stay stored.
                return dirs.Values.Where(z => z.IsAvailable).ToList();
            }
        }

        void UpdateDrive(DriveInfo driveInfo)
        {

            // A failure, such as reading an unset drive before SetCriticalDrives, is traced and
            // only this drive is skipped, so the loop in UpdateDrives keeps going.
            try
            {
                if (s_ts.Switch.ShouldTrace(TraceEventType.Information)) 
                    s_ts.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", driveInfo.DriveType, driveInfo.Name, driveInfo.IsReady);
                
                var key = Key(driveInfo.Name);
                if (dirs.ContainsKey(key))
                {
                    // Existing entries keep their label, so a drive that is removed and comes back
                    // keeps the same name. Only the DriveInfo and the flag are refreshed.
                    dirs[key].SystemDriveInfo = driveInfo;
                    dirs[key].IsAvailable = IsAvailableNow(driveInfo);
                    s_ts.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", dirs[key].SystemDriveInfo.Name, dirs[key].UserName, dirs[key].IsAvailable);
                }
                else
                {
                    DriveStatusInfo dsi = new DriveStatusInfo(driveInfo);
                    // The label is computed before the entry is added, so the count inside
                    // GetDriveLabel excludes this drive.
                    dsi.UserName = GetDriveLabel(driveInfo);
                    dsi.IsAvailable = IsAvailableNow(driveInfo);
                    dirs[key] = dsi;
                    s_ts.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", dsi.SystemDriveInfo.Name, dsi.UserName);
                }
            }
            catch (Exception ex)
            {
                s_ts.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        string GetSoftLocation(DriveType dt)
        {
            switch (dt)
            {
                case DriveType.Fixed:
                    return HD;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return UNKNOWN;
            }
        }

        // New names for the drives
        // The "C:" drive is the OS
        // hard drives (besides the "C:" one) are named HD1, HD2 etc
        // network drives are named NET1, NET2 etc
        // removable (usb) drives are named USB1 USB2 etc
        // CD(DVD) drives are named CD1 CD2 etc
        string GetDriveLabel(DriveInfo d)
        {
            // The count covers every stored entry whose AddedDriveType matches, available or not,
            // so numbers are not reused. For example, with USB1 and USB2 stored, a new removable
            // drive becomes USB3.
            int index = GetNumberOfDrives(d.DriveType) + 1;

            if (d.DriveType == DriveType.Fixed)
            {
                // Under ViewDialog, C: is labelled SYS and the drive chosen as m_drive is the
                // plain HD. Otherwise m_drive is C:, so C: itself becomes HD.
                if (ProcessUtil.ViewDialog && d.Name == OSDrive) return OS;
                if (d.Name == OperatingSystemDrive) return HD;
               return HD + index;
            }
            else //removable, cd, network
            {
                return GetSoftLocation(d.DriveType) + index;
            }
        }

        //we might as well do the counting in an extra 'linq loop' instead of doing it in the update drive loop, or we could make more fancy code
        //this is fine since there are little drives...
        int GetNumberOfDrives(DriveType dt)
        {
            return dirs.Values.Count(z => z.AddedDriveType == dt);
        }

        bool IsAvailableNow(DriveInfo d)
        {
            try
            {
                bool removable = d.DriveType == DriveType.Removable;
                bool fixedDrive;
                // Under ViewDialog only the operating system drive counts among fixed drives.
                // Otherwise any fixed drive whose root is not read-only counts. CD drives and
                // unlisted types are never available.
                if (ProcessUtil.ViewDialog)
                    fixedDrive = d.DriveType == DriveType.Fixed && d.Name == m_drive.Name;
                else
                    fixedDrive = d.DriveType == DriveType.Fixed && (d.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;
                bool network = d.DriveType == DriveType.Network;
                // IsReady is checked last, so the root attributes are read even on a drive that is
                // not ready. Any exception there lands in the catch and reports the drive as
                // unavailable.
                return (removable || fixedDrive || network) && d.IsReady;
            }
            catch (Exception)
            {
                return false;
            }           
            
        }

        //we only need the first two chars to filter duplicates.
        string Key(string number)
        {
            // For example, "d:\\" becomes "D:". Null names or names shorter than two characters
            // throw.
            return number.Substring(0,2).ToUpperInvariant();
        }

        void DesiredAvailablity(DriveStatusInfo dsi)
        {
            // Recomputes the flag from the stored DriveInfo without polling GetDrives again.
            dsi.IsAvailable = IsAvailableNow(dsi.SystemDriveInfo);
        }
    }
}
