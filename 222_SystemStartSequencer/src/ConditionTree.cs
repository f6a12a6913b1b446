namespace SystemStartSequencer
{
    using PRIRORA.Severity;
    using PRIRORA.SystemStartSequencerService;
    using PRIRORA.SystemStartSequencerPelberiaLib;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// This class allows applications to interact with the SystemStartSequencer
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class ConditionTree : ISystemStartSequencer
    {
        #region Constants

        public const int sessionPosition = 20000;

        #endregion Constants

        #region Fields

        private bool closing;

        // Record of all started applications
        private readonly Dictionary<string, FileInfo> metrics = new Dictionary<string, FileInfo>();

        // The startup condition requested by an application
        private string requestedCondition;

        // List of App ID's and their callbacks.
        private readonly Dictionary<string, ISystemStartSequencerCallback> callbacks = new Dictionary<string, ISystemStartSequencerCallback>();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SystemStartSequencer", System.Diagnostics.SourceLevels.Information, true, false);
        private static System.Func<FileInfo, bool> includedFilter;
        private static System.Func<FileInfo, int> percentStartedSelector;
        private static System.Func<FileInfo, int> percentClosedSelector;
        private static System.Func<FileInfo, bool> hasEndpointFilter;
        private static System.Func<FileInfo, string> endpointSelector;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructor to start discovery, as well as all the event and command handling.
        /// </summary>
        protected ConditionTree()
        {
            // Make sure the Service is started

            Singleton<SystemStartSequencerPelberia>.Instance.InitService();


            // Respond when the Pelberia singleton tells us it's dying.
            Singleton<SystemStartSequencerPelberia>.Instance.Delegate.ExitRequested += OnExitRequested;

            Singleton<SystemStartSequencerPelberia>.Instance.Delegate.StackDumpRequested += OnStackDumpRequested;

            // Subscribed before discovery starts, so endpoint deliveries raised by
            // StartLocalDiscovery reach the handler.
            PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.DeliverLocalEndpoints += OnLocalEndpointsDelivered;


            PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.StartLocalDiscovery();

            // Create and attach the commands for the command shell
            AttachCommands();
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// This event is raised to indicate that startup has reached a certain percentage.
        /// </summary>
        public event PageStream sessionCount;

        /// <summary>
        /// This event is raised to indicate that closing has reached a certain percentage.
        /// </summary>
        public event SolutionType childFilter;

        #endregion Events

        #region Event Handlers

        /// <summary>
        /// Marks the sequencer as closing, so that close progress is reported.
        /// </summary>
        public void ChangeAssembly()
        {
            // Nothing here clears this flag; once set, it stays set for the life of the instance.
            closing = true;
        }

        /// <summary>
        /// When the SystemStartSequencer singleton raises its `ExitRequested` event, request the same of the
        /// `SystemStartSequencerShell`.
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e">Any arguments sent along with the event</param>
        private void OnExitRequested(object sender, ExitRequestedEventArgs e)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Shutdown Request Received");

            // Runs before either exit request is made.
            Utils.ServerList.BuildCondition();


            // Ask SystemStartSequencerShell to finish its work.
            if (e.Shutdown)
            {
                // True marks the request as remote, since it came through the Pelberia singleton
                // and not from a local app.
                RequestExitAndShutdown(true);
            }
            else
            {
                RequestExit(true);
            }
        }

        /// <summary>
        /// Ask all the apps to print their stack dumps to their respective logfiles.
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e">Any arguments sent along with the event</param>
        private void OnStackDumpRequested(object sender, EventArgs e)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StackDump Request Received");

            RequestCompleteStackDump();
        }

        /// <summary>
        /// Asks the application to dump its stack to its logfile
        /// </summary>
        /// <param name="appId">The GUID of the process</param>
        public void BuildCondition(string appId)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AskAppToDumpStack: App '{0}' Dumping Stack info.", appId);

            ISystemStartSequencerCallback e;
            bool flag = false;
            try
            {
                // WCF runs this service as one instance with single concurrency, so client calls
                // arrive one at a time. The background tasks started here run on pool threads,
                // though, so both dictionaries are still locked. The flag is true only once the
                // lock is held, so the finally releases only a lock that was taken.
                System.Threading.Monitor.Enter(callbacks, ref flag);
                callbacks.TryGetValue(appId, out e);
            }
            finally
            {
                if (flag)
                    System.Threading.Monitor.Exit(callbacks);
            }

            // The lookup happens under the lock and the client call outside it, so a slow client
            // does not block other lookups. When RequestCompleteStackDump calls this, the metrics
            // lock is still held.
            if (e != null)
            {
                e.PrintStacktraceToLogfile();
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "AskAppToDumpStack: failed to find app with App ID {0}", appId);
            }
        }

        /// <summary>
        /// Tells the application to request garbage collection
        /// </summary>
        /// <param name="appId">The GUID of the process</param>
        public void DisposeMemory(string appId)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AskAppToGarbageCollect: App '{0}' Performing Garbage Collect.", appId);

            ISystemStartSequencerCallback e;
            lock (callbacks)
            {
                callbacks.TryGetValue(appId, out e);
            }

            if (e != null)
            {
                e.ForceGarbageCollection();
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "AskAppToGarbageCollect: failed to find app with App ID {0}", appId);
            }
        }

        /// <summary>
        /// Save the stream away if we haven't seen it before.
        /// </summary>
        /// <param name="appId">The application we're starting</param>
        /// <returns>The StartStream data</returns>
        private FileInfo GetOrAddMetric(string appId)
        {
            FileInfo metric;
            bool flag = false;
            try
            {
                System.Threading.Monitor.Enter(metrics, ref flag);
                if (!metrics.TryGetValue(appId, out metric))
                {
                    metric = new FileInfo(appId);
                    metrics.Add(appId, metric);
                }
            }
            finally
            {
                if (flag)
                    System.Threading.Monitor.Exit(metrics);
            }
            return metric;
        }

        /// <summary>
        /// Find the stream of an application, if we have seen it.
        /// </summary>
        /// <param name="appId">The application we're looking for</param>
        /// <returns>The StartStream data, or null</returns>
        private FileInfo FindMetric(string appId)
        {
            FileInfo metric;
            bool flag = false;
            try
            {
                System.Threading.Monitor.Enter(metrics, ref flag);
                metrics.TryGetValue(appId, out metric);
            }
            finally
            {
                if (flag)
                    System.Threading.Monitor.Exit(metrics);
            }
            return metric;
        }

        /// <summary>
        /// Capture the interface of the caller, if we can.
        /// </summary>
        /// <param name="appId">The application we're ending</param>
        private void CaptureCallback(string appId)
        {
            bool flag = false;
            try
            {
                System.Threading.Monitor.Enter(callbacks, ref flag);
                // A channel is captured only inside a WCF operation. Calls from elsewhere leave
                // the callbacks unchanged.
                if (OperationContext.Current != null)
                {
                    ISystemStartSequencerCallback callback = OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();
                    if (callback != null)
                    {
                        if (callbacks.ContainsKey(appId))
                        {
                            // A reconnecting app replaces its old channel, so later calls reach
                            // its current session.
                            callbacks[appId] = callback;
                        }
                        else
                        {
                            callbacks.Add(appId, callback);
                        }
                    }
                }
            }
            finally
            {
                if (flag)
                    System.Threading.Monitor.Exit(callbacks);
            }
        }


        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// This function receives the "Ping" from a new application as it starts up.
        /// </summary>
        /// <param name="appId">The GUID of the application starting</param>
        /// <param name="is64BitProcess">If true, this is a 64 bit process</param>
        public void Ping(string appId, bool is64BitProcess)
        {
            CaptureCallback(appId);

            FileInfo metric = GetOrAddMetric(appId);
            metric.ProcessBitness = is64BitProcess ? ConnectionScope.Fresh64 : ConnectionScope.Original32;

            metric.ChangeAssembly();
        }

        /// <summary>
        /// This function receives the "Ping" from a new application as it starts up.
        /// </summary>
        /// <param name="appId">The GUID of the application starting</param>
        public void PingGui(string appId)
        {
            CaptureCallback(appId);

            GetOrAddMetric(appId).CheckWindow();
        }

        /// <summary>
        /// This function receives a message to indicate progress being made by an application as it
        /// starts up.
        /// </summary>
        /// <param name="appId">The GUID of the application starting</param>
        /// <param name="is64BitProcess">If true, this is a 64 bit process</param>
        /// <param name="percent">The percentage of the starting process that has been completed.</param>
        public void StartProgress(string appId, bool is64BitProcess, int percent)
        {
            GetOrAddMetric(appId);

            CaptureCallback(appId);

            FreeServer(appId, is64BitProcess ? ConnectionScope.Fresh64 : ConnectionScope.Original32, percent);
        }

        /// <summary>
        /// This function is called when the starting application cannot be started.
        /// </summary>
        /// <param name="appId">The GUID of the application</param>
        /// <param name="ex">The exception that occured</param>
        public void FlagError(string appId, string ex)
        {
            // Set before the callback is captured, so the fault is recorded even if capturing
            // throws.
            GetOrAddMetric(appId).Faulted = true;
            CaptureCallback(appId);

            trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Critical Error in application {0}: {1}", appId, ex);

            // If this is a low memory exception, we ask all the other applications to do a full GC2 to free up everything they
            // can.
            if (ex.Contains("System.OutOfMemoryException"))
            {
                // Runs on a background task so the failing app's call returns without waiting for
                // every other app. Exceptions are caught inside the task and logged.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Utils.DatabaseFactory.ProcessTeltanex("FlagError.GC2");

                        List<FileInfo> list = GetMetrics();
                        if (list != null)
                        {
                            foreach (FileInfo current in list)
                            {
                                // The app that ran out of memory is skipped; only the others are
                                // asked to collect.
                                if (current.Id != appId)
                                {
                                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "FlagError: send garbage collection request for app with ID \"{0}\"", current.Id);
                                    current.GarbageCollectionRequested = true;
                                    DiskHelper.ToggleDevice.ProcessFile(current.Id);
                                }
                            }
                        }
                        else
                        {
                            trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FlagError: no applications found.");
                        }
                    }
                    catch (System.Exception exception)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to ask apps to perform GC2 because {0}", exception);
                    }
                    finally
                    {
                        // In the finally so it always pairs with ProcessTeltanex above, even when
                        // the loop throws.
                        Utils.DatabaseFactory.RegisterMenu();
                    }
                });
            }
        }

        /// <summary>
        /// Work we do when we start up a new application
        /// </summary>
        /// <param name="appId">The application we're starting</param>
        /// <param name="processBitness">Whether it's a 64 bit process or not</param>
        /// <param name="percent">How far along the start process we are.</param>
        internal void FreeServer(string appId, ConnectionScope processBitness, int percent)
        {
            FileInfo metric = GetOrAddMetric(appId);

            // Stored as given, with no range check.
            metric.PercentStarted = percent;

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Application {0} reports {1}% started{2}",
                appId,
                percent,
                metric.IncludeInProgress ? "" : " (but is excluded from progress)");

            // Tell us if the app is 64 bit
            if (processBitness != ConnectionScope.Unknown)
            {
                metric.ProcessBitness = processBitness;
            }

            // Find the average
            System.Collections.Generic.List<FileInfo> list = GetMetrics();
            // The delegates are built on first use and kept in static fields, so later calls reuse
            // them.
            if (includedFilter == null)
            {
                includedFilter = new System.Func<FileInfo, bool>(IsIncludedInProgress);
            }
            var included = list.Where(includedFilter).ToList();
            System.Collections.Generic.List<FileInfo> list2 = included;
            if (percentStartedSelector == null)
            {
                percentStartedSelector = new System.Func<FileInfo, int>(GetPercentStarted);
            }
            // Integer average over apps that count toward progress only. Reports of 50, 75 and 100
            // give 225 / 3 = 75; reports of 10 and 15 give 25 / 2 = 12, since the remainder is
            // dropped.
            int num = list2.Sum(percentStartedSelector) / Math.Max(1, included.Count);

            // Tell anyone who's listening that there's been progress in startup
            if (sessionCount != null && metric.IncludeInProgress)
            {
                sessionCount.Invoke(num);
            }

            // And relay this to all of our selected apps
            RelayStartupProgress(num);
        }

        /// <summary>
        /// Used to pass on the message from applications that are starting up
        /// </summary>
        /// <param name="percent">Percent to pass on</param>
        private void RelayStartupProgress(int percent)
        {
            bool flag = false;
            try
            {
                System.Threading.Monitor.Enter(callbacks, ref flag);
                // Clients are called one after another while the callbacks lock is held. A client
                // that blocks holds up every other lookup. A client that throws is logged, and the
                // loop goes on to the next one.
                foreach (System.Collections.Generic.KeyValuePair<string, ISystemStartSequencerCallback> i in callbacks)
                {
                    try
                    {
                        i.Value.TotalStartupProgress(percent);
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RelayStartupProgress: Failed calling client \"{0}\": {1}", i.Key, ex);
                    }
                }
            }
            finally
            {
                if (flag)
                    System.Threading.Monitor.Exit(callbacks);
            }
        }

        /// <summary>
        /// This function receives a message to indicate progress being made by an application as it
        /// shuts down or restarts.
        /// </summary>
        /// <param name="appId">The GUID of the application exiting</param>
        /// <param name="is64BitProcess">If true, this is a 64 bit process (ignored in this case)</param>
        /// <param name="percent">The percentage of the restart process that has been completed.</param>
        public void CloseProgress(string appId, bool is64BitProcess, int percent)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Application {0} reports {1}% closed", appId, percent);

            CaptureCallback(appId);

            FileInfo metric = GetOrAddMetric(appId);
            // Close progress only moves forward. A repeat of the same value is stored; a lower one
            // is logged and dropped, so a restarted app cannot pull the average back.
            if (percent >= metric.PercentClosed)
            {
                metric.PercentClosed = percent;
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Application {0} sent progress which was less than before.", appId);
            }

            // If there's anyone interested, send back an average
            if (closing)
            {
                System.Collections.Generic.List<FileInfo> list = GetMetrics();
                List<FileInfo> list2 = list;
                if (percentClosedSelector == null)
                {
                    percentClosedSelector = new System.Func<FileInfo, int>(GetPercentClosed);
                }
                // Unlike the start average, this one divides over every known app, excluded and
                // faulted ones too. The count is at least 1, because GetOrAddMetric above has
                // already recorded the caller. Reports of 100 and 40 give 70.
                int num = list2.Sum(percentClosedSelector) / list.Count;
                Singleton<SystemStartSequencerPelberia>.Instance.Delegate.UpdateExitProgress(num);

                var localC = childFilter;
                if (localC != null)
                {
                    localC(num);
                }
            }
        }

        /// <summary>
        /// This function retrieves the current closing progress. This is called when an application may be
        /// restarting by SystemStartSequencerPelberia.
        /// </summary>
        /// <param name="appId">The GUID of the closing application</param>
        /// <returns>The percent complete</returns>
        public int UncheckDatabase(string appId)
        {
            FileInfo metric = FindMetric(appId);
            if (metric != null)
            {
                return metric.PercentClosed;
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetCloseProgress: ASked about close progress for app with ID \"{0}\" which can't be found.", appId);
                // An unknown app reads as 0, the same as an app that has not begun closing; only
                // the error log tells the two apart.
                return 0;
            }
        }

        /// <summary>
        /// This function informs SystemStartSequencer of this app's local information endpoint.
        /// </summary>
        /// <param name="appId">The GUID of this application</param>
        /// <param name="localInformationEndpoint">The local information endpoint</param>
        public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint)
        {
            try
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Application {0} informs local information endpoint \"{1}\"", appId, localInformationEndpoint);

                CaptureCallback(appId);

                FileInfo metric = GetOrAddMetric(appId);
                // Errors are logged, not returned, so the reporting app never sees a failure.
                metric.LocalInformationEndpoint = localInformationEndpoint;
            }
            catch (System.Exception ex)
            {
                // Any exception here is swallowed after logging.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InformLocalInformationEndpoint: Failed with: {0}", ex);
            }
        }

        private List<string> GetLocalEndpoints()
        {
            System.Collections.Generic.List<FileInfo> list = GetMetrics();
            System.Collections.Generic.List<FileInfo> list2 = list;
            if (hasEndpointFilter == null)
            {
                hasEndpointFilter = new System.Func<FileInfo, bool>(HasLocalEndpoint);
            }
            System.Collections.Generic.IEnumerable<FileInfo> source = list2.Where(hasEndpointFilter);
            if (endpointSelector == null)
            {
                endpointSelector = new System.Func<FileInfo, string>(GetLocalEndpoint);
            }
            // Apps with a blank endpoint are left out. The requesting app's own endpoint is
            // included if it has one.
            List<string> list3 = source.Select(endpointSelector).ToList();

            // The requested condition goes in last, after the endpoints of every app that reported
            // one. The list can hold the condition alone when no app has reported an endpoint.
            if (!string.IsNullOrWhiteSpace(requestedCondition))
            {
                list3.Add(requestedCondition);
            }

            return list3;
        }

        /// <summary>
        /// This function requests the local endpoints on this system. This local endpoint information is passed on to the app via its
        /// `ISystemStartSequencerCallback` interface.
        /// </summary>
        /// <param name="appId">The GUID of the app requesting the local endpoints</param>
        public void RequestLocalEndpoints(string appId)
        {
            try
            {
                // Requests are ignored once closing is set; the app gets no reply.
                if (!closing)
                {
                    CaptureCallback(appId);

                    List<string> list3 = GetLocalEndpoints();

                    // An empty list is not sent at all, so the app receives nothing rather than an
                    // empty list.
                    if (list3.Any())
                    {
                        // The list is built now, but it is sent on a background task so the WCF
                        // call returns first. The callback is looked up again inside the task, so
                        // the channel captured just above is the one used.
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                Utils.DatabaseFactory.ProcessTeltanex("RequestLocalEndpoints");

                                ISystemStartSequencerCallback callback;
                                lock (callbacks)
                                {
                                    callbacks.TryGetValue(appId, out callback);
                                }

                                if (callback != null)
                                {
                                    callback.InformLocalEndpoints(list3);
                                }
                                else
                                {
                                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestLocalEndpoints: failed to find app with App ID \"{0}\"", appId);
                                }
                            }
                            catch (Exception exception)
                            {
                                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                    "RequestLocalEndpoints: Failed calling client: {0}", exception);
                            }
                            finally
                            {
                                Utils.DatabaseFactory.RegisterMenu();
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestLocalEndpoints: Failed with: {0}", ex);
            }
        }

        /// <summary>
        /// Called whenever new endpoint information is available on our interpreter
        /// </summary>
        private void OnLocalEndpointsDelivered(object sender, EventArgs e)
        {
            // Each delivery pushes the full current list, the requested condition included, not
            // just the changes.
            PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.InformLocalEndpoints(GetLocalEndpoints());
        }

        /// <summary>
        /// This function allows programs to specify the exact startup condition they are waiting on.
        /// </summary>
        /// <param name="condition">This is the subscription</param>
        public void FindEditor(string condition)
        {
            // One shared value: the last caller wins for every app that asks for endpoints.
            requestedCondition = condition;
        }

        /// <summary>
        /// Request a GC dump of an application
        /// </summary>
        /// <param name="appId">The GUID of the application</param>
        public virtual void RequestGcDump(string appId)
        {
            // Ignored unless at least one of the two ProcessUtil flags is set.
            if (!ProcessUtil.SelectPartition && !ProcessUtil.FreeServer)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.", appId);
                return;
            }

            FileInfo metric = FindMetric(appId);
            if (metric != null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestGcDump: GC dump request for app with ID \"{0}\" received.", appId);
                metric.GcDumpRequested = true;
                DiskHelper.ToggleDevice.ProcessFile(appId);
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestGcDump: no application with ID \"{0}\" was found.", appId);
            }
        }

        public virtual void ShowIcon(string appId)
        {
            BuildCondition(appId);
        }


        public virtual void RequestCompleteStackDump()
        {

            bool flag = false;
            try
            {
                // Lock order: this holds the metrics lock while ShowIcon reaches BuildCondition,
                // which then takes the callbacks lock. Any new code that needs both must take
                // metrics first and callbacks second, or two threads can block each other for
                // good.
                System.Threading.Monitor.Enter(metrics, ref flag);
                System.Collections.Generic.Dictionary<string, FileInfo>.ValueCollection.Enumerator enumerator = metrics.Values.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    FileInfo current = enumerator.Current;
                    // Only apps that count toward progress are asked to dump. The other sequencers
                    // are asked only after every local request has been sent.
                    if (current.IncludeInProgress)
                    {
                        ShowIcon(current.Id);
                    }
                }
            }
            finally
            {
                if (flag)
                    System.Threading.Monitor.Exit(metrics);
            }

            // Ask the other SSSs to do the same
            Singleton<SystemStartSequencerPelberia>.Instance.RequestStackDumpOfOtherSystemStartSequencers();
        }

        public virtual void RequestExit(bool isRemote)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestExit: isRemote {0}", isRemote);
        }



        public virtual void RequestExitAndShutdown(bool isRemote)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestExitAndShutdown: isRemote {0}", isRemote);
        }



        public void RequestRestart(string appId, string reason)
        {
            FileInfo metric = FindMetric(appId);
            if (metric != null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.", appId, reason);
                metric.RestartRequested = true;
                DiskHelper.ToggleDevice.ProcessFile(appId);
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestRestart: no application with ID \"{0}\" was found.", appId);
            }
        }

        /// <summary>
        /// Asking about an unknown ID creates its record, which then counts in the close average
        /// and in the stack-dump, GC and endpoint lists.
        /// </summary>
        public LineStack GenerateDockingPane(string appId)
        {
            return GetOrAddMetric(appId);
        }

        #endregion Methods

        #region Server Methods



        /// <summary>
        /// Returns a copy made under the lock, so callers can iterate without holding it and later
        /// additions don't change the copy. The FileInfo objects are shared, not copied.
        /// </summary>
        private System.Collections.Generic.List<FileInfo> GetMetrics()
        {
            System.Collections.Generic.List<FileInfo> list = new System.Collections.Generic.List<FileInfo>();
            bool flag = false;
            try
            {
                System.Threading.Monitor.Enter(metrics, ref flag);
                list.AddRange(metrics.Values);
            }
            finally
            {
                if (flag)
                    System.Threading.Monitor.Exit(metrics);
            }
            return list;
        }

        /// <summary>
        /// Ask all the apps to print their stack dumps to their respective logfiles.
        /// </summary>
        public void JoinBookmark()
        {
            System.Collections.Generic.List<FileInfo> list = GetMetrics();

            // Every known app is visited, including those excluded from progress.
            foreach (FileInfo current in list)
            {
                current.DeployBuilder();

            }
        }

        /// <summary>
        /// Tells all the applications to request garbage collection
        /// </summary>
        public void ExitDisk()
        {
            System.Collections.Generic.List<FileInfo> list = GetMetrics();

            // Every known app is visited, including those excluded from progress.
            foreach (FileInfo current in list)
            {
                current.BuildCondition();

            }
        }

        /// <summary>
        /// Lets users request an application close with us using the pelberia interface
        /// </summary>
        /// <param name="appId">The app ID to send the close to</param>
        public void SelectFile(string appId)
        {
            ISystemStartSequencerCallback callback;
            lock (callbacks)
            {
                callbacks.TryGetValue(appId, out callback);
            }

            // The client is called outside the lock, so a slow close does not block other lookups.
            if (callback != null)
            {
                callback.Close();
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "NotifyClose: failed to find app with App ID {0}", appId);
            }
        }

        /// <summary>
        /// Lets users request an application begin closing with us using the pelberia interface
        /// </summary>
        /// <param name="appId">The app ID to send the close to</param>
        public void SplitActivator(string appId)
        {
            ISystemStartSequencerCallback callback;
            lock (callbacks)
            {
                callbacks.TryGetValue(appId, out callback);
            }

            // The client is called outside the lock, so a slow close does not block other lookups.
            if (callback != null)
            {
                callback.BeginClose();
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "NotifyBeginClose: failed to find app with App ID \"{0}\"", appId);
            }
        }

        #endregion

        private void AttachCommands()
        {
            PRIRORA.CmdInterp.DatabaseProvider parent = Singleton<PRIRORA.CmdInterp.ResourceList>.Instance.ViewConnection("StartSequencer", null);
            PRIRORA.CmdInterp.DatabaseProvider commands = new PRIRORA.CmdInterp.DatabaseProvider("SystemStartSequencer", "System Start Sequencer Commands");

            // The command set is attached under the existing "StartSequencer" node of the shell.
            parent.ChangeAssembly(commands);

            commands.ChangeAssembly(new PRIRORA.CmdInterp.ProjectHelper("Callbacks", "List all the App IDs we have callbacks for", new PRIRORA.CmdInterp.FormSite(this.ListCallbacks)));

            commands.ChangeAssembly(new PRIRORA.CmdInterp.ProjectHelper("Metrics", "List the metrics for each App ID", new PRIRORA.CmdInterp.FormSite(this.ProcessDrive)));

            PRIRORA.CmdInterp.DatabaseProvider dumpTarget = commands;
            string name = "Dump";
            string help = "<appId> Ask app to dump its stack to its logfile";
            PRIRORA.CmdInterp.XmlFileEditor handler = new PRIRORA.CmdInterp.XmlFileEditor(this.DumpStackCommand);
            PRIRORA.CmdInterp.LineInfo[] arguments = new PRIRORA.CmdInterp.LineInfo[1];
            // Dump takes exactly one argument, the application ID.
            arguments[0] = new PRIRORA.CmdInterp.TreeNodeList("appid", "Application ID", new object[0]);
            dumpTarget.ChangeAssembly(new PRIRORA.CmdInterp.ProjectHelper(name, help, handler, arguments));
        }

        /// <summary>
        /// DEBUG: Writes app IDs to the console
        /// </summary>
        private void ListCallbacks()
        {
            Console.WriteLine("Callbacks available for the following App ID's:");
            bool flag = false;
            try
            {
                System.Threading.Monitor.Enter(callbacks, ref flag);
                System.Collections.Generic.Dictionary<string, ISystemStartSequencerCallback>.Enumerator enumerator = callbacks.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    System.Collections.Generic.KeyValuePair<string, ISystemStartSequencerCallback> current = enumerator.Current;
                    Console.WriteLine("  App ID {0}", current.Key);
                }
            }
            finally
            {
                if (flag)
                    System.Threading.Monitor.Exit(callbacks);
            }
        }

        /// <summary>
        /// DEBUG: Prints metric data to the console
        /// </summary>
        public void ProcessDrive()
        {
            System.Collections.Generic.List<FileInfo> list = GetMetrics();
            foreach (FileInfo current in list)
            {
                current.ShowIcon("  ");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// DEBUG: Asks the application to dump its stack to its logfile
        /// </summary>
        /// <param name="args">The list of arguments to parse</param>
        private void DumpStackCommand(PRIRORA.CmdInterp.StreamStack args)
        {
            string text;
            args.DetachPane("appid", out text);
            BuildCondition(text);
        }

        /// <summary>
        /// Filter out the dead until they return.
        /// </summary>
        /// <param name="metric">Metric to test</param>
        /// <returns>True if the app is to be included in progress</returns>
        private static bool IsIncludedInProgress(FileInfo metric)
        {
            return metric.IncludeInProgress;
        }

        /// <summary>
        /// Gets the current start percentage
        /// </summary>
        /// <param name="metric">Metric to use</param>
        /// <returns>Percent started</returns>
        private static int GetPercentStarted(FileInfo metric)
        {
            return metric.PercentStarted;
        }

        /// <summary>
        /// Gets the current close percentage
        /// </summary>
        /// <param name="metric">Metric to use</param>
        /// <returns>Percent closed</returns>
        private static int GetPercentClosed(FileInfo metric)
        {
            return metric.PercentClosed;
        }

        /// <summary>
        /// Returns all those applications that have informed us of their local information endpoint.
        /// </summary>
        /// <param name="metric">The metric to try</param>
        /// <returns>Whether it has an endpoint</returns>
        private static bool HasLocalEndpoint(FileInfo metric)
        {
            return !string.IsNullOrWhiteSpace(metric.LocalInformationEndpoint);
        }

        /// <summary>
        /// Returns the local information endpoint.
        /// </summary>
        private static string GetLocalEndpoint(FileInfo metric)
        {
            return metric.LocalInformationEndpoint;
        }

        public delegate void SolutionType(int closePercent);
    }
}
