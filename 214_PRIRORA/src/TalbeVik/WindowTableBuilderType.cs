using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik {
    /// <summary>
    /// Defines a class that maintains cached instances of the swappable drive
    /// model
    /// currently present.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    internal class WindowTableBuilderType {
        #region Public Properties

        /// <summary>
        /// Gets the name of the system drive.
        /// </summary>
        /// <value>The name of the drive.</value>
        public string SearchStream => _systemDrive.Name;

        /// <summary>
        /// Gets the name of the drive used as a proxy for the system drive
        /// </summary>
        /// <value>The name.</value>
        public string EnableAspect => _proxyDrive.Name;

        #endregion

        /// <summary>
        /// Reads the current drives into memory.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Will be thrown if no C: drive found</exception>
        public void DeleteClient() {

            var availableDrives = DriveInfo.GetDrives();
            // The first drive named exactly "C:\" becomes the system drive; its absence is fatal
            // because every label and availability check compares against it.
            var cIndex = Array.FindIndex(availableDrives, IsCDrive);
            if (cIndex >= 0) {
                _systemDrive = availableDrives[cIndex];

                // On a console the proxy is simply the next drive in the GetDrives order after C:,
                // or the system drive if C: is last.
                if (ProcessUtil.IsOnAConsole && cIndex + 1 < availableDrives.Length)
                    _proxyDrive = availableDrives[cIndex + 1];
                else
                    _proxyDrive = _systemDrive;
            }
            else {
                _sevTraceSource.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }

        /// <summary>
        /// Marks all drives as unavailable so we can later cycle elements out
        /// </summary>
        public void DeleteFunction() {
            lock (_drivesLock) {
                foreach (KeyValuePair<string, DriveStatusInfo> entry in _drives) {
                    entry.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Updates the information about the current drives.
        /// </summary>
        public void BuildImage() {

            // Every cached entry is first marked unavailable; entries not returned by GetDrives
            // stay cached but drop out of PublishQueue.
            DeleteFunction();
            DriveInfo[] availableDrives;
                // GetDrives and the updates run under the lock so readers never see a
                // half-refreshed table.
                lock (_drivesLock) {
                    availableDrives = DriveInfo.GetDrives();
                    foreach (DriveInfo d in availableDrives)
                        UpdateDrive(d);
                }
        }


        /// <summary>
        /// Retrieves the user drive name, given its Windows name
        /// </summary>
        /// <param name="parentName">The drive reference.</param>
        /// <returns>the user name of the drive, or the default name if unknown</returns>
        public string RegisterReference(string parentName) {
            DriveStatusInfo dsi;
            lock (_drivesLock) {
                // Lookup uses the same two-character key as the cache, so "D:\" and "D:" resolve
                // to the same entry.
                if (_drives.TryGetValue(DriveKey(parentName), out dsi))
                    return dsi.UserName;
            }
            return DefaultDriveName;
        }


        /// <summary>
        /// Returns a list of drives for the UI
        /// </summary>
        /// <returns>List&lt;DriveStatusInfo&gt;.</returns>
        public List<DriveStatusInfo> PublishQueue() {
            List<DriveStatusInfo> rv;
            lock (_drivesLock) {
                var tv = _drives.Values;
                // The list is copied inside the lock, so callers can enumerate it while the cache
                // keeps changing.
                rv = tv.Where(IsAvailable).ToList();
            }
            return rv;
        }

        #region Private
        /// <summary>
        /// The source of severity bits to record trace events
        /// </summary>
        private static readonly SeverityTraceSource _sevTraceSource = new SeverityTraceSource("CurrentDrives", true);

        /// <summary>
        /// The default system drive we work with
        /// </summary>
        private const string  SystemDriveName = "SYS";
        /// <summary>
        /// "HD" without a number is reserved for the proxy drive; other fixed drives get "HD" plus
        /// a count.
        /// </summary>
        private const string  HardDriveName = "HD";
        private const string  DefaultDriveName = "DSK";

        /// <summary>
        /// The 'C:' drive (or plug-in image, if test running) mount letter
        /// </summary>
        DriveInfo _systemDrive;

        /// <summary>
        /// Which physical drive we can use as a proxy in normal mode. Needed as we must work
        /// with the optometrist running with the identical disk image, the current logged in user
        /// </summary>
        DriveInfo _proxyDrive;

        /// <summary>
        /// The current drives by name.
        /// </summary>
        readonly Dictionary<string, DriveStatusInfo> _drives = new Dictionary<string, DriveStatusInfo>();

        /// <summary>
        /// The mutex prevents two treads refernencing the currently availableDrives
        /// variable, mainly because deep in the bowel of Windows C# calls out to Windows 
        /// to return the 'volumelabel' property, which can take a considerable amount of time.
        /// </summary>
        readonly object _drivesLock = new object();

        /// <summary>
        /// Updates the specified drive.
        /// Add additional fields as required
        /// </summary>
        /// <param name="drive">The drive.</param>
        private void UpdateDrive(DriveInfo drive) {
            try {
                // The check is at Information level but the event is Verbose, so it can be skipped
                // by the switch test or filtered later.
                if (_sevTraceSource.Switch.ShouldTrace(TraceEventType.Information))
                    _sevTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateDrive called with type={0} name={1} isready={2}",
                        drive.DriveType, drive.Name, drive.IsReady);

                string ckey = DriveKey(drive.Name);

                // Cached entries keep their first label; only the DriveInfo and availability are
                // refreshed, so labels stay stable across refreshes.
                if (_drives.ContainsKey(ckey)) {
                    // use cached, but update the bits that can change
                    _drives[ckey].SystemDriveInfo = drive;
                    _drives[ckey].IsAvailable = IsDriveAvailable(drive);
                    _sevTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateDrive updated {0} {1} {2}", _drives[ckey].SystemDriveInfo.Name, _drives[ckey].UserName, _drives[ckey].IsAvailable);
                } else { // Create
                    DriveStatusInfo newEntry = new DriveStatusInfo(drive);
                    newEntry.UserName = MakeUserName(drive);
                    newEntry.IsAvailable = IsDriveAvailable(drive);
                    _drives[ckey] = newEntry;
                    _sevTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateDrive added {0} {1}", newEntry.SystemDriveInfo.Name, newEntry.UserName);
                }
            }
            catch (Exception ex) {
                // One failing drive, for example a query on a drive that is not ready, is logged
                // and skipped so the remaining drives still update.
                _sevTraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }    
        }

        /// <summary>
        /// gets the mnemonic for the DriveInfo.DriveType enum value
        /// </summary>
        /// <param name="driveType">Type of the drive.</param>
        /// <returns>System.String.</returns>
        private string DriveTypeMnemonic(DriveType driveType) {
            switch (driveType) {
                case DriveType.Fixed:
                    return HardDriveName;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return DefaultDriveName;
            }
        }
        /// <summary>
        /// make the user name from the type and the number of drives of that type already registered
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <returns>System.String.</returns>
       private string MakeUserName(DriveInfo drive) {
            // The number counts drives of this type already cached plus one, so the first USB
            // drive becomes "USB1" and the second "USB2"; entries that become unavailable still
            // count.
            int cow = CountDrivesOfType(drive.DriveType) + 1;
            if (drive.DriveType == DriveType.Fixed) {
                // The system drive is labelled "SYS" only on a console, where the proxy is a
                // different drive.
                if (ProcessUtil.IsOnAConsole && drive.Name == SearchStream)
                    return SystemDriveName;
                if (drive.Name == EnableAspect)
                    return HardDriveName;
                return string.Concat(HardDriveName, cow);
            }

            return string.Concat(DriveTypeMnemonic(drive.DriveType), cow);                
        }
        
        /// <summary>
        /// Gets the number of drives of a certain type registered
        /// </summary>
        /// <param name="driveType">Type of the drive.</param>
        /// <returns>System.Int32.</returns>
        private int CountDrivesOfType(DriveType driveType) {
            int rv;
            rv =  _drives.Values.Count(dsi => dsi.AddedDriveType == driveType);
            return rv;
        }

       
        /// <summary>
        /// Determines when the drive is usable by the system
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <returns><c>true</c> if the specified drive is available; otherwise, <c>false</c>.</returns>
        private bool IsDriveAvailable(DriveInfo drive) {
            bool isRemovable = (drive.DriveType == DriveType.Removable);
            // On a console the proxy is the only usable fixed drive; otherwise any fixed drive
            // whose root is not read-only is usable.
            bool isFixed = ProcessUtil.IsOnAConsole
                ? (drive.DriveType == DriveType.Fixed && drive.Name == _proxyDrive.Name)
                : (drive.DriveType == DriveType.Fixed && ((drive.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0));
            bool isNetwork = (drive.DriveType == DriveType.Network);
   
            // IsReady is checked last, so drives of other types, CD drives included, are rejected
            // without querying readiness.
            return (isRemovable || isFixed || isNetwork) && drive.IsReady;
        }

        /// <summary>
        /// We cache the drives we have mostly so we don't have to keep picking out the name on the fly
        /// </summary>
        /// <param name="driveName">Name of the drive.</param>
        /// <returns>System.String.</returns>
        private string DriveKey(string driveName) {
           // Needs at least two characters; a shorter name throws ArgumentOutOfRangeException.
           return driveName.Substring(0, 2).ToUpperInvariant();
        }

        /// <summary>
        /// returns the first drive named C
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <returns><c>true</c> if [is c drive] [the specified drive]; otherwise, <c>false</c>.</returns>
        private static bool IsCDrive(DriveInfo drive) {
            return drive.Name == "C:\\";
        }

        /// <summary>
        /// Straight up speaking, extract all drives that are available
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <returns><c>true</c> if the specified drive is available; otherwise, <c>false</c>.</returns>
        private static bool IsAvailable(DriveStatusInfo drive) {
            return drive.IsAvailable;
        }
        #endregion
    }
}
