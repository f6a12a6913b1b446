using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.Platform
{
    #region Drive Info
    /// <summary>
    /// Tracks the program and data drives and a table of known drives keyed by their two-character
    /// letter, e.g. "D:". Table access is guarded by _lockObject.
    /// </summary>
    class EditorEditor
    {
        static readonly SeverityTraceSource _trace = new SeverityTraceSource("CurrentDrives");

        public string SaveProject
        {
            get { return _programDrive.Name; }
        }

        public string BuildAssistant
        {
            get { return _dataDrive.Name; }
        }


        DriveInfo _programDrive;
        DriveInfo _dataDrive;
        
        public EditorEditor()
        {}

        public void JoinStub()
        {
            var drives = DriveInfo.GetDrives();
            //For the drives the following is true:
            //On desktop systems the program files and userdata drives are the same drive C:
            //On hardened systems the program files drive is C: and the userdata drive is the one following it
            var programDrive = Array.FindIndex(drives, drive => drive.Name == "C:\\");
            // JoinStub must run before SaveProject, BuildAssistant or any naming or availability
            // check, because those read _programDrive and _dataDrive.
            if (programDrive >= 0)
            {
                _programDrive = drives[programDrive];
                // On hardened systems the data drive is taken to be the next entry after C: in the
                // GetDrives order. If C: is the last entry, C: itself is used.
                _dataDrive = ProcessUtil.SoftwarePlatform == SoftwarePlatform.Hardened && programDrive + 1 < drives.Length ? drives[programDrive + 1] : _programDrive;
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        public void FreeDeployment()
        {
            lock (_lockObject)
            {
                // Start by setting all drive objects to unavailable.
                // As we go thru the list of changed drives, we
                // will set some back to available if needed
                // This makes it easy to recognize unplugged drives
                foreach(var driveInfos in _AvailableDrives)
                {
                    driveInfos.Value.IsAvailable = false;
                }
            }
        }

        public void SelectTemplate()
        {
            // The reset and the rescan run under one lock, so another thread never sees every
            // drive marked unavailable between the two steps.
            lock (_lockObject)
            {
                FreeDeployment();
                var drives = DriveInfo.GetDrives();
                foreach (var drive in drives)
                {
                    UpdateDrive(drive);
                }
            }
        }

        public string DeployXmlFile(String drivePath)
        {
            lock (_lockObject)
            {
                DriveStatusInfo driveStatusInfo;
                if (_AvailableDrives.TryGetValue(GetDriveLetter(drivePath), out driveStatusInfo))
                    return driveStatusInfo.UserName;
            }
            // Paths whose letter is not in the table get the generic "DSK" label.
            return kAppDataDrive;
        }

        public List<DriveStatusInfo> EditAssistant()
        {
            lock (_lockObject)
            {
                // Availability is rechecked live before filtering, because readiness can change
                // between scans.
                _AvailableDrives.Values.ForEach(RefreshAvailability);
                return _AvailableDrives.Values.Where(driveStatus => driveStatus.IsAvailable).ToList();
            }
        }

        /// <summary>
        /// Any failure is logged and swallowed, so one bad drive doesn't stop the scan of the
        /// others.
        /// </summary>
        void UpdateDrive(DriveInfo drive)
        {
            try
            {
                if (_trace.Switch.ShouldTrace(TraceEventType.Information))
                    _trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}",
                                      drive.DriveType, drive.Name, drive.IsReady);

                var driveLetter = GetDriveLetter(drive.Name);
                if (_AvailableDrives.ContainsKey(driveLetter))
                {
                    // Existing entries keep their original UserName. Only the DriveInfo and
                    // availability are refreshed.
                    _AvailableDrives[driveLetter].SystemDriveInfo = drive;
                    _AvailableDrives[driveLetter].IsAvailable = IsDriveAvailable(drive);
                    _trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}",
                                      _AvailableDrives[driveLetter].SystemDriveInfo.Name,
                                      _AvailableDrives[driveLetter].UserName,
                                      _AvailableDrives[driveLetter].IsAvailable);
                }
                else
                {
                    var driveStatus = new DriveStatusInfo(drive);
                    // The name must be computed before the new entry is inserted, since the count
                    // of same-type drives sets its number.
                    driveStatus.UserName = GetUserDriveName(drive);
                    driveStatus.IsAvailable = IsDriveAvailable(drive);
                    _AvailableDrives[driveLetter] = driveStatus;
                    _trace.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}",
                                      driveStatus.SystemDriveInfo.Name, driveStatus.UserName);
                }
            }
            catch (Exception ex)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }

        string GetDriveTypePrefix(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Fixed:
                    return kHdDrive;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return kAppDataDrive;
            }
        }

        String GetUserDriveName(DriveInfo drive)
        {
            // Numbering counts same-type drives already in the table, so labels depend on
            // GetDrives order. With one USB drive already known, the next becomes "USB2".
            var thisTyep = CountDrivesOfType(drive.DriveType) + 1;
            if (drive.DriveType == DriveType.Fixed)
            {
                if ((ProcessUtil.SoftwarePlatform == SoftwarePlatform.Hardened) && (drive.Name == SaveProject))
                {
                    // On hardened systems C: is labelled "SYS" and the data drive plain "HD".
                    // Other fixed drives get "HD" plus their number.
                    return kSysDrive;
                }
                else
                {
                    if (drive.Name == BuildAssistant)
                    {
                        return kHdDrive;
                    }
                    else
                    {
                        // On desktop systems BuildAssistant equals SaveProject, so C: is plain
                        // "HD".
                        return kHdDrive + thisTyep;
                    }
                }
            }
            return GetDriveTypePrefix(drive.DriveType) + thisTyep;
        }

        int CountDrivesOfType(DriveType driveType)
        {
            return _AvailableDrives.Values.Count(driveStatus => driveStatus.AddedDriveType == driveType);
        }

        bool IsDriveAvailable(DriveInfo drive)
        {
            try
            {
                var localDrive = drive.DriveType == DriveType.Removable;
                bool fixedDrive;
                // On hardened systems the only fixed drive that counts as usable is the data
                // drive. Elsewhere any fixed drive whose root is not read-only counts.
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Hardened)
                {
                    fixedDrive = drive.DriveType == DriveType.Fixed && drive.Name == _dataDrive.Name;
                }
                else
                {
                    fixedDrive = (drive.DriveType == DriveType.Fixed) &&
                                 ((drive.RootDirectory.Attributes & FileAttributes.ReadOnly) ==
                                  0);
                }
                var networkDrive = drive.DriveType == DriveType.Network;
                // Optical and unknown drive types are never usable, even when ready.
                return (localDrive || fixedDrive || networkDrive) && drive.IsReady;
            }
            catch (Exception)
            {
                return false;
            }
        }

        string GetDriveLetter(string drivePath)
        {
            // Assumes the path has at least two characters. "E:\\data" gives "E:". A shorter
            // string throws.
            return drivePath.Substring(0, 2).ToUpperInvariant();
        }

        void RefreshAvailability(DriveStatusInfo driveStatus)
        {
            driveStatus.IsAvailable = IsDriveAvailable(driveStatus.SystemDriveInfo);
        }


        readonly Dictionary<string, DriveStatusInfo> _AvailableDrives = new Dictionary<string, DriveStatusInfo>();
        readonly object _lockObject = new object();

        // Constants
        const string kSysDrive = "SYS";     // SYS: drive for HS systems
        const string kHdDrive = "HD";       // HD drive
        const string kAppDataDrive = "DSK";	// A disk (generic drive designation for unknown drive types)
    }
    #endregion
}
