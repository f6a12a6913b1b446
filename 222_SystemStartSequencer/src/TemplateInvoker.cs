using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using ScreenConfiguration;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// This is the application initialization system startup sequencer.
    /// 
    /// An Abstract class to be applied to, or used by Processes ("Processes")
    /// TemplateInvoker.cs is the control class which uses an instance of SystemStartSequencerPelberia.
    /// 
    /// The Application Initialization Template class provides services to enable sequencing of the start and exit of processes
    /// which need to regulate start/exit in a coordinated way on a single host
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public abstract class TemplateInvoker : ISystemStartSequencer
    {
        // Constants
        public const int currentCategory = 30000;

        // Static

        /// <summary>
        /// The trace source
        /// </summary>
        private static readonly SeverityTraceSource Resource = new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information);

        /// <summary>
        /// SSLTEMPLATE_MGR reference
        /// </summary>
        private static SystemStartSequencerPelberia _pelberia;

        // Members

        private readonly
            Dictionary<string, PackageSet> _applications =
                new Dictionary<string, PackageSet>();

        /// <summary>
        /// One callback channel per app ID, guarded by locking the dictionary itself. A later
        /// registration for the same ID replaces the earlier one, so a restarted app's new channel
        /// wins.
        /// </summary>
        private readonly Dictionary<string, ISystemStartSequencerCallback> _callbacks =
            new Dictionary<string, ISystemStartSequencerCallback>();

        /// <summary>
        /// Start and close progress use separate locks and task chains, so a slow start report
        /// never delays a close report.
        /// </summary>
        private readonly object _startProgressLock = new object();

        private readonly object _closeProgressLock = new object();

        /// <summary>
        /// Set only by CloneComponent; nothing in this class resets it. Once set, start reports and
        /// detailed progress are suppressed, and close progress switches to the averaged events.
        /// </summary>
        private bool _stopping;

        private string _localEndpoint;

        /// <summary>
        /// The tail of the start-progress chain; null until the first report.
        /// </summary>
        private Task _startProgressTask;

        private Task _closeProgressTask;

        /// <summary>
        /// Class constructor
        /// 
        /// An Abstract class to be applied to, or used by Processes ("Processes")
        /// TemplateInvoker.cs is the control class which uses an instance of SystemStartSequencerPelberia.
        /// </summary>
        protected TemplateInvoker(SystemStartSequencerPelberia pelberia, string localEndpoint)
        {
            // The endpoint is stored before discovery starts, so the first DeliverLocalEndpoints
            // already includes this sequencer's own endpoint.
            _localEndpoint = localEndpoint;

            // Store SSLTEMPLATE_MGR reference
            _pelberia = pelberia;

            // Wait for network discovery
            PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.DeliverLocalEndpoints += OnDeliverLocalEndpoints;
            // The handler is subscribed before StartLocalDiscovery, so a delivery raised as soon
            // as discovery starts still reaches it.
            PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.StartLocalDiscovery();

            // Register commands
            RegisterCommands();
        }

        /// <summary>
        /// Event raised when the total start progress changes
        /// </summary>
        public event IconTable pathDisposed;

        /// <summary>
        /// Event raised when the total close progress changes for an app included in progress
        /// </summary>
        public event IconTable optionsCache;

        /// <summary>
        /// Event raised when close progress changes
        /// </summary>
        public event CommandSettings categoryEnabled;

        /// <summary>
        /// Event raised when we receive a close of a remote system
        /// </summary>
        public event EventHandler<FormAttribute> currentVersion;

        /// <summary>
        /// Raise event when close of remote system
        /// </summary>
        /// <param name="shutdownAfterExit">Value to hold whether to shutdown after close</param>
        private void RaiseCloseSystem(bool shutdownAfterExit)
        {
            // Exit and ExitAndShutdown call this on a pool thread, so handlers do not run on the
            // WCF call thread.
            currentVersion?.Invoke(this, new FormAttribute(shutdownAfterExit));
        }

        /// <summary>
        /// Flag that we are stopping
        /// </summary>
        public void CloneComponent()
        {
            _stopping = true;
        }

        /// <summary>
        /// Ask app to dump its stack to its log
        /// </summary>
        /// <param name="appId"></param>
        public void PublishResource(string appId)
        {
            Resource.TraceEvent(TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", appId);

            // Find application callback
            ISystemStartSequencerCallback ssc;
            // The callback is fetched under the lock but called outside it, so a slow app never
            // holds up other users of _callbacks.
            lock (_callbacks)
                _callbacks.TryGetValue(appId, out ssc);

            // Find app
            var app = FindApplication(appId);

            // If callback found, use it to ask app to log stack
            if (ssc != null)
            {
                // StackDumping is set before the callback is made, not after. If the app answered
                // through InformStackDumping(false) before this flag were set, the late true would
                // win and ReduceXmlFile would wait out its whole timeout.
                try
                {
                    // Indicate we have started dumping the stack
                    if (app != null)
                        app.StackDumping = true;

                    // Ask the app to dump its stack
                    ssc.PrintStacktraceToLogfile();
                }
                catch (Exception ex)
                {
                    // The flag is cleared again when the call throws, so a caller waiting in
                    // ReduceXmlFile returns at once instead of waiting out the full timeout for a
                    // dump that never began.
                    Resource.TraceEvent(TraceEventType.Error, 0, $"AskAppToDumpStack: failed to call PrintStacktraceToLogfile because {ex}");

                    // Indicate failed to start dump the stack
                    if (app != null)
                        app.StackDumping = false;
                }
            } else Resource.TraceEvent(TraceEventType.Error, 0, "AskAppToDumpStack: failed to find app with App ID {0}", appId);
        }

        /// <summary>
        /// Waits for app to signal it has finished requesting_stack_dump / indicates not stack_dumping
        /// up to a timeout
        /// </summary>
        /// <param name="appId">App ID</param>
        /// <param name="timeout">Period to wait for stack dumping to finish</param>
        public void ReduceXmlFile(string appId, int timeout)
        {
            // Find app
            var packageSet = FindApplication(appId);

            // An unknown app ID returns at once without waiting.
            if (packageSet != null)
            {
                var t0 = Environment.TickCount;
                // TickCount counts milliseconds, so timeout is in milliseconds. Subtracting two
                // TickCount values gives the right elapsed time even across the counter's wrap,
                // because int arithmetic is unchecked by default.
                while (packageSet.StackDumping && Environment.TickCount - t0 < timeout)
                {
                    // The flag is polled every 100 ms. It is cleared by PublishResource on failure
                    // or by InformStackDumping on a pool thread, never by this loop.
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Ask app to garbage collect
        /// </summary>
        /// <param name="appId"></param>
        public void IncreaseActivity(string appId)
        {
            Resource.TraceEvent(TraceEventType.Information, 0, "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", appId);

            // Find application callback
            ISystemStartSequencerCallback ssc;
            lock (_callbacks)
                _callbacks.TryGetValue(appId, out ssc);

            // If callback found, use it to ask app to garbage collect
            if (ssc != null)
            {
                try
                {
                    ssc.ForceGarbageCollection();
                }
                catch (Exception ex)
                {
                    Resource.TraceEvent(TraceEventType.Error, 0, $"AskAppToGarbageCollect: failed to call ForceGarbageCollection because {ex}");
                }
            }
            else Resource.TraceEvent(TraceEventType.Error, 0, $@"AskAppToGarbageCollect: failed to find app with App ID {appId}");
        }

        /// <summary>
        /// Return application Template (or create one if not there)
        /// </summary>
        /// <param name="appId">Id of Application to find</param>
        /// <returns></returns>
        private PackageSet GetOrAddApplication(string appId)
        {
            PackageSet application;
            // The lookup and the add share one lock, so two callers with the same new ID always
            // get the same PackageSet, and Add never meets a duplicate key.
            lock (_applications)
            {
                // Find or add application
                if (!_applications.TryGetValue(appId, out application))
                {
                    application = new PackageSet(appId);
                    _applications.Add(appId, application);
                }
                return application;
            }
        }

        /// <summary>
        /// Return application Template
        /// </summary>
        /// <param name="appId">Id of Application to find</param>
        /// <returns>Null if app not found</returns>
        private PackageSet FindApplication(string appId)
        {
            // Unlike GetOrAddApplication this never creates an entry; it returns null for an
            // unknown ID. Requests aimed at other apps use it so they do not register IDs that
            // never pinged.
            PackageSet application;
            lock (_applications)
                _applications.TryGetValue(appId, out application);
            return application;
        }

        /// <summary>
        /// Add callback for app id and store
        /// 
        /// for CLIENT
        /// 
        /// Can accept command from any network interface
        /// 
        /// or instance of class to drive the CLIENT
        /// </summary>
        private void StoreCallback(string appId)
        {
            lock (_callbacks)
            {
                // OperationContext.Current is null outside a WCF call, for example on a pool
                // thread or from a console command. In that case nothing is stored and an existing
                // callback is left as it was.
                if (OperationContext.Current != null)
                {
                    // Find callback channel
                    var callbackChannel = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();

                    // If found, replace or add it
                    if (callbackChannel != null)
                    {
                        // Replace old callback
                        if (_callbacks.ContainsKey(appId))
                            _callbacks[appId] = callbackChannel;
                        else
                            _callbacks.Add(appId, callbackChannel);
                    }
                }
            }
        }

        /// <summary>
        /// Removing an ID that is not present is a no-op.
        /// </summary>
        private void RemoveCallback(string appId)
        {
            lock (_callbacks)
            {
                // Remove Old callback
                _callbacks.Remove(appId);
            }
        }

        /// <summary>
        /// Client's proxy calls this method at startup to add his template with a new application ID
        /// </summary>
        /// <param name="appId">Unique ID of application being added</param>
        /// <param name="is64BitProcess">True if app is 64 bit</param>
        public void Ping(string appId, bool is64BitProcess)
        {
            // Any exception is logged and not passed back to the caller.
            try
            {
                StoreCollection.ResolveCommand();

                // CLIENT
                StoreCallback(appId);

                // Find client or add new
                var application = GetOrAddApplication(appId);

                // Bitness is overwritten on every Ping, so the latest value wins.
                application.ProcessBitness = is64BitProcess ? AddinEditor.L_64_Bit : AddinEditor.L_32_Bit;
                application.CloneComponent();
            }
            catch (Exception ex)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, "Ping: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// This app is a gui app
        /// Initialize app's bits.
        /// </summary>
        /// <param name="appId">Unique ID of the app</param>
        public void PingGui(string appId)
        {
            try
            {
                StoreCollection.ResolveCommand();

                StoreCallback(appId);

                var application = GetOrAddApplication(appId);

                // PingGui leaves bitness as it was; only Ping and progress reports set it.
                application.PublishResource();
            }
            catch (Exception ex)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, "PingGui: Encountered exception: {0}", ex);
            }
        }

        /// <summary>
        /// Calling Pixels status here
        /// Forward to thread with queueing and so on - so that startup progress doesn't hang processes.
        /// </summary>
        /// <param name="appId">App ID of app being updated</param>
        /// <param name="is64BitProcess">True if app is 64 bit</param>
        /// <param name="percent">Percent complete</param>
        private void StartProgressAsync(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                // FreeClient is paired with CloseAction in the finally block, so CloseAction runs
                // even when the work throws. Every background task in this class uses the same
                // pairing.
                StoreCollection.FreeClient("SystemStartSequencer.StartProgressAsync");

                // The app is registered even when the report is then dropped for stopping, so it
                // still appears in later progress and detail.
                GetOrAddApplication(appId);

                // We are stopping. so no tasks
                if (_stopping)
                {
                    Resource.TraceEvent(TraceEventType.Error, 0,
                                    @"StartProgress: Received start progress of {0}% from {1} whilst stopping!", percent, appId);
                    return;
                }

                // Only the two bitness values are passed from here, so ViewPath always updates the
                // stored bitness on this path.
                ViewPath(appId, is64BitProcess ? AddinEditor.L_64_Bit : AddinEditor.L_32_Bit, percent);
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, $@"StartProgressAsync: Encountered exception {xx}");
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        /// <summary>
        /// Client's proxy calls this method when its start progress changes
        /// Synchronized so threads don't clash with calls through the proxy.
        /// </summary>
        /// <param name="appId">Application ID of calling client</param>
        /// <param name="is64BitProcess">True if process reporting this is 64 bit</param>
        /// <param name="percent">The progress as a percentage of the way to going active</param>
        public void StartProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                StoreCollection.ResolveCommand();

                StoreCallback(appId);

                // Each report is chained onto the previous task with ContinueWith, so reports are
                // handled one at a time and in arrival order. A continuation runs whether the
                // earlier task succeeded or failed. StartProgressAsync catches everything, so one
                // bad report never stops later ones. The lock only guards the swap of
                // _startProgressTask; the work itself runs outside it.
                lock (_startProgressLock)
                {
                    // Request that the start progress is dealt with on a background thread asynchronously
                    // rather than within the WCF call itself to avoid slow app processes causing issues.
                    if (_startProgressTask == null)
                        _startProgressTask = Task.Run(() => StartProgressAsync(appId, is64BitProcess, percent));
                    else
                        _startProgressTask = _startProgressTask.ContinueWith((task) => StartProgressAsync(appId, is64BitProcess, percent),
                                        TaskScheduler.Default);
                }
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, $@"StartProgress: Encountered exception: {xx}");
            }
        }

        /// <summary>
        /// Report that an application's state is faulted.
        /// 
        /// Flags app as faulted.
        /// If exception indicates out of memory
        /// Asks the other apps to do Gen2 garbage collects.
        /// </summary>
        /// <param name="appId">App id</param>
        /// <param name="ex">Exception text that'll end up in log</param>
        public void FlagError(string appId, string ex)
        {
            // The app is flagged faulted and its callback stored before the text is inspected. A
            // null ex throws in Contains, which the outer catch logs after those two steps have
            // already happened.
            try
            {
                StoreCollection.ResolveCommand();

                // Flag app as faulted
                GetOrAddApplication(appId).Faulted = true;

                StoreCallback(appId);

                // Log
                Resource.TraceEvent(TraceEventType.Error, 0, "Critical Error in application {0}: {1}", appId, ex);

                // Request garbage collect if exception was "OutOfMemoryException"
                if (ex.Contains("System.OutOfMemoryException"))
                {
                    // Request that the GC2 is done on a background thread asynchronously
                    // rather than within the WCF call itself to avoid slow app processes causing issues.
                    Task.Run(() =>
                    {
                        try
                        {
                            StoreCollection.FreeClient("FlagError.GC2");

                            // Every app except the faulting one gets a garbage-collection request.
                            // The list is a snapshot taken on the background thread.
                            var responding = GetApplications();

                            if (responding != null)
                            {
                                foreach (var application in responding)
                                {
                                    // Ignore application that sent fault
                                    if (application.Id != appId)
                                    {
                                        Resource.TraceEvent(TraceEventType.Information, 0,
                                                        @"FlagError: send garbage collection request for app with ID ""{0}""",
                                                        application.Id);

                                        // The flag is set before EnableSymbol is called for the
                                        // same ID. RequestGcDump and RequestRestart follow the
                                        // same order.
                                        application.GarbageCollectionRequested = true;
                                        FormQueue.CopyMemory.EnableSymbol(application.Id);
                                    }
                                }
                            }
                            else Resource.TraceEvent(TraceEventType.Error, 0, "FlagError: no applications found.");
                        }
                        catch (Exception ex2)
                        {
                            Resource.TraceEvent(TraceEventType.Error, 0, @"Failed to ask apps to perform GC2 because {0}", ex2);
                        }
                        finally
                        {
                            StoreCollection.CloseAction();
                        }
                    });
                }
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, "FlagError: Encountered exception: {0}", xx);
            }
        }

        /// <summary>
        /// Show progress at the start of a boot
        /// </summary>
        /// <param name="appId">The AppID of the Progress that is calling us</param>
        /// <param name="bitness">Whether the process is 64 Bit</param>
        /// <param name="percent">The start progress of the app</param>
        internal void ViewPath(string appId, AddinEditor bitness, int percent)
        {
            // Find or add application
            var application = GetOrAddApplication(appId);

            // Update application start progress
            application.PercentStarted = percent;

            // The total below is the integer average of PercentStarted over the apps with
            // IncludeInProgress set, so it rounds down: 100, 50 and 0 give 150/3 = 50, and 100 and
            // 99 give 199/2 = 99. Excluded apps still update their own PercentStarted and still
            // cause the total and detail to be sent to every callback. pathDisposed is raised only
            // when the reporting app is included.
            Resource.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% started{2}",
                appId, percent, application.IncludeInProgress ? "" : " (but is excluded from progress)");

            // A zero bitness leaves the stored value unchanged, so a report without bitness cannot
            // wipe what Ping or an earlier report set.
            if (bitness != 0)
                application.ProcessBitness = bitness;

            // Store start progress value for all active(participating in progress) apps (including this one)
            var participants = GetApplications().Where(p => p.IncludeInProgress).ToList();

            // Calculate progress for all participants
            var progress = participants.Count == 0 ? 0 : participants.Sum(p => p.PercentStarted) / participants.Count;

            // Inform client that progress value has updated as it likes to know.
            // ReSharper disable once UseNullPropagation
            if (pathDisposed != null && application.IncludeInProgress)
                pathDisposed(progress);

            // Send start progress to all apps
            SendTotalStartupProgress(progress);

            // Notify registered callbacks of new detailed progress
            SendDetailedProgress();
        }

        /// <summary>
        /// Inform all apps of the new total progress percentage
        /// </summary>
        /// <param name="progress">Total progress percentage</param>
        private void SendTotalStartupProgress(int progress)
        {
            // Every registered callback gets the total, whether or not its app is included in
            // progress. A failure is logged per callback and does not stop the loop. The calls are
            // made while holding the _callbacks lock.
            lock (_callbacks)
            {
                // Call all registered callbacks to notify them of new progress
                foreach (var cb in _callbacks)
                {
                    try
                    {
                        cb.Value.TotalStartupProgress(progress);
                    }
                    catch (Exception ex)
                    {
                        Resource.TraceEvent(TraceEventType.Error, 0,
                                        $"SendTotalStartupProgress: failed to call TotalStartupProgress for callback ID {cb.Key} because {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// The client has gone
        /// 
        /// re-calculate progress etc.
        /// </summary>
        public void AddPartition(object sender, EventArgs e)
        {
            // Request that the start progress is dealt with on a background thread asynchronously
            // rather than within the WCF call itself to avoid slow app processes causing issues.
            Task.Run(() => AppClosed());
        }

        /// <summary>
        /// Send updated progress to apps
        /// </summary>
        private void SendDetailedProgress()
        {
            // Don't inform of progress as its stopping now.
            if (_stopping)
                return;

            // While stopping, no detail is sent. This also applies to AppClosed and to close
            // reports handled before the stopping branch.
            try
            {
                // Request info on all the apps status for all client callbacks
                var apps = new Dictionary<string, Progress>(_applications.Count);
                // The status table is built under the _applications lock. The callbacks are then
                // called under the _callbacks lock, so both locks are never held at once here.
                lock (_applications)
                {
                    // Status per app: when FormQueue.CopyMemory.UncheckPage is true for the ID,
                    // the app is started at exactly 100 percent and starting below that. Otherwise
                    // CloneDockingPane picks stopping (true) or stopped (false).
                    foreach (var app in _applications)
                    {
                        // Add status info for current app
                        var ps = FormQueue.CopyMemory.UncheckPage(app.Value.Id) ? app.Value.PercentStarted == 100 ?
                            ProgressStatus.Application_is_started :
                                        ProgressStatus.Application_is_starting :
                                            FormQueue.CopyMemory.CloneDockingPane(app.Value.Id) ?
                                            ProgressStatus.Application_is_stopping :
                                            ProgressStatus.Application_is_stopped;

                        // Starting and started report PercentStarted; stopping and stopped report
                        // PercentClosed, so one number field carries whichever progress fits the
                        // status.
                        var pr = new Progress(ps, ps == ProgressStatus.Application_is_starting || ps == ProgressStatus.Application_is_started ? app.Value.PercentStarted : app.Value.PercentClosed);

                        // Keys are unique because they come from the source dictionary.
                        apps.Add(app.Key, pr);
                    }
                }

                // Notify all registered callbacks of a progress change
                lock (_callbacks)
                {
                    // Every callback receives a new event args object over the same apps
                    // dictionary. A failing callback is logged and the rest are still called.
                    foreach (var callback in _callbacks)
                    {
                        try
                        {
                            callback.Value.DetailedProgress(new DetailedProgressEventArgs(apps));
                        }
                        catch (Exception ex)
                        {
                            Resource.TraceEvent(TraceEventType.Error, 0,
                                            $"SendDetailedProgress: failed to call DetailedProgress for callback ID {callback.Key} because {ex}");
                        }
                    }
                }
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, $"SendDetailedProgress: Encountered exception {xx}");
            }
        }

        /// <summary>
        /// Handles a close progress report on a background thread
        /// </summary>
        /// <param name="appId">Application's ID</param>
        /// <param name="percent">The progress as a percentage of the way to going available</param>
        private void CloseProgressAsync(string appId, int percent)
        {
            // Close progress only moves up: an equal value is accepted, a lower one is logged as a
            // warning and dropped. While stopping, the total is the integer average of
            // PercentClosed over apps with IncludeInProgress (100, 40 and 0 give 140/3 = 46).
            // optionsCache is raised only when the reporting app is included, categoryEnabled
            // always. When not stopping, the per-app detail is sent to every callback instead.
            try
            {
                StoreCollection.FreeClient("SystemStartSequencer.CloseProgressAsync");

                Resource.TraceEvent(TraceEventType.Information, 0, "Application {0} reports {1}% closed", appId, percent);

                StoreCallback(appId);

                // Find App
                var application = GetOrAddApplication(appId);

                // Update close progress
                // Only update percent close if we went up since close progress can't go down.
                // Don't worry this value will reset when progress goes down to stop
                if (percent >= application.PercentClosed)
                    application.PercentClosed = percent;
                else
                {
                    // Log warning if progress went down
                    Resource.TraceEvent(TraceEventType.Warning, 0, "Application {0} sent progress which was less than before.", appId);
                }

                // Update progress
                if (_stopping)
                {
                    // Store close progress value for all active(participating in progress) apps (including this one)
                    var participants = GetApplications().Where(p => p.IncludeInProgress).ToList();

                    // Calculate progress for all participants
                    var progress = participants.Count == 0 ? 0 : participants.Sum(p => p.PercentClosed) / participants.Count;

                    // Inform client that progress value has updated as it likes to know.
                    if (optionsCache != null && application.IncludeInProgress)
                        optionsCache(progress);

                    // ReSharper disable once UseNullPropagation
                    if (categoryEnabled != null)
                        categoryEnabled(progress);
                }
                else
                {
                    // Send close progress to all apps
                    SendDetailedProgress();
                }
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, $"CloseProgressAsync: Got exception: {xx}");
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        /// <summary>
        /// Client's proxy calls this method to report close progress
        /// </summary>
        /// <param name="appId">Application's ID</param>
        /// <param name="is64BitProcess"></param>
        /// <param name="percent">The progress as a percentage of the way to going available</param>
        public void CloseProgress(string appId, bool is64BitProcess, int percent)
        {
            try
            {
                StoreCollection.ResolveCommand();
                StoreCallback(appId);

                // Request that the close progress is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                lock (_closeProgressLock)
                {
                    // This chain works like the start-progress chain but is separate, so close
                    // reports are ordered among themselves but not against start reports. Unlike
                    // StartProgress, this call does not store the caller's callback.
                    if (_closeProgressTask == null)
                        _closeProgressTask = Task.Run(() => CloseProgressAsync(appId, percent));
                    else
                        _closeProgressTask =
                            _closeProgressTask.ContinueWith((task) => CloseProgressAsync(appId, percent),
                                                TaskScheduler.Default);
                }
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, @"CloseProgress: Encountered exception: {0}", xx);
            }
        }

        /// <summary>
        /// Allow app to get the close program (even if he starts late)
        /// </summary>
        /// <param name="appId">App ID of asking app</param>
        /// <returns>The app close progress</returns>
        public int AddProcess(string appId)
        {
            // Find app
            var application = FindApplication(appId);

            // An unknown app gets 0, the same value as an app that has not begun closing.
            if (application != null)
            {
                return application.PercentClosed;
            }

            Resource.TraceEvent(TraceEventType.Error, 0,
                            $@"GetCloseProgress: ASked about close progress for app with ID ""{appId}"" which can't be found.");
            return 0;
        }

        /// <summary>
        /// Apps call this method to inform SSLTEMPLATE_MGR of their networking access point
        /// </summary>
        /// <param name="appId">App ID of application passing his networking access point</param>
        /// <param name="localInformationEndpoint">Application's networking access point</param>
        public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
        {
            try
            {
                // A later call replaces the app's stored endpoint. A blank value is stored but
                // left out by GetLocalEndpoints.
                StoreCollection.ResolveCommand();

                Resource.TraceEvent(TraceEventType.Information, 0,
                                @"Application {0} informs local information endpoint ""{1}""",
                                appId, localInformationEndpoint);

                StoreCallback(appId);

                GetOrAddApplication(appId).LocalInformationEndpoint = localInformationEndpoint;
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, $"InformLocalInformationEndpoint: Failed with: {xx}");
            }
        }

        /// <summary>
        /// Returns the list of all networking access points
        /// </summary>
        /// <returns>List of all networking access points</returns>
        private List<string> GetLocalEndpoints()
        {
            // Build list of all endpoints
            var endpoints = GetApplications().Where(p => !string.IsNullOrWhiteSpace(p.LocalInformationEndpoint)).Select(p => p.LocalInformationEndpoint).ToList();
            // Add SSLTEMPLATE_MGR's endpoint
            if (string.IsNullOrWhiteSpace(_localEndpoint) == false)
                endpoints.Add(_localEndpoint);

            // Blank app endpoints are skipped and this sequencer's own endpoint comes last.
            // Duplicates are kept.
            return endpoints;
        }

        /// <summary>
        /// Client calls this method to request list of network access points
        /// </summary>
        /// <param name="appId">App ID of caller</param>
        public void RequestLocalEndpoints(string appId)
        {
            try
            {
                StoreCollection.ResolveCommand();

                // While stopping, this returns before the caller's callback is stored, so a late
                // caller is not registered.
                if (_stopping)
                    return;

                StoreCallback(appId);

                // Collect all network access points (including this SSLTEMPLATE_MGR's)
                var endpoints = GetLocalEndpoints();

                // An empty list sends nothing. The list is built on the calling thread, so the
                // background task sends the endpoints as they were at the time of the request.
                if (endpoints.Any())
                {
                    // Request that the calling of the client with endpoints is dealt with on a background thread asynchronously
                    // rather than within the WCF call itself to avoid slow app processes causing issues.
                    Task.Run(() =>
                    {
                        try
                        {
                            StoreCollection.FreeClient("RequestLocalEndpoints");

                            ISystemStartSequencerCallback ssc;
                            // The callback is looked up when the task runs, so a channel replaced
                            // in the meantime is the one used.
                            lock (_callbacks)
                            {
                                _callbacks.TryGetValue(appId, out ssc);
                            }

                            if (ssc != null)
                            {
                                ssc.InformLocalEndpoints(endpoints);
                            }
                            else Resource.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: failed to find app with App ID \"{0}\"", appId);
                        }
                        catch (Exception xx)
                        {
                            Resource.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed calling client: {0}", xx);
                        }
                        finally
                        {
                            StoreCollection.CloseAction();
                        }
                    });
                }
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, "RequestLocalEndpoints: Failed with: {0}", xx);
            }
        }

        /// <summary>
        /// Our discovery endpoint has been discovered!
        /// Import endpoints.
        /// Don't block as this occurs when a client is waiting for a lock.
        /// </summary>
        private void OnDeliverLocalEndpoints(object sender, EventArgs e)
        {
            // This builds the list from the current snapshot and hands it over without any lock
            // held across the call.
            PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.InformLocalEndpoints(GetLocalEndpoints());
        }

        /// <summary>
        /// Sets the SSLTEMPLATE_MGR's own networking access point
        /// </summary>
        /// <param name="localEndpoint">The local networking access point</param>
        public void CloseNetwork(string localEndpoint)
        {
            // Update local ip address in list of discovery endpoints incase it changes on a later manual reboot of SSLTEMPLATE_MGR
            _localEndpoint = localEndpoint;
        }

        /// <summary>
        /// Ask an app to make a GC dump
        /// Only honoured when on a console.
        /// </summary>
        public virtual void RequestGcDump(string appId)
        {
            try
            {
                StoreCollection.ResolveCommand();

                // The request goes ahead when either ProcessUtil.CloseNetwork or
                // ProcessUtil.EnableSymbol is true, and is logged and dropped otherwise.
                if (!ProcessUtil.CloseNetwork && !ProcessUtil.EnableSymbol)
                {
                    Resource.TraceEvent(TraceEventType.Information, 0, @"RequestGcDump: GC dump request for app with ID ""{0}"" ignored as not on a console.", appId);
                }
                else
                {
                    var application = FindApplication(appId);
                    if (application != null)
                    {
                        Resource.TraceEvent(TraceEventType.Information, 0, @"RequestGcDump: GC dump request for app with ID ""{0}"" received.", appId);

                        // This sets the flag first, then calls EnableSymbol for the same ID, as in
                        // FlagError and RequestRestart.
                        application.GcDumpRequested = true;
                        FormQueue.CopyMemory.EnableSymbol(appId);
                    }
                    else
                        Resource.TraceEvent(TraceEventType.Error, 0, @"RequestGcDump: no application with ID ""{0}"" was found.", appId);
                }
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, @"RequestGcDump: Encountered exception: {0}", xx);
            }
        }

        /// <summary>
        /// Ask an app to dump its stack to the logs
        /// </summary>
        /// <param name="appId">Application's ID</param>
        private void DumpStack(string appId)
        {
            // Ask app to dump its stack
            PublishResource(appId);
        }

        /// <summary>
        /// (Manually invoked by user from a command Line in order to dump the stack of the whole system)
        /// </summary>
        public virtual void RequestCompleteStackDump()
        {
            try
            {
                // The dump runs on a pool thread, so this call returns before any app has been
                // asked.
                StoreCollection.ResolveCommand();

                // Request that a complete stack dump for the system is done on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() => CompleteStackDump());
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Encountered exception: {0}", xx);
            }
        }

        /// <summary>
        /// Shut the app
        /// </summary>
        public void RequestExit(bool isRemote)
        {
            try
            {
                StoreCollection.ResolveCommand();

                // isRemote is only logged; both values lead to the same Exit.
                Resource.TraceEvent(TraceEventType.Information, 0, "RequestExit: isRemote {0}", isRemote);

                // Request that the exit is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() => Exit());
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, "RequestExit: Encountered exception: {0}", xx);
            }
        }

        /// <summary>
        /// Shut the app and then the whole system
        /// </summary>
        public void RequestExitAndShutdown(bool isRemote)
        {
            try
            {
                StoreCollection.ResolveCommand();

                // isRemote is only logged; both values lead to the same ExitAndShutdown.
                Resource.TraceEvent(TraceEventType.Information, 0, "RequestExitAndShutdown: isRemote {0}", isRemote);

                // Request that the exit is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() => ExitAndShutdown());
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: Encountered exception: {0}", xx);
            }
        }

        /// <summary>
        /// Restart an App
        /// </summary>
        /// <param name="appIdToRestart">Application's ID to restart</param>
        /// <param name="reason">Why app being restarted</param>
        public void RequestRestart(string appIdToRestart, string reason)
        {
            try
            {
                StoreCollection.ResolveCommand();

                var application = FindApplication(appIdToRestart);

                // An unknown ID is logged and not created, so a restart cannot be queued for an
                // app that never registered.
                if (application != null)
                {
                    Resource.TraceEvent(TraceEventType.Information, 0, "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.", appIdToRestart, reason);

                    application.RestartRequested = true;
                    FormQueue.CopyMemory.EnableSymbol(appIdToRestart);
                }
                else
                    Resource.TraceEvent(TraceEventType.Error, 0, "RequestRestart: no application with ID \"{0}\" was found.", appIdToRestart);
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Encountered exception: {0}", xx);
            }
        }

        /// <summary>
        /// Reinit when remote client restarts
        /// </summary>
        public void AddConnectedRemoteClient(string ipAddress, int slot)
        {
            try
            {
                StoreCollection.ResolveCommand();

                // Request that the remote boot of the ip and slot is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() =>
                {
                    try
                    {
                        StoreCollection.FreeClient("SystemStartSequencer.AddConnectedRemoteClient");

                        // With no _pelberia the request is dropped silently. _pelberia is static and
                        // set by every constructor, so the most recently built instance's value is
                        // used.
                        _pelberia?.AddRemoteClientIpAddressAndSlot(ipAddress, slot);
                    }
                    catch (Exception xx)
                    {
                        Resource.TraceEvent(TraceEventType.Error, 0,
                                        $@"AddConnectedRemoteClient: Encountered exception {xx}");
                    }
                    finally
                    {
                        StoreCollection.CloseAction();
                    }
                });
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0,
                                @"AddConnectedClient: Encountered exception: {0}", xx);
            }
        }

        /// <summary>
        /// Some thing wants to disconnect a remote host
        /// Might be a remote client so cope with adding or removing as many times as wanted.
        /// </summary>
        public void RemoveConnectedRemoteClient(string ipAddress)
        {
            try
            {
                StoreCollection.ResolveCommand();

                // Request that the remote close of the ip is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() =>
                {
                    try
                    {
                        StoreCollection.FreeClient("SystemStartSequencer.RemoveConnectedRemoteClient");

                        // Each add or remove runs as its own task, so two calls for the same
                        // address are not ordered against each other.
                        _pelberia?.RemoveRemoteClientIpAddress(ipAddress);
                    }
                    catch (Exception xx)
                    {
                        Resource.TraceEvent(TraceEventType.Error, 0,
                                        $@"RemoveConnectedRemoteClient: Encountered exception {xx}");
                    }
                    finally
                    {
                        StoreCollection.CloseAction();
                    }
                });
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0,
                                @"RemoveConnectedClient: Encountered exception: {0}", xx);
            }
        }

        /// <summary>
        /// Asks an App to take action on its command line arg
        /// Note we add the modified command line arg to the ReverseStart action command line arg
        /// </summary>
        /// <param name="callingAppId">App ID of the calling App</param>
        /// <param name="targetedAppId">App ID of the App whoose command line arg we are acting on</param>
        /// <param name="commandLineArg">The command line arg we want to act on</param>
        /// <param name="commandLineArgAction">The action to take</param>
        public void ModifyAppCommandLineArg(string callingAppId, string targetedAppId, string commandLineArg,
                                        CommandLineArgAction commandLineArgAction)
        {
            try
            {
                Resource.TraceEvent(TraceEventType.Information, 0,
                                string.Format(@"ModifyAppCommandLineArg: Request app '{0}' take the action '{1}' on its command line arg '{2}'",
                                    targetedAppId, commandLineArgAction, commandLineArg));

                StoreCollection.ResolveCommand();

                // The caller's callback is stored, not the target's. The target is only named to
                // FormQueue.CopyMemory.
                StoreCallback(callingAppId);

                // Request that the request to apps with ids to ignore is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() =>
                {
                    try
                    {
                        StoreCollection.FreeClient(string.Format(@"{0}", @"ModifyAppCommandLineArg"));

                        FormQueue.CopyMemory.AddResource(targetedAppId, commandLineArg, commandLineArgAction);
                    }
                    catch (Exception xx)
                    {
                        Resource.TraceEvent(TraceEventType.Error, 0,
                                        string.Format(@"ModifyAppCommandLineArg: Background thread failed because {0}", xx));
                    }
                    finally
                    {
                        StoreCollection.CloseAction();
                    }
                });
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0,
                                string.Format(@"ModifyAppCommandLineArg: Failed because {0}", xx));
            }
        }

        /// <summary>
        /// Gives targetted app ability to set any/all window attributes
        /// </summary>
        /// <param name="callingAppId"></param>
        /// <param name="targetedAppId"></param>
        public void ResetWindowAttributes(string callingAppId, string targetedAppId)
        {
            try
            {
                Resource.TraceEvent(TraceEventType.Information, 0,
                                string.Format(@"{0}: {1} requests that app {2} reset it's window attributes.", @"ResetWindowAttributes",
                                    callingAppId, targetedAppId));

                StoreCollection.ResolveCommand();

                StoreCallback(callingAppId);

                // Request that the request to apps with ids to ignore is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() =>
                {
                    try
                    {
                        StoreCollection.FreeClient(string.Format(@"{0}.{1}", @"SystemStartSequencer", @"ResetWindowAttributes"));

                        ISystemStartSequencerCallback ssc;
                        lock (_callbacks)
                        {
                            // The target's callback is looked up when the task runs. An unknown
                            // target is logged at Information level and nothing else happens.
                            _callbacks.TryGetValue(targetedAppId, out ssc);
                        }

                        if (ssc != null)
                        {
                            try
                            {
                                ssc.ResetWindowAttributes();
                            }
                            catch (Exception xx)
                            {
                                Resource.TraceEvent(TraceEventType.Information, 0,
                                                string.Format(@"{0}: Failed to call {1} because {2}", @"ResetWindowAttributes", @"ResetWindowAttributes",
                                                    xx));
                            }
                        }
                        else
                            Resource.TraceEvent(TraceEventType.Information, 0,
                                            string.Format(
                                                @"{0}: Failed to find app with App ID {1} ", @"ResetWindowAttributes",
                                                targetedAppId));
                    }
                    catch (Exception xx)
                    {
                        Resource.TraceEvent(TraceEventType.Error, 0,
                                        string.Format(@"{0}: Background thread failed because {1}", @"ResetWindowAttributes", xx));
                    }
                    finally
                    {
                        StoreCollection.CloseAction();
                    }
                });
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0,
                                string.Format(@"{0}: Failed because {1}", @"ResetWindowAttributes", xx));
            }
        }

        /// <summary>
        /// Informs us that the calling app is stack dumping (used to control timing of events so that we can't overload a stack dump)
        /// </summary>
        /// <param name="callingAppId">The App ID of the app that is dumping</param>
        /// <param name="dumping">True if we are dumping</param>
        public void InformStackDumping(string callingAppId, bool dumping)
        {
            try
            {
                Resource.TraceEvent(TraceEventType.Information, 0,
                                string.Format(@"InformStackDumping: App{0} indicates dumping {1}.",
                                    callingAppId, dumping));

                StoreCollection.ResolveCommand();

                // Request that the request to apps with ids to ignore is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() =>
                {
                    try
                    {
                        StoreCollection.FreeClient("SystemStartSequencer.InformStackDumping");

                        // An unknown app is ignored, not created. The flag is set on a pool
                        // thread, which is what ReduceXmlFile polls for.
                        var application = FindApplication(callingAppId);

                        if (application != null)
                            application.StackDumping = dumping;
                    }
                    catch (Exception xx)
                    {
                        Resource.TraceEvent(TraceEventType.Error, 0, string.Format(@"InformStackDumping: Background thread failed because {0}", xx));
                    }
                    finally
                    {
                        StoreCollection.CloseAction();
                    }
                });
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, string.Format(@"InformStackDumping: Failed because {0}", xx));
            }
        }

        /// <summary>
        /// Allows any App to start any other App
        /// </summary>
        /// <param name="callingAppId">The App ID of the app making the StartApp call</param>
        /// <param name="appIdToStart">The App ID of the app we want to start</param>
        public void StartApp(string callingAppId, string appIdToStart)
        {
            try
            {
                Resource.TraceEvent(TraceEventType.Information, 0,
                                string.Format(@"StartApp: {0} requests that app {1} starts.",
                                    callingAppId, appIdToStart));

                StoreCollection.ResolveCommand();

                StoreCallback(callingAppId);

                // Request that the request to apps with ids to ignore is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() =>
                {
                    try
                    {
                        StoreCollection.FreeClient("SystemStartSequencer.StartApp");

                        // The start is handed to FormQueue.CopyMemory by ID; no PackageSet is
                        // created here.
                        FormQueue.CopyMemory.ReplacePage(appIdToStart);
                    }
                    catch (Exception xx)
                    {
                        Resource.TraceEvent(TraceEventType.Error, 0,
                                        string.Format(@"StartApp: Background thread failed because {0}", xx));
                    }
                    finally
                    {
                        StoreCollection.CloseAction();
                    }
                });
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0,
                                string.Format(@"StartApp: Failed because {0}", xx));
            }
        }

        /// <summary>
        /// Allows any App to stop any other App
        /// </summary>
        /// <param name="callingAppId"></param>
        /// <param name="appIdToStop"></param>
        public void StopApp(string callingAppId, string appIdToStop)
        {
            try
            {
                Resource.TraceEvent(TraceEventType.Information, 0,
                                string.Format(@"StopApp: {0} requests that {1} stops.",
                                    callingAppId, appIdToStop));

                StoreCollection.ResolveCommand();

                StoreCallback(callingAppId);

                // Request that the request to apps with ids to ignore is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() =>
                {
                    try
                    {
                        StoreCollection.FreeClient("SystemStartSequencer.StopApp");

                        FormQueue.CopyMemory.ClearPage(appIdToStop);
                    }
                    catch (Exception xx)
                    {
                        Resource.TraceEvent(TraceEventType.Error, 0,
                                        string.Format(@"StopApp: Background thread failed because {0}", xx));
                    }
                    finally
                    {
                        StoreCollection.CloseAction();
                    }
                });
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0,
                                string.Format(@"StopApp: Failed because {0}", xx));
            }
        }

        /// <summary>
        /// Allows any App to bring any other App to the front (and un-minimise it if needs be)
        /// 
        /// Note: Your app must support the method BringToFront() (sends a window message to itself)
        /// </summary>
        /// <param name="callingAppId">The App ID of the App making the call</param>
        /// <param name="appIdToBringToFront">The App ID of the application we want to be brought to the front</param>
        public void BringAppToFront(string callingAppId, string appIdToBringToFront)
        {
            try
            {
                Resource.TraceEvent(TraceEventType.Information, 0,
                                string.Format(@"BringAppToFront: {0} requests that {1} is brought to front.",
                                    callingAppId, appIdToBringToFront));

                StoreCollection.ResolveCommand();

                StoreCallback(callingAppId);

                // Request that the request to apps with ids to ignore is dealt with on a background thread asynchronously
                // rather than within the WCF call itself to avoid slow app processes causing issues.
                Task.Run(() =>
                {
                    try
                    {
                        StoreCollection.FreeClient("SystemStartSequencer.BringAppToFront");

                        ISystemStartSequencerCallback ssc;
                        lock (_callbacks)
                        {
                            _callbacks.TryGetValue(appIdToBringToFront, out ssc);
                        }

                        if (ssc != null)
                        {
                            try
                            {
                                ssc.BringToFront();
                            }
                            catch (Exception xx)
                            {
                                Resource.TraceEvent(TraceEventType.Error, 0,
                                                string.Format(@"BringAppToFront: failed to call BeginClose because {0}", xx));
                            }
                        }
                        else Resource.TraceEvent(TraceEventType.Error, 0,
                                        @"BringAppToFront: failed to find app with App ID ""{0}""", appIdToBringToFront);
                    }
                    catch (Exception xx)
                    {
                        Resource.TraceEvent(TraceEventType.Error, 0,
                                        string.Format(@"BringAppToFrontTask: Failed because {0}", xx));
                    }
                    finally
                    {
                        StoreCollection.CloseAction();
                    }
                });
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, string.Format(@"BringAppToFront: Failed because {0}", xx));
            }
        }

        /// <summary>
        /// HACK Make Processes look like Templates as business logic is quite similar
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public AssemblyScope ReplacePage(string appId)
        {
            // This always returns a PackageSet and creates one for an unknown ID.
            return GetOrAddApplication(appId);
        }

        /// <summary>
        /// Return list of registered Applications
        /// </summary>
        /// <returns>List containing all Applications</returns>
        private List<PackageSet> GetApplications()
        {
            // This returns a copy taken under the lock, so callers can loop and call into apps
            // without holding _applications and without seeing the dictionary change under them.
            var applications = new List<PackageSet>();

            lock (_applications)
                applications.AddRange(_applications.Values);

            return applications;
        }

        /// <summary>
        /// Ask all apps to report come back up
        /// </summary>
        public void ClearPage()
        {
            // Iterates a snapshot, so apps added meanwhile are not included.
            foreach (var app in GetApplications())
            {
                app.ReduceXmlFile();
            }
        }

        /// <summary>
        /// Ask all apps to report come down
        /// </summary>
        public void UncheckPage()
        {
            // Iterates a snapshot, so apps added meanwhile are not included.
            foreach (var app in GetApplications())
            {
                app.IncreaseActivity();
            }
        }

        /// <summary>
        /// Inform apps that are still running we are closing
        /// </summary>
        /// <param name="appId">App ID of app to close</param>
        public void CloneDockingPane(string appId)
        {
            // The callback is removed even when Close throws, so later lookups never reach a
            // channel that was told to close.
            ISystemStartSequencerCallback ssc;
            lock (_callbacks)
                _callbacks.TryGetValue(appId, out ssc);

            if (ssc != null)
            {
                try
                {
                    ssc.Close();
                }
                catch (Exception ex)
                {
                    Resource.TraceEvent(TraceEventType.Error, 0, $"NotifyClose: failed to call Close because {ex}");
                }

                // Remove app from callback list as its now closed.
                RemoveCallback(appId);
            }
            else Resource.TraceEvent(TraceEventType.Error, 0, "NotifyClose: failed to find app with App ID {0}", appId);
        }

        /// <summary>
        /// Ask app to close itself (Nicely)
        /// </summary>
        /// <param name="appId">Id of app to close</param>
        public void LoadAssistant(string appId)
        {
            // Find application callback
            ISystemStartSequencerCallback ssc;
            // Unlike CloneDockingPane, this keeps the callback, so the app can still report close
            // progress after BeginClose.
            lock (_callbacks)
                _callbacks.TryGetValue(appId, out ssc);

            // If callback found, use it to ask app to exit
            if (ssc != null)
            {
                try
                {
                    ssc.BeginClose();
                }
                catch (Exception ex)
                {
                    Resource.TraceEvent(TraceEventType.Error, 0, $"NotifyBeginClose: failed to call BeginClose because {ex}");
                }
            }
            else Resource.TraceEvent(TraceEventType.Error, 0, @"NotifyBeginClose: failed to find app with App ID ""{0}""", appId);
        }

        /// <summary>
        ///  Gets the application template to ping this app back to prove coms channel working
        /// </summary>
        /// <param name="appId">App ID of app to ping</param>
        private void SendReply(string appId)
        {
            // The reply goes back to the same ID it names; an unknown ID is only logged.
            ISystemStartSequencerCallback ssc;
            lock (_callbacks)
                _callbacks.TryGetValue(appId, out ssc);

            if (ssc != null)
            {
                try
                {
                    ssc.Reply(appId);
                }
                catch (Exception ex)
                {
                    Resource.TraceEvent(TraceEventType.Error, 0, $"SendReply: failed to call BeginClose because {ex}");
                }
            }
            else Resource.TraceEvent(TraceEventType.Error, 0, @"SendReply: failed to find app with App ID ""{0}""", appId);
        }

        /// <summary>
        /// Command line registration node
        /// </summary>
        private void RegisterCommands()
        {
            // Find root node
            var commandRoot = Singleton<AspectService>.Instance.DisconnectPackage(@"StartSequencer", null);
            // New node
            var ssmgrRoot = new MenuSite(@"SystemStartSequencer", "System Start Sequencer Commands");

            // Add under root
            commandRoot.UnregisterActivator(ssmgrRoot);

            // Add our other commands to new child node
            ssmgrRoot.UnregisterActivator(new StoreEditor(@"Callbacks", "List all the App IDs we have callbacks for",
                                                        CallbacksCommand));

            #region DEBUG

            // The region only groups lines; these commands are always registered.
            ssmgrRoot.UnregisterActivator(new StoreEditor(@"Metrics", "List the metrics for each App ID",
                                                        MetricsCommand));

            ssmgrRoot.UnregisterActivator(new StoreEditor(@"Dump", "<appId> Ask app to dump its stack to its log file",
                                                        DumpCommand,
                                                        new PartitionSerializer(@"appid", @"Application ID")));

            ssmgrRoot.UnregisterActivator(new StoreEditor(@"Reply", "<appId> Send a test reply to the client",
                                                        ReplyCommand,
                                                        new PartitionSerializer(@"appid", @"Application ID")));

            #endregion
        }

        /// <summary>
        /// Send test reply..
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        private void ReplyCommand(ImageType args)
        {
            // Get app ID
            string appId;
            // The app ID comes from the appid argument declared in RegisterCommands.
            args.FreeClient(@"appid", out appId);

            SendReply(appId);
        }

        /// <summary>
        /// Display registered callbacks.
        /// </summary>
        private void CallbacksCommand()
        {
            System.Console.WriteLine("Callbacks available for the following App ID's:");

            // The lock is held while writing, so the list is consistent but callers of _callbacks
            // wait for the console.
            lock (_callbacks)
            {
                foreach (var appCallback in _callbacks)
                {
                    System.Console.WriteLine(@"  App ID {0}", appCallback.Key);
                }
            }
        }

        /// <summary>
        /// Display the metrics of each app..
        /// </summary>
        private void MetricsCommand()
        {
            // A snapshot, so the console output does not hold _applications.
            foreach (var app in GetApplications())
            {
                app.FreeIcon(@"  ");
                System.Console.WriteLine();
            }
        }

        /// <summary>
        /// Ask an app to dump its stack
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        private void DumpCommand(ImageType args)
        {
            // Get app ID
            string appId;
            // The same path as a WCF-driven dump: it sets StackDumping before calling the app.
            args.FreeClient(@"appid", out appId);

            PublishResource(appId);
        }

        /// <summary>
        /// Called when an application closes down
        /// May cause a client progress changed
        /// Analogous to app closed callback
        /// </summary>
        private void AppClosed()
        {
            try
            {
                // Called on a pool thread from AddPartition; it only resends the detail and does
                // not remove the app or its callback.
                StoreCollection.FreeClient(@"AppClosed - SendDetailedProgress");

                // Send detailed progress
                SendDetailedProgress();
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, $@"AppClosed: Got exception {xx}");
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        /// <summary>
        /// Get all the processes to dump their stacks
        /// </summary>
        private void CompleteStackDump()
        {
            try
            {
                StoreCollection.FreeClient(@"SystemStartSequencer.RequestCompleteStackDump");

                // Call all registered callbacks to request that they dump their stacks. The apps
                // are read from a copy, so _applications is not held while the callbacks run.
                // Only apps with IncludeInProgress are asked to dump.
                foreach (var app in GetApplications())
                {
                    if (app.IncludeInProgress)
                        DumpStack(app.Id);
                }

                // Other sequencers are asked only after every local app has been asked, and not at
                // all when _pelberia is null.
                _pelberia?.RequestStackDumpOfOtherSystemStartSequencers();

            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, $@"RequestCompleteStackDump: Background thread encountered an exception {xx}");
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        /// <summary>
        /// Helper method that raises the exit of the system
        /// </summary>
        private void Exit()
        {
            try
            {
                StoreCollection.FreeClient(@"RequestExit");

                // false means exit without shutdown.
                RaiseCloseSystem(false);
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, @"RequestExit: exception: {0}", xx);
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        /// <summary>
        /// Helper method that raises the exit of the system followed by a shutdown
        /// </summary>
        private void ExitAndShutdown()
        {
            try
            {
                StoreCollection.FreeClient(@"RequestExitAndShutdown");

                // true means shut down after exit.
                RaiseCloseSystem(true);
            }
            catch (Exception xx)
            {
                Resource.TraceEvent(TraceEventType.Error, 0, @"RequestExitAndShutdown: exception: {0}", xx);
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        /// <summary>
        /// Event Args class for CloseSystem event callbacks
        /// </summary>
        public class FormAttribute : EventArgs
        {
            /// <summary>
            /// Fixed at construction; handlers cannot change it.
            /// </summary>
            private readonly bool shutdownAfterExit;

            /// <summary>
            /// Class constructor
            /// </summary>
            /// <param name="shutdownAfterExit">Value to hold whether to shutdown after close</param>
            public FormAttribute(bool shutdownAfterExit)
            {
                this.shutdownAfterExit = shutdownAfterExit;
            }

            /// <summary>
            /// Flag to indicate whether client wants Process to shutdown after close
            /// </summary>
            public bool ShutdownAfterExit
            {
                get { return shutdownAfterExit; }
            }
        }

        /// <summary>
        /// Receives the averaged close percent, 0 to 100 when every report is in that range.
        /// </summary>
        public delegate void CommandSettings(int closePercent);
    }
}
