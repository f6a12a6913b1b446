/*
 * Watches the server's file system for unsaved project data and saves it to the background
 * location, either from a periodic thread or on request. A background thread wakes every ten
 * seconds. When a usable local chassis client is connected, it sends a check command and blocks
 * until ExtractToolbar passes the command's result to DoCheckForUnsavedFinished. If unsaved data
 * has waited more than a minute, it sends a lowest-priority save command and blocks again until
 * DoBackgroundSaveFinished signals. ToggleDevice runs the same check and save on demand and
 * forwards save progress to its caller. Results land in one shared FileSystemStatus, from which
 * UpdateSavedStatus derives a SaveStatus and raises cancelCount whenever it changes.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Project background tool to save the file system to a real-time visible background location.
    /// </summary>
    public class DockingPaneService
    {
        #region Public definitions
        /// <summary>
        /// Delegate to be used for reporting that progress has been made.
        /// </summary>
        public delegate void DirectoryManager(int percent);
        #endregion // Public defintions

        #region Constants
        /// <summary>
        /// Name of the checker thread.
        /// </summary>
        private const string ThreadName = "Project Background Commands";
        #endregion // Constants

        #region Events
        /// <summary>
        /// Event to allow interested parties to know when the background save is progressing.
        /// </summary>
        public event DirectoryManager reasonEnabled;

        /// <summary>
        /// Event to indicate that the saved-ness status has changed.
        /// </summary>
        public EventHandler<StreamFactory> cancelCount;
        #endregion // Events

        #region Private fields
        /// <summary>
        /// Set by SelectIcon and read only at the top of each loop pass, so a change takes effect
        /// after the current sleep and check have finished.
        /// </summary>
        private bool keepRunning;
        /// <summary>
        /// Created on the first SelectIcon and kept afterwards; IsBackground means this thread does
        /// not keep the process alive.
        /// </summary>
        private Thread checkerThread;
        private readonly object statusLock = new object();
        /// <summary>
        /// Held for the whole of a background save, from sending the command until saveDoneEvent
        /// fires; ToggleDevice tries it to detect a save already in progress.
        /// </summary>
        private readonly object saveLock = new object();
        /// <summary>
        /// Serialises check commands so that only one caller at a time sends a check and waits on
        /// checkDoneEvent.
        /// </summary>
        private readonly object checkLock = new object();
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BackgroundControl", SourceLevels.Error, true, false);
        /// <summary>
        /// Set by DoCheckForUnsavedFinished; each Set releases one waiter in CheckForUnsaved and
        /// the event then resets itself.
        /// </summary>
        private readonly AutoResetEvent checkDoneEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by DoBackgroundSaveFinished; each Set releases one waiter in RunBackgroundSave.
        /// </summary>
        private readonly AutoResetEvent saveDoneEvent = new AutoResetEvent(false);
        // Number of ms between checks
        private const int CheckIntervalMs = 10000;
        /// <summary>
        /// Single status object shared by the command-event handlers that write it and by the
        /// checker loop and ToggleDevice that read it.
        /// </summary>
        private readonly FileSystemStatus status = new FileSystemStatus();
        /// <summary>
        /// A save becomes due only once unsaved data has gone this long without a save or load; see
        /// SaveIsDue.
        /// </summary>
        private static readonly TimeSpan WaitPeriodToBecomeStale = TimeSpan.FromMinutes(1);
        #endregion // Private fields

        #region Constructor

        public DockingPaneService()
        {
        }
        #endregion // Constructor

        #region Private properties

        private FileSystemStatus Status
        {
            get
            {
                // The lock covers only fetching the reference; reads and writes of the members
                // done through the returned object happen after it is released.
                lock (statusLock)
                {
                    return status;
                }
            }
        }
        #endregion // Private properties

        /// <summary>
        /// Starts the background checker loop.
        /// </summary>
        public void SelectIcon()
        {
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Start of checker thread.");
                keepRunning = true;
                // The thread object is reused across calls; Thread.Start throws
                // ThreadStateException on a thread that has already started, and the catch below
                // logs it.
                if (checkerThread == null)
                {
                    checkerThread = new Thread(BackgroundCheckerLoop) { IsBackground = true, Name = ThreadName };
                }
                checkerThread.Start();
                CommandTableAspectToken.ExitXmlFile(checkerThread);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Could not start checker thread: {0}", ex);
            }
        }

        
        /// <summary>
        /// Stopping the background checker thread is not supported; only logs an error.
        /// </summary>
        public void ShowDatabase()
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, "StopBackgroundChecker: Need to implement this!");
        }

        /// <summary>
        /// Checks the save status of the file system.
        /// </summary>
        public void ToggleDevice(DirectoryManager queryID)
        {
            try
            {
                // Blocks until the server answers the check command, so this call lasts at least
                // as long as that round trip.
                var isUnsavedData = CheckForUnsaved();

                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Verbose, 0, "DoBackgroundCheckAndSave: unsaved data = {0}", isUnsavedData);
                if (isUnsavedData)
                {
                    // Subscribing queryID lets ExtractToolbar forward each CompletionPercent to
                    // it, whether the save is started here or was already running.
                    reasonEnabled += queryID;

                    bool checkStart = false;

                    // TryEnter does not wait: checkStart is true only when no other thread holds
                    // saveLock. RunBackgroundSave then takes the same lock again, which Monitor
                    // allows for the owning thread.
                    Monitor.TryEnter(this.saveLock, ref checkStart);
                    if (checkStart)
                    {
                        try
                        {
                            traceSource.TraceEvent(TraceEventType.Information, 0, "DoBackgroundCheckAndSave: Running background save command...");
                            RunBackgroundSave();
                        }
                        finally
                        {
                            Monitor.Exit(this.saveLock);
                        }
                    }
                    else
                    {

                        traceSource.TraceEvent(TraceEventType.Information, 0, "DoBackgroundCheckAndSave: waiting for current background command to finish...");
                        // Another save, for example the checker loop's, is running. The empty lock
                        // blocks until it releases saveLock, and that save serves this request
                        // instead of a second one being started.
                        lock (this.saveLock)
                        {

                        }
                    }
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "DoBackgroundCheckAndSave: background save done!");
                    // Removed once the save has ended, so later saves no longer report progress to
                    // this caller.
                    reasonEnabled -= queryID;
                }
                else
                {
                    // Nothing to save, so the caller is told at once that the work is complete; a
                    // null queryID throws here and is caught and logged below.
                    queryID(100);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "DoFinalBackgroundCheckAndSave: exception {0}", ex);
            }
        }
        /// <summary>
        /// Initial check to determine unsaved status.
        /// </summary>
        private bool CheckForUnsaved()
        {
            bool unsaved;

            lock (this.checkLock)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "About to send a check unsaved command");
                Singleton<TreeNodeManager>.Instance.Server.SelectIcon();
                this.checkDoneEvent.WaitOne();
                unsaved = Status.UnsavedData;
            }

            return unsaved;
        }

        /// <summary>
        /// Executes result of background task.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="cmdEvent"></param>
        internal void ExtractToolbar(
            object sender,
            ToolbarInvoker cmdEvent)
        {
            ClientModificationLogData clientModData;

            // Only events in the uriHandle state change the saved status; in any other state only
            // save progress is forwarded.
            if (cmdEvent.Data.State == StubHelper.uriHandle)
            {
                clientModData = null;
                // Result of the check command: DoCheckForUnsavedFinished records it and releases
                // CheckForUnsaved. clientModData stays null, so the block below leaves the status
                // alone.
                if (cmdEvent.Data.CommandType == typeof(AddinInfo))
                {
                    DoCheckForUnsavedFinished(cmdEvent.Data);
                }
                else if (cmdEvent.Data.CommandType == typeof(ToolbarCollection))
                {
                    // Copying the delegate first means a handler removed on another thread between
                    // the null test and the call cannot cause a null invocation.
                    var copied = reasonEnabled;
                    if (copied != null)
                    {
                        copied(cmdEvent.Data.CompletionPercent);
                    }
                    // The final percentage is reported before RunBackgroundSave is released, so a
                    // ToggleDevice caller receives it before it unsubscribes.
                    DoBackgroundSaveFinished(cmdEvent.Data);
                }
                else if (cmdEvent.Data.CommandType == typeof(ImageInfo))
                {
                    // User clear completed
                    clientModData = cmdEvent.Data.Result.OfType<ClientModificationLogData>().FirstOrDefault();
                }
                else
                {
                    // Any other command: takes its first ClientModificationLogData entry that is
                    // not a user-clear-complete record, or null if there is none, in which case
                    // the status is not changed.
                    clientModData = cmdEvent.Data.Result.OfType<ClientModificationLogData>().FirstOrDefault(IsNotUserClearComplete);
                }

                // A client modification counts as a fresh user save or load: its time becomes the
                // last save time, background data is no longer the newest and nothing is unsaved.
                if (clientModData != null)
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "OnCommandEvent: User clear: client mod time was {0}", clientModData.DataModificationTime);
                    Status.LastSaveOrLoadTime = clientModData.DataModificationTime;
                    Status.BackgroundIsNewest = false;
                    Status.UnsavedData = false;
                }
                // Runs for every uriHandle event, so the check and save branches above also
                // publish their status changes.
                UpdateSavedStatus();
            }
            // Progress report of a running background save
            else if (cmdEvent.Data.CommandType == typeof(ToolbarCollection))
            {
                var copied = reasonEnabled;
                if (copied != null)
                {
                    copied(cmdEvent.Data.CompletionPercent);
                }
            }
        }
        /// <summary>
        /// Issues a command to save the database as a background.
        /// </summary>
        private void RunBackgroundSave(Nullable<System.Threading.ThreadPriority> priority = null)
        {
            // Held until saveDoneEvent fires so that ToggleDevice can tell a save is in progress;
            // a null priority is handed to the server call as it is.
            lock (this.saveLock)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "About to send a background save command");
                Singleton<TreeNodeManager>.Instance.Server.ClearPlugin(priority);
                // Released by DoBackgroundSaveFinished whatever the save's phase and status were.
                this.saveDoneEvent.WaitOne();
            }
        }
        /// <summary>
        /// Main loop for background checking
        /// </summary>
        private void BackgroundCheckerLoop()
        {
            CommandTableAspectToken.ExitXmlFile();
            while (keepRunning)
            {
                // Sleeps before each check, so the first check comes ten seconds after SelectIcon.
                Thread.Sleep(CheckIntervalMs);
                if (AnyValidFrontPanelConnected())
                {
                    // The return value is not used; the decision goes through Status.SaveIsDue,
                    // which also weighs how long ago the last save or load was.
                    CheckForUnsaved();
                    if (Status.SaveIsDue)
                    {
                        // The periodic save asks for ThreadPriority.Lowest, whereas ToggleDevice
                        // passes no priority.
                        this.RunBackgroundSave(ThreadPriority.Lowest);
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "BackgroundCheckerLoop: No valid front panels connected.");
                }
            }
        }
        /// <summary>
        /// Handling data result from the check for unsaved data command.
        /// </summary>
        /// <param name="cmd"></param>
        private void DoCheckForUnsavedFinished(AssistantType cmd)
        {
            // Only a result in the activeFont phase with sessionCache status updates the flag;
            // otherwise UnsavedData keeps its earlier value.
            if (cmd.ExecPhase == GroupSite.activeFont && cmd.ExecStatus == ActionConverter.sessionCache)
            {
                // Keeps items whose ModStatus is anything but STATUS_SAVED; a single such item
                // marks the data unsaved.
                var res = cmd.Result.OfType<ProjectItemStatusData>().Where(IsNotSaved).ToList();
                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "DoCheckForUnsavedFinished: got {0} items", res.Count);
                    foreach (var itm in res)
                    {
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "DoCheckForUnsavedFinished: item {0}", itm);
                    }
                }
                Status.UnsavedData = (res.Any());
            }
            // Set outside the condition so CheckForUnsaved is released even for a result that does
            // not update the flag.
            this.checkDoneEvent.Set();
        }
        /// <summary>
        /// Handling data result from the request for real-time saved data.
        /// </summary>
        /// <param name="cmd"></param>
        private void DoBackgroundSaveFinished(AssistantType cmd)
        {
            if (cmd.ExecPhase == GroupSite.activeFont && cmd.ExecStatus == ActionConverter.sessionCache)
            {
                // With no file entry in the result, the last save time stays as it was, but the
                // save still counts as done below.
                var fileData = cmd.Result.OfType<FileModificationLogData>().FirstOrDefault();
                if (fileData != null)
                {
                    Status.LastSaveOrLoadTime = fileData.ModificationTime;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Last background save time was {0} for {1}", fileData.ModificationTime, fileData.FsPath);
                }
                Status.BackgroundIsNewest = true;
                // When background was done we will never be unsaved
                Status.UnsavedData = false;
            }
            // Set outside the condition so RunBackgroundSave is released for an unsuccessful save
            // too.
            this.saveDoneEvent.Set();
        }

        /// <summary>
        /// True only for a shown chassis client with local command behaviour whose SaveStub state
        /// is CsUsable; all four conditions must hold.
        /// </summary>
        private bool IsUsableLocalChassis(ControlManager client)
        {
            return (client.Details.Type == PRIRORA.NetworkTypes.ComponentType.CtChassis
                    && client.ShowDevice
                    && client.Details.CommandBehaviour == CommandBehaviourType.CmdtLocal
                    && client.SaveStub == ClientState.CsUsable);
        }

        private bool AnyValidFrontPanelConnected()
        {
            // False when the server lists no clients, so the loop then skips both check and save.
            return Singleton<TreeNodeManager>.Instance.Server.SaveStub.ClearPlugin().Any(IsUsableLocalChassis);
        }

        private void UpdateSavedStatus()
        {
            SaveStatus saved;
            // Unsaved takes precedence over background-newest, which takes precedence over
            // user-saved; for example, unsaved data after a background save still yields
            // STATUS_UNSAVED.
            if (Status.UnsavedData)
            {
                saved = SaveStatus.STATUS_UNSAVED;
            }
            else if (Status.BackgroundIsNewest)
            {
                saved = SaveStatus.STATUS_BACKGROUND_SAVED;
            }
            else
            {
                saved = SaveStatus.STATUS_USER_SAVED;
            }
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateSavedStatus: old={0} new={1}", Status.DataSaveStatus, saved);
            // The event is raised only on a change, so repeated identical results stay silent;
            // before the first change dataSaveStatus holds the enum's default value.
            if (Status.DataSaveStatus != saved)
            {
                Status.DataSaveStatus = saved;
                var copied = this.cancelCount;
                if (copied != null)
                {
                    copied(this, new StreamFactory { CurrentSaveStatus = saved });
                }
            }
        }

        /// <summary>
        /// Test if an item does not equal UserClearComplete (used for filtering).
        /// </summary>
        /// <param name="itm"></param>
        private static bool IsNotUserClearComplete(ClientModificationLogData itm)
        {
            return itm.ModificationType != Modification.UserClearComplete;
        }

        /// <summary>
        /// Test if an item is not saved (used for filtering).
        /// </summary>
        /// <param name="itm"></param>
        private static bool IsNotSaved(ProjectItemStatusData itm)
        {
            return itm.ModStatus != ModificationStatus.STATUS_SAVED;
        }

        #region Private classes
        /// <summary>
        /// Data class to capture latest status of file system.
        /// </summary>
        private class FileSystemStatus
        {
            #region Private fields
            private bool unsavedData;
            private DateTime lastSaveOrLoadTime;
            private bool backgroundIsNewest;
            private SaveStatus dataSaveStatus;
            #endregion // Private fields

            #region Constructor
            public FileSystemStatus()
            {
                // MinValue makes the first unsaved result count as long overdue, so SaveIsDue is
                // then true at once.
                LastSaveOrLoadTime = DateTime.MinValue;
            }
            #endregion // Constructor

            #region Public properties
            public bool UnsavedData
            {
                get { return unsavedData; }
                set { unsavedData = value; }
            }
            public DateTime LastSaveOrLoadTime
            {
                get { return lastSaveOrLoadTime; }
                set { lastSaveOrLoadTime = value; }
            }
            public bool SaveIsDue
            {
                get
                {
                    var now = DateTime.Now;
                    var delta = now.Subtract(LastSaveOrLoadTime);
                    double secsSinceLast = delta.TotalSeconds;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Last save/load was {0}sec ago: Unsaved data= {1}", secsSinceLast, UnsavedData);
                    // Example: with UnsavedData true, a last save 45 s ago gives false and one 75
                    // s ago gives true, as the limit is 60 s; with UnsavedData false the result is
                    // false at any age.
                    if (UnsavedData && (secsSinceLast > WaitPeriodToBecomeStale.TotalSeconds))
                    {
                        return true;
                    }
                    return false;
                }
            }
            public bool BackgroundIsNewest
            {
                get
                {
                    return backgroundIsNewest;
                }
                set
                {
                    backgroundIsNewest = value;
                }
            }
            public SaveStatus DataSaveStatus
            {
                get
                {
                    return dataSaveStatus;
                }
                set
                {
                    dataSaveStatus = value;
                }
            }
            #endregion // Public properties
        }
        #endregion // Private classes
    }
    /// <summary>
    /// EventArgs to capture status of file system save status.
    /// </summary>
    public class StreamFactory : EventArgs
    {
        #region Constructors
        public StreamFactory()
        {
        }
        #endregion // Constructors
        /// <summary>
        /// Current save status of the file system.
        /// </summary>
        public SaveStatus CurrentSaveStatus
        {
            get;
            set;
        }
    }
}
