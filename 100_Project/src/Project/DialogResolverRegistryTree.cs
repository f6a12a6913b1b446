/*
 * Runs a background thread that, every 10 seconds and only while the server's client check passes,
 * asks the server whether project data is unsaved and, when it is and the last save or load is
 * more than 60 seconds old, requests a background save at lowest priority. Both requests are
 * answered asynchronously: the sender blocks on an AutoResetEvent that SelectMenu releases through
 * OnCheckForUnsavedFinished or OnBackgroundSaveFinished, so SelectMenu must receive the command
 * events or those waits never return. checkLock and saveLock allow one outstanding check and one
 * outstanding save at a time. All results land in one SaveState, from which UpdateSavedStatus
 * derives the status raised through userDataInitialized, while variableCollection carries
 * completion percentages.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    ///     Support generating and executing project work elements that are used as background checking or saving commands.
    /// </summary>
    public class DialogResolverRegistryTree
    {
        private const string ThreadName = "Project Background Commands";
        /// <summary>
        /// Sleep length before each loop pass, so the first check happens ten seconds after the
        /// thread starts.
        /// </summary>
        private const int CheckIntervalMs = 10000;
        /// <summary>
        /// Minimum age of the last save or load before the loop saves, e.g. unsaved data with a
        /// save 45 seconds ago is left alone until the next pass past 60 seconds.
        /// </summary>
        private const double SaveIntervalSeconds = 60.0;
        private static readonly SeverityTraceSource TraceLog = new SeverityTraceSource("BackgroundControl", SourceLevels.Error, true, false);

        private readonly object stateLock = new object();
        /// <summary>
        /// Held for a whole save round trip, so only one save request is outstanding;
        /// ProcessNetwork also uses it to wait for a save already running on another thread.
        /// </summary>
        private readonly object saveLock = new object();
        /// <summary>
        /// Held for a whole check round trip, so each checkFinished signal answers exactly one
        /// waiting request.
        /// </summary>
        private readonly object checkLock = new object();
        /// <summary>
        /// Set once per finished check command; releases one waiting thread and then resets itself.
        /// </summary>
        private readonly AutoResetEvent checkFinished = new AutoResetEvent(false);
        private readonly AutoResetEvent saveFinished = new AutoResetEvent(false);

        /// <summary>
        /// The only SaveState instance; it is never replaced, so the State getter always returns
        /// this object.
        /// </summary>
        private readonly SaveState state = new SaveState();

        /// <summary>
        /// Loop condition of BackgroundCheckerLoop, read after each sleep; set true by
        /// ExtractBuilder.
        /// </summary>
        private bool running;
        private Thread checkerThread;

        /// <summary>
        ///     Raised when the saved status of the project data changes.
        /// </summary>
        public event EventHandler<DatabaseStackRegistryTree> userDataInitialized;

        public event EventHandler<TemplateStubLoader> variableCollection;

        private SaveState State
        {
            get
            {
                // The lock covers only fetching the reference; callers read and write the
                // SaveState members after it is released.
                var lockTaken = false;
                SaveState d;
                try
                {
                    Monitor.Enter(stateLock, ref lockTaken);
                    d = state;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(stateLock);
                }

                return d;
            }
        }

        /// <summary>
        ///     Starts background checking and saving.
        /// </summary>
        public void ExtractBuilder()
        {
            try
            {
                TraceLog.TraceEvent(TraceEventType.Information, 0, "Start of checker thread.");
                running = true;
                // The thread object is created once; calling Start on it a second time throws
                // ThreadStateException, which the catch below logs.
                if (checkerThread == null)
                {
                    var thread = new Thread(BackgroundCheckerLoop)
                    {
                        IsBackground = true,
                        Name = ThreadName
                    };
                    checkerThread = thread;
                }

                checkerThread.Start();
                StoreEventArgsStubLoader.QuoteOptions(checkerThread);
            }
            catch (Exception ex)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, "Could not start checker thread: {0}", ex);
            }
        }

        public void DisposeDirectory()
        {
            TraceLog.TraceEvent(TraceEventType.Error, 0, "StopBackgroundChecker: Need to implement this!");
        }

        /// <summary>
        ///     Checks for unsaved project data and performs a background save if needed.
        /// </summary>
        public void ProcessNetwork()
        {
            try
            {
                // Blocks until the check command's finished event has arrived through SelectMenu.
                var unsavedData = CheckForUnsavedData();
                
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0,
                    "DoBackgroundCheckAndSave: unsaved data = {0}",
                    unsavedData);
                if (unsavedData)
                {
                    // If no save is running, this thread runs one; otherwise it blocks on saveLock
                    // until the running save releases it and then returns without saving again,
                    // relying on that save to have cleared the unsaved flag.
                    var taken = Monitor.TryEnter(saveLock);
                    if (taken)
                    {
                        try
                        {
                            TraceLog.TraceEvent(TraceEventType.Information, 0,
                                "DoBackgroundCheckAndSave: Running background save command...");
                            // RunBackgroundSave enters saveLock again; Monitor is reentrant for
                            // the owning thread, so this does not deadlock.
                            RunBackgroundSave();
                        }
                        finally
                        {
                            Monitor.Exit(saveLock);
                        }
                    }
                    else
                    {
                        TraceLog.TraceEvent(TraceEventType.Information, 0,
                            "DoBackgroundCheckAndSave: waiting for current background command to finish...");
                        var lockTaken = false;
                        try
                        {
                            Monitor.Enter(saveLock, ref lockTaken);
                        }
                        finally
                        {
                            if (lockTaken) Monitor.Exit(saveLock);
                        }
                    }

                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                        "DoBackgroundCheckAndSave: background save done!");
                }
                else
                {
                    // With nothing to save, listeners still receive a 100 percent completion
                    // report.
                    variableCollection?.Invoke(this, new TemplateStubLoader(100));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so callers of ProcessNetwork never see a failure.
                TraceLog.TraceEvent(TraceEventType.Error, 0, "DoFinalBackgroundCheckAndSave: exception {0}", ex);
            }
        }

        private bool CheckForUnsavedData()
        {
            var lockTaken = false;
            bool b;
            try
            {
                Monitor.Enter(checkLock, ref lockTaken);

                TraceLog.TraceEvent(TraceEventType.Information, 0, "About to send a check unsaved command");
                // The reply arrives through SelectMenu; WaitOne has no timeout, so this returns
                // only after OnCheckForUnsavedFinished sets checkFinished.
                Singleton<NodeRegistryTree>.Instance.Server.CopyBookmark();
                checkFinished.WaitOne();
                b = State.UnsavedData;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(checkLock);
            }

            return b;
        }

        internal void SelectMenu(object sender,
            TextFileDictionaryRegistryTree args)
        {
            // Only commands in the childUrl state count as finished; for any other state just the
            // progress of a VectorLayoutRegistryTree command is forwarded.
            if (args.Data.State == PageResolverRegistryTree.childUrl)
            {
                ClientModificationLogData clientModificationLogData = null;
                // A TeltanexStreamRegistryTree command is a finished check, a
                // VectorLayoutRegistryTree command a finished save; a ComponentFactoryRegistryTree
                // command uses its first ClientModificationLogData, any other type its first entry
                // whose ModificationType is not parentVersion.
                if (args.Data.CommandType == typeof(TeltanexStreamRegistryTree))
                {
                    OnCheckForUnsavedFinished(args.Data);
                }
                else if (args.Data.CommandType == typeof(VectorLayoutRegistryTree))
                {
                    variableCollection?.Invoke(this, new TemplateStubLoader(args.Data.CompletionPercent));
                    OnBackgroundSaveFinished(args.Data);
                }
                else if (args.Data.CommandType == typeof(ComponentFactoryRegistryTree))
                {
                    clientModificationLogData =
                        args.Data.Result.OfType<ClientModificationLogData>().FirstOrDefault();
                }
                else
                {
                    clientModificationLogData = args.Data.Result.OfType<ClientModificationLogData>()
                        .FirstOrDefault(data => data.ModificationType != ContextConverterRegistryTree.parentVersion);
                }

                // A client modification entry resets the state: its time becomes the last save or
                // load time, and both unsaved and background-newest are cleared.
                if (clientModificationLogData != null)
                {
                    TraceLog.TraceEvent(TraceEventType.Verbose, 0,
                        "OnCommandEvent: User clear: client mod time was {0}",
                        clientModificationLogData.DataModificationTime);
                    State.LastSaveOrLoadTime = clientModificationLogData.DataModificationTime;
                    State.BackgroundIsNewest = false;
                    State.UnsavedData = false;
                }

                // Runs for every finished command, so check and save results also reach the status
                // event.
                UpdateSavedStatus();
            }
            else if (args.Data.CommandType == typeof(VectorLayoutRegistryTree))
            {
                variableCollection?.Invoke(this, new TemplateStubLoader(args.Data.CompletionPercent));
            }
        }

        private void RunBackgroundSave(ThreadPriority? priority = null)
        {
            var taken = false;

            try
            {
                Monitor.Enter(saveLock, ref taken);
                TraceLog.TraceEvent(TraceEventType.Information, 0, "About to send a background save command");
                // The save reply arrives through SelectMenu; WaitOne has no timeout, so this
                // returns only after OnBackgroundSaveFinished sets saveFinished.
                Singleton<NodeRegistryTree>.Instance.Server.SelectMenu(priority, null, false);
                saveFinished.WaitOne();
            }
            finally
            {
                if (taken) Monitor.Exit(saveLock);
            }
        }

        private void BackgroundCheckerLoop()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            while (running)
            {
                Thread.Sleep(CheckIntervalMs);
                // Checks and saves run only when Clients.DisposeDirectory returns true; otherwise
                // the pass is just logged.
                if (Singleton<NodeRegistryTree>.Instance.Server.Clients.DisposeDirectory())
                {
                    // The return value is discarded because NeedsBackgroundSave reads the same
                    // flag and adds the time condition.
                    CheckForUnsavedData();
                    if (State.NeedsBackgroundSave)
                        RunBackgroundSave(ThreadPriority.Lowest);
                }
                else
                {
                    TraceLog.TraceEvent(TraceEventType.Verbose, 0,
                        "BackgroundCheckerLoop: No valid front panels connected.");
                }
            }
        }

        private void OnCheckForUnsavedFinished(GroupStackRegistryTree command)
        {
            // Only a command with these phase and status values updates the flag; checkFinished is
            // set in every case, so the waiting checker is released even after a failed command.
            if (command.ExecPhase == ResourceQueueRegistryTree.cancelInitialized &&
                command.ExecStatus == ActivatorEventArgsRegistryTree.parentVersion)
            {
                // An item counts as unsaved when its ModStatus is non-zero; an empty result
                // therefore means nothing unsaved.
                var list = command.Result.OfType<ProjectItemStatusData>()
                    .Where(item => item.ModStatus != 0).ToList();
                // The per-item loop runs only when the trace switch allows it.
                if (TraceLog.Switch.ShouldTrace(TraceEventType.Information))
                {
                    TraceLog.TraceEvent(TraceEventType.Verbose, 0, "DoCheckForUnsavedFinished: got {0} items",
                        list.Count);
                    foreach (var projectItemStatusData in list)
                        TraceLog.TraceEvent(TraceEventType.Verbose, 0, "DoCheckForUnsavedFinished: item {0}",
                            projectItemStatusData);
                }

                State.UnsavedData = list.Any();
            }

            checkFinished.Set();
        }

        private void OnBackgroundSaveFinished(GroupStackRegistryTree command)
        {
            if (command.ExecPhase == ResourceQueueRegistryTree.cancelInitialized &&
                command.ExecStatus == ActivatorEventArgsRegistryTree.parentVersion)
            {
                // The first file entry of type urlList supplies the new last save time, which
                // restarts the 60-second interval.
                var fileModificationLogData =
                    command.Result.OfType<FileModificationLogData>().FirstOrDefault(data =>
                        data.ModificationType == EmulatorProviderRegistryTree.urlList);
                if (fileModificationLogData != null)
                {
                    State.LastSaveOrLoadTime = fileModificationLogData.ModificationTime;
                    TraceLog.TraceEvent(TraceEventType.Verbose, 0, "Last background save time was {0} for {1}",
                        fileModificationLogData.ModificationTime, fileModificationLogData.FsPath);
                }

                // Even without such an entry a successful save marks the background copy newest
                // and clears the unsaved flag.
                State.BackgroundIsNewest = true;
                State.UnsavedData = false;
            }

            saveFinished.Set();
        }

        private void UpdateSavedStatus()
        {
            SaveStatus saveStatus;
            // Unsaved data maps to ssCheckAndSaveInProgress; otherwise BackgroundIsNewest true
            // maps to ssUnsavedDataInBackground and false to ssNoUnsavedDataInBackground.
            if (state.UnsavedData)
                saveStatus = SaveStatus.ssCheckAndSaveInProgress;
            else
                saveStatus = state.BackgroundIsNewest ? SaveStatus.ssUnsavedDataInBackground : SaveStatus.ssNoUnsavedDataInBackground;
            TraceLog.TraceEvent(TraceEventType.Verbose, 0, "UpdateSavedStatus: old={0} new={1}",
                state.DataSaveStatus, saveStatus);
            // The event is raised only on a change, so repeated finished commands with the same
            // flags raise it once.
            if (state.DataSaveStatus != saveStatus)
            {
                state.DataSaveStatus = saveStatus;
                userDataInitialized?.Invoke(this, new DatabaseStackRegistryTree {CurrentSaveStatus = saveStatus});
            }
        }

        private class SaveState
        {
            private bool unsavedData;
            private DateTime lastSaveOrLoadTime;
            private bool backgroundIsNewest;
            private SaveStatus dataSaveStatus;

            public SaveState()
            {
                // Starting at MinValue makes the first elapsed time huge, so the first check that
                // finds unsaved data also triggers a save.
                LastSaveOrLoadTime = DateTime.MinValue;
            }

            public bool UnsavedData
            {
                get => unsavedData;
                set => unsavedData = value;
            }

            public DateTime LastSaveOrLoadTime
            {
                // The getter is private, so only NeedsBackgroundSave reads this value.
                private get => lastSaveOrLoadTime;
                set => lastSaveOrLoadTime = value;
            }

            public bool NeedsBackgroundSave
            {
                get
                {
                    // Duration makes the difference positive, so a timestamp later than now also
                    // counts as elapsed; e.g. a save at 10:00:00 read at 10:01:30 gives 90
                    // seconds, which exceeds 60, so unsaved data needs a save.
                    var totalSeconds = DateTime.Now.Subtract(LastSaveOrLoadTime).Duration().TotalSeconds;
                    TraceLog.TraceEvent(TraceEventType.Verbose, 0,
                        "Last save/load was {0} sec ago: Unsaved data = {1}", totalSeconds, UnsavedData);
                    return UnsavedData && totalSeconds > SaveIntervalSeconds;
                }
            }

            public bool BackgroundIsNewest
            {
                get => backgroundIsNewest;
                set => backgroundIsNewest = value;
            }

            public SaveStatus DataSaveStatus
            {
                get => dataSaveStatus;
                set => dataSaveStatus = value;
            }
        }
    }
}
