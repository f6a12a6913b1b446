using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// This class manages the various disks.
    /// </summary>
    public class DiskManager : IDisposable
    {
        public delegate void DiskChangeHandler(string diskName);

        /// <summary>
        /// 1MB.
        /// </summary>
        public const long OneMegabyte = 1048576;

        /// <summary>
        /// 1GB.
        /// </summary>
        public const long OneGigabyte = 1073741824;

        /// <summary>
        /// The hardcoded overhead needed for our disk overlay.
        /// </summary>
        private const long OVERLAY_OVERHEAD = 2147483648; // 2 * OneGigabyte;

        /// <summary>
        /// Internal flag for if we've been disposed.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// For handling WMI stuff.
        /// </summary>
        private readonly TeltanexStack wmiWatcher;

        /// <summary>
        /// Handler called when a drive is inserted.
        /// </summary>
        private DiskChangeHandler addHandler;

        /// <summary>
        /// Minimum change of free space that is reported.
        /// </summary>
        private const int HardcodedDiskOverlapSize = 1048576;

        /// <summary>
        /// Handler called when a drive is removed.
        /// </summary>
        private DiskChangeHandler removeHandler;

        private readonly global::PRIRORA.TalbeVik.CurrentDrives currentDrives = new global::PRIRORA.TalbeVik.CurrentDrives();
        private readonly Dictionary<string, long> availableSpaceDrives;
        private readonly object m_lock = new object();
        private const int CheckerInterval = 5000;

        /// <summary>
        /// Timer that periodically checks the drive space.
        /// </summary>
        private readonly Timer checkerThread;
        private bool running;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("DiskManager", System.Diagnostics.SourceLevels.Information);
        public EventHandler<DriveSpaceInfoValueEventArgs> DriveSpaceChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskManager"/> class.
        /// </summary>
        public DiskManager()
        {
            // Subscribing before any drive state exists means a shutdown raised during
            // construction still reaches Dispose, which only touches the WMI watcher and the
            // timer when they are non-null.
            LifetimeManagement.OnShutDown += this.OnShutDown;

            this.availableSpaceDrives = new Dictionary<string, long>();
            // The system and data drives must be recorded before RefreshDrives, because naming a
            // new fixed drive compares it against them; this throws InvalidOperationException when
            // there is no C: drive.
            this.currentDrives.InitializeSystemDrives();
            this.currentDrives.RefreshDrives();

            // Win32_VolumeChangeEvent fires when a volume arrives or leaves; EventArrivedHandler
            // reads its EventType and DriveName fields.
            this.wmiWatcher = new TeltanexStack(@"SELECT * FROM Win32_VolumeChangeEvent", this.EventArrivedHandler, DiskManager.Trace);

            // The first check runs after one interval and then every 5000 ms, so no space event is
            // raised during construction.
            this.checkerThread = new Timer(this.CheckerThread, null, CheckerInterval, CheckerInterval);
        }

        /// <summary>
        /// Gets the delegate that handles the addition of a drive.
        /// </summary>
        /// <remarks>
        /// Pass null to reset the delegate.
        /// </remarks>
        public DiskChangeHandler DiskAddHandler
        {
            get
            {
                return this.addHandler;
            }

            set
            {
                this.addHandler = value;
            }
        }

        /// <summary>
        /// Gets the delegate that handles the removal of a drive.
        /// </summary>
        /// <remarks>
        /// Pass null to reset the delegate.
        /// </remarks>
        public DiskChangeHandler DiskRemHandler
        {
            get
            {
                return this.removeHandler;
            }

            set
            {
                this.removeHandler = value;
            }
        }

        /// <summary>
        /// Gets the drive name that represents the System Data drive.
        /// </summary>
        public string SystemDataDriveName
        {
            get { return this.currentDrives.SystemDriveName; }
        }

        /// <summary>
        /// Gets the drive name that represents the User Data drive.
        /// </summary>
        public string UserDataDriveName
        {
            get { return this.currentDrives.UserDataDriveName; }
        }

        /// <summary>
        /// Gets the list of drives that are available.
        /// </summary>
        /// <returns>A list of <see cref="DriveItem"/> objects.</returns>
        public List<DriveItem> GetAvailableDrives()
        {
            // Each record is copied into a new DriveItem, so callers cannot change the
            // availability flags held by the drive list.
            return this.currentDrives.GetAvailableDrives().Select(di => new DriveItem(di.SystemDriveInfo) { UserName = di.UserName }).ToList();
        }

        /// <summary>
        /// Gets the user path of the specified windows path.
        /// </summary>
        /// <param name="windowsPath">
        /// The windows path.
        /// </param>
        /// <returns>The user path.</returns>
        public string GetUserPath(string windowsPath)
        {
            // Anything of two characters or fewer yields "?". Longer paths keep everything after
            // the drive letter and colon, so "E:\docs" becomes the drive's user name followed by
            // "\docs", for example "USB1\docs".
            if (windowsPath.Length > 2)
            {
                var d = GetDriveUserName(windowsPath);
                return d + windowsPath.Substring(2);
            }
            return "?";
        }

        /// <summary>
        /// Gets the user displayable name of the drive.
        /// </summary>
        /// <param name="windowsDriveName">
        /// The drive name.
        /// </param>
        /// <returns>
        /// User drive name.
        /// </returns>
        public string GetDriveUserName(string windowsDriveName)
        {
            return this.currentDrives.GetUserName(windowsDriveName);
        }

        /// <summary>
        /// This method gets the available free space on the drive,
        /// taking into account the overhead of the disk overlay.
        /// </summary>
        /// <param name="diskRoot">Specific drive to query.</param>
        /// <returns>Amount of free space.</returns>
        public long GetAvailableSpace(string diskRoot)
        {
            // Zero is returned for a null path, an unknown root, or a drive that is not ready.
            long space = 0;
            var di = GetDriveInfoFromPath(diskRoot);

            if (di != null && di.IsReady)
            {
                space = di.AvailableFreeSpace;
                if (di.Name == this.SystemDataDriveName || di.Name == this.UserDataDriveName)
                {
                    // Only the system and data drives give up the 2 GB overlay reserve. For
                    // example, 3 GB free is reported as 1 GB, and 1.5 GB free is clamped to 0.
                    space -= OVERLAY_OVERHEAD;
                    if (space < 0)
                    {
                        space = 0;
                    }
                }
            }

            return space;
        }

        /// <summary>
        /// This method gets the total size of the disk,
        /// taking into account the overhead of the disk overlay.
        /// </summary>
        /// <param name="diskRoot">Specific drive to query.</param>
        /// <returns>Size of disk.</returns>
        public long GetTotalDiskSize(string diskRoot)
        {
            long space = 0;
            var di = GetDriveInfoFromPath(diskRoot);

            if (di != null && di.IsReady)
            {
                space = di.TotalSize;
                if (di.Name == this.SystemDataDriveName || di.Name == this.UserDataDriveName)
                {
                    // Unlike GetAvailableSpace, this result is not clamped, so a system or data
                    // drive smaller than 2 GB reports a negative size.
                    space -= OVERLAY_OVERHEAD;
                }
            }

            return space;
        }

        /// <summary>
        /// Test method to get all drive information from system.
        /// </summary>
        /// <returns>List of drive names.</returns>
        public List<string> DiagGetAllDriveNames()
        {
            // IsReady is read only to label each drive, so drives that are not ready still appear
            // in the list.
            return DriveInfo.GetDrives().Select((DriveInfo di) => di.Name + ": " + di.DriveType.ToString() + (di.IsReady ? " (Ready)" : " (Not ready)")).ToList();
        }

        /// <summary>
        /// Update the disk space of all known disks.
        /// </summary>
        /// <param name="update">True to fire DriveSpaceChanged even if unchanged.</param>
        public void UpdateDriveSpace(bool update)
        {
            try
            {
                lock (this.m_lock)
                {
                    DriveInfo[] drives = DriveInfo.GetDrives();
                    var driveSpaceList = new List<DriveSpaceInfoValueEventArgs.DriveSpaceInfo>();

                    // Check for a change by more than HardcodedDiskOverlapSize (1048576) since the last time we checked.
                    // If we have a change, report all drives.
                    foreach (var t in drives)
                    {
                        // Drives that were not ready at the last check have no entry and cannot
                        // trigger a report on their own. A change of more than 1 MB on any single
                        // drive causes every ready drive to be reported.
                        if (this.availableSpaceDrives.ContainsKey(t.Name) && t.IsReady)
                        {
                            var diff = System.Math.Abs(this.availableSpaceDrives[t.Name] - t.AvailableFreeSpace);
                            if (diff > HardcodedDiskOverlapSize)
                            {
                                DiskManager.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Disk {0} space changed by {1} bytes", t.Name, diff);
                                update = true;
                            }
                        }
                    }

                    // Always update the new disks and their free space
                    this.availableSpaceDrives.Clear();
                    foreach (var d in drives)
                    {
                        if (d.IsReady)
                        {
                            // We can update this even when no update flag is set, it doesn't 
                            // mean that anyone is interested in knowing about it yet
                            this.availableSpaceDrives.Add(d.Name, d.AvailableFreeSpace);

                            if (update)
                            {
                                driveSpaceList.Add(new DriveSpaceInfoValueEventArgs.DriveSpaceInfo
                                {
                                    DriveName = d.Name,
                                    DriveCapacity = this.GetTotalDiskSize(d.Name),
                                    DriveAvailableSpace = this.GetAvailableSpace(d.Name)
                                });
                            }
                        }
                    }

                    // Notify the subscribers of the drive space
                    if (driveSpaceList.Any())
                    {
                        // This handler runs while m_lock is held, so a subscriber that calls
                        // UpdateDriveSpace from another thread will block until this call returns.
                        this.OnDriveSpaceChanged(driveSpaceList);
                    }
                }
            }
            catch (System.Exception e)
            {
                DiskManager.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateDriveSpace: Exception {0}", e);
            }
        }

        /// <summary>
        /// Finds the DriveInfo that is the Root of the specified path.
        /// </summary>
        /// <param name="path">the file or directory path.</param>
        /// <returns>drive info for the specified path</returns>
        private DriveInfo GetDriveInfoFromPath(string path)
        {
            DriveInfo di = null;
            if (path != null)
            {
                var root = System.IO.Path.GetPathRoot(path).ToUpper();
                // GetPathRoot returns "C:\" for "c:\x"; it is upper-cased to match DriveInfo.Name.
                // A relative path gives an empty root, which matches no drive and returns null.
                di = System.Linq.Enumerable.FirstOrDefault(DriveInfo.GetDrives(), (DriveInfo d) => d.Name == root.ToUpper());
                if (di == null)
                {
                    DiskManager.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetDriveInfoFromPath: Could not get the drive root from " + path);
                }
            }

            return di;
        }

        /// <summary>
        /// Fire the DriveSpaceChanged event.
        /// </summary>
        /// <param name="driveSpaceList">The list of drive space info to send to subscribers.</param>
        private void OnDriveSpaceChanged(List<DriveSpaceInfoValueEventArgs.DriveSpaceInfo> driveSpaceList)
        {
            // The field is public and can be reassigned, so it is tested for null before the event
            // is raised.
            if (this.DriveSpaceChanged != null)
            {
                this.DriveSpaceChanged(this, new DriveSpaceInfoValueEventArgs(driveSpaceList));
            }
        }

        /// <summary>
        /// Method to call when a volume event (insert/remove) occurs.
        /// </summary>
        /// <param name="sender">Who sent this event.</param>
        /// <param name="args">EventArgs sent with the event.</param>
        private void EventArrivedHandler(object sender, System.Management.EventArrivedEventArgs args)
        {
            DiskManager.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "DiskEventArrivedHandler: event {0}", args.NewEvent.GetText(System.Management.TextFormat.Mof));

            try
            {
                // EventType 2 means a volume arrived and 3 means it was removed. Other values only
                // refresh the drive list and report space.
                var eventType = (ushort)args.NewEvent["EventType"];
                string driveName = (string)args.NewEvent["DriveName"];

                // The drive list is refreshed before the handlers run, so a handler that looks up
                // the new drive's user name finds its record.
                this.currentDrives.RefreshDrives();

                if (eventType == 2)
                {
                    //// Volume being inserted
                    DiskManager.Trace.TraceEvent(
                            System.Diagnostics.TraceEventType.Information, 0, "DiskManager: Drive {0} was inserted", driveName);

                    if (this.addHandler != null)
                    {
                        this.addHandler(driveName);
                    }
                }
                else if (eventType == 3)
                {
                    //// Volume being removed
                    DiskManager.Trace.TraceEvent(
                            System.Diagnostics.TraceEventType.Information, 0, "DiskManager: Drive {0} was removed", driveName);

                    if (this.removeHandler != null)
                    {
                        this.removeHandler(driveName);
                    }
                }

                // This forces a space report after any volume change, even when no drive's free
                // space moved by more than 1 MB.
                this.UpdateDriveSpace(true);
            }
            catch (Exception e)
            {
                DiskManager.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DiskManager.EventArrived: Exception : " + e);
            }
        }

        /// <summary>
        /// The method called by the timer.
        /// </summary>
        /// <param name="state">
        /// The state.
        /// </param>
        private void CheckerThread(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DiskSpaceChecker");

                // The running flag is a plain bool that is tested and then set, so it does not
                // make this check atomic across threads. UpdateDriveSpace's lock still serialises
                // the actual work.
                if (this.running)
                {
                    return;
                }

                this.running = true;

                this.UpdateDriveSpace(false);
                this.running = false;
                return;
            }
            catch (Exception e)
            {
                DiskManager.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CheckerThread: Exception {0}", e);
                return;
            }
            finally
            {
                // This runs on every path out of the method, including the early return taken when
                // a check is already running.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Method to call when UI is shutting down.
        /// </summary>
        /// <param name="sender">Who sent this event.</param>
        /// <param name="args">EventArgs sent with the event.</param>
        private void OnShutDown(object sender, EventArgs args)
        {
            DiskManager.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "OnShutDown: Disposal taking place.");

            // Dispose releases the WMI watcher, the timer and the shutdown subscription.
            Dispose();
        }

        #region IDisposable

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                LifetimeManagement.OnShutDown -= this.OnShutDown;

                if (this.checkerThread != null)
                {
                    this.checkerThread.Dispose();
                }

                if (this.wmiWatcher != null)
                {
                    this.wmiWatcher.Dispose();
                }
            }

            isDisposed = true;
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion
    }
}
