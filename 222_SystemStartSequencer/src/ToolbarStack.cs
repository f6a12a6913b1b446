/*
 * Hosts a single WCF service object that tracks client applications by id. Each app's callback
 * channel is kept in one dictionary and its progress record (SymbolInfo) in another, and each
 * dictionary is guarded by locking it. Most calls first record the caller's channel and then move
 * the real work onto Task.Run, so the call returns before that work finishes. Start reports and
 * close reports queue on two separate task chains, so each kind is handled one at a time in
 * arrival order. Averages of the per-app percentages go to the events and to every registered
 * callback. Once CloneServer sets the shutting-down flag, close reports feed the total events
 * instead of the per-app detailed view.
 */
namespace SystemStartSequencer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.SystemStartSequencerService;
    using PRIRORA.SystemStartSequencerPelberiaLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestUtils;

    /// <summary>
    /// WCF uses this one object for every client (InstanceContextMode.Single) and dispatches one
    /// call at a time (ConcurrencyMode.Single), without marshalling to a synchronization context.
    /// The Task.Run work started by calls still runs concurrently with later calls and with each
    /// other, which is why both dictionaries are locked wherever they are touched.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = false)]
    public abstract class ToolbarStack : ISystemStartSequencer
    {
    #region Fields declaration

        public const int SchedulerSequenceVersion = 30000;
        private static readonly SeverityTraceSource _traceSource = new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information);
        /// <summary>
        /// Progress records keyed by app id and locked on the dictionary itself. AddClosingSymbol
        /// is the only method here that inserts, and nothing in this class removes entries, so a
        /// record outlives its app's callback channel.
        /// </summary>
        private readonly Dictionary<string, SymbolInfo> _idSymbolInfo = new Dictionary<string, SymbolInfo>();
        /// <summary>
        /// Latest callback channel per app id, locked on itself. LogCallbackChannel adds and
        /// replaces entries. The only removal is through AllocateStore. Broadcasts iterate it while
        /// holding the lock, so the set cannot change in the middle of a loop.
        /// </summary>
        private readonly Dictionary<string, ISystemStartSequencerCallback> _serviceAppIdCallBackMap = new Dictionary<string, ISystemStartSequencerCallback>();
        /// <summary>
        /// Guards reading and replacing _closingProgressTask, so two close reports can never both
        /// continue from the same tail task.
        /// </summary>
        private readonly object _syncClosingProgressTask = new object();
        /// <summary>
        /// Guards reading and replacing _progressTask, the tail of the start-progress chain.
        /// </summary>
        private readonly object _syncProgressTask = new object();
        /// <summary>
        /// Only CloneServer assigns this, and nothing here clears it. Once it is true: start
        /// reports are dropped, detailed progress is no longer sent, endpoint requests are ignored,
        /// and close reports raise the total events instead.
        /// </summary>
        private bool _isShuttingDown;
        /// <summary>
        /// This sequencer's own endpoint. It is appended to the endpoint list when not blank, and
        /// DisableDeployment can replace it later.
        /// </summary>
        private string _localInfoEndpoint;
        private static SystemStartSequencerPelberia _pelberia;
        /// <summary>
        /// Tail of the close-progress chain. It is null until the first CloseProgress call and
        /// afterwards always points at the most recently queued report.
        /// </summary>
        private Task _closingProgressTask = null;
        /// <summary>
        /// Tail of the start-progress chain. It is null until the first StartProgress call.
        /// </summary>
        private Task _progressTask = null;

    #endregion Fields declaration

        /// <summary>
        /// The pelberia field is static, so the most recently constructed instance decides it for
        /// every instance.
        /// </summary>
        protected ToolbarStack(SystemStartSequencerPelberia syn, string localInformationEndpoint)
        {
            // The endpoint is stored before the handler below is subscribed, because
            // DistributionCompleted reads it as soon as the event is raised.
            this._localInfoEndpoint = localInformationEndpoint;
            _pelberia = syn;          

            // Subscribing before StartLocalDiscovery means that any endpoint delivery raised once
            // discovery starts already reaches DistributionCompleted.
            NetworkDatabase.Instance.DeliverLocalEndpoints += this.DistributionCompleted;
            NetworkDatabase.Instance.StartLocalDiscovery();

            // Runs once for every instance constructed, adding that instance's console commands.
            this.RegisterCommands();
        }

        /// <summary>
        /// Signature of PercentClosedChanged. The int is the average closed percentage over records
        /// with IncludeInProgress, and it is only raised from CloseProgressAsync while shutting
        /// down.
        /// </summary>
        public delegate void DeviceOptions(int closePercent);

        public event DeviceOptions PercentClosedChanged;
        /// <summary>
        /// Raised by StartProgressCore with the average start percentage, and only when the
        /// reporting app is itself included in progress.
        /// </summary>
        public event SolutionStack PercentStartedChanged;
        /// <summary>
        /// Raised by CloseProgressAsync during shutdown with the average closed percentage, and
        /// only when the reporting app is included in progress.
        /// </summary>
        public event SolutionStack ProgressChanged;
        /// <summary>
        /// Raised on a thread-pool thread by RequestExit with false and by RequestExitAndShutdown
        /// with true, so handlers run concurrently with later service calls.
        /// </summary>
        public event EventHandler<ActionResolver> ShuttingDown;

        /// <summary>
        /// Event data for ShuttingDown. It carries one immutable flag set at construction.
        /// </summary>
        public class ActionResolver : EventArgs
        {
            private readonly bool _isShuttingDownFully;

            public ActionResolver(bool isShuttingDownFully)
            {
                this._isShuttingDownFully = isShuttingDownFully;
            }

            /// <summary>
            /// True only when the event came from RequestExitAndShutdown.
            /// </summary>
            public bool ShutdownAfterExit
            {
                get
                {
                    return this._isShuttingDownFully;
                }
            }
        }

        /// <summary>
        /// The null-conditional Invoke means nothing happens when there are no subscribers. Handler
        /// exceptions propagate to the calling Core method, which logs them.
        /// </summary>
        private void NotifyShuttingDown(bool isShuttingDownFully)
        {
            this.ShuttingDown?.Invoke(this, new ActionResolver(isShuttingDownFully));
        }

        /// <summary>
        /// Asks one app to close through its channel. The channel is looked up under the lock but
        /// called after the lock is released, so other threads can use the map during the remote
        /// call. An unknown id is only logged.
        /// </summary>
        public void AllocateStore(string id)
        {
            ISystemStartSequencerCallback callback;
            lock (this._serviceAppIdCallBackMap)
            {
                this._serviceAppIdCallBackMap.TryGetValue(id, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.Close();
                }
                catch (Exception ex)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, $"NotifyClose: failed to call Close because {ex}");
                }

                // The entry is removed whether Close succeeded or threw, so the id has no channel
                // afterwards. A later call from that app that goes through LogCallbackChannel
                // registers a fresh one.
                this.RemoveCallbackChannel(id);
                return;
            }

            _traceSource.TraceEvent(TraceEventType.Error, 0, "NotifyClose: failed to find app with App ID {0}", id);
        }

        /// <summary>
        /// One-way switch into shutdown mode. See the effects listed on _isShuttingDown.
        /// </summary>
        public void CloneServer()
        {
            this._isShuttingDown = true;
        }

        /// <summary>
        /// Asks one app to write its stack to its log. StackDumping is set before the remote call
        /// so that DisconnectSolution sees a dump in progress. The app is expected to clear the
        /// flag later through InformStackDumping(false). AddSymbol does not create records, so a
        /// known channel without a record is still called, but no flag is set.
        /// </summary>
        public void PublishFile(string id)
        {
            _traceSource.TraceEvent(TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", id);
            ISystemStartSequencerCallback callback;
            lock (this._serviceAppIdCallBackMap)
            {
                this._serviceAppIdCallBackMap.TryGetValue(id, out callback);
            }

            SymbolInfo symbolInfo = this.AddSymbol(id);

            if (callback != null)
            {
                try
                {
                    if (symbolInfo != null)
                    {
                        symbolInfo.StackDumping = true;
                    }

                    callback.PrintStacktraceToLogfile();
                }
                catch (Exception ex)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, $"AskAppToDumpStack: failed to call PrintStacktraceToLogfile because {ex}");

                    // The flag is reset only when the call itself throws. Otherwise it stays true
                    // until the app reports back.
                    if (symbolInfo != null)
                    {
                        symbolInfo.StackDumping = false;
                    }
                }
            }
            else
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "AskAppToDumpStack: failed to find app with App ID {0}", id);
            }
        }

        /// <summary>
        /// Replaces this sequencer's own endpoint with the given string. A blank value drops it
        /// from GetLocalInformationEndpoints.
        /// </summary>
        public void DisableDeployment(string id)
        {
            this._localInfoEndpoint = id;
        }

        /// <summary>
        /// Blocks the caller until the app's StackDumping flag clears or about time milliseconds
        /// pass, whichever comes first. An unknown id, or a time of zero or less, returns at once.
        /// </summary>
        public void DisconnectSolution(string id, int time)
        {
            SymbolInfo symbolInfo = AddSymbol(id);

            if (symbolInfo != null)
            {
                int startTime = Environment.TickCount;

                // The flag is polled every 100 ms, so the wait can run over by up to one poll. For
                // example, with time 500 and the flag never clearing, the loop sleeps about five
                // times.
                while (symbolInfo.StackDumping && (Environment.TickCount - startTime) < time)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Relays ForceGarbageCollection to one app's channel. A missing channel or a failed call
        /// is only logged, and the channel stays registered.
        /// </summary>
        public void RemoveDomain(string id)
        {
            _traceSource.TraceEvent(TraceEventType.Information, 0, "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", id);
            ISystemStartSequencerCallback callback;
            lock (this._serviceAppIdCallBackMap)
            {
                this._serviceAppIdCallBackMap.TryGetValue(id, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.ForceGarbageCollection();
                }
                catch (Exception ex)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, $"AskAppToGarbageCollect: failed to call ForceGarbageCollection because {ex}");
                }
            }
            else
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "AskAppToGarbageCollect: failed to find app with App ID {0}", id);
            }
        }

        /// <summary>
        /// Relays BeginClose to one app's channel. Unlike AllocateStore, the channel stays
        /// registered whether or not the call succeeds.
        /// </summary>
        public void ReduceResource(string id)
        {
            ISystemStartSequencerCallback callback;
            lock (this._serviceAppIdCallBackMap)
            {
                this._serviceAppIdCallBackMap.TryGetValue(id, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.BeginClose();
                }
                catch (Exception ex)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, $"NotifyBeginClose: failed to call BeginClose because {ex}");
                }
            }
            else
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "NotifyBeginClose: failed to find app with App ID \"{0}\"", id);
            }
        }

        /// <summary>
        /// Get-or-create under the lock, so every caller receives the same SymbolInfo instance for
        /// an id and no duplicates can be made. A null id makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        private SymbolInfo AddClosingSymbol(string id)
        {
            lock (this._idSymbolInfo)
            {
                if (!this._idSymbolInfo.TryGetValue(id, out SymbolInfo symbolInfo))
                {
                    symbolInfo = new SymbolInfo(id);
                    this._idSymbolInfo.Add(id, symbolInfo);
                }

                return symbolInfo;
            }
        }

        /// <summary>
        /// Lookup only, and it returns null for an unknown id. Dumps, GC dumps, restarts,
        /// stack-dumping flags and close-progress queries use it, so none of them create records
        /// for unknown apps.
        /// </summary>
        private SymbolInfo AddSymbol(string id)
        {
            SymbolInfo symbolInfo;
            lock (this._idSymbolInfo)
            {
                this._idSymbolInfo.TryGetValue(id, out symbolInfo);
            }

            return symbolInfo;
        }

        /// <summary>
        /// First contact from an app: registers its channel, creates its record if needed, and
        /// stores its bitness.
        /// </summary>
        public void Ping(string appId, bool is64BitProcess)
        {
            try
            {
                ThreadManager.Add(null);
                this.LogCallbackChannel(appId);

                SymbolInfo symbolInfo = this.AddClosingSymbol(appId);
                // There is no Unknown case here, so every ping overwrites the stored bitness.
                // StartProgressCore, by contrast, keeps the old value when given Unknown.
                symbolInfo.ProcessBitness = is64BitProcess ? DatabaseSerializer.b64 : DatabaseSerializer.b32;
                symbolInfo.CloneServer();
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "Ping: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// Same registration as Ping but without bitness, followed by the record's own PublishFile.
        /// </summary>
        public void PingGui(string appId)
        {
            try
            {
                ThreadManager.Add(null);
                this.LogCallbackChannel(appId);

                this.AddClosingSymbol(appId).PublishFile();
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "PingGui: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// Runs on the start-progress chain. The record is created even when the report is rejected
        /// during shutdown, so an app first heard from at that point still appears with no start
        /// percentage.
        /// </summary>
        private void StartProgressAsync(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartProgressAsync");
                this.AddClosingSymbol(appId);

                if (this._isShuttingDown)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, "StartProgress: Received start progress of {0}% from {1} whilst stopping!", percent, appId);
                    return;
                }

                this.StartProgressCore(appId, is64BitProcess ? DatabaseSerializer.b64 : DatabaseSerializer.b32, percent);
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, $"StartProgressAsync: Encountered exception {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Registers the caller's channel on the WCF thread, then queues the report on the start
        /// chain and returns without waiting for it.
        /// </summary>
        public void StartProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                ThreadManager.Add(null);
                this.LogCallbackChannel(appId);

                lock (this._syncProgressTask)
                {
                    if (this._progressTask == null)
                    {
                        // The first report starts the chain.
                        this._progressTask = Task.Run(() => this.StartProgressAsync(appId, is64BitProcess, percent));
                    }
                    else
                    {
                        // Later reports continue from the current tail whatever its outcome,
                        // because ContinueWith without options runs after success, fault or
                        // cancel. For example, reports of 20% then 60% from one app are stored in
                        // that order, leaving 60.
                        this._progressTask = this._progressTask.ContinueWith((_) => this.StartProgressAsync(appId, is64BitProcess, percent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "StartProgress: Encountered exception: {0}", e);
            } 
        }

        /// <summary>
        /// Marks the app faulted before anything else, so the flag stays set even if a later step
        /// throws. A null message makes Contains throw, and the outer catch logs that.
        /// </summary>
        public void FlagError(string id, string message)
        {
            try
            {
                ThreadManager.Add(null);
                this.AddClosingSymbol(id).Faulted = true;
                this.LogCallbackChannel(id);
                _traceSource.TraceEvent(TraceEventType.Error, 0, "Critical Error in application {0}: {1}", id, message);

                // When the message text names System.OutOfMemoryException, every other known app
                // gets GarbageCollectionRequested plus a DisableDeployment call. This runs on a
                // background task, and the faulting app itself is skipped.
                if (message.Contains("System.OutOfMemoryException"))
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("FlagError.GC2");
                            // Works on a copy, so the loop runs without holding the record lock
                            // while calling NavigatePane.
                            List<SymbolInfo> symbolInfos = this.GetSymbolInfos();
                            if (symbolInfos != null)
                            {
                                foreach (SymbolInfo symbolInfo in symbolInfos)
                                {
                                    if (symbolInfo.Id != id)
                                    {
                                        _traceSource.TraceEvent(TraceEventType.Information, 0, "FlagError: send garbage collection request for app with ID \"{0}\"", symbolInfo.Id);
                                        symbolInfo.GarbageCollectionRequested = true;
                                        DiskResolver.NavigatePane.DisableDeployment(symbolInfo.Id);
                                    }
                                }
                            }
                            else
                            {
                                _traceSource.TraceEvent(TraceEventType.Error, 0, "FlagError: no applications found.");
                            }
                        }
                        catch (Exception e)
                        {
                            _traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to ask apps to perform GC2 because {0}", e);
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "FlagError: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// Stores the app's new start percentage, then recomputes the total and pushes it out. The
        /// new value is stored before the snapshot below, so it is part of the average.
        /// </summary>
        internal void StartProgressCore(string id, DatabaseSerializer bitness, int percent)
        {
            SymbolInfo symbolInfo = this.AddClosingSymbol(id);
            symbolInfo.PercentStarted = percent;
            _traceSource.TraceEvent(TraceEventType.Information, 0, $"Application {id} reports {percent}% started{(symbolInfo.IncludeInProgress ? "" : " (but is excluded from progress)")}");
            // Unknown keeps whatever bitness was recorded earlier, for example by Ping.
            if (bitness != DatabaseSerializer.Unknown)
            {
                symbolInfo.ProcessBitness = bitness;
            }

            List<SymbolInfo> symbolInfos = this.GetSymbolInfos().Where(x => x.IncludeInProgress).ToList();
            // Integer average over included records only. For example, 100, 50 and 1 give 151 / 3
            // = 50. With no included records the total is 0 rather than a division by zero.
            int totalProgress = symbolInfos.Count > 0 ? symbolInfos.Sum(x => x.PercentStarted) / symbolInfos.Count : 0;

            // The event needs the reporting app to be included, but the total is broadcast to
            // clients below even when it is not.
            if (this.PercentStartedChanged != null && symbolInfo.IncludeInProgress)
            {
                this.PercentStartedChanged(totalProgress);
            }

            // The total goes first, then the per-app breakdown.
            this.SendStartProgressToClient(totalProgress);
            this.SendClosingLayoutsToClient();
        }

        /// <summary>
        /// Sends the total to every registered channel under the lock. Each call has its own try,
        /// so one broken channel does not stop the rest.
        /// </summary>
        private void SendStartProgressToClient(int totalStartupProgress)
        {
            lock (this._serviceAppIdCallBackMap)
            {
                foreach (KeyValuePair<string, ISystemStartSequencerCallback> keyPair in this._serviceAppIdCallBackMap)
                {
                    try
                    {
                        keyPair.Value.TotalStartupProgress(totalStartupProgress);
                    }
                    catch (Exception ex)
                    {
                        _traceSource.TraceEvent(TraceEventType.Error, 0, $"SendTotalStartupProgress: failed to call TotalStartupProgress for callback ID {keyPair.Key} because {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Has an EventHandler signature and ignores both arguments. It only refreshes the detailed
        /// progress on a background task.
        /// </summary>
        public void OrderDisk(object sender, EventArgs eventArgs)
        {
            Task.Run(this.CloseMethodAsync);
        }

        private void CloseMethodAsync()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AppClosed - SendDetailedProgress");
                this.SendClosingLayoutsToClient();
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, $"AppClosed: Got exception {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Builds a per-app status snapshot and sends it to every registered channel. It does
        /// nothing once shutting down.
        /// </summary>
        private void SendClosingLayoutsToClient()
        {
            if (this._isShuttingDown)
            {
                return;
            }
            try
            {
                Dictionary<string, Progress> progresses;
                // The snapshot is built under the record lock, which is released before the
                // callback lock is taken, so the two locks are never held together here.
                lock (this._idSymbolInfo)
                {
                    progresses = new Dictionary<string, Progress>(this._idSymbolInfo.Count);
                    foreach (KeyValuePair<string, SymbolInfo> keyPair in this._idSymbolInfo)
                    {
                        /* Work out status of application */
                        ProgressStatus status =
                            DiskResolver.NavigatePane.GenerateFile(keyPair.Value.Id) ? (keyPair.Value.PercentStarted == 100 ? ProgressStatus.Finished : ProgressStatus.Running)
                                : (DiskResolver.NavigatePane.ResolveDeployment(keyPair.Value.Id) ? ProgressStatus.Faulted : ProgressStatus.Zombie);
                        // Running and Finished carry PercentStarted, while Faulted and Zombie
                        // carry PercentClosed. For example, GenerateFile true with 40 started
                        // gives Running 40. GenerateFile false with ResolveDeployment true gives
                        // Faulted with the closed percentage.
                        Progress progress = new Progress(status, status == ProgressStatus.Running || status == ProgressStatus.Finished ? keyPair.Value.PercentStarted : keyPair.Value.PercentClosed);
                        progresses.Add(keyPair.Key, progress);
                    }
                }

                lock (this._serviceAppIdCallBackMap)
                {
                    foreach (KeyValuePair<string, ISystemStartSequencerCallback> keyPair in this._serviceAppIdCallBackMap)
                    {
                        try
                        {
                            // Each channel gets its own args object, but all of them wrap the same
                            // progresses dictionary.
                            keyPair.Value.DetailedProgress(new DetailedProgressEventArgs(progresses));
                        }
                        catch (Exception ex)
                        {
                            _traceSource.TraceEvent(TraceEventType.Error, 0, $"SendDetailedProgress: failed to call DetailedProgress for callback ID {keyPair.Key} because {ex}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, $"SendDetailedProgress: Encountered exception {e}");
            }
        }

        /// <summary>
        /// Runs on the close chain. The closed percentage only moves up: an equal value is
        /// accepted, and a lower one is ignored with a warning. For example, if 60 is stored, a
        /// report of 40 leaves 60.
        /// </summary>
        private void CloseProgressAsync(string id, int percent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SystemStartSequencer.CloseProgressAsync");
                _traceSource.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% closed", id, percent);

                this.LogCallbackChannel(id);

                SymbolInfo symbolInfo = this.AddClosingSymbol(id);
                if (percent >= symbolInfo.PercentClosed)
                {
                    symbolInfo.PercentClosed = percent;
                }
                else
                {
                    _traceSource.TraceEvent(TraceEventType.Warning, 0, "Application {0} sent progress which was less than before.", id);
                }

                // While shutting down, only totals are published. Otherwise the change is shown
                // through the per-app detailed view.
                if (this._isShuttingDown == true)
                {
                    /* Calculate total progress and send to client */
                    List<SymbolInfo> symbolInfos = this.GetSymbolInfos().Where(x => x.IncludeInProgress).ToList();
                    // Same integer average as for starting, but over PercentClosed. For example,
                    // two included apps at 100 and 30 give 65.
                    int totalProgress = symbolInfos.Count > 0 ? symbolInfos.Sum(x => x.PercentClosed) / symbolInfos.Count : 0;

                    if (this.ProgressChanged != null && symbolInfo.IncludeInProgress)
                    {
                        this.ProgressChanged(totalProgress);
                    }

                    // Unlike ProgressChanged, this is raised whether or not the reporting app is
                    // included.
                    PercentClosedChanged?.Invoke(totalProgress);
                }
                else
                {
                    // Show on progress dialog
                    this.SendClosingLayoutsToClient();
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, $"CloseProgressAsync: Got exception: {e}");
            }
            finally 
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same queuing as StartProgress but on a separate chain, so close reports never wait
        /// behind start reports and are each applied in arrival order.
        /// </summary>
        public void CloseProgress(string id, bool is64BitProcess, int percent)
        {
            try
            {
                ThreadManager.Add(null);
                _traceSource.TraceEvent(TraceEventType.Verbose, 0, $"Got close progress of {percent}% from \"{id}\"");
                this.LogCallbackChannel(id);

                lock (this._syncClosingProgressTask)
                {
                    if (this._closingProgressTask == null)
                    {
                        this._closingProgressTask = Task.Run(() => this.CloseProgressAsync(id, percent));
                    }
                    else
                    {
                        this._closingProgressTask = this._closingProgressTask.ContinueWith((_) => this.CloseProgressAsync(id, percent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "CloseProgress: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// Returns the stored closed percentage. An unknown id logs an error and returns 0, which
        /// looks the same as a known app at 0%.
        /// </summary>
        public int SelectDatabase(string id)
        {
            SymbolInfo symbolInfo = this.AddSymbol(id);
            if (symbolInfo != null)
            {
                return symbolInfo.PercentClosed;
            }

            _traceSource.TraceEvent(TraceEventType.Error, 0, "GetCloseProgress: ASked about close progress for app with ID \"{0}\" which can't be found.", id);
            return 0;
        }

        /// <summary>
        /// Stores, or replaces, the endpoint on the app's record, creating the record if needed. It
        /// is picked up by the next GetLocalInformationEndpoints.
        /// </summary>
        public void InformLocalInformationEndpoint(string id, string localInformationEndpoint)
        {
            try
            {
                ThreadManager.Add(null);
                _traceSource.TraceEvent(TraceEventType.Information, 0, "Application {0} informs local information endpoint \"{1}\"", id, localInformationEndpoint);

                this.LogCallbackChannel(id);

                SymbolInfo symbolInfo = this.AddClosingSymbol(id);
                symbolInfo.LocalInformationEndpoint = localInformationEndpoint;
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "InformLocalInformationEndpoint: Failed with: {0}", e);
            }
        }

        /// <summary>
        /// Non-blank app endpoints in dictionary order, then this sequencer's own endpoint last if
        /// set. Duplicates are not removed.
        /// </summary>
        private List<string> GetLocalInformationEndpoints()
        {
            List<string> localInfoEndpoints = this.GetSymbolInfos().Where(x => !string.IsNullOrWhiteSpace(x.LocalInformationEndpoint)).Select(x => x.LocalInformationEndpoint).ToList();

            if (!string.IsNullOrWhiteSpace(this._localInfoEndpoint))
            {
                localInfoEndpoints.Add(this._localInfoEndpoint);
            }

            return localInfoEndpoints;
        }

        /// <summary>
        /// Ignored once shutting down. The list is computed on the WCF thread, and only the send to
        /// the caller's channel runs in the background. An empty list sends nothing.
        /// </summary>
        public void RequestLocalEndpoints(string id)
        {
            try
            {
                ThreadManager.Add(null);

                if (!this._isShuttingDown)
                {
                    this.LogCallbackChannel(id);

                    List<string> localInformationEndpoints = this.GetLocalInformationEndpoints();

                    // Terminate as we have nothing to sned back
                    if (!localInformationEndpoints.Any())
                    {
                        return;
                    }

                    Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("RequestLocalEndpoints");

                            ISystemStartSequencerCallback callback;
                            lock (this._serviceAppIdCallBackMap)
                            {
                                this._serviceAppIdCallBackMap.TryGetValue(id, out callback);
                            }

                            if (callback != null)
                            {
                                // Tell the callback about the local endpoints
                                callback.InformLocalEndpoints(localInformationEndpoints);
                            }
                            else
                            {
                                _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: failed to find app with App ID \"{0}\"", id);
                            }
                        }
                        catch (Exception e)
                        {
                            _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed calling client: {0}", e);
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed with: {0}", e);
            }
        }

        /// <summary>
        /// Handler subscribed in the constructor. It hands the same list that RequestLocalEndpoints
        /// would send to NetworkDatabase.
        /// </summary>
        private void DistributionCompleted(object sender, EventArgs eventArgs)
        {
            NetworkDatabase.Instance.InformLocalEndpoints(this.GetLocalInformationEndpoints());
        }

        /// <summary>
        /// Virtual. The request is ignored unless the process is on a console or pretends to be.
        /// Only apps that already have a record are flagged and passed to
        /// NavigatePane.DisableDeployment.
        /// </summary>
        public virtual void RequestGcDump(string id)
        {
            try
            {
                ThreadManager.Add(null);

                if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
                {
                    _traceSource.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.", id);
                    return;
                }

                SymbolInfo symbolInfo = this.AddSymbol(id);
                if (symbolInfo != null)
                {
                    _traceSource.TraceEvent(TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" received.", id);
                    symbolInfo.GcDumpRequested = true;
                    DiskResolver.NavigatePane.DisableDeployment(id);
                }
                else
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: no application with ID \"{0}\" was found.", id);
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// Thin wrapper, so a complete dump goes through the same flagging as a single PublishFile.
        /// </summary>
        private void DumpStack(string id)
        {
            this.PublishFile(id);
        }

        /// <summary>
        /// Returns at once, and the dumping runs on a pool thread.
        /// </summary>
        public virtual void RequestCompleteStackDump()
        {
            try
            {
                ThreadManager.Add(null);

                Task.Run(() => this.RequestCompleteStackDumpCoreAsync());
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Encountered exception: {0}", e);
            }
        }

        private void RequestCompleteStackDumpCoreAsync()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SystemStartSequencer.RequestCompleteStackDump");

                // DumpStack reaches AddSymbol, which locks _idSymbolInfo again on this same
                // thread. Monitor locks are reentrant, so it proceeds. The callback-map lock is
                // then taken inside this one.
                lock (this._idSymbolInfo)
                {
                    foreach (SymbolInfo symbolObject in this._idSymbolInfo.Values)
                    {
                        // Apps excluded from progress are not asked to dump.
                        if (symbolObject.IncludeInProgress)
                        {
                            this.DumpStack(symbolObject.Id);
                        }
                    }
                }

                // Local apps are asked first, then the other sequencers through the shared pelberia
                // object, if one was given.
                if (_pelberia != null)
                {
                    _pelberia.RequestStackDumpOfOtherSystemStartSequencers();
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Background thread encountered an exception {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// isRemote is only logged. The ShuttingDown event is raised later on a pool thread with a
        /// false flag.
        /// </summary>
        public void RequestExit(bool isRemote)
        {
            try
            {
                ThreadManager.Add(null);
                _traceSource.TraceEvent(TraceEventType.Information, 0, "RequestExit: isRemote {0}", isRemote);
                Task.Run(() => this.RequestExitCoreAsync());
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestExit: Encountered exception: {0}", e);
            }
        }

        private void RequestExitCoreAsync()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("RequestExit");
                this.NotifyShuttingDown(false);
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestExit: exception: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same as RequestExit, but the event carries true for ShutdownAfterExit.
        /// </summary>
        public void RequestExitAndShutdown(bool isRemote)
        {
            try
            {
                ThreadManager.Add(null);
                _traceSource.TraceEvent(TraceEventType.Information, 0, "RequestExitAndShutdown: isRemote {0}", isRemote);

                Task.Run(() => this.RequestExitAndShutdownCoreAsync());
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: Encountered exception: {0}", e);
            }
        }

        private void RequestExitAndShutdownCoreAsync()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("RequestExitAndShutdown");
                this.NotifyShuttingDown(true);
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: exception: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }


        /// <summary>
        /// Only apps that already have a record are affected. The RestartRequested flag is set
        /// before DisableDeployment is called for that id.
        /// </summary>
        public void RequestRestart(string appIdToRestart, string reason)
        {
            try
            {
                ThreadManager.Add(null);

                SymbolInfo symbolInfo = this.AddSymbol(appIdToRestart);
                if (symbolInfo != null)
                {
                    _traceSource.TraceEvent(TraceEventType.Information, 0, "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.", appIdToRestart, reason);
                    symbolInfo.RestartRequested = true;
                    DiskResolver.NavigatePane.DisableDeployment(appIdToRestart);
                }
                else
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestRestart: no application with ID \"{0}\" was found.", appIdToRestart);
                }
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// Forwarded on a background task. When the static pelberia object is null, nothing
        /// happens.
        /// </summary>
        public void AddConnectedRemoteClient(string ipAddress, int slot)
        {
            try
            {
                ThreadManager.Add(null);

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SystemStartSequencer.AddConnectedRemoteClient");

                        _pelberia?.AddRemoteClientIpAddressAndSlot(ipAddress, slot);
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(TraceEventType.Error, 0, $"AddConnectedRemoteClient: Encountered exception {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "AddConnectedClient: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// Background counterpart of AddConnectedRemoteClient, and also a no-op without a pelberia
        /// object.
        /// </summary>
        public void RemoveConnectedRemoteClient(string ipAddress)
        {
            try
            {
                ThreadManager.Add(null);

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SystemStartSequencer.RemoveConnectedRemoteClient");

                        _pelberia?.RemoveRemoteClientIpAddress(ipAddress);
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(TraceEventType.Error, 0, $"RemoveConnectedRemoteClient: Encountered exception {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "RemoveConnectedClient: Encountered exception: {0}", e);
            }
        }

        /// <summary>
        /// The calling app's channel is registered. The argument change for the targeted app is
        /// passed to NavigatePane.EnableFile on a background task.
        /// </summary>
        public void ModifyAppCommandLineArg(string callingAppId, string targetedAppId, string commandLineArg, CommandLineArgAction commandLineArgAction)
        {
            try
            {
                _traceSource.TraceEvent(TraceEventType.Information, 0, "ModifyAppCommandLineArg: Request app '" + targetedAppId + "' take the action '" + commandLineArgAction.ToString() + "' on its command line arg '" + commandLineArg + "'");
                ThreadManager.Add(null);

                this.LogCallbackChannel(callingAppId);

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName(nameof(this.ModifyAppCommandLineArg));

                        DiskResolver.NavigatePane.EnableFile(targetedAppId, commandLineArg, commandLineArgAction);
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(this.ModifyAppCommandLineArg)}: Background thread failed because {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("{0}: Failed because {1}", nameof(this.ModifyAppCommandLineArg), e));
            }
        }

        /// <summary>
        /// Registers the callback channel of the calling client.
        /// </summary>
        /// <param name="id"></param>
        private void LogCallbackChannel(string id)
        {
            // Records the channel of the WCF call in progress under the given id, replacing any
            // earlier channel for it. Without a current operation context, or when no channel is
            // returned, the map is left unchanged.
            lock (this._serviceAppIdCallBackMap)
            {
                if (OperationContext.Current != null)
                {
                    ISystemStartSequencerCallback callback = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();
                    if (callback != null)
                    {
                        if (this._serviceAppIdCallBackMap.ContainsKey(id))
                        {
                            this._serviceAppIdCallBackMap[id] = callback;
                        }
                        else
                        {
                            this._serviceAppIdCallBackMap.Add(id, callback);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A missing id is a no-op, because Dictionary.Remove just returns false.
        /// </summary>
        private void RemoveCallbackChannel(string id)
        {
            lock (this._serviceAppIdCallBackMap)
            {
                this._serviceAppIdCallBackMap.Remove(id);
            }
        }

        /// <summary>
        /// Registers the caller's channel now and looks up the target's channel on the background
        /// task. A missing target or a failed call is logged at Information level only.
        /// </summary>
        public void ResetWindowAttributes(string callingAppId, string targetedAppId)
        {
            try
            {
                _traceSource.TraceEvent(TraceEventType.Information, 0, "ResetWindowAttributes: " + callingAppId + " requests that app " + targetedAppId + " reset it's window attributes.");
                ThreadManager.Add(null);

                this.LogCallbackChannel(callingAppId);

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SystemStartSequencer.ResetWindowAttributes");

                        ISystemStartSequencerCallback callback;

                        lock (this._serviceAppIdCallBackMap)
                        {
                            this._serviceAppIdCallBackMap.TryGetValue(targetedAppId, out callback);
                        }

                        if (callback != null)
                        {
                            try
                            {
                                callback.ResetWindowAttributes();
                            }
                            catch (Exception ex)
                            {
                                _traceSource.TraceEvent(TraceEventType.Information, 0, $"{nameof(ResetWindowAttributes)}: Failed to call {nameof(ResetWindowAttributes)} because {ex}");
                            }
                        }
                        else
                        {
                            _traceSource.TraceEvent(TraceEventType.Information, 0, "ResetWindowAttributes: Failed to find app with App ID " + targetedAppId + " ");
                        }
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(this.ResetWindowAttributes)}: Background thread failed because {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("{0}: Failed because {1}", nameof(this.ResetWindowAttributes), e));
            }
        }

        /// <summary>
        /// Does not register a channel. The flag is updated on a background task, and an unknown id
        /// is ignored without logging. This is what ends a wait in DisconnectSolution.
        /// </summary>
        public void InformStackDumping(string callingAppId, bool dumping)
        {
            try
            {
                _traceSource.TraceEvent(TraceEventType.Information, 0, $"{nameof(InformStackDumping)}: App{callingAppId} indicates dumping {dumping}.");
                ThreadManager.Add(null);

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SystemStartSequencer.InformStackDumping");

                        SymbolInfo symbolInfo = this.AddSymbol(callingAppId);

                        if (symbolInfo != null)
                        {
                            symbolInfo.StackDumping = dumping;
                        }
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(InformStackDumping)}: Background thread failed because {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(InformStackDumping)}: Failed because {e}");
            }
        }

        /// <summary>
        /// Registers the caller's channel, then passes the target id and launchArgs to
        /// NavigatePane.ConnectEditor on a background task.
        /// </summary>
        public void StartApp(string callingAppId, string appIdToStart, List<CommandLineArgAndActionPair> launchArgs)
        {
            try
            {
                _traceSource.TraceEvent(TraceEventType.Information, 0, "StartApp: " + callingAppId + " requests that app " + appIdToStart + " starts.");
                ThreadManager.Add(null);

                this.LogCallbackChannel(callingAppId);

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StartApp");

                        DiskResolver.NavigatePane.ConnectEditor(appIdToStart, launchArgs);
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(StartApp)}: Background thread failed because {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(StartApp)}: Failed because {e}");
            }
        }

        /// <summary>
        /// Registers the caller's channel, then passes the target id to NavigatePane.SortMethod on
        /// a background task.
        /// </summary>
        public void StopApp(string callingAppId, string appIdToStop)
        {
            try
            {
                _traceSource.TraceEvent(TraceEventType.Information, 0, "StopApp: " + callingAppId + " requests that " + appIdToStop + " stops.");
                ThreadManager.Add(null);

                this.LogCallbackChannel(callingAppId);

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SystemStartSequencer.StopApp");

                        DiskResolver.NavigatePane.SortMethod(appIdToStop);
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(StopApp)}: Background thread failed because {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(StopApp)}: Failed because {e}");
            }
        }

        /// <summary>
        /// Registers the caller's channel, then relays BringToFront to the target's channel on a
        /// background task. A missing target is logged as an error.
        /// </summary>
        public void BringAppToFront(string callingAppId, string appIdToBringToFront)
        {
            try
            {
                _traceSource.TraceEvent(TraceEventType.Information, 0, "BringAppToFront: " + callingAppId + " requests that " + appIdToBringToFront + " is brought to front.");
                ThreadManager.Add(null);

                this.LogCallbackChannel(callingAppId);

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SystemStartSequencer.BringAppToFront");

                        ISystemStartSequencerCallback callback;
                        lock (this._serviceAppIdCallBackMap)
                        {
                            this._serviceAppIdCallBackMap.TryGetValue(appIdToBringToFront, out callback);
                        }

                        if (callback != null)
                        {
                            try
                            {
                                callback.BringToFront();
                            }
                            catch (Exception ex)
                            {
                                _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(BringAppToFront)}: failed to call BeginClose because {ex}");
                            }
                        }
                        else
                        {
                            _traceSource.TraceEvent(TraceEventType.Error, 0, "BringAppToFront: failed to find app with App ID \"{0}\"", appIdToBringToFront);
                        }
                    }
                    catch (Exception e)
                    {
                        _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(BringAppToFront)}Task: Failed because {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(BringAppToFront)}: Failed because {e}");
            }
        }

        /// <summary>
        /// Returns the app's record, creating it when the id is new, so calling this for any id
        /// adds an entry.
        /// </summary>
        public DirectoryStream EnableFile(string id)
        {
            return this.AddClosingSymbol(id);
        }

        /// <summary>
        /// Copies the values under the lock. Callers iterate without the lock and do not see
        /// entries added later, but the records themselves are shared, so changes to their fields
        /// are visible.
        /// </summary>
        private List<SymbolInfo> GetSymbolInfos()
        {
            List<SymbolInfo> symbolInfos = new List<SymbolInfo>();
            lock (this._idSymbolInfo)
            {
                symbolInfos.AddRange(this._idSymbolInfo.Values);
            }

            return symbolInfos;
        }

        /// <summary>
        /// Calls DisconnectSolution on every record from a snapshot, outside the lock.
        /// </summary>
        public void GenerateFile()
        {
            List<SymbolInfo> symbolInfos = this.GetSymbolInfos();
            foreach (SymbolInfo symbolInfo in symbolInfos)
            {
                symbolInfo.DisconnectSolution();
            }
        }

        /// <summary>
        /// Calls RemoveDomain on every record from a snapshot, outside the lock.
        /// </summary>
        public void ResolveDeployment()
        {
            List<SymbolInfo> symbolInfos = this.GetSymbolInfos();
            foreach (SymbolInfo symbolInfo in symbolInfos)
            {
                symbolInfo.RemoveDomain();
            }
        }

        /// <summary>
        /// Sends Reply(id) to that app's channel. It backs the Reply console command, and failures
        /// are only logged.
        /// </summary>
        private void RemoveDockingPane(string id)
        {
            ISystemStartSequencerCallback callback;
            lock (this._serviceAppIdCallBackMap)
            {
                this._serviceAppIdCallBackMap.TryGetValue(id, out callback);
            }

            if (callback != null)
            {
                try
                {
                    callback.Reply(id);
                }
                catch (Exception ex)
                {
                    _traceSource.TraceEvent(TraceEventType.Error, 0, $"SendReply: failed to call BeginClose because {ex}");
                }
            }
            else
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "SendReply: failed to find app with App ID \"" + id + "\"");
            }
        }

        /// <summary>
        /// Adds a SystemStartSequencer level under StartSequencer with four commands. Dump and
        /// Reply each require an appid argument.
        /// </summary>
        private void RegisterCommands()
        {
            /* Add commands */
            CmdLevel ssSub1 = Singleton<Interp>.Instance.FindOrAddLevel("StartSequencer");
            CmdLevel sub1 = new CmdLevel("SystemStartSequencer", "System Start Sequencer Commands");
            ssSub1.AddCmd(sub1);
            sub1.AddCmd(new Cmd("Callbacks", "List all the App IDs we have callbacks for", this.Callbacks));
            sub1.AddCmd(new Cmd("Metrics", "List the metrics for each App ID", this.Metrics));

            sub1.AddCmd(new Cmd("Dump", "<appId> Ask app to dump its stack to its log file", this.Dump, new MandatoryArgument("appid", "Application ID")));
            sub1.AddCmd(new Cmd("Reply", "<appId> Send a test reply to the client", this.SendReply, new MandatoryArgument("appid", "Application ID")));
        }

        /// <summary>
        /// Reads the mandatory appid argument and sends that app a test reply.
        /// </summary>
        private void SendReply(UserArgumentValues userArgumentValues)
        {
            string id;
            userArgumentValues.GetValueForArgument("appid", out id);

            this.RemoveDockingPane(id);

        }

        /// <summary>
        /// Prints every id with a registered channel, holding the lock while printing.
        /// </summary>
        private void Callbacks()
        {
            Console.WriteLine("Callbacks available for the following App ID's:");
            lock (this._serviceAppIdCallBackMap)
            {
                foreach (KeyValuePair<string, ISystemStartSequencerCallback> keyPair in this._serviceAppIdCallBackMap)
                {
                    Console.WriteLine("  App ID {0}", keyPair.Key);
                }
            }
        }

        /// <summary>
        /// Prints each record through GenerateEditor with a two-space prefix, each followed by a
        /// blank line.
        /// </summary>
        private void Metrics()
        {
            List<SymbolInfo> symbolInfos = this.GetSymbolInfos();
            foreach (SymbolInfo symbolInfo in symbolInfos)
            {
                symbolInfo.GenerateEditor("  ");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Console form of PublishFile, so it also sets StackDumping on the app's record.
        /// </summary>
        private void Dump(UserArgumentValues userArgumentValues)
        {
            string id;
            userArgumentValues.GetValueForArgument("appid", out id);

            this.PublishFile(id);
        }
    }
}
