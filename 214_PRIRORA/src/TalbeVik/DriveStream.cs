/*
 * Tracks the machine's drives under short labels and an availability flag, keyed by the first two
 * characters of each drive name, upper-cased (for example "D:"). Rescan must run first: it picks
 * the C:\ drive and a second drive that the naming and availability checks compare against. Sweep
 * then clears every availability flag and rebuilds them from a fresh drive list, adding entries
 * for drives not seen before. FormatStatus and GetAvailableDrives read the table under the same
 * lock that Sweep holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.TalbeVik.FileSystem;
using IOins = System.IO;
namespace PRIRORA.TalbeVik
{
    class DriveStream
    {
        const string SysKey = "SYS";
        const string DefaultKey = "DSK";
        const string BaseKey = "HD",
            NetKey = "NET",
            UsbKey = "USB",
            CdKey = "CD";
        IOins.DriveInfo systemDrive;
        IOins.DriveInfo dataDrive;
        /// <summary>
        /// Entries are added but never removed, so a drive that disappears keeps its entry and
        /// label, with IsAvailable left false.
        /// </summary>
        readonly Dictionary<string, DriveStatusInfo> knownDrives =
            new Dictionary<string, DriveStatusInfo>();
        readonly object syncRoot = new object();
        public DriveStream()
        {
        }
        static readonly PRIRORA.Severity.SeverityTraceSource trace =
            new PRIRORA.Severity.SeverityTraceSource("CurrentDrives", true);
        /// <summary>
        /// Returns the drive found at C:\ by Rescan, and throws if Rescan has not run.
        /// </summary>
        public string BackupDrvName { get { return systemDrive.Name; } }
        /// <summary>
        /// Returns the drive after C:\ in the GetDrives order when CheckContext is set and such a
        /// drive exists, otherwise C:\ itself.
        /// </summary>
        public string SystemDriveName { get { return dataDrive.Name; } }
        public void Rescan()
        {
            var drives = IOins.DriveInfo.GetDrives();
            int index = Array.FindIndex(drives, (d) => d.Name == "C:\\");
            if (index >= 0)
            {
                systemDrive = drives[index];
                // The drive chosen here depends on the order GetDrives returns drives in.
                if (PRIRORA.UtilsLib.ProcessUtil.CheckContext && index + 1 < drives.Length)
                    dataDrive = drives[index + 1];
                else
                    dataDrive = systemDrive;
            }
            else
            {
                Console.WriteLine("Cannot find system disk!");
                throw new InvalidOperationException("Cannot find system disk!");
            }
        }
        public void Mark()
        {
            bool lockTaken=false;
            try
            {
                // Monitor is re-entrant, so this Enter also succeeds when Sweep already holds the
                // lock on the same thread.
                Monitor.Enter(syncRoot, ref lockTaken);
                foreach (var info in knownDrives)
                    info.Value.IsAvailable = false;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncRoot);
            }
        }
        public void Sweep()
        {
            // Mark runs under the same lock as the rescan, so no other thread sees every drive as
            // unavailable in between. Drives missing from GetDrives stay unavailable.
            bool lockTaken=false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);
                Mark();
                // Requires Rescan to have run: UpdateDrive reads the drives Rescan set, through
                // UpdateName and IsAvailable.
                var drives = IOins.DriveInfo.GetDrives();
                foreach (var info in drives)
                    UpdateDrive(info);
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncRoot);
            }
        }
        public string FormatStatus(string name)
        {
            lock (syncRoot)
            {
                DriveStatusInfo info;
                // The key is derived as in UpdateDrive, so "d:\\" finds the "D:" entry; a name
                // shorter than two characters throws.
                if (knownDrives.TryGetValue(name.Substring(0, 2).ToUpperInvariant(), out info))
                    return info.UserName;
            }
            // Unknown drives get the same "DSK" label that GetName uses for unrecognised drive
            // types.
            return DefaultKey;
        }
        public List<DriveStatusInfo> GetAvailableDrives()
        {
            bool lockTaken=false;
            List<DriveStatusInfo> result;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);
                // The list is a new copy, so a later Sweep does not change its membership, but its
                // elements are the same objects stored in the table.
                result = knownDrives.Values
                    .Where(v => v.IsAvailable == true).ToList();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncRoot);
            }
            return result;
        }
        /// <summary>
        /// Called only from Sweep, which holds the lock.
        /// </summary>
        void UpdateDrive(IOins.DriveInfo info)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "UpdateDrive called with type={0} name={1} isready={2}",
                info.DriveType, info.Name, info.IsReady);
            string key = info.Name.Substring(0, 2).ToUpperInvariant();
            // A known drive keeps the label it was first given; only its info and availability are
            // refreshed.
            if (knownDrives.ContainsKey(key))
            {
                knownDrives[key].SystemDriveInfo = info;
                knownDrives[key].IsAvailable = IsAvailable(info);
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information,  0,
                    "UpdateDrive updated {0} {1} {2}",
                        knownDrives[key].SystemDriveInfo.Name,
                        knownDrives[key].UserName,
                        knownDrives[key].IsAvailable);
            }
            else
            {
                var status = new DriveStatusInfo(info);
                status.UserName = UpdateName(info);
                status.IsAvailable = IsAvailable(info);
                knownDrives[key] = status;
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "UpdateDrive added {0} {1}",
                        status.SystemDriveInfo.Name,
                        status.UserName);
            }
        }
        string GetName(IOins.DriveType type)
        {
            switch (type)
            {
                case IOins.DriveType.Fixed:
                    return BaseKey;
                case IOins.DriveType.Network:
                    return NetKey;
                case IOins.DriveType.Removable:
                    return UsbKey;
                case IOins.DriveType.CDRom:
                    return CdKey;
                default:
                    return DefaultKey;
            }
        }
        string UpdateName(IOins.DriveInfo info)
        {
            // The suffix is one more than the number of known entries whose AddedDriveType
            // matches, so the third removable drive seen becomes "USB3". Numbers follow the order
            // drives are first seen, and gaps stay after drives vanish.
            int driveCount = SelectCount(info.DriveType) + 1;
            if (info.DriveType == IOins.DriveType.Fixed)
            {
                // Without CheckContext both drives from Rescan are C:\, so C:\ is labelled "HD".
                // If C:\ is the first fixed drive added and a D: fixed drive is added next, D:
                // counts one fixed entry and becomes "HD2".
                if (PRIRORA.UtilsLib.ProcessUtil.CheckContext && info.Name == BackupDrvName)
                    return SysKey;
                else if (info.Name == SystemDriveName)
                    return BaseKey;
                else
                    return BaseKey + driveCount;
            }
            else
            {
                return GetName(info.DriveType) + driveCount;
            }
        }
        int SelectCount(IOins.DriveType driveType)
        {
            return knownDrives.Values.Count(v => v.AddedDriveType == driveType);
        }
        bool IsAvailable(IOins.DriveInfo device)
        {
            bool isRemovable = device.DriveType == IOins.DriveType.Removable;
            bool isLDisk, isFixed;
            // With CheckContext set, the only fixed drive that can be available is the one
            // SystemDriveName returns.
            if (PRIRORA.UtilsLib.ProcessUtil.CheckContext)
            {
                isLDisk = device.DriveType == IOins.DriveType.Fixed && device.Name == dataDrive.Name;
            }
            else
            {
                // IsReady is checked before RootDirectory, and the && skips the attribute read on
                // drives that are not ready.
                isFixed = device.DriveType == IOins.DriveType.Fixed && device.IsReady &&
                              (device.RootDirectory.Attributes &
                              IOins.FileAttributes.ReadOnly) == 0; //not readonly
                isLDisk = isFixed;
            }
            bool isNetwork = device.DriveType == IOins.DriveType.Network;
            // CD and other drive types never pass this test.
            return (isRemovable || isLDisk || isNetwork) && device.IsReady;
        }
    }
}
