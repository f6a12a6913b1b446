namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using NetworkTypes;
    using Severity;
    using global::PRIRORA.TalbeVik.Platform;
    using UtilsLib;
    using UtilsLib.Platform;
    using WmiWatcher = PRIRORA.UtilsLib.Platform.WmiWatcher;

    /// <summary>
    /// Monitors the drives on the system and reports when drives are added or removed
    /// and when the available space on them changes.
    /// All available drives are monitored, including external drives.
    /// </summary>
    public class DiskManager : IDisposable
    {
        #region types

        /// <summary>
        /// Signals that a watched disk has been added or removed.
        /// </summary>
        /// <param name="diskName">
        /// The affected disk name.
        /// </param>
        public delegate void DiskChangeHandler(string diskName);

        #endregion types

        #region Private fields

        private readonly CurrentDrives logicalDiskManager = new CurrentDrives();
        private readonly Dictionary<string, long> diskSpaceInfoDictionary = new Dictionary<string, long>();
        private readonly object accessListDiskLock = new object();

        // Useful constants, should be equal on Windows
        public const long OneMegabyte = 1048576;

        /// <summary>
        /// 1,073,741,824 bytes.
        /// </summary>
        public const long OneGigabyte = OneMegabyte * 1024;

        // The SystemDrive and UserPartitionDrive sizes are reduced by
        // two gigabytes.
        private const long ReservedSystemDriveSpace = 2048 * OneMegabyte;

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("DiskManager", SourceLevels.Information);

        private readonly WmiWatcher eventWatcher;
        private DiskChangeHandler diskAddHandler;
        private DiskChangeHandler diskRemoveHandler;
        private bool isDisposed;

        private readonly Timer diskSpaceMonitor;
        private const int DiskSpaceMonitorPeriod = 5000; // 5 seconds

        private const int SpaceDiffMargin = 1048576;
        private bool performDiskSpaceCheck;

        public EventHandler<DriveSpaceInfoValueEventArgs> DriveSpaceChanged;

        #endregion Private fields

        #region Construction

        /// <summary>
        /// Constructor.
        /// Attaches to the shutdown notifier.
        /// </summary>
        public DiskManager()
        {
            // Shutdown disposes this object, so a caller that also disposes it relies on the guard
            // in Dispose(bool).
            LifetimeManagement.OnShutDown += OnShutDown;

            // Get the system and users' data drive names
            logicalDiskManager.InitializeSystemDrives();

            // Always check at startup
            logicalDiskManager.RefreshDrives();

            eventWatcher = new WmiWatcher(
                "SELECT * FROM Win32_VolumeChangeEvent",
                DiskEventArrivedHandler,
                tracer);

            // Started last, so the first tick, 5 seconds after construction and then every 5
            // seconds, finds the watcher and drive map in place.
            diskSpaceMonitor = new Timer(CheckFreeDiskSpace, null, DiskSpaceMonitorPeriod, DiskSpaceMonitorPeriod);
        }

        #endregion Construction

        #region IDisposable

        /// <summary>
        /// Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls, from shutdown and from the owner, do nothing after the first.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                LifetimeManagement.OnShutDown -= OnShutDown;

                if (diskSpaceMonitor != null)
                {
                    diskSpaceMonitor.Dispose();
                }

                if (eventWatcher != null)
                {
                    eventWatcher.Dispose();
                }
            }

            isDisposed = true;
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable

        #region public properties

        /// <summary>
        /// Sets the method to call when a watched disk is connected.
        /// This may be something like the application's log viewer update function.
        /// </summary>
        public DiskChangeHandler DiskAddHandler
        {
            get { return diskAddHandler; }
            set { diskAddHandler = value; }
        }

        /// <summary>
        /// Sets the method to call when a watched disk is disconnected.
        /// This may be something like the application's log viewer update function.
        /// </summary>
        public DiskChangeHandler DiskRemHandler
        {
            get { return diskRemoveHandler; }
            set { diskRemoveHandler = value; }
        }

        /// <summary>
        /// Gets the 'backend' drive name.
        /// </summary>
        public string SystemDataDriveName
        {
            get { return logicalDiskManager.SystemDriveName; }
        }

        /// <summary>
        /// Gets the user data drive name.
        /// </summary>
        public string UserDataDriveName
        {
            get { return logicalDiskManager.WindowsDriveName; }
        }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Gets information about the avaiable drives on the system.
        /// </summary>
        /// <returns>A container of all available disks.</returns>
        public List<DriveItem> GetAvailableDrives()
        {
            // Each entry is a new DriveItem built from the drive info, with the user name carried
            // over.
            return logicalDiskManager.GetAvailableDrives().Select(d => new DriveItem(d.SystemDriveInfo)
            {
                UserName = d.UserName
            }).ToList();
        }

        /// <summary>
        /// Inserts the user's drive name for the 'system' drive.
        /// </summary>
        /// <param name="windowsPath">
        /// The path to convert to an external drive path.
        /// </param>
        /// <returns>
        /// Either the external path, or ?.
        /// </returns>
        public string GetUserPath(string windowsPath)
        {
            // The first two characters are taken to be a drive letter and colon. For "C:\data" the
            // result is the mapped drive name followed by "\data". A null path throws.
            if (windowsPath.Length > 2)
            {
                return logicalDiskManager.GetDriveUserName(windowsPath) + windowsPath.Substring(2);
            }

            return "?";
        }

        /// <summary>
        /// Gets a user's version of the specified windows drive.
        /// This is used for SystemDrive and UserPartitionDrive.
        /// </summary>
        /// <param name="windowsDriveName">
        /// The drive to get the external version of, e.g. "C:\".
        /// </param>
        /// <returns>The name of the external drive.</returns>
        public string GetDriveUserName(string windowsDriveName)
        {
            return logicalDiskManager.GetDriveUserName(windowsDriveName);
        }

        /// <summary>
        /// Retrieves the available disk space for the associated volume.
        /// </summary>
        /// <param name="diskRoot">
        /// The disk to get the available space info for.
        /// </param>
        /// <returns>
        /// The number of bytes available.
        /// </returns>
        public long GetAvailableSpace(string diskRoot)
        {
            // We'll indicate a problem by returning 0 for the space
            long availableSpace = 0;

            // Get the associated drive info
            DriveInfo drive = GetDriveInfoFromPath(diskRoot);
            if (drive != null && drive.IsReady)
            {
                // Succeeded
                availableSpace = drive.AvailableFreeSpace;

                if (drive.Name == SystemDataDriveName || drive.Name == UserDataDriveName)
                {
                    // The reserve is applied only to the two drives named by the tree, compared as
                    // exact strings such as "C:\". With 1.5 GiB free, 1.5 GiB minus 2 GiB is
                    // negative, so the result is clamped to 0.
                    availableSpace -= ReservedSystemDriveSpace;
                    if (availableSpace < 0)
                    {
                        availableSpace = 0;
                    }
                }
            }

            // Zero means either no free space after the reserve, or that the drive was not found
            // or not ready.
            return availableSpace;
        }

        /// <summary>
        /// Retrieves the total disk space for the associated volume.
        /// </summary>
        /// <param name="diskRoot">
        /// The disk to get the available space info for.
        /// </param>
        /// <returns>
        /// The total drive size in bytes.
        /// </returns>
        public long GetTotalDiskSize(string diskRoot)
        {
            // We'll indicate a problem by returning 0 for the space
            long totalSize = 0;

            // Get the associated drive info
            DriveInfo drive = GetDriveInfoFromPath(diskRoot);
            if (drive != null && drive.IsReady)
            {
                // Succeeded
                totalSize = drive.TotalSize;

                if (drive.Name == SystemDataDriveName || drive.Name == UserDataDriveName)
                {
                    // A 500 GiB system drive is reported as 498 GiB.
                    totalSize -= ReservedSystemDriveSpace;
                }
            }

            return totalSize;
        }

        /// <summary>
        /// Diagnostics only.
        /// Gets a list of drives we're aware of, for logging purposes.
        /// </summary>
        /// <returns>A prettified list of drives, in string values.</returns>
        public List<string> DiagGetAllDriveNames()
        {
            // Each entry has the form "C:\: Fixed (Ready)".
            return DriveInfo.GetDrives().Select(m => m.Name + ": " + m.DriveType.ToString() + (m.IsReady ? " (Ready)" : " (Not ready)")).ToList();
        }

        /// <summary>
        /// Updates all drive spaces information.
        /// </summary>
        /// <param name="update">
        /// Indicates that the update should always be sent.
        /// </param>
        public void UpdateDriveSpace(bool update)
        {
            try
            {
                // UpdateDriveSpace is called on different threads.
                lock (accessListDiskLock)
                {
                    DriveInfo[] drives = DriveInfo.GetDrives();
                    List<DriveSpaceInfoValueEventArgs.DriveSpaceInfo> driveSpaceItems = new List<DriveSpaceInfoValueEventArgs.DriveSpaceInfo>();
                    // Check the disk space differences before clearing the disk space list
                    foreach (DriveInfo drive in drives)
                    {
                        if (diskSpaceInfoDictionary.ContainsKey(drive.Name) && drive.IsReady)
                        {
                            // Compare against the previous snapshot before it is cleared below.
                            // The stored value is the raw free space, without the reserve, and
                            // only drives that were ready last time have an entry, so a drive that
                            // just became ready cannot trigger a report on its own.
                            long spaceChange = Math.Abs(diskSpaceInfoDictionary[drive.Name] - drive.AvailableFreeSpace);
                            // The test is strictly greater, so a change of exactly 1,048,576 bytes
                            // is not reported. A drop from 10,000,000,000 to 9,998,000,000
                            // (2,000,000 bytes) is reported.
                            if (spaceChange > OneMegabyte)
                            {
                                tracer.TraceEvent(TraceEventType.Verbose, 0, "Disk {0} space changed by {1} bytes", drive.Name, spaceChange);
                                update = true;
                            }
                        }
                    }
                    // The snapshot is rebuilt from ready drives only, so a drive that stops being
                    // ready loses its entry and is not compared on the next pass.
                    diskSpaceInfoDictionary.Clear();
                    foreach (DriveInfo drive in drives)
                    {
                        if (drive.IsReady)
                        {
                            diskSpaceInfoDictionary.Add(drive.Name, drive.AvailableFreeSpace);
                            // Once any drive crosses the threshold, or the caller forces it, every
                            // ready drive is reported, not just the one that changed.
                            if (update)
                            {
                                driveSpaceItems.Add(
                                    new DriveSpaceInfoValueEventArgs.DriveSpaceInfo
                                    {
                                        DriveName = drive.Name,
                                        DriveCapacity = this.GetTotalDiskSize(drive.Name),
                                        DriveAvailableSpace = this.GetAvailableSpace(drive.Name)
                                    });
                            }
                        }
                    }

                    if (driveSpaceItems.Any())
                    {
                        // Still here, lets send the drive space information in a DriveSpaceInformationEventArgs
                        OnDriveSpaceChanged(driveSpaceItems);
                    }
                }
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "UpdateDriveSpace: Exception {0}", ex);
            }
        }

        #endregion public methods

        #region Private methods

        /// <summary>
        /// Gets drive information using a path which hopefully contains
        /// some useful drive information.
        /// </summary>
        /// <param name="pathInfo">
        /// The path to retrieve the drive info from.
        /// </param>
        /// <returns>The drive information, or null on failure.</returns>
        private DriveInfo GetDriveInfoFromPath(string pathInfo)
        {
            DriveInfo result = null;

            if (pathInfo != null)
            {
                // DriveInfo names are upper-case roots such as "C:\", so the root is upper-cased
                // to match. A null path returns null without tracing.
                string upperPath = Path.GetPathRoot(pathInfo).ToUpper();
                result = DriveInfo.GetDrives().FirstOrDefault(d => d.Name == upperPath);

                if (result == null)
                {
                    tracer.TraceEvent(TraceEventType.Error, 0,
                        "GetDriveInfoFromPath: Could not get the drive root from " + pathInfo);
                }
            }

            return result;
        }

        /// <summary>
        /// Callback handler for the hardware Arrived/Removed events.
        ///
        /// These are received once a disk has been inserted or removed from the system,
        /// for example when a disk has been unmounted.
        /// </summary>
        /// <param name="sender">
        /// Not used.
        /// </param>
        /// <param name="arrivedArgs">
        /// An argument containg event info.
        /// </param>
        private void DiskEventArrivedHandler(object sender, System.Management.EventArrivedEventArgs arrivedArgs)
        {
            tracer.TraceEvent(TraceEventType.Verbose, 0,
                "DiskEventArrivedHandler: event {0}", arrivedArgs.NewEvent.GetText(TextFormat.Mof));

            try
            {
                // In Win32_VolumeChangeEvent, EventType 2 is device arrival and 3 is device
                // removal. A value that cannot be cast to ushort throws and is traced below.
                ushort eventType = (ushort)arrivedArgs.NewEvent["EventType"];

                // Get the modified drive name
                string diskName = (string)arrivedArgs.NewEvent["DriveName"];

                // Rebuild the drive map in case something has changed
                logicalDiskManager.RefreshDrives();

                // New Device attached
                if (eventType == 2)
                {
                    tracer.TraceEvent(
                        TraceEventType.Information,
                        0, "DiskManager: Drive {0} was inserted", diskName);

                    // Signal that a disk was just prepared
                    this.diskAddHandler?.Invoke(diskName);
                }
                else if (eventType == 3)
                {
                    tracer.TraceEvent(
                        TraceEventType.Information,
                        0, "DiskManager: Drive {0} was removed", diskName);

                    // Signal that a disk was removed
                    this.diskRemoveHandler?.Invoke(diskName);
                }

                // Every volume event, including types other than 2 and 3, forces a full space
                // report.
                this.UpdateDriveSpace(true);
            }
            catch (Exception e)
            {
                tracer.TraceEvent(TraceEventType.Error, 2, "DiskManager.EventArrived: Exception : " + e);
            }
        }

        /// <summary>
        /// Checks to see if there was some space change on momitered disks
        /// </summary>
        /// <param name="diskSpaceMonitorArgs">
        /// The disk space monitor timer callback.
        /// </param>
        private void CheckFreeDiskSpace(object diskSpaceMonitorArgs)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DiskSpaceChecker");

                // Timer callbacks run on pool threads and can overlap if a pass takes longer than
                // the period. This flag makes an overlapping tick skip its pass.
                if (this.performDiskSpaceCheck == false)
                {
                    this.performDiskSpaceCheck = true;
                    this.UpdateDriveSpace(false);
                    // UpdateDriveSpace catches its own exceptions, so this reset is reached after
                    // every pass that was started.
                    this.performDiskSpaceCheck = false;
                }

                return;
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "CheckerThread: Exception {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Called to notify that free disk space has changed, Performs the dispatch to the event subscriber
        /// </summary>
        private void OnDriveSpaceChanged(List<DriveSpaceInfoValueEventArgs.DriveSpaceInfo> driveValue)
        {
            this.DriveSpaceChanged?.Invoke(this, new DriveSpaceInfoValueEventArgs(driveValue));
        }

        /// <summary>
        /// Called when the system is shut down.
        ///
        /// Disposes the object.
        /// </summary>
        /// <param name="sender">
        /// Not used.
        /// </param>
        /// <param name="eventArguments">
        /// Not used.
        /// </param>
        private void OnShutDown(object sender, EventArgs eventArguments)
        {
            tracer.TraceEvent(TraceEventType.Verbose, 0, "OnShutDown: Disposal taking place.");
            Dispose();
        }

        #endregion private methods
    }
}
