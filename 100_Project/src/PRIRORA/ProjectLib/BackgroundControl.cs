using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    ///     Class to hold and manage the data associated with the background saving control for the project.
    /// </summary>
    public class BackgroundControl
    {
        #region Class_Fields____________________________________________________________________

        private const string BackgroundCheckName = "Project Background Checker";
        private const int BackgroundCheckInterval = 10000;

        private const double SecondsReportWhenUnderway = 60.0;

        /// <summary>
        /// Serialises check-unsaved requests so each waiter is paired with one completion signal.
        /// </summary>
        private readonly object myCheckCmdLock = new object();
        /// <summary>
        /// Wakes the worker loop early; otherwise it polls every BackgroundCheckInterval
        /// milliseconds (10 seconds).
        /// </summary>
        private readonly AutoResetEvent myBgndBackgroundsEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent myCheckFinishedEvent = new AutoResetEvent(false);

        private readonly FileProvider myFileProvider =
            new FileProvider(SecondsReportWhenUnderway);

        private readonly object myProjectAccessLock = new object();
        /// <summary>
        /// Serialises background save requests so only one waits on mySaveThreadEvent at a time.
        /// </summary>
        private readonly object myProjectCmdLock = new object();

        private static readonly SeverityTraceSource ourTraceSource =
            new SeverityTraceSource("BackgroundControl", SourceLevels.Information);

        private bool myEnabled;
        private Thread myHandlerThread;
        /// <summary>
        /// Highest progress percent sent during the current background save; reset after completion
        /// so the next save starts reporting from zero.
        /// </summary>
        public int m_lastBgndProgressReported;
        private EventHandler<SaveStatusEventArgs> mySaveStatusChanged;
        private EventHandler<ProgressEventArgs> myBackgroundSaveProgressChanged;

        // ReSharper disable once InconsistentNaming
        private object myLockTemp = new object();

        /// <summary>
        /// Once set it is never cleared, so after a final check every later loop pass also disables
        /// checking.
        /// </summary>
        private bool myFinalCheckRequested;

        private AutoResetEvent myThreadCompleted = new AutoResetEvent(false);

        private readonly AutoResetEvent mySaveThreadEvent = new AutoResetEvent(false);

        #endregion Class_Fields_________________________________________________________________

        /// <summary>
        ///     Event raised when the status of the project data in [memory|bg copy|in file] changes.
        /// </summary>
        public event EventHandler<SaveStatusEventArgs> SavedStatusChanged
        {
            add
            {
                EventHandler<SaveStatusEventArgs> hVal = mySaveStatusChanged;
                EventHandler<SaveStatusEventArgs> hOld;
                do
                {
                    hOld = hVal;
                    EventHandler<SaveStatusEventArgs> hVal2 =
                        (EventHandler<SaveStatusEventArgs>) Delegate.Combine(hOld, value);
                    hVal = System.Threading.Interlocked.CompareExchange(ref mySaveStatusChanged, hVal2, hOld);
                } while (hVal != hOld);
            }
            remove
            {
                EventHandler<SaveStatusEventArgs> hVal = mySaveStatusChanged;
                EventHandler<SaveStatusEventArgs> hOld;
                do
                {
                    hOld = hVal;
                    EventHandler<SaveStatusEventArgs> hVal2 =
                        (EventHandler<SaveStatusEventArgs>) Delegate.Remove(hOld, value);
                    hVal = System.Threading.Interlocked.CompareExchange(ref mySaveStatusChanged, hVal2, hOld);
                } while (hVal != hOld);
            }
        }

        /// <summary>
        ///     Event raised when the progress of the background saving operation changes.
        /// </summary>
        public event EventHandler<ProgressEventArgs> BgndSaveProgressChanged
        {
            add
            {
                EventHandler<ProgressEventArgs> hVal = myBackgroundSaveProgressChanged;
                EventHandler<ProgressEventArgs> hOld;
                do
                {
                    hOld = hVal;
                    EventHandler<ProgressEventArgs> hVal2 =
                        (EventHandler<ProgressEventArgs>) Delegate.Combine(hOld, value);
                    hVal = System.Threading.Interlocked.CompareExchange(ref myBackgroundSaveProgressChanged, hVal2,
                        hOld);
                } while (hVal != hOld);
            }
            remove
            {
                EventHandler<ProgressEventArgs> hVal = myBackgroundSaveProgressChanged;
                EventHandler<ProgressEventArgs> hOld;
                do
                {
                    hOld = hVal;
                    EventHandler<ProgressEventArgs> hVal2 =
                        (EventHandler<ProgressEventArgs>) Delegate.Remove(hOld, value);
                    hVal = System.Threading.Interlocked.CompareExchange(ref myBackgroundSaveProgressChanged, hVal2,
                        hOld);
                } while (hVal != hOld);
            }
        }

        /// <summary>
        ///     Thread safe access to the FileProvider member field.
        /// </summary>
        private FileProvider SaveInfo
        {
            get
            {
                lock (myProjectAccessLock)
                {
                    return myFileProvider;
                }
            }
        }

        /// <summary>
        ///     Access the background save interval.
        /// </summary>
        public double CurrentBgndSaveIntervalSeconds
        {
            get { return myFileProvider.CurrentBackgroundSaveIntervalSeconds; }
        }

        /// <summary>
        ///     Start the background checker thread.
        /// </summary>
        public void StartBackgroundChecker()
        {
            try
            {
                // Only one checker thread may exist; a second start is logged as an error, not
                // thrown to the caller.
                if (myHandlerThread != null)
                    throw new InvalidOperationException("Background checker thread is already running!");

                ourTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "Start of background checker thread.");

                // Enabled before the thread starts so its first pass can already check.
                myEnabled = true;

                myHandlerThread = new Thread(BackgroundCheckSaveLoop)
                {
                    IsBackground = true,
                    Name = BackgroundCheckName
                };
                myHandlerThread.Start();
                ThreadManager.Add(myHandlerThread);
            }
            catch (Exception ex)
            {
                ourTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "Could not start background checker thread: {0}", ex);
            }
        }

        /// <summary>
        ///     Do a final background check, and save project if necessary. This might be done, for example, on exit to the app.
        /// </summary>
        public void DoFinalBackgroundCheckAndSave()
        {
            ourTraceSource.TraceEvent(TraceEventType.Information, 0,
                "DoFinalBackgroundCheckAndSave started.");

            // Reset and request under the loop's lock, so the signal cannot come from a pass that
            // started before this request.
            lock (myLockTemp)
            {
                myThreadCompleted.Reset();
                myFinalCheckRequested = true;
                myBgndBackgroundsEvent.Set();
            }
            // Blocks until the worker finishes a pass; if the worker thread is not running this
            // never returns.
            myThreadCompleted.WaitOne();

            if (myBackgroundSaveProgressChanged != null)
            {
                // Forces the progress display to 100 even when no save was needed.
                myBackgroundSaveProgressChanged(this, new ProgressEventArgs(100));
            }

            ourTraceSource.TraceEvent(TraceEventType.Information, 0,
                "DoFinalBackgroundCheckAndSave finished.");
        }

        /// <summary>
        ///     Suspend the background checking and saving of the project data.
        /// </summary>
        /// <param name="suspendCheck">True to suspend, false to resume the background checking and saving.</param>
        /// <param name="reason">
        ///     The reason for suspending the background checking and saving of the project data.
        /// </param>
        public void SuspendBackgroundCheckAndSave(bool suspendCheck, string reason)
        {
            ourTraceSource.TraceEvent(TraceEventType.Information, 0,
                "BackgroundCheckSaveLoop: Suspending background checking and saving for {0} - {1}", reason, suspendCheck);

            lock (myLockTemp)
            {
                // Taken under the loop lock, so a pass already in progress finishes before the
                // change applies.
                myEnabled = !suspendCheck;
            }
        }

        /// <summary>
        ///     Method to change the background save interval.
        /// </summary>
        /// <param name="newIntervalSecs">The new save interval.</param>
        public void SetBackgroundSaveInterval(double newIntervalSecs)
        {
            myFileProvider.CurrentBackgroundSaveIntervalSeconds = newIntervalSecs;
        }

        /// <summary>
        ///     Check for unsaved changes in the server.
        /// </summary>
        /// <returns>True if there's unsaved data, false otherwise</returns>
        private bool CheckForUnsaved()
        {
            bool unsavedData;

            lock (myCheckCmdLock)
            {
                ourTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "About to send a check unsaved command");

                // The reply comes through ConnectPath, which signals myCheckFinishedEvent; the
                // lock keeps that signal matched to this request.
                Singleton<Project>.Instance.Server.CheckForUnsaved();
                // Waits with no timeout; if the finish event never arrives, this thread and the
                // loop stay blocked.
                myCheckFinishedEvent.WaitOne();
                unsavedData = SaveInfo.UnsavedData;
            }

            return unsavedData;
        }

        /// <summary>
        ///     Handle commands from other classes.
        /// </summary>
        /// <param name="ptr"></param>
        /// <param name="e"></param>
        internal void OnCommandExecutionStateChanged(object ptr, ServerCommandDataEventArgs e)
        {
            // Only finished commands change cached save state; unfinished ones only feed save
            // progress.
            if (e.Data.State == CommandState.CommandFinished)
            {
                // Process deliverables from commands that we sent
                // Each command returns a result object of a specific type, according
                // to the command that was sent.
                // We can get both kinds and then process the result accordingly
                ClientModificationLogData cmLdt = null;

                if (e.Data.CmdType == CommandType.CheckUnsaved)
                {
                    HandleCheckForUnsavedFinished(e.Data);
                }
                else if (e.Data.CmdType == CommandType.BackgroundSave)
                {
                    // Set our progress indicator to 100%
                    var bgpc = myBackgroundSaveProgressChanged;
                    if (bgpc != null)
                    {
                        bgpc(this, new ProgressEventArgs(100));
                        // Reset so the next save's progress, which starts low, is reported again.
                        m_lastBgndProgressReported = 0;
                    }

                    HandleBackgroundSaveFinished(e.Data);
                }
                else if (e.Data.CmdType == CommandType.Clear)
                {
                    // For a clear command any modification log counts, including the clear itself.
                    cmLdt = e.Data.Result.OfType<ClientModificationLogData>().FirstOrDefault();
                }
                else
                {
                    // For other commands a clear entry is skipped, so only real changes set the
                    // time and state.
                    cmLdt = e.Data.Result.OfType<ClientModificationLogData>()
                        .FirstOrDefault((x) => !( x.ModificationType == Modification.Clear ) );
                }

                // Now check if there were some mods from a single client that resulted in a user clear
                // This will set our last save/load/clear time, and our data in memory state
                if (cmLdt != null)
                {
                    ourTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "OnCommandEvent: User clear: client mod time was {0}", cmLdt.DataModificationTime);
                    // Restarts the save interval from the client's change time and marks memory as
                    // matching the file.
                    SaveInfo.LastSaveOrLoadTime = cmLdt.DataModificationTime;
                    SaveInfo.BackgroundIsNewest = false;
                    SaveInfo.UnsavedData = false;
                }

                // After command finished, we can update the app's save status
                UpdateSavedStatus();
            }
            else if (e.Data.CmdType == CommandType.BackgroundSave)
            {
                // Command is still going, give a progress update
                var bgpc = myBackgroundSaveProgressChanged;
                if (bgpc != null)
                {
                    // Capped at 99 so only the finished handler reports 100; values below 0 become
                    // 0.
                    var progress = e.Data.CompletionPercent.RangeLimit(0, 99);
                    // Only increases are sent, so a value that drops or repeats raises no event.
                    if (progress > m_lastBgndProgressReported)
                    {
                        // Only full percentage progress updates get sent
                        bgpc(this, new ProgressEventArgs(progress));
                        m_lastBgndProgressReported = progress;
                    }
                }
            }
        }

        /// <summary>
        ///     Run a background save if possible. This is not 100% sure to do anything, given other operations happening in the
        ///     server. Specifically, targeted/all server data saves won't happen.
        /// </summary>
        private void DoBackgroundSave(ThreadPriority? threadPriority = null)
        {
            lock (myProjectCmdLock)
            {
                ourTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "About to send a background save command");

                Singleton<Project>.Instance.Server.BackgroundSaveAll(threadPriority);
                // Released by HandleBackgroundSaveFinished, which fires whether or not the save
                // succeeded.
                mySaveThreadEvent.WaitOne();
            }
        }

        // When the worker thread event is signaled, this method performs checks as necessary
        private void BackgroundCheckSaveLoop()
        {
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                // Returns on the signal or after the timeout, so timed saves run without a
                // request.
                myBgndBackgroundsEvent.WaitOne(BackgroundCheckInterval);
                // Held for the whole pass, so suspend and final requests wait until the pass ends.
                lock (myLockTemp)
                {
                    // Check for conditions of background checking:
                    // Must be enabled, and data must have unsaved changes
                    if (BackgroundCheckIsEnabled())
                    {
                        // Re-check in case of some external change
                        CheckForUnsaved();

                        // Now see if we need to save
                        if (SaveInfo.BackgroundSaveIsNecessary ||
                            (myFinalCheckRequested && SaveInfo.UnsavedData))
                        {
                            // Final saves run at normal priority; timed saves run at the lowest so
                            // they yield to other work.
                            DoBackgroundSave(myFinalCheckRequested ? ThreadPriority.Normal : ThreadPriority.Lowest);
                        }
                    }

                    // Now check if we want to stop background checking and saving
                    // Used to cease operations before doing final background check & save.
                    if (myFinalCheckRequested)
                    {
                        ourTraceSource.TraceEvent(TraceEventType.Information, 0,
                            "BackgroundCheckSaveLoop: Disabling background checking and saving...");
                        myEnabled = false;
                    }

                    // Signalled after every pass, not just final ones; the waiter resets it first
                    // so older signals do not count.
                    myThreadCompleted.Set();
                }
            }
        }

        /// <summary>
        ///     Can we run the background checking on project data?
        /// </summary>
        /// <returns>True if background checking is enabled and server objects are in a state that permits background saves.</returns>
        private bool BackgroundCheckIsEnabled()
        {
            var serverIsInOkState = Singleton<Project>.Instance.Server.Clients.AreLocalClientsInSync();
            if (!serverIsInOkState)
            {
                ourTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "BackgroundCheckIsEnabled: Clients are not valid for background commands at present.");
            }

            // IncreaseProject is called even when disabled, so its effect and the trace happen on
            // every pass.
            return serverIsInOkState && myEnabled;
        }

        // Read event args for modified project data and set the cached data wrt modification
        private void HandleCheckForUnsavedFinished(ServerCommandData cmdData)
        {
            // A failed or unfinished check leaves UnsavedData unchanged, but the waiter is always
            // released.
            if (cmdData.ExecPhase == WorkPhase.MainWorkPhase &&
                cmdData.ExecStatus == WorkStatus.Finished)
            {
                // Output result should contain the modifications
                var unsavedList =
                    cmdData.Result.OfType<ProjectItemStatusData>()
                        .Where((x) => !( x.ModStatus == ModificationStatus.None ) )
                        .ToList();

                // Avoids building the item trace when verbose output is off.
                if (ourTraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    ourTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "DoCheckForUnsavedFinished: got {0} items", unsavedList.Count);
                    foreach (var item in unsavedList)
                    {
                        ourTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                            "DoCheckForUnsavedFinished: item {0}", item);
                    }
                }

                // Update the unsaved data flag
                SaveInfo.UnsavedData = unsavedList.Count > 0;
            }

            // Outside the success test so CheckForUnsaved never waits forever on a failed check.
            myCheckFinishedEvent.Set();
        }

        // Read event args for the background save and set the cached data wrt modification
        private void HandleBackgroundSaveFinished(ServerCommandData cmdData)
        {
            if (cmdData.ExecPhase == WorkPhase.MainWorkPhase &&
                cmdData.ExecStatus == WorkStatus.Finished)
            {
                var fmLdt =
                    cmdData.Result.OfType<FileModificationLogData>()
                        .FirstOrDefault((x) => x.ModificationType ==
                                               FileModificationType.CopyToBackgroundDir);
                // Without a copy log entry the save time stays unchanged, yet the state below
                // still becomes saved.
                if (fmLdt != null)
                {
                    // Project data assumed to have been copied to background dir, 
                    // set the modification time
                    SaveInfo.LastSaveOrLoadTime = fmLdt.ModificationTime;
                    ourTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "Last background save time was {0} for {1}", fmLdt.ModificationTime, fmLdt.FsPath);
                }

                // In this kind of save, the project is the newest data in the system
                SaveInfo.BackgroundIsNewest = true;
                // A successful background save makes the background copy newest and clears unsaved
                // data.
                SaveInfo.UnsavedData = false;
            }

            // Release the thread waiting for the background save
            mySaveThreadEvent.Set();
        }

        /// <summary>
        ///     Update the save status of the project data.
        /// </summary>
        private void UpdateSavedStatus()
        {
            SaveStatus stat;
            if (myFileProvider.UnsavedData)
            {
                // Unsaved mods means it's not up to date with what's in memory
                stat = SaveStatus.Unsaved;
            }
            else
            {
                // No unsaved mods means bg copy is newest if it is in use, else file is newest
                stat = myFileProvider.BackgroundIsNewest ? SaveStatus.SavedToBackgroundFile : SaveStatus.SavedToUserFile;
            }

            ourTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateSavedStatus: old={0} new={1}", myFileProvider.DataSaveStatus, stat);
            // The event fires only when the computed status differs from the cached one.
            if (myFileProvider.DataSaveStatus != stat)
            {
                myFileProvider.DataSaveStatus = stat;
                // Send event wrt where the data is
                var handler = mySaveStatusChanged;
                if (handler != null)
                {
                    handler(this, new SaveStatusEventArgs {CurrentSaveStatus = stat});
                }
            }
        }

        /// <summary>
        ///     Class to manage the info relevant for the saving/loading of the data, and up to date status of the File, memory and
        ///     background copy of the data.
        /// </summary>
        private class FileProvider
        {
            private double myBgndSaveFreqInSecs;
            private bool myUnsavedData;
            private DateTime mySaveLoadClearTime;
            private bool myBackgroundIsNewest;
            private SaveStatus mySaveStatus;

            public FileProvider(double freqInSeconds)
            {
                CurrentBackgroundSaveIntervalSeconds = freqInSeconds;
                // MinValue makes the first interval check see a huge elapsed time, so the first
                // unsaved change triggers a save.
                LastSaveOrLoadTime = DateTime.MinValue;
            }
            public double CurrentBackgroundSaveIntervalSeconds
            {
                get { return myBgndSaveFreqInSecs; }
                set { myBgndSaveFreqInSecs = value; }
            }

            public bool UnsavedData
            {
                get { return myUnsavedData; }
                set { myUnsavedData = value; }
            }
            public DateTime LastSaveOrLoadTime
            {
                private get { return mySaveLoadClearTime; }
                set { mySaveLoadClearTime = value; }
            }

            /// <summary>
            ///     Calculate if a background save will be performed.
            /// </summary>
            public bool BackgroundSaveIsNecessary
            {
                get
                {
                    var nowTime = DateTime.Now;

                    var timeSinceLastSaveOrLoad = nowTime.Subtract(LastSaveOrLoadTime);
                    // Duration makes the gap absolute, so a clock set backwards still counts
                    // elapsed time.
                    var absTimeDiffSecs = timeSinceLastSaveOrLoad.Duration().TotalSeconds;

                    // Check for things that require a save at this time...
                    // If there are unsaved changes, and the elapsed time is greater than our interval then true.
                    var r = UnsavedData && (absTimeDiffSecs > CurrentBackgroundSaveIntervalSeconds);

                    // Debug msg
                    ourTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "Last save/load was {0} sec ago: Unsaved data={1}, now need to save={2}", absTimeDiffSecs,
                        UnsavedData, r);

                    return r;
                }
            }

            public bool BackgroundIsNewest
            {
                get { return myBackgroundIsNewest; }
                set { myBackgroundIsNewest = value; }
            }

            public SaveStatus DataSaveStatus
            {
                get { return mySaveStatus; }
                set { mySaveStatus = value; }
            }
        }
    }
}
