/*
 * Runs a WCF duplex service that client applications call to report start and close progress,
 * register their callback channel and ask for actions on other apps. Each call is keyed by app ID:
 * the caller's callback channel goes into one dictionary and a per-app state object into another,
 * and the service calls, background tasks and console commands share both dictionaries, each
 * locked on itself. Start reports and close reports each queue onto their own task chain, so they
 * are processed one at a time in arrival order, away from the calling thread. Their results are
 * broadcast to every stored callback. After PrintTeltanex, close progress is averaged and raised
 * through events instead of being pushed to clients. The service attribute makes WCF use one
 * shared instance, run one call at a time and not marshal calls onto a synchronization context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    ///     Implementation of ISystemStartSequencer.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = false)]
    public abstract class ProcessStream : ISystemStartSequencer
    {
        public const int captionAvailable = 30 * 1000;
        /// <summary>
        /// Static, so every instance of the class writes through the same trace source.
        /// </summary>
        private readonly static SeverityTraceSource TraceSource = new SeverityTraceSource(nameof(SystemStartSequencer), SourceLevels.Information);
        /// <summary>
        /// Per-app state keyed by app ID. AppStateFor adds entries and nothing in this class
        /// removes them, so an app that disconnects keeps its state and, if included, still counts
        /// in progress averages. Lock the dictionary itself before any access.
        /// </summary>
        private readonly Dictionary<string, OutlineEditor> _appStateDictionary = new Dictionary<string, OutlineEditor>();
        /// <summary>
        /// Latest callback channel per app ID. CaptureConnection replaces it on most incoming
        /// calls, and only IncreasePath removes it, through DiscardConnection. Broadcasts call each
        /// client while holding this lock, so other lookups wait until those client calls return.
        /// </summary>
        private readonly Dictionary<string, ISystemStartSequencerCallback> _callbackDictionary = new Dictionary<string, ISystemStartSequencerCallback>();
        /// <summary>
        /// Guards _detailedProgressTask, so two close reports arriving together cannot both read
        /// the same tail and fork the chain.
        /// </summary>
        private readonly object _detailedProgressTaskLock = new object();
        /// <summary>
        /// Guards _startProgressTask in the same way for start reports.
        /// </summary>
        private readonly object _startProgressTaskLock = new object();
        /// <summary>
        /// Once set by PrintTeltanex, start reports are dropped, detailed progress is no longer
        /// sent, close reports are averaged and raised as events, and local endpoint requests are
        /// ignored. Nothing in this class clears it.
        /// </summary>
        private bool _activeUserData;
        /// <summary>
        /// Extra endpoint string appended by GetLocalInformationEndpoints when it is not blank. The
        /// constructor sets it and TestCommand overwrites it.
        /// </summary>
        private string _category;
        /// <summary>
        /// Static but assigned in the instance constructor, so the most recently constructed
        /// instance decides the value that every instance uses.
        /// </summary>
        private static SystemStartSequencerPelberia _systemStartSequencerPelberia;
        /// <summary>
        /// Tail of the chain of queued close-progress tasks. Each new report continues from it, and
        /// it stays null only until the first report arrives.
        /// </summary>
        private Task _detailedProgressTask;
        /// <summary>
        /// Tail of the start-progress chain, used the same way as _detailedProgressTask.
        /// </summary>
        private Task _startProgressTask;

        protected ProcessStream(SystemStartSequencerPelberia systemStartSequencerPelberia, string category)
        {
            _category = category;

            _systemStartSequencerPelberia = systemStartSequencerPelberia;
            // The handler is attached before discovery starts, so any delivery that discovery
            // raises reaches OnDeliverLocalEndpoints. Nothing here detaches it, so
            // NetworkDatabase.Instance keeps a reference to this instance.
            NetworkDatabase.Instance.DeliverLocalEndpoints += OnDeliverLocalEndpoints;
            NetworkDatabase.Instance.StartLocalDiscovery();
            // Console commands are registered once per constructed instance.
            RegisterInterpreterCommands();
        }

        /// <summary>
        /// Raised from BuildPath with the mean start percent of included apps, only when the
        /// reporting app is itself included.
        /// </summary>
        public event XmlFile versionPosition;
        /// <summary>
        /// Raised from ProcessCloseProgress after PrintTeltanex with the mean close percent, only
        /// when the reporting app is included.
        /// </summary>
        public event XmlFile variableList;
        /// <summary>
        /// Raised on every close report processed after PrintTeltanex, whether or not the reporting
        /// app is included.
        /// </summary>
        public event XmlFileInvoker colorInstance;
        public void PrintTeltanex()
        {
            _activeUserData = true;
        }

        /// <summary>
        /// Raised on a pool thread by RequestExit with false and by RequestExitAndShutdown with
        /// true. Subscribers read the flag from DriveInfo.ShutdownAfterExit.
        /// </summary>
        public event EventHandler<DriveInfo> nextLine;

        /// <summary>
        /// A null check on the event means an exit request with no subscriber does nothing.
        /// </summary>
        private void OnDriveInformation(bool shutdownAfterExit)
        {
            nextLine?.Invoke(this, new DriveInfo(shutdownAfterExit));
        }

        /// <summary>
        /// Asks the app's callback to print its stack trace to its log file. StackDumping is set
        /// before the call so that FreeAction can wait on it. It is cleared here only when the call
        /// throws; otherwise it stays set until the app reports false through InformStackDumping.
        /// </summary>
        public void QuoteEmulator(string appId)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", appId);
            ISystemStartSequencerCallback callback;

            lock (_callbackDictionary)
            {
                // Only the lookup is done under the lock. The client call happens after the lock
                // is released, so other threads can use the dictionary while the client runs.
                _callbackDictionary.TryGetValue(appId, out callback);
            }

            // FindAppState does not create entries. An app with a callback but no state is still
            // asked to dump, just without the StackDumping flag, so FreeAction returns at once for
            // it.
            OutlineEditor appData = FindAppState(appId);

            if (callback != null)
            {
                try
                {
                    if (appData != null)
                    {
                        appData.StackDumping = true;
                    }

                    callback.PrintStacktraceToLogfile();
                }
                catch (Exception ex1)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, $"AskAppToDumpStack: failed to call PrintStacktraceToLogfile because {ex1}");
                    if (appData != null)
                    {
                        appData.StackDumping = false;
                    }
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "AskAppToDumpStack: failed to find app with App ID {0}", appId);
            }
        }

        /// <summary>
        /// Polls every 100 ms until StackDumping clears or timeout milliseconds have passed. Taking
        /// the TickCount difference before comparing keeps the elapsed time right across the int
        /// rollover in the default unchecked context. Example: a timeout of 5000 with the flag
        /// never cleared returns after about 50 sleeps. A timeout of zero or less returns at once,
        /// and so do unknown app IDs.
        /// </summary>
        public void FreeAction(string appId, int timeout)
        {
            OutlineEditor appData = FindAppState(appId);
            if (appData != null)
            {
                int time = Environment.TickCount;
                while (appData.StackDumping && Environment.TickCount - time < timeout)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Asks the app's callback to force a garbage collection. An unknown app ID or a failing
        /// call is only traced and never reported back.
        /// </summary>
        public void OpenNode(string appId)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", appId);
            ISystemStartSequencerCallback callback;

            lock (_callbackDictionary)
            {
                _callbackDictionary.TryGetValue(appId, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.ForceGarbageCollection();
                }
                catch (Exception ex1)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, $"AskAppToGarbageCollect: failed to call ForceGarbageCollection because {ex1}");
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "AskAppToGarbageCollect: failed to find app with App ID {0}", appId);
            }
        }

        /// <summary>
        /// Get-or-create. The lookup and the add happen under one lock, so two threads reporting
        /// the same new app ID get the same object. Most calls that carry progress or endpoints go
        /// through here, which is how apps first appear in the dictionary.
        /// </summary>
        private OutlineEditor AppStateFor(string appId)
        {
            OutlineEditor appState;

            lock (_appStateDictionary)
            {
                if (!_appStateDictionary.TryGetValue(appId, out appState))
                {
                    appState = new OutlineEditor(appId);
                    _appStateDictionary.Add(appId, appState);
                }
            }

            return appState;
        }
        /// <summary>
        /// Lookup only. Unknown IDs return null and add nothing.
        /// </summary>
        private OutlineEditor FindAppState(string appId)
        {
            OutlineEditor appState;
            lock (_appStateDictionary)
            {
                _appStateDictionary.TryGetValue(appId, out appState);
            }
            return appState;
        }

        /// <summary>
        ///     Captures the callback instance for a new connection. Overwrites a callback for a connection from the same app ID.
        ///     It is important to overwrite when the app is restarted, so we can communicate using the new callback.
        /// </summary>
        /// <param name="appId">Application instance ID.</param>
        private void CaptureConnection(string appId)
        {
            lock (_callbackDictionary)
            {
                // Outside a WCF operation there is no current context, so nothing is recorded. The
                // app then keeps whatever callback it had before.
                if (OperationContext.Current != null)
                {
                    var callback = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();
                    // A null channel is not stored, so an existing entry is never replaced by
                    // null.
                    if (callback != null)
                    {
                        if (_callbackDictionary.ContainsKey(appId))
                        {
                            _callbackDictionary[appId] = callback;
                        }
                        else
                        {
                            _callbackDictionary.Add(appId, callback);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removing an ID that is not present is a no-op.
        /// </summary>
        private void DiscardConnection(string appId)
        {
            lock (_callbackDictionary)
            {
                _callbackDictionary.Remove(appId);
            }
        }

        /// <summary>
        /// Records the caller's callback, stores its bitness from the flag and calls PrintTeltanex
        /// on its state object. Exceptions are traced and never reach the client.
        /// </summary>
        public void Ping(string appId, bool is64BitProcess)
        {
            try
            {
                ThreadManager.Add(null);
                CaptureConnection(appId);
                OutlineEditor appState = AppStateFor(appId);
                // true maps to X64 and false to X86. Invalid is never stored from here.
                appState.ProcessBitness = is64BitProcess ? AddinResolver.X64 : AddinResolver.X86;
                appState.PrintTeltanex();
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Ping: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Records the caller's callback and calls QuoteEmulator on its state object. The call is
        /// the same shape as Ping but carries no bitness.
        /// </summary>
        public void PingGui(string appId)
        {
            try
            {
                ThreadManager.Add(null);
                CaptureConnection(appId);
                AppStateFor(appId).QuoteEmulator();
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "PingGui: Encountered exception: {0}", ex);
            }
        }

        // Needs to be asynchronous because we need to keep the event reference alive until the last
        // queued task has run.
        private void ProcessStartProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartProgressAsync");
                // Creates the state entry before the stopping check, so a start report received
                // while stopping still registers the app even though the report is dropped.
                AppStateFor(appId);

                if (_activeUserData)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "StartProgress: Received start progress of {0}% from {1} whilst stopping!", percent, appId);
                    return;
                }

                // The flag is mapped to X64 or X86, never to Invalid, so BuildPath always
                // overwrites the stored bitness on this path.
                BuildPath(appId, is64BitProcess ? AddinResolver.X64 : AddinResolver.X86, percent);
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"StartProgressAsync: Encountered exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        ///     SSS client calls StartProgress to tell us about how their app is starting. We do not need to wait for the call on the client side,
        ///     if we wait then we keep the client waiting unnecessarily and have to deal with timeout errors when we get slow processing
        ///     ourselves on a busy server.
        /// </summary>
        /// <param name="appId">Applications ID.</param>
        /// <param name="is64BitProcess">True if the app is running in 64 bit.</param>
        /// <param name="percent">The new percent.</param>
        public void StartProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                ThreadManager.Add(null);
                CaptureConnection(appId);

                // Chaining under the lock keeps reports in arrival order: each new task continues
                // from the current tail, and the field then points at the new tail. ContinueWith
                // with default options runs even if the previous task faulted, and
                // ProcessStartProgress catches its own exceptions anyway.
                lock (_startProgressTaskLock)
                {
                    if (_startProgressTask == null)
                    {
                        // Example: reports of 10, 40 and 70 from one app become Task.Run(10), then
                        // continuation(40), then continuation(70), so PercentStarted ends at 70
                        // and never at whichever report happened to finish last.
                        _startProgressTask = Task.Run(() => ProcessStartProgress(appId, is64BitProcess, percent));
                    }
                    else
                    {
                        // TaskScheduler.Default runs the continuation on the thread pool, whatever
                        // scheduler is current on the calling thread.
                        _startProgressTask = _startProgressTask.ContinueWith(antecedent => ProcessStartProgress(appId, is64BitProcess, percent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StartProgress: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Marks the app faulted and records its callback. If the error text contains the
        /// OutOfMemoryException type name, a background task flags every other app for garbage
        /// collection and passes each of their IDs to ImageResolver.ShowDeployment.OpenDirectory. A
        /// null error string throws at Contains; the outer catch traces it after the app has
        /// already been marked faulted.
        /// </summary>
        public void FlagError(string appId, string ex)
        {
            try
            {
                ThreadManager.Add(null);
                AppStateFor(appId).Faulted = true;
                CaptureConnection(appId);

                TraceSource.TraceEvent(TraceEventType.Error, 0, "Critical Error in application {0}: {1}", appId, ex);

                // An ordinal, case-sensitive substring test, so any message or stack text that
                // mentions the type name triggers the sweep.
                if (ex.Contains("System.OutOfMemoryException"))
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("FlagError.GC2");
                            // A copy taken under the lock, so the loop runs without holding the
                            // state lock and is unaffected by apps added meanwhile.
                            List<OutlineEditor> appstates = GetAppStates();

                            if (appstates != null)
                            {
                                foreach (OutlineEditor appData in appstates)
                                {
                                    // The app that reported the error is skipped; only the others
                                    // are flagged.
                                    if (appData.Id != appId)
                                    {
                                        TraceSource.TraceEvent(TraceEventType.Information, 0, "FlagError: send garbage collection request for app with ID \"{0}\"", appData.Id);
                                        appData.GarbageCollectionRequested = true;
                                        ImageResolver.ShowDeployment.OpenDirectory(appData.Id);
                                    }
                                }
                            }
                            else
                            {
                                TraceSource.TraceEvent(TraceEventType.Error, 0, "FlagError: no applications found.");
                            }
                        }
                        catch (Exception ex1)
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to ask apps to perform GC2 because {0}", ex1);
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
                }
            }
            catch (Exception ex1)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "FlagError: Encountered exception: {0}", ex1);
            }
        }

        /// <summary>
        /// Stores the new start percent and bitness, recomputes the overall percent, then pushes
        /// the total and a per-app snapshot to every client. The reporting app's new value is
        /// stored first, so it is part of the mean when it is included.
        /// </summary>
        internal void BuildPath(string appId, AddinResolver appBitness, int percentStarted)
        {
            OutlineEditor appState = AppStateFor(appId);

            appState.PercentStarted = percentStarted;
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% started{2}", appId, percentStarted, appState.IncludeInProgress ? "" : " (but is excluded from progress)");

            // Invalid leaves the previously stored bitness unchanged.
            if (appBitness != AddinResolver.Invalid)
            {
                appState.ProcessBitness = appBitness;
            }

            List<OutlineEditor> appstates = GetAppStates().Where(appData => appData.IncludeInProgress).ToList();
            // Integer mean over included apps, rounded down. Example: included apps at 100, 50 and
            // 34 give 184 / 3 = 61. Excluded apps are filtered out before both the sum and the
            // count.
            int percentCompleted = appstates.Sum(appData => appData.PercentStarted) / appstates.Count;

            if (appState.IncludeInProgress)
            {
                versionPosition?.Invoke(percentCompleted);
            }

            // Sent to every client, whether or not the reporting app is included.
            SendTotalStartupProgress(percentCompleted);
            SendDetailedProgress();
        }

        /// <summary>
        /// Each client is called in turn under the callback lock. One that throws is traced, and
        /// the loop continues with the rest.
        /// </summary>
        private void SendTotalStartupProgress(int totalProgress)
        {
            lock (_callbackDictionary)
            {
                foreach (var item in _callbackDictionary)
                {
                    try
                    {
                        item.Value.TotalStartupProgress(totalProgress);
                    }
                    catch (Exception ex1)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, $"SendTotalStartupProgress: failed to call TotalStartupProgress for callback ID {item.Key} because {ex1}");
                    }
                }
            }
        }
        /// <summary>
        /// Matches the EventHandler signature and ignores its arguments. It moves the
        /// detailed-progress refresh onto a pool thread and returns at once.
        /// </summary>
        public void ClearVector(object sender, EventArgs e)
        {
            Task.Run(BuildCallbackContext);
        }

        // AppClosed - SendDetailedProgress
        private void BuildCallbackContext()
        {
            // Everything is caught here, because an exception escaping a Task.Run body would only
            // be stored on a task that nobody observes.
            try
            {
                ThreadManager.AddAndSetDebugName("AppClosed - SendDetailedProgress");
                SendDetailedProgress();
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"AppClosed: Got exception {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Builds one Progress entry per known app and sends the same snapshot dictionary to every
        /// callback. Because every change is sent, a client that connects late still receives the
        /// latest full state on the next change.
        /// </summary>
        private void SendDetailedProgress()
        {
            if (_activeUserData)
            {
                return;
            }

            // Tell GUI about progress. Sending on every change in case of GUI being started to soon, it will retain the latest state.
            try
            {
                var appStates = new Dictionary<string, Progress>();
                lock (_appStateDictionary)
                {
                    foreach (var item in _appStateDictionary)
                    {
                        // If RemoveSelection(id) is true, the status is StartedOk at exactly 100
                        // and Starting below that. If it is false, LoadActivator(id) chooses
                        // Failed when true and DidNotStart when false. Example: RemoveSelection
                        // true with PercentStarted 99 gives Starting.
                        ProgressStatus progressStatus = ImageResolver.ShowDeployment.RemoveSelection(item.Value.Id)
                                                            ? item.Value.PercentStarted == 100
                                                                  ? ProgressStatus.StartedOk
                                                                  : ProgressStatus.Starting
                                                            : ImageResolver.ShowDeployment.LoadActivator(item.Value.Id)
                                                                  ? ProgressStatus.Failed
                                                                  : ProgressStatus.DidNotStart;

                        // Starting and StartedOk carry the start percent, while Failed and
                        // DidNotStart carry the close percent. Example: an app with PercentClosed
                        // 60 for which RemoveSelection returns false is reported with 60.
                        var progress = new Progress(progressStatus, (progressStatus == ProgressStatus.Starting || progressStatus == ProgressStatus.StartedOk) ?
                                                                                                                                                  item.Value.PercentStarted :
                                                                                                                                                  item.Value.PercentClosed);
                        // The keys come from a dictionary, so they are unique and Add cannot
                        // collide here.
                        appStates.Add(item.Key, progress);
                    }
                }

                // The snapshot is complete and the state lock is released before any client is
                // called, so this method never holds both locks at once.
                lock (_callbackDictionary)
                {
                    foreach (var item in _callbackDictionary)
                    {
                        try
                        {
                            // Each client gets its own event args object, but all of them wrap the
                            // same dictionary instance.
                            item.Value.DetailedProgress(new DetailedProgressEventArgs(appStates));
                        }
                        catch (Exception ex1)
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, $"SendDetailedProgress: failed to call DetailedProgress for callback ID {item.Key} because {ex1}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"SendDetailedProgress: Encountered exception {ex}");
            }
        }

        // Needs to be asynchronous because we need to keep the event reference alive until the last
        // queued task has run.
        private void ProcessCloseProgress(string appId, int percent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SystemStartSequencer.CloseProgressAsync");

                TraceSource.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% closed", appId, percent);

                // Recorded again on the processing task, in addition to the capture done in
                // CloseProgress.
                CaptureConnection(appId);
                OutlineEditor appState = AppStateFor(appId);

                // Close progress only moves forward. A value lower than the stored one is traced
                // as a warning and ignored, while an equal value is accepted. Example: stored 60
                // and a report of 40 keeps 60.
                if (percent >= appState.PercentClosed)
                {
                    appState.PercentClosed = percent;
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0, "Application {0} sent progress which was less than before.", appId);
                }

                if (_activeUserData)
                {
                    List<OutlineEditor> appStates = GetAppStates().Where(appData => appData.IncludeInProgress).ToList();
                    // Integer mean of close percent over included apps, computed the same way as
                    // start progress in BuildPath. Example: included apps at 100 and 50 give 150 /
                    // 2 = 75.
                    int percentCompleted = appStates.Sum(appData => appData.PercentClosed) / appStates.Count;

                    if (appState.IncludeInProgress)
                    {
                        variableList?.Invoke(percentCompleted);
                    }

                    colorInstance?.Invoke(percentCompleted);
                }
                else
                {
                    // Before PrintTeltanex, a close report only refreshes the per-app snapshot
                    // that clients receive.
                    SendDetailedProgress();
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"CloseProgressAsync: Got exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Queues the report with the same chaining scheme as StartProgress but on its own lock and
        /// task field. Close reports are therefore ordered among themselves but not relative to
        /// start reports.
        /// </summary>
        public void CloseProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                ThreadManager.Add(null);
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"Got close progress of {percent}% from \"{appId}\"");
                CaptureConnection(appId);
                lock (_detailedProgressTaskLock)
                {
                    if (_detailedProgressTask == null)
                    {
                        _detailedProgressTask = Task.Run(() => ProcessCloseProgress(appId, percent));
                    }
                    else
                    {
                        _detailedProgressTask = _detailedProgressTask.ContinueWith((antecedent) =>
                                                                                   {
                                                                                       ProcessCloseProgress(appId, percent);
                                                                                   }, TaskScheduler.Default);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "CloseProgress: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Returns the stored close percent. An unknown app returns 0, which the caller cannot tell
        /// apart from an app at 0%.
        /// </summary>
        public int AddDisk(string appId)
        {
            OutlineEditor appState = FindAppState(appId);
            if (appState != null)
            {
                return appState.PercentClosed;
            }

            TraceSource.TraceEvent(TraceEventType.Error, 0, "GetCloseProgress: ASked about close progress for app with ID \"{0}\" which can't be found.", appId);
            return 0;
        }

        /// <summary>
        /// Stores the endpoint on the app's state, replacing any earlier one.
        /// GetLocalInformationEndpoints picks it up on the next request or NetworkDatabase
        /// delivery.
        /// </summary>
        public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
        {
            try
            {
                ThreadManager.Add(null);
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Application {0} informs local information endpoint \"{1}\"", appId, localInformationEndpoint);
                CaptureConnection(appId);
                OutlineEditor appState = AppStateFor(appId);
                appState.LocalInformationEndpoint = localInformationEndpoint;
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "InformLocalInformationEndpoint: Failed with: {0}", ex);
            }
        }

        /// <summary>
        ///     Gets a list of local endpoints that have been informed of.
        /// </summary>
        /// <returns>A list of local endpoints that have been informed of.</returns>
        private List<string> GetLocalInformationEndpoints()
        {
            // Null, empty and whitespace-only endpoints are skipped. The category, if not blank,
            // is added after all app endpoints. Example: apps reporting "a" and " " with category
            // "c" give ["a", "c"].
            List<string> localEndpoints = GetAppStates().Where(a => !string.IsNullOrWhiteSpace(a.LocalInformationEndpoint)).Select(a => a.LocalInformationEndpoint).ToList();
            if (!string.IsNullOrWhiteSpace(_category))
            {
                localEndpoints.Add(_category);
            }

            return localEndpoints;
        }

        /// <summary>
        /// The endpoint list is built on the calling thread and sent back through the stored
        /// callback on a pool thread. Nothing is sent when the list is empty, and the caller is
        /// never told which case occurred.
        /// </summary>
        public void RequestLocalEndpoints(string appId)
        {
            try
            {
                ThreadManager.Add(null);
                if (!_activeUserData)
                {
                    CaptureConnection(appId);

                    List<string> localEndpoints = GetLocalInformationEndpoints();
                    if (localEndpoints.Any())
                    {
                        Task.Run(() =>
                                 {
                                     try
                                     {
                                         ThreadManager.AddAndSetDebugName("RequestLocalEndpoints");

                                         ISystemStartSequencerCallback callback;

                                         lock (_callbackDictionary)
                                         {
                                             // The callback is looked up again when sending, so a
                                             // reconnection that happens in between is answered on
                                             // the newest channel.
                                             _callbackDictionary.TryGetValue(appId, out callback);
                                         }

                                         if (callback != null)
                                         {
                                             callback.InformLocalEndpoints(localEndpoints);
                                         }
                                         else
                                         {
                                             TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: failed to find app with App ID \"{0}\"", appId);
                                         }
                                     }
                                     catch (Exception ex)
                                     {
                                         TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed calling client: {0}", ex);
                                     }
                                     finally
                                     {
                                         ThreadManager.ClearDebugName();
                                     }
                                 });
                    }
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed with: {0}", ex);
            }
        }

        /// <summary>
        /// Hands the current list, including the category, to NetworkDatabase whenever it raises
        /// DeliverLocalEndpoints.
        /// </summary>
        private void OnDeliverLocalEndpoints(object sender, EventArgs e)
        {
            NetworkDatabase.Instance.InformLocalEndpoints(GetLocalInformationEndpoints());
        }

        /// <summary>
        ///     Captures "pelberia test" from Pelberia (used to test the pelberia client end to end when connected to a pelberia server).
        /// </summary>
        /// <param name="testString">The test string.</param>
        public void TestCommand(string testString)
        {
            // Replaces the category appended to endpoint lists, which changes what
            // RequestLocalEndpoints and later NetworkDatabase deliveries report.
            _category = testString;
        }

        /// <summary>
        /// Virtual, so derived classes may override it. Acts only on a console, or when
        /// ProcessUtil.PretendOnAConsole is set. It flags GcDumpRequested and passes the ID to
        /// ImageResolver.ShowDeployment.OpenDirectory, the same call that FlagError and
        /// RequestRestart make after setting their own flags. Unknown IDs are traced and not
        /// created.
        /// </summary>
        public virtual void RequestGcDump(string appId)
        {
            try
            {
                ThreadManager.Add(null);
                if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.", appId);
                    return;
                }

                OutlineEditor appState = FindAppState(appId);
                if (appState != null)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" received.", appId);
                    appState.GcDumpRequested = true;
                    ImageResolver.ShowDeployment.OpenDirectory(appId);
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: no application with ID \"{0}\" was found.", appId);
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Thin wrapper over QuoteEmulator, used by RequestCompleteStackDump for each included app.
        /// </summary>
        private void StackDumpClientApp(string appId)
        {
            QuoteEmulator(appId);
        }

        /// <summary>
        /// Returns at once; the work runs on a pool task. The state lock is held for the whole
        /// loop, so AppStateFor callers wait until every included app's dump call has returned.
        /// </summary>
        public virtual void RequestCompleteStackDump()
        {
            try
            {
                ThreadManager.Add(null);

                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestCompleteStackDump");
                                 // QuoteEmulator takes the callback lock and then re-enters this
                                 // state lock while it is held. Monitor locks are reentrant on the
                                 // same thread, and no code here takes the two locks in the
                                 // opposite order.
                                 lock (_appStateDictionary)
                                 {
                                     foreach (OutlineEditor appState in _appStateDictionary.Values)
                                     {
                                         // Only apps included in progress are asked to dump their
                                         // stacks. Afterwards the request goes to other sequencers
                                         // if a pelberia object is set.
                                         if (appState.IncludeInProgress)
                                         {
                                             StackDumpClientApp(appState.Id);
                                         }
                                     }
                                 }

                                 _systemStartSequencerPelberia?.RequestStackDumpOfOtherSystemStartSequencers();
                             }
                             catch (Exception ex)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, $"RequestCompleteStackDump: Background thread encountered an exception {ex}");
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        ///     Request the SSS to close without shutting down windows. Even if this is requested,
        ///     the SSS will still shutdown windows if the option is set and another SSS client requests
        ///     and complete stack dump as a result of the SSS exiting, which will cause this SSS
        ///     to also shutdown windows and exit. So this keeps the new SSS running. If the user
        ///     exits the old SSS after starting the new SSS, then the new SSS will still shutdown
        ///     when it is closed.
        /// </summary>
        /// <param name="isRemote">true if the request is from Pelberia or the CCSWrapper.</param>
        public void RequestExit(bool isRemote)
        {
            try
            {
                ThreadManager.Add(null);
                TraceSource.TraceEvent(TraceEventType.Information, 0, "RequestExit: isRemote {0}", isRemote);
                // The event is raised on a pool thread, so the WCF call returns before subscribers
                // run. isRemote only appears in the trace.
                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("RequestExit");
                                 // The requestExit refers to the specific SSS process instance that is running not to all SSS instances running on the PC
                                 OnDriveInformation(false);
                             }
                             catch (Exception ex)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestExit: exception: {0}", ex);
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestExit: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        ///     Request the SSS to close and will also shutdown windows.
        /// </summary>
        /// <param name="isRemote">true if the request is from Pelberia or the CCSWrapper.</param>
        public void RequestExitAndShutdown(bool isRemote)
        {
            try
            {
                ThreadManager.Add(null);
                TraceSource.TraceEvent(TraceEventType.Information, 0, "RequestExitAndShutdown: isRemote {0}", isRemote);
                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("RequestExitAndShutdown");
                                 // true asks subscribers to shut down after exiting as well.
                                 OnDriveInformation(true);
                             }
                             catch (Exception ex)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: exception: {0}", ex);
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Does not record the caller's callback, unlike most entry points. Sets RestartRequested
        /// and passes the ID to ImageResolver.ShowDeployment.OpenDirectory. Unknown IDs are traced
        /// and not created.
        /// </summary>
        public void RequestRestart(string appIdToRestart, string reason)
        {
            try
            {
                ThreadManager.Add(null);
                OutlineEditor appState = FindAppState(appIdToRestart);
                if (appState != null)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.", appIdToRestart, reason);
                    appState.RestartRequested = true;
                    ImageResolver.ShowDeployment.OpenDirectory(appIdToRestart);
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestRestart: no application with ID \"{0}\" was found.", appIdToRestart);
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Each call starts its own pool task with no chaining, so an add and a remove for the same
        /// address may reach the pelberia object in either order.
        /// </summary>
        public void AddConnectedRemoteClient(string ipAddress, int slot)
        {
            // Make sure the calling thread is not blocked for now!
            try
            {
                ThreadManager.Add(null);
                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("SystemStartSequencer.AddConnectedRemoteClient");
                                 // Does nothing when no pelberia object is set.
                                 _systemStartSequencerPelberia?.AddRemoteClientIpAddressAndSlot(ipAddress, slot);
                             }
                             catch (Exception ex)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, $"AddConnectedRemoteClient: Encountered exception {ex}");
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "AddConnectedClient: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Queued independently in the same way as AddConnectedRemoteClient.
        /// </summary>
        public void RemoveConnectedRemoteClient(string ipAddress)
        {
            // Make sure the calling thread is not blocked for now!
            try
            {
                ThreadManager.Add(null);
                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("SystemStartSequencer.RemoveConnectedRemoteClient");
                                 // Does nothing when no pelberia object is set.
                                 _systemStartSequencerPelberia?.RemoveRemoteClientIpAddress(ipAddress);
                             }
                             catch (Exception ex)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, $"RemoveConnectedRemoteClient: Encountered exception {ex}");
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RemoveConnectedClient: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Records the caller's callback, then hands the target, argument and action to
        /// ImageResolver.ShowDeployment.DisconnectPane on a pool thread. The caller gets neither a
        /// result nor an error.
        /// </summary>
        public void ModifyAppCommandLineArg(string callingAppId, string targetedAppId, string commandLineArg, CommandLineArgAction commandLineArgAction)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "ModifyAppCommandLineArg: Request app '" + targetedAppId + "' take the action '" +
                                       commandLineArgAction.ToString() +
                                       "' on its command line arg '" + commandLineArg + "'");

                ThreadManager.Add(null);
                CaptureConnection(callingAppId);

                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("ModifyAppCommandLineArg");
                                 ImageResolver.ShowDeployment.DisconnectPane(targetedAppId, commandLineArg, commandLineArgAction);
                             }
                             catch (Exception ex)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ModifyAppCommandLineArg)}: Background thread failed because {ex}");
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ModifyAppCommandLineArg)}: Failed because {ex}");
            }
        }

        /// <summary>
        /// Records the caller's callback but calls the target's. A missing target or a failing call
        /// is traced at Information level, not Error.
        /// </summary>
        public void ResetWindowAttributes(string callingAppId, string targetedAppId)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "ResetWindowAttributes: " + callingAppId + " requests that app " + targetedAppId + " reset it's window attributes.");
                ThreadManager.Add(null);
                CaptureConnection(callingAppId);

                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("SystemStartSequencer.ResetWindowAttributes");
                                 ISystemStartSequencerCallback callback;

                                 lock (_callbackDictionary)
                                 {
                                     _callbackDictionary.TryGetValue(targetedAppId, out callback);
                                 }

                                 if (callback != null)
                                 {
                                     try
                                     {
                                         callback.ResetWindowAttributes();
                                     }
                                     catch (Exception ex)
                                     {
                                         TraceSource.TraceEvent(TraceEventType.Information, 0,
                                                                $"{nameof(ResetWindowAttributes)}: Failed to call {nameof(ResetWindowAttributes)} because {ex}");
                                     }
                                 }
                                 else
                                 {
                                     TraceSource.TraceEvent(TraceEventType.Information, 0, "ResetWindowAttributes: Failed to find app with App ID " + targetedAppId +
                                                                                           " ");
                                 }
                             }
                             catch (Exception ex)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Background thread failed because {ex}");
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed because {ex}");
            }
        }

        /// <summary>
        /// Sets the StackDumping flag that QuoteEmulator raises and FreeAction polls. The update
        /// runs on a pool task, so FreeAction may see it slightly after this call returns. Unknown
        /// IDs are ignored without a trace, and no state is created.
        /// </summary>
        public void InformStackDumping(string callingAppId, bool dumping)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, $"InformStackDumping: App{callingAppId} indicates dumping {dumping}.");
                ThreadManager.Add(null);

                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformStackDumping");
                                 OutlineEditor appState = FindAppState(callingAppId);
                                 if (appState != null)
                                 {
                                     appState.StackDumping = dumping;
                                 }
                             }
                             catch (Exception ex)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, $"InformStackDumping: Background thread failed because {ex}");
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"InformStackDumping: Failed because {ex}");
            }
        }

        /// <summary>
        /// Records the caller's callback, then passes the target ID and launch arguments to
        /// ImageResolver.ShowDeployment.TestCommand on a pool thread.
        /// </summary>
        public void StartApp(string callingAppId, string appIdToStart, List<PRIRORA.SystemStartSequencerService.CommandLineArgAndActionPair> launchArgs)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "StartApp: " + callingAppId + " requests that app " + appIdToStart + " starts.");
                ThreadManager.Add(null);
                CaptureConnection(callingAppId);

                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartApp");
                                 ImageResolver.ShowDeployment.TestCommand(appIdToStart, launchArgs);
                             }
                             catch (Exception ex)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, $"StartApp: Background thread failed because {ex}");
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"StartApp: Failed because {ex}");
            }
        }

        /// <summary>
        /// Records the caller's callback, then passes the target ID to
        /// ImageResolver.ShowDeployment.DisableEditor on a pool thread.
        /// </summary>
        public void StopApp(string callingAppId, string appIdToStop)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "StopApp: " + callingAppId + " requests that " + appIdToStop + " stops.");
                ThreadManager.Add(null);
                CaptureConnection(callingAppId);

                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("SystemStartSequencer.StopApp");
                                 ImageResolver.ShowDeployment.DisableEditor(appIdToStop);
                             }
                             catch (Exception ex)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, $"StopApp: Background thread failed because {ex}");
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"StopApp: Failed because {ex}");
            }
        }

        /// <summary>
        /// Records the caller's callback, then on a pool thread asks the target app's stored
        /// callback to come to the front. A missing target is only traced.
        /// </summary>
        public void BringAppToFront(string callingAppId, string appIdToBringToFront)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "BringAppToFront: " + callingAppId + " requests that " + appIdToBringToFront + " is brought to front.");
                ThreadManager.Add(null);
                CaptureConnection(callingAppId);

                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("SystemStartSequencer.BringAppToFront");
                                 ISystemStartSequencerCallback callback;

                                 lock (_callbackDictionary)
                                 {
                                     _callbackDictionary.TryGetValue(appIdToBringToFront, out callback);
                                 }

                                 if (callback != null)
                                 {
                                     try
                                     {
                                         callback.BringToFront();
                                     }
                                     catch (Exception ex1)
                                     {
                                         TraceSource.TraceEvent(TraceEventType.Error, 0, $"BringAppToFront: failed to call BeginClose because {ex1}");
                                     }
                                 }
                                 else
                                 {
                                     TraceSource.TraceEvent(TraceEventType.Error, 0, "BringAppToFront: failed to find app with App ID \"{0}\"", appIdToBringToFront);
                                 }
                             }
                             catch (Exception ex1)
                             {
                                 TraceSource.TraceEvent(TraceEventType.Error, 0, $"BringAppToFrontTask: Failed because {ex1}");
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"BringAppToFront: Failed because {ex}");
            }
        }

        /// <summary>
        /// Returns the app's state as SelectionInfo and creates it if needed, so asking about an
        /// unknown ID adds an entry to the dictionary.
        /// </summary>
        public SelectionInfo DisableEditor(string appID)
        {
            return AppStateFor(appID);
        }

        /// <summary>
        /// A copy of the values taken under the lock. Callers iterate it without the lock, and
        /// additions made afterwards are not seen.
        /// </summary>
        private List<OutlineEditor> GetAppStates()
        {
            var appStates = new List<OutlineEditor>();

            lock (_appStateDictionary)
            {
                appStates.AddRange(_appStateDictionary.Values);
            }

            return appStates;
        }

        /// <summary>
        /// Calls FreeAction on each state in a snapshot, so apps added during the loop are skipped.
        /// </summary>
        public void LoadActivator()
        {
            foreach (OutlineEditor appData in GetAppStates())
            {
                appData.FreeAction();
            }
        }

        /// <summary>
        /// Calls OpenNode on each state in a snapshot, in the same way.
        /// </summary>
        public void AddProcess()
        {
            foreach (OutlineEditor appData in GetAppStates())
            {
                appData.OpenNode();
            }
        }

        /// <summary>
        /// Asks the app's callback to close and then drops that callback even if Close threw, so
        /// later broadcasts skip the app. The app's state entry stays. Traces use the name
        /// NotifyClose.
        /// </summary>
        public void IncreasePath(string appId)
        {
            ISystemStartSequencerCallback callback;

            lock (_callbackDictionary)
            {
                _callbackDictionary.TryGetValue(appId, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.Close();
                }
                catch (Exception ex1)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, $"NotifyClose: failed to call Close because {ex1}");
                }

                DiscardConnection(appId);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "NotifyClose: failed to find app with App ID {0}", appId);
            }
        }

        /// <summary>
        /// Asks the app's callback to begin closing but keeps the callback, so the app still gets
        /// broadcasts until IncreasePath removes it. Traces use NotifyBeginClose.
        /// </summary>
        public void ViewBookmark(string appId)
        {
            ISystemStartSequencerCallback callback;

            lock (_callbackDictionary)
            {
                _callbackDictionary.TryGetValue(appId, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.BeginClose();
                }
                catch (Exception ex1)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, $"NotifyBeginClose: failed to call BeginClose because {ex1}");
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "NotifyBeginClose: failed to find app with App ID \"{0}\"", appId);
            }
        }

        /// <summary>
        /// Sends the app its own ID through Reply. Driven by the Reply console command.
        /// </summary>
        private void CallInterpreterReply(string appId)
        {
            ISystemStartSequencerCallback callback;

            lock (_callbackDictionary)
            {
                _callbackDictionary.TryGetValue(appId, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.Reply(appId);
                }
                catch (Exception ex1)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, $"SendReply: failed to call BeginClose because {ex1}");
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "SendReply: failed to find app with App ID \"" + appId + "\"");
            }
        }

        /// <summary>
        ///     Registers interpreter commands for the application (but does not display them unless actually requested).
        /// </summary>
        private void RegisterInterpreterCommands()
        {
            CmdLevel startSequencer = Singleton<Interp>.Instance.FindOrAddLevel("StartSequencer", null);
            var systemStartSequencer = new CmdLevel("SystemStartSequencer", "System Start Sequencer Commands");
            startSequencer.AddCmd(systemStartSequencer);

            // Callbacks and Metrics take no arguments. Dump and Reply declare a mandatory appid,
            // which their handlers read back with GetValueForArgument.
            systemStartSequencer.AddCmd(new Cmd("Callbacks", "List all the App IDs we have callbacks for", ShowCallbackListing));
            systemStartSequencer.AddCmd(new Cmd("Metrics", "List the metrics for each App ID", ShowMetrics));
            systemStartSequencer.AddCmd(new Cmd("Dump", "<appId> Ask app to dump its stack to its log file", AskAppToDumpStack, new MandatoryArgument[]
                                                                                                                               {
                                                                                                                                   new MandatoryArgument("appid",
                                                                                                                                                         "Application ID")
                                                                                                                               }));
            systemStartSequencer.AddCmd(new Cmd("Reply", "<appId> Send a test reply to the client", SendReply, new MandatoryArgument[]
                                                                                                               {
                                                                                                                   new MandatoryArgument("appid", "Application ID")
                                                                                                               }));
        }

        /// <summary>
        /// Console handler: reads appid and forwards it to CallInterpreterReply.
        /// </summary>
        private void SendReply(UserArgumentValues args)
        {
            args.GetValueForArgument("appid", out string appId);
            CallInterpreterReply(appId);
        }

        /// <summary>
        /// Writes while holding the callback lock, so broadcasts and lookups wait until the listing
        /// is printed.
        /// </summary>
        private void ShowCallbackListing()
        {
            Console.WriteLine("Callbacks available for the following App ID's:");
            lock (_callbackDictionary)
            {
                foreach (var kvp in _callbackDictionary)
                {
                    Console.WriteLine("  App ID {0}", kvp.Key);
                }
            }
        }

        /// <summary>
        ///     Interactive command to show metrics.
        /// </summary>
        private void ShowMetrics()
        {
            // Iterates a snapshot, so the state lock is not held while writing. Each state's
            // RegisterForm is called with a two-space argument, followed by a blank line.
            foreach (OutlineEditor appData in GetAppStates())
            {
                appData.RegisterForm("  ");
                Console.WriteLine();
            }
        }

        // Interactive Command to ask client to dump the stack.
        private void AskAppToDumpStack(UserArgumentValues args)
        {
            // Console handler: reads appid and runs the same stack-dump request as QuoteEmulator,
            // including setting StackDumping.
            args.GetValueForArgument("appid", out string appId);
            QuoteEmulator(appId);
        }

        /// <summary>
        ///     Event data for an exit request.
        /// </summary>
        public class DriveInfo : EventArgs
        {
            private readonly bool _shutdownAfterExit;

            public DriveInfo(bool shutdownAfterExit)
            {
                // The flag is fixed at construction and is exposed read-only through
                // ShutdownAfterExit.
                _shutdownAfterExit = shutdownAfterExit;
            }

            public bool ShutdownAfterExit => _shutdownAfterExit;
        }

        /// <summary>
        /// Signature of colorInstance. Its argument is the mean close percent computed in
        /// ProcessCloseProgress.
        /// </summary>
        public delegate void XmlFileInvoker(int closePercent);
    }
}
