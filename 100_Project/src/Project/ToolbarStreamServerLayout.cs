/*
 * Tracks whether the connected clients hold unsaved data and triggers background saves, both from
 * a polling thread and on demand. Each check or save sends a command through the singleton server
 * and blocks on an AutoResetEvent. Only EditDrive releases that event, through
 * DoCheckForUnsavedFinished or DoBackgroundSaveFinished, so each wait returns only after EditDrive
 * is called with the matching command. Results go into a shared SaveStateInfo, and
 * UpdateSavedStatus raises nextLock whenever the derived status changes. ProjectInfoServerLayout
 * is a work element that reports the current background file as a modification log entry of the
 * type DoBackgroundSaveFinished looks for.
 */
namespace Project
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using Utils;
    using model = PRIRORA.ProjectLib;

    #endregion

    public class ToolbarStreamServerLayout
    {
        /// <summary>
        /// Progress callback that takes the completion percent reported by a save command;
        /// UpdateDisk passes 100 when nothing needed saving.
        /// </summary>
        public delegate void FormResolverServerLayout(int percent);

        #region Constants

        const string ThreadName = "Project Background Commands";
        /// <summary>
        /// Polling period of the checker loop: 10000 ms, so one check every 10 seconds.
        /// </summary>
        private const int CheckInterval = 10000;  // In milliseconds
        /// <summary>
        /// Minimum age, in seconds, of the last save or load before the loop starts a background
        /// save; PrintStub compares its computed age against it.
        /// </summary>
        private const double BackgroundSaveAge = 60.0;  // In seconds

        #endregion

        #region Variables

        /// <summary>
        /// If <c>true</c> auto load is working.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Thread for doing the background checking.
        /// </summary>
        private Thread checkerThread;

        /// <summary>
        /// Carries progress of the running save command to the callbacks that UpdateDisk adds for
        /// the duration of its save.
        /// </summary>
        public event FormResolverServerLayout line;

        /// <summary>
        /// Raised by UpdateSavedStatus only when the computed save status changes.
        /// </summary>
        public EventHandler<DriveLoaderServerLayout> nextLock;

        private readonly object stateLock = new object();
        /// <summary>
        /// Held for the whole background save, including the wait for its reply, so UpdateDisk can
        /// tell whether a save is already running.
        /// </summary>
        private readonly object backgroundSaveLock = new object();
        /// <summary>
        /// Serializes unsaved checks so only one caller waits on checkUnsavedDone at a time; a
        /// single Set releases just one waiter.
        /// </summary>
        private readonly object checkUnsavedLock = new object();

        /// <summary>
        /// Both events start unset and reset themselves after releasing a wait, so each Set answers
        /// one outstanding command.
        /// </summary>
        private readonly AutoResetEvent checkUnsavedDone = new AutoResetEvent(false);
        private readonly AutoResetEvent backgroundSaveDone = new AutoResetEvent(false);

        private readonly SaveStateInfo saveState = new SaveStateInfo();

        #endregion

        #region Private Properties

        private SaveStateInfo State
        {
            get
            {
                // The lock covers only fetching the reference; reads and writes on the returned
                // object happen after it is released.
                lock (stateLock)
                {
                    return saveState;
                }
            }
        }
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "BackgroundControl", SourceLevels.Error, true, false);

        #endregion

        #region Interface Methods

        /// <summary>
        /// Starts the checker thread. Does nothing if the thread is already running.
        /// </summary>
        public void NavigateDialog()
        {
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Start of checker thread.");
                // Set before Start so the loop's first test passes; this flag is the loop's only
                // exit condition.
                isRunning = true;
                // A later call reuses the existing Thread object; starting an already started
                // thread throws ThreadStateException, which the catch turns into an error trace.
                checkerThread = checkerThread ?? new Thread(BackgroundCheckerLoop)
                {
                    IsBackground = true,
                    Name = ThreadName
                };
                checkerThread.Start();
                Utils.ToolbarEventArgsServerLayout.UncheckMethod(checkerThread);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Could not start checker thread: {0}", ex);
            }
        }

        /// <summary>
        /// Stopping the background checker is not supported; only logs an error.
        /// </summary>
        public void CopyEmulator()
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, "StopBackgroundChecker: Need to implement this!");
        }
        /// <summary>
        /// Checks the current status of all proxy clients and do a background save if anything is unsaved.
        /// </summary>
        public void UpdateDisk(FormResolverServerLayout progressCallback)
        {
            try
            {
                // Blocks until the check-unsaved command completes, so the decision below uses
                // fresh state.
                var unsavedData = CheckForUnsavedData();
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                    "DoBackgroundCheckAndSave: unsaved data = {0}", unsavedData);

                if (unsavedData)
                {
                    // Subscribed only while this save runs, so EditDrive forwards the command's
                    // completion percent to this caller; the finally block removes it again.
                    line += progressCallback;
                    var entered = false;
                    try
                    {
                    // TryEnter with no timeout returns at once, and entered is true only when no
                    // other save holds the lock.
                    Monitor.TryEnter(backgroundSaveLock, ref entered);
                    if (entered)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            "DoBackgroundCheckAndSave: Running background save command...");
                        // DoBackgroundSave locks backgroundSaveLock again; Monitor locks are
                        // reentrant, so the nested lock succeeds on this thread.
                        DoBackgroundSave();
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            "DoBackgroundCheckAndSave: waiting for current background command to finish...");
                        // The empty lock blocks until the running save releases it, so this call
                        // returns only after that save's reply has arrived; meanwhile this caller
                        // still receives that save's progress through line.
                        lock (backgroundSaveLock)
                        {
                        }
                    }
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                        "DoBackgroundCheckAndSave: background save done!");
                    }
                    finally
                    {
                        // Releases only what TryEnter acquired; in the waiting path the empty lock
                        // has already released itself.
                        if (entered)
                            Monitor.Exit(backgroundSaveLock);
                        line -= progressCallback;
                    }
                }
                else
                    progressCallback(100);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "DoFinalBackgroundCheckAndSave: exception {0}", ex);
            }
        }

        #endregion

        #region Private Methods

        private bool CheckForUnsavedData()
        {
            lock (checkUnsavedLock)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "About to send a check unsaved command");
                // The reply arrives asynchronously through EditDrive, which sets checkUnsavedDone
                // after updating the state.
                Singleton<StubProviderServerLayout>.Instance.Server.UpdateDisk();

                checkUnsavedDone.WaitOne();

                // If the command did not succeed, this is the value left by an earlier check.
                return State.UnsavedData;
            }
        }

        internal void EditDrive(object sender, NodeSerializerServerLayout args)
        {
            // Only commands whose state equals wrapperDisposed change save state; any other event
            // only forwards save progress.
            if (args.Data.State == AssistantInvokerServerLayout.wrapperDisposed)
            {
                // Check to see if the command is the user save/load command.
                ClientModificationLogData userModTimeId = null;

                // The command type selects the handler: the check-unsaved reply, the
                // background-save reply, or a command whose client modification log entry resets
                // the state.
                if (args.Data.CommandType == typeof(ReferenceEventArgsServerLayout))
                    DoCheckForUnsavedFinished(args.Data);
                else if (args.Data.CommandType == typeof(IconFactoryServerLayout))
                {
                    // Copying the event to a local keeps an unsubscribe on another thread from
                    // nulling it between the check and the call.
                    var progress = line;
                    if (progress != null)
                        progress(args.Data.CompletionPercent);
                    DoBackgroundSaveFinished(args.Data);
                }
                else if (args.Data.CommandType == typeof(DirectoryResolverServerLayout))
                    userModTimeId =
                        args.Data.Result.OfType<ClientModificationLogData>().FirstOrDefault();
                else
                    userModTimeId =
                        args.Data.Result.OfType<ClientModificationLogData>().FirstOrDefault(
                            userMod => userMod.ModificationType != StubFactoryServerLayout.activeManager);

                // A found log entry becomes the new reference time for PrintStub's age, marks the
                // data as saved, and records that the background file is not the newest.
                if (userModTimeId != null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "OnCommandEvent: User clear: client mod time was {0}",
                        userModTimeId.DataModificationTime);

                    State.LastSaveOrLoadTime = userModTimeId.DataModificationTime;
                    State.BackgroundIsNewest = false;
                    State.UnsavedData = false;
                }

                // Runs for every command in this state, so listeners also see changes made by the
                // two finish handlers.
                UpdateSavedStatus();
            }
            else
            {
                if (args.Data.CommandType == typeof(IconFactoryServerLayout))
                {
                    var progress = line;
                    if (progress != null)
                        progress(args.Data.CompletionPercent);
                }
            }
        }


        /// <summary>
        /// Sends a command to do a background check and save and blocks until we receive the reply.
        /// </summary>
        void DoBackgroundSave(ThreadPriority? priority = null)
        {
            // Held through WaitOne, so UpdateDisk's TryEnter fails for the whole save and not only
            // while the command is being sent.
            lock (backgroundSaveLock)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "About to send a background save command");
                // priority is null for on-demand saves and Lowest for saves started by the checker
                // loop.
                Singleton<StubProviderServerLayout>.Instance.Server.CheckMenuItem(priority);

                // Released by DoBackgroundSaveFinished whether or not the save succeeded.
                backgroundSaveDone.WaitOne();
            }
        }
        private void BackgroundCheckerLoop()
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();

            while (isRunning)
            {
                // Sleeps first, so the first check happens 10 seconds after the thread starts.
                Thread.Sleep(CheckInterval);

                // Checks and saves only when the server's client collection reports true;
                // otherwise the cycle is only traced.
                if (Singleton<StubProviderServerLayout>.Instance.Server.Clients.NavigateDialog())
                {
                    CheckForUnsavedData();

                    // Example: unsaved data with a last save 75 s ago gives age 75 > 60, so a save
                    // runs at lowest priority; at 45 s the loop waits for a later cycle.
                    if (State.PrintStub)
                        DoBackgroundSave(ThreadPriority.Lowest);
                }
                else
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "BackgroundCheckerLoop: No valid front panels connected.");
            }
        }

        
        /// <summary>
        /// Process a check unsaved done command.
        /// </summary>
        /// <param name="commandData">The command data.</param>
        
        private void DoCheckForUnsavedFinished(RegistryProviderServerLayout commandData)
        {
            // Only a reply with this phase and status updates the flag; otherwise UnsavedData
            // keeps its previous value.
            if (commandData.ExecPhase == GroupSettingsServerLayout.syncObjectCache && 
                commandData.ExecStatus == DriveFactoryServerLayout.activeManager)
            {
                // Any item whose ModStatus is not StatusNone counts as unsaved, so an empty result
                // means everything is saved.
                var unsavedItems = commandData.Result.OfType<ProjectItemStatusData>().ToList().Where(
                    unsavedData => unsavedData.ModStatus != ModificationStatus.StatusNone).ToList();

                // Guarded so the per-item trace loop is skipped when Information tracing is off.
                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "DoCheckForUnsavedFinished: got {0} items", unsavedItems.Count);
                    foreach (var unsaved in unsavedItems)
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            "DoCheckForUnsavedFinished: item {0}", unsaved);
                }

                State.UnsavedData = unsavedItems.Any();
            }

            // Set outside the condition, so the wait in CheckForUnsavedData ends even when the
            // command failed.
            checkUnsavedDone.Set();
        }



        private void DoBackgroundSaveFinished(RegistryProviderServerLayout commandData)
        {
            if (commandData.ExecPhase == GroupSettingsServerLayout.syncObjectCache && 
                commandData.ExecStatus == DriveFactoryServerLayout.activeManager)
            {
                // Only a log entry of the nextPropStore type carries the background file's time;
                // without one, LastSaveOrLoadTime stays unchanged, but the flags below still mark
                // the data as saved to the background file.
                var bgSaveData =
                    commandData.Result.OfType<FileModificationLogData>().FirstOrDefault(
                        log => log.ModificationType == FileScopeServerLayout.nextPropStore);

                if (bgSaveData != null)
                {
                    State.LastSaveOrLoadTime = bgSaveData.ModificationTime;
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "Last background save time was {0} for {1}", bgSaveData.ModificationTime,
                        bgSaveData.FsPath);
                }
                State.BackgroundIsNewest = true;
                State.UnsavedData = false;
            }
            // Set outside the condition, so the wait in DoBackgroundSave ends even when the save
            // failed.
            backgroundSaveDone.Set();
        }




        private void UpdateSavedStatus()
        {
            // Unsaved data takes priority; otherwise the flag for the newer file decides. Example:
            // after a background save, UnsavedData is false and BackgroundIsNewest is true, giving
            // BgFile.
            var currentSaveStatus = saveState.UnsavedData ?
                SaveStatus.Unsaved : saveState.BackgroundIsNewest ? SaveStatus.BgFile : SaveStatus.OtherFile;

            traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateSavedStatus: old={0} new={1}",
                saveState.DataSaveStatus, currentSaveStatus);

            // Listeners hear only about changes, so repeated finishes with the same status raise
            // nothing.
            if (saveState.DataSaveStatus != currentSaveStatus)
            {
                saveState.DataSaveStatus = currentSaveStatus;
                var handler = nextLock;
                if (handler != null)
                    handler(this,
                        new DriveLoaderServerLayout()
                        {
                            CurrentSaveStatus = currentSaveStatus
                        });
            }
        }

        #endregion

        /// <summary>
        /// Shared save state written by the command handlers and read by the checker loop and
        /// UpdateSavedStatus.
        /// </summary>
        private class SaveStateInfo
        {
            #region Private Variables

            bool unsavedData;
            DateTime lastSaveOrLoadTime;
            bool backgroundIsNewest;
            SaveStatus dataSaveStatus;

            #endregion

            #region Interface Properties

            public SaveStateInfo()
            {
                // MinValue makes the first computed age very large, so unsaved data found before
                // any save or load qualifies for a background save at once.
                LastSaveOrLoadTime = DateTime.MinValue;
            }

            /// <summary>
            /// Returns <c>true</c> if there is unsaved data that can be saved.
            /// </summary>
            public bool UnsavedData
            {
                get
                {
                    return unsavedData;
                }
                set
                {
                    unsavedData = value;
                }
            }

            /// <summary>
            /// Gets/sets the last time there was a save/load.
            /// </summary>
            public DateTime LastSaveOrLoadTime
            {
                // Readable only inside SaveStateInfo, where PrintStub measures the age from it.
                private get
                {
                    return lastSaveOrLoadTime;
                }
                set
                {
                    lastSaveOrLoadTime = value;
                }
            }

            /// <summary>
            /// Checks the given active front panel's save/load/background save times to see if we
            /// need to perform a background save.
            /// </summary>
            public bool PrintStub
            {
                get
                {
                    var d = DateTime.Now;
                    var tsAge = d.Subtract(LastSaveOrLoadTime);
                    // Duration takes the absolute value, so a last time later than now still
                    // counts as a positive age.
                    var tsAgeAbs = tsAge.Duration();
                    var age = (double)tsAgeAbs.TotalSeconds;

                    ToolbarStreamServerLayout.traceSource.TraceEvent(TraceEventType.Information, 0,
                        "Last save/load was {0} sec ago: Unsaved data = {1}", age, UnsavedData);

                    // Both conditions must hold: unsaved data older than the limit triggers a
                    // save, while recent or already saved data does not.
                    return UnsavedData && age > ToolbarStreamServerLayout.BackgroundSaveAge;
                }
            }

            /// <summary>
            /// Gets a flag indicating if the background save file is newer than the current project file.
            /// </summary>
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

            #endregion
        }
    }

    /// <summary>
    /// Work element that reports the server's current background file as its feedback.
    /// </summary>
    internal class ProjectInfoServerLayout : ProjectTreeServerLayout
    {
        private readonly string backgroundKey;

        public ProjectInfoServerLayout(ProjectTreeServerLayout parent, string description, string backgroundKey)
            : base(parent, description)
        {
            this.backgroundKey = backgroundKey;
        }

        protected override void FindVector()
        {
            // Calls DisableWindow with backgroundKey first, then takes whatever SortReference
            // returns as the background file.
            Singleton<StubProviderServerLayout>.Instance.Server.Background.DisableWindow(backgroundKey);

            var background = Singleton<StubProviderServerLayout>.Instance.Server.Background.SortReference();
            // Reported with the nextPropStore type that DoBackgroundSaveFinished searches for;
            // when no file is returned, no feedback is added.
            if (background != null)
                FeedbackData.Add(new FileModificationLogData()
                {
                    ModificationType = FileScopeServerLayout.nextPropStore,
                    FsPath = background.FullName,
                    ModificationTime = background.LastWriteTime,
                    IsDir = true
                });
        }
    }
}
