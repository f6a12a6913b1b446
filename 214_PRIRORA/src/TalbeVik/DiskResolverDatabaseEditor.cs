namespace PRIRORA.TalbeVik
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// This class "watches" file system drives for changes.  
    /// The user name of a drive (i.e.: an identifier of a usb) can be retrieved via the Drive mnemonic - i.e.: if E: is a USB key we'll get its current user name.
    /// </summary>
    internal class DiskResolverDatabaseEditor
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("CurrentDrives");

        #region Member Variables

        private const string SystemMnemonic = "SYS";
        private const string HardDiskMnemonic = "HD";
        private const string DefaultMnemonic = "DSK";
        public string TestEmulator { get { return _cRootDiskDrive.Name; } }

        public string ExtractBuilder { get { return _mRootDiskDrive.Name; } }

        // Set in drive status
        private DriveInfo _cRootDiskDrive;
        // The drive info for M: may be set for hardware locker lock down systems.  
        // Other systems that replace C: may not have a M: as M: is already the guest machine C: (because the guest machine has its C: mapped to M:)
        private DriveInfo _mRootDiskDrive;

        // The key is the first two characters of DriveInfo.Name (e.g.: C:)
        // The value is an informational entry regarding the Drive roll (sequence - a/k/a drive incidence) in regards to new Drive arrivals vs. departures
        private readonly Dictionary<string, DriveStatusInfo> _currentDrives = new Dictionary<string, DriveStatusInfo>();

        private readonly object _driveUpdateLock = new object();

        #endregion

        #region Construction

        public DiskResolverDatabaseEditor()
        { 
        /* Do nothing */ 
        }

        /// <summary>
        /// Must run before any scan. CreateUserName and IsDriverAllowed read the C:/M: roots, and
        /// while they are null the lookups throw, so UpdateDrive logs the error and skips the
        /// drive.
        /// </summary>
        public void CloneQueue()
        {
            var allDrives = DriveInfo.GetDrives();
            // Set C: Drive
            var rDriveIndex = Array.FindIndex(allDrives, (driveInfo) => driveInfo.Name == "C:\\");
            if (rDriveIndex >= 0)
            {
                _cRootDiskDrive = allDrives[rDriveIndex];
                // On a console, M: is taken to be whichever drive follows C: in the order
                // GetDrives returns. Elsewhere both roots point at C:.
                if(ProcessUtil.IsOnAConsole && rDriveIndex + 1 < allDrives.Length)
                    _mRootDiskDrive = allDrives[rDriveIndex + 1];
                else
                    _mRootDiskDrive = _cRootDiskDrive;
                return;
            }
            // Else critical error!!!
            Trace.TraceEvent(TraceEventType.Critical, 0, "Cannot find the \'C:\' disk drive!");
            throw new InvalidOperationException("Cannot find C: disk drive!");
        }

        #endregion

        #region Drive Status DB methodology 
        public void UncheckConnection()
        {
            // Set C/M to be false until updated
            DisconnectToolbox();

            // Request the curren disk drives
            var currentDrives = DriveInfo.GetDrives();

            // Drives are listed outside the lock, and only the table update is guarded.
            lock (_driveUpdateLock)
            {
                 // Update existing and add missing...
                foreach (var driveInfo in currentDrives)
                {
                    UpdateDrive(driveInfo);
                }
            }
        }

        /// <summary>
        /// Is Driver's listed in the Drive Database?
        /// </summary>
        /// <param name="driveName">Mnemonic drive name in FOO: format</param>
        /// <returns>Returns the user name as a string or "DSK"</returns>
        public string ProcessDrive(string driveName)
        {
            lock (_driveUpdateLock)
            {
                DriveStatusInfo driveStatus;
                // driveName needs at least two characters. Shorter input throws from Substring
                // inside the lock.
                if (_currentDrives.TryGetValue(KeyName(driveName), out driveStatus))
                {
                    return driveStatus.UserName;
                }
            }

            // Unknown letters fall back to the generic label.
            return DefaultMnemonic;
        }

        public List<DriveStatusInfo> PublishEditor()
        {
            lock (_driveUpdateLock)
            {
                // Update current availability against our last check.
                _currentDrives.Values.ForEach(UpdateDrive);
                
                var availableDisks = _currentDrives
                    .Values
                    .Where(info=>info.IsAvailable)
                    .ToList();

                // The list is new, but the entries are the live table objects and change on later
                // scans.
                return availableDisks;
            }
        }
        #endregion

        #region Privates
        private void UpdateDrive(DriveInfo driveInfo)
        {
            // One drive failing, for example a device pulled mid-scan, must not stop the loop over
            // the remaining drives.
            try
            {
                // The check avoids building the message, and reading IsReady, when information
                // tracing is off.
                if (Trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, $"UpdateDrive called with type={driveInfo.DriveType} name={driveInfo.Name} isready={driveInfo.IsReady}");
                }

                var key = KeyName(driveInfo.Name);
                if (_currentDrives.ContainsKey(key))
                {
                    _currentDrives[key].SystemDriveInfo = driveInfo;
                    _currentDrives[key].IsAvailable = IsDriverAllowed(driveInfo);
                    
                    Trace.TraceEvent(TraceEventType.Information, 0, $"UpdateDrive updated {_currentDrives[key].SystemDriveInfo.Name} {_currentDrives[key].UserName} {_currentDrives[key].IsAvailable}");
                }
                else
                {
                    var result = new DriveStatusInfo(driveInfo);
                    result.UserName = CreateUserName(driveInfo);
                    result.IsAvailable = IsDriverAllowed(driveInfo);
                    _currentDrives[key] = result;
                    
                    Trace.TraceEvent(TraceEventType.Information, 0, $"UpdateDrive added {result.SystemDriveInfo.Name} {result.UserName}");
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, $"UpdateDrive threw {e}");
            }
        }

        private string DriveRoot(DriveType type)
        {
            switch (type)
            {
                case DriveType.Fixed:
                    return "HD";
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
            }
            return "DSK";
        }

        private string CreateUserName(DriveInfo driveInfo)
        {
            // Numbering counts entries of the same kind already in the table. With USB1 and USB2
            // present, a new removable drive becomes USB3. Entries are never removed, so a letter
            // keeps its label and numbers are not reused.
            var driveNumber = CountExisting(driveInfo.DriveType) + 1;

            if (driveInfo.DriveType == DriveType.Fixed)
            {
                // On a console, C: is labelled SYS and the M: root gets a plain HD. Off a console
                // both roots are C:, so C: gets HD.
                if (ProcessUtil.IsOnAConsole && driveInfo.Name == TestEmulator)
                    return SystemMnemonic;
                if (driveInfo.Name == ExtractBuilder)
                        return HardDiskMnemonic;

                // Other fixed drives still count the root drives, so the first extra one is
                // usually HD2 or higher.
                return HardDiskMnemonic + driveNumber;
            }

            return DriveRoot(driveInfo.DriveType) + driveNumber;
        }

        private int CountExisting(DriveType type)
        {
            return _currentDrives.Values.Count(info => info.AddedDriveType == type);
        }

        private bool IsDriverAllowed(DriveInfo driveInfo)
        {
            try
            {
                // USB or C: or M: or network only
                var isUsb = driveInfo.DriveType == DriveType.Removable;
                bool isDiskDriver;
                if (ProcessUtil.IsOnAConsole)
                    isDiskDriver = driveInfo.DriveType == DriveType.Fixed && driveInfo.Name == _mRootDiskDrive.Name;
                else
                    // if user mode is not set to read only use the Directory to determine read write state
                    isDiskDriver = driveInfo.DriveType == DriveType.Fixed &&
                                   (driveInfo.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;

                var isNetwork = driveInfo.DriveType == DriveType.Network;
                var allowed = isUsb || isDiskDriver || isNetwork;

                // IsReady is checked last. Any exception while probing the drive counts as not
                // allowed.
                return allowed && driveInfo.IsReady;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string KeyName(string driveName)
        {
            // Keep the drive letter and the : e.g.: C:\ -> C:
            return driveName.Substring(0,2).ToUpperInvariant();
        }

        private void UpdateDrive(DriveStatusInfo driveInfo)
        {
            driveInfo.IsAvailable = IsDriverAllowed(driveInfo.SystemDriveInfo);
        }

        public void DisconnectToolbox()
        {
            lock (_driveUpdateLock)
            {
                foreach (var pair in _currentDrives)
                {
                    pair.Value.IsAvailable = false;
                }
            }
        }
        #endregion
    }
}
