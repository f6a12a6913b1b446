/*
 * Keeps one process-wide client for a System Start Sequencer service reached over a named-pipe
 * duplex WCF channel, and sends this application's progress, errors, GC dump requests, restart
 * requests and exit requests through it. Static entry points reach the lazily created instance.
 * Progress updates are chained as task continuations so they go out in order and off the caller's
 * thread, while other requests run on new tasks. Each use of the channel takes clientLock and
 * calls CreateClient first, so a channel that has been dropped is rebuilt on the next use.
 * CleanStub pings the service every three seconds and, for GUI apps, probes the dispatcher to
 * decide whether GUI pings are sent, while service callbacks drive OnExit, OnDumpStack and
 * OnRestarted.
 */
namespace SystemStartSequencerClient
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Discovery;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using PRIRORA.Severity;
    using PRIRORA.SystemStartSequencerService;
    using PRIRORA.UtilsLib;
    using PRIRORA.CmdInterp;
    using Utils;

    /// <summary>
    /// Wraps the SystemStartSequencer client.
    /// Supports queueing of progress messages.
    /// Call Dispose before quitting.
    /// </summary>
    public sealed class WindowCollectionAspectToken : ProcessInfoAspectToken, IDisposable
    {
        /// <summary>
        /// How often the client checks in with the server, in milliseconds.
        /// </summary>
        private const int checkTime = 3000;

        /// <summary>
        /// Total delay before GUI responsiveness testing starts, in milliseconds.
        /// </summary>
        private const int guiTestingStartDelay = 60 * 1000 * 2;

        /// <summary>
        /// How long to wait for a running stack dump before exiting, in milliseconds.
        /// </summary>
        private const int dumpStackTimeout = 5 * 1000;
        /// <summary>
        /// Null until CreateClient builds a channel. It is set back to null when the channel
        /// faults, closes or a ping throws, so the next use rebuilds it. Every read and write of it
        /// in this class happens while clientLock is held.
        /// </summary>
        private ISystemStartSequencer client = null;
        /// <summary>
        /// Wraps OnExit, OnDumpStack and OnRestarted. Each new duplex channel gets it as its
        /// InstanceContext, so calls from the service arrive through these three handlers.
        /// </summary>
        private readonly ISystemStartSequencerCallback callback;
        private readonly object clientLock = new object();
        /// <summary>
        /// Set by ResolveFile. When false, CleanStub never starts GUI responsiveness probing and
        /// never counts down the start delay.
        /// </summary>
        private bool hasGui;
        /// <summary>
        /// Counts down by checkTime on each CleanStub pass that reaches the GUI check. Starting at
        /// 120000 ms and dropping 3000 ms per pass, it hits 0 after 40 passes, so the first probe
        /// is posted on the 41st pass, about two minutes in.
        /// </summary>
        private int remainingGuiTestingStartDelay = 60 * 1000 * 2;
        /// <summary>
        /// Cleared just before a probe is posted to the dispatcher and set again when
        /// MarkGuiResponsive runs there. While it is false, PingGui is not sent and no further
        /// probe is posted.
        /// </summary>
        private bool guiIsResponsive = true;
        /// <summary>
        /// Supplied by ResolveFile and run by OnExit after any running stack dump finishes or times
        /// out.
        /// </summary>
        private Action exitAction;
        /// <summary>
        /// Optional. When null, OnRestarted reports close progress of 100 at once instead of 0.
        /// </summary>
        private Action restartedAction;
        /// <summary>
        /// Last (new) progress sent to the SSS
        /// </summary>
        private int lastStartProgress;
        /// <summary>
        /// Tail of the chain of start-progress sends. Each accepted value is appended as a
        /// continuation, so the service receives values in the order they were accepted.
        /// </summary>
        private Task startProgressTask;
        private int lastCloseProgress;
        private Task closeProgressTask;
        /// <summary>
        /// True while a stack dump runs. It stops overlapping dumps and makes OnExit wait up to
        /// dumpStackTimeout before running the exit action.
        /// </summary>
        private bool dumpingStack;
        /// <summary>
        /// Set when the service asks this app to exit, so CleanDockingPane then sends no exit
        /// request of its own.
        /// </summary>
        private bool exitRequested;
        /// <summary>
        /// Set after the first high-memory event and never cleared in this class, so
        /// OnHighMemoryUse requests at most one GC dump per process.
        /// </summary>
        private bool gcDumpRequested;
        /// <summary>
        /// Set only by the STop diagnostic command; nothing clears it, so pings stay off for the
        /// rest of the process.
        /// </summary>
        private bool stopPing;
        /// <summary>
        /// Set only by the StopGui diagnostic command; nothing clears it.
        /// </summary>
        private bool stopGuiPing;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SystemStartSequencerClient", SourceLevels.Warning, true, false);
        /// <summary>
        /// Created on first access of SaveContext. Lazy&lt;T&gt; in its default mode runs
        /// CreateInstance only once, even if several threads race to read it.
        /// </summary>
        private static readonly Lazy<WindowCollectionAspectToken> instance;
        /// <summary>
        /// Set on the first OnRestarted call. It gates all close-progress sending and turns later
        /// OnRestarted calls into no-ops.
        /// </summary>
        private bool restarted;
        private string appName;
        private DiscoveryClient discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());

        static WindowCollectionAspectToken()
        {
            instance = new Lazy<WindowCollectionAspectToken>(CreateInstance);
        }
        /// <summary>
        /// Only reached through CreateInstance via the Lazy instance. A failed SessionEnding
        /// subscription is logged, so construction still completes and the memory-event and command
        /// registrations below still run.
        /// </summary>
        private WindowCollectionAspectToken()
        {
            callback = new FunctionDictionaryAspectToken(OnExit, OnDumpStack, OnRestarted);

            // Subscribe to session changed event to allow us to dump the stack during the system shutdown.
            try
            {
                Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(OnSessionEnding);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Could not subscribe to SessionEnding event because {0}", ex);
            }

            // High memory use
            Diagnostics.DomainFactory.parentFont += OnHighMemoryUse;

            // Maximum memory use exceeded
            Diagnostics.DomainFactory.reasonEnabled += OnMaximumMemoryExceeded;

            // Diagnostic commands
            RegisterDiagnosticCommands();
        }

        /// <summary>
        /// The first read constructs the instance, which subscribes to events and registers the
        /// diagnostic commands.
        /// </summary>
        public static WindowCollectionAspectToken SaveContext
        {
            get { return instance.Value; }
        }
        public string AppName
        {
            get
            {
                return appName;
            }
            private set
            {
                appName = value;
            }
        }
        /// <summary>
        /// Response to high memory use. So far we just send a diagnostic message. Ideally we'd send the GC dump over the IPC channel too..
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnHighMemoryUse(object sender, EventArgs e)
        {
            // The flag is set after the request is queued, so repeated high-memory events send
            // only one GC dump request.
            if (!gcDumpRequested)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "High memory use - requesting a GC dump.");
                RequestGcDump(AppName);
                gcDumpRequested = true;
            }
        }

        /// <summary>
        /// Response to even higher memory use. Requests a restart of the application.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMaximumMemoryExceeded(object sender, EventArgs e)
        {
            trace.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded - requesting a restart.");
            // Unlike high memory use, nothing limits repeats here: each event queues a new restart
            // request on its own task.
            ExtractPackage(AppName, "Maximum memory use exceeded");
        }

        /// <summary>
        /// Called by the system when the system is shutting down (in response to session ending event). This should dump the stack.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            trace.TraceEvent(TraceEventType.Critical, 0, "Got session ending event. ");
            // Skips the dump if one is already running. The dump runs synchronously on the event's
            // thread, so it completes before the handler returns.
            if (!dumpingStack)
            {
                dumpingStack = true;
                try
                {
                    // Writing diag to 'SystemEvent' category for this one.
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT SYSTEM SHUTDOWN BEGINS.. ####");
                    Diagnostics.XmlFileProvider.SaveDialog();
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT SYSTEM SHUTDOWN COMPLETE ####");
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to dump stack because {0}", ex);
                }
                finally
                {
                    CommandTableAspectToken.ShowDevice();
                    // Cleared in finally so OnExit stops waiting even when the dump throws.
                    dumpingStack = false;
                }
            }
        }

        ///<summary>
        /// Called by the client when the system is about to exit, in response to an uncommandable exit request or a RequestExit.
        ///</summary>
        private void OnExit()
        {
            exitRequested = true;
            // Polls every 100 ms for a running dump to finish and gives up after 5000 ms. For
            // example, a dump that started just before the exit request gets up to five seconds
            // before exitAction runs.
            int deadline = Environment.TickCount + dumpStackTimeout;
            while (dumpingStack && Environment.TickCount < deadline)
            {
                Thread.Sleep(100);
            }

            // Null until ResolveFile supplies it, in which case the exit request only sets
            // exitRequested.
            if (exitAction != null)
            {
                exitAction();
            }
        }

        private void OnDumpStack()
        {
            // The flag is set before the task starts, so a second request that arrives while a
            // dump is running is ignored. PrintStackTraceToLogFile clears the flag when it
            // finishes.
            if (!dumpingStack)
            {
                dumpingStack = true;
                Task.Factory.StartNew(PrintStackTraceToLogFile);
            }
        }

        /// <summary>
        /// Called by the client when the system has restarted and the application can therefore safely exit. This method should return as quickly as possible; a separate thread should be started to handle the exit.
        /// </summary>
        private void OnRestarted()
        {
            // Repeated restart notifications are ignored. restarted must be set before
            // SendCloseProgress is called, because that method drops every value until the flag is
            // set.
            if (restarted)
            {
                return;
            }

            restarted = true;

            if (restartedAction != null)
            {
                // The thread that made the callback may still be in the middle of
                // processing the call, so report the start of closing before handing over.
                SendCloseProgress(0);
                restartedAction();
            }
            else
            {
                // With no restart handler, close progress goes straight to 100 percent.
                SendCloseProgress(100);
            }
        }

        /// <summary>
        /// Sends the progress given in percent.
        /// </summary>
        /// <param name="progress">
        /// Percent progress [0 ... 100].
        /// </param>
        private void SendStartProgress(int progress)
        {
            // Ignore updates that are out of order.
            if (progress < lastStartProgress)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Not sending progress {0} as last sent was {1}", progress, lastStartProgress);
                return;
            }

            // Together with the order check, which starts from 0, this keeps sent values in
            // 0..100. For example, after 40 a value of 30 is dropped, 40 and 100 are sent, and 101
            // is dropped. Equal values pass the order check and are sent again.
            if (progress > 100)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                                "Not sending progress {0} as larger than 100", progress);
                return;
            }

            // Recorded before the send is queued, so the next order check compares against the
            // last accepted value even if that value has not yet reached the service.
            lastStartProgress = progress;
            if (startProgressTask == null)
            {
                startProgressTask = Task.Factory.StartNew(StartProgressTask, progress);
            }
            else
            {
                // ContinueWith runs after the previous send finishes, whether it succeeded or
                // failed, so one failed send does not block later ones. The lambda captures this
                // call's progress value.
                startProgressTask = startProgressTask.ContinueWith(task => StartProgressTask(progress));
            }
        }

        /// <summary>
        /// Does nothing unless ProcessUtil.IsStartedUsingSSS is true. Otherwise it passes the value
        /// to the start-progress queue, creating the instance on first use.
        /// </summary>
        public static void JoinSymbol(int queryID)
        {
            if (ProcessUtil.IsStartedUsingSSS)
            {
                SaveContext.SendStartProgress(queryID);
            }
        }

        /// <summary>
        /// Sends the close progress given in percent.
        /// </summary>
        /// <param name="progress">
        /// Percent progress [0 ... 100].
        /// </param>
        private void SendCloseProgress(int progress)
        {
            // Close progress is only sent once the application has been restarted.
            if (restarted)
            {
                // Ignore updates that are out of order.
                if (progress < lastCloseProgress)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                        "Not sending progress {0} as last sent was {1}", progress, lastCloseProgress);
                    return;
                }

                if (progress > 100)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                        "Not sending progress {0} as larger than 100", progress);
                    return;
                }

                lastCloseProgress = progress;
                if (closeProgressTask == null)
                {
                    closeProgressTask = Task.Factory.StartNew(CloseProgressTask, progress);
                }
                else
                {
                    // Same ordering as the start-progress chain, on its own separate chain, so
                    // start and close sends are not ordered against each other.
                    closeProgressTask = closeProgressTask.ContinueWith(task => CloseProgressTask(progress));
                }
            }
        }

        /// <summary>
        /// Does nothing unless ProcessUtil.IsStartedUsingSSS is true, and even then
        /// SendCloseProgress drops the value until a restart has been reported.
        /// </summary>
        public static void ToggleDirectory(int queryID)
        {
            if (ProcessUtil.IsStartedUsingSSS)
            {
                SaveContext.SendCloseProgress(queryID);
            }
        }

        /// <summary>
        /// Returns true if the client object exists and is created or opened.
        /// </summary>
        private bool IsClientValid()
        {
            // In WCF a channel in the Created state opens itself on its first call, so both states
            // count as usable. Opening, Closing, Closed and Faulted count as invalid.
            return client != null &&
                   (((IChannel)client).State == CommunicationState.Created || ((IChannel)client).State == CommunicationState.Opened);
        }

        /// <summary>
        /// This is the queue entry method that actually does all the work.
        /// </summary>
        private void StartProgressTask(object state)
        {
            try
            {
                // UncheckRegistry is paired with ShowDevice in finally, so the second call runs
                // whether the send succeeds or throws.
                CommandTableAspectToken.UncheckRegistry("StartProgressTask");
                // state arrives as a boxed int, both from StartNew and from the continuation
                // lambda.
                int progress = (int)state;
                lock (clientLock)
                {
                    // Building and using the channel inside the lock means only one thread at a
                    // time creates a channel or sends on it.
                    CreateClient();

                    if (IsClientValid())
                    {
                        string appName = this.AppName;
                        if (!string.IsNullOrWhiteSpace(appName))
                        {
                            client.StartProgress(this.AppName, Environment.Is64BitProcess, progress);
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "StartProgressTask: attempt to call StartProgress with empty AppName");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. The value is already recorded in lastStartProgress, so
                // it is never retried.
                trace.TraceEvent(TraceEventType.Warning, 0, "StartProgressTask: error sending start progress: {0}", ex);
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }

        private void CloseProgressTask(object state)
        {
            try
            {
                CommandTableAspectToken.UncheckRegistry("CloseProgressTask");
                int progress = (int)state;
                lock (clientLock)
                {
                    CreateClient();

                    if (IsClientValid())
                    {
                        string appName = this.AppName;
                        if (!string.IsNullOrWhiteSpace(appName))
                        {
                            client.CloseProgress(this.AppName, Environment.Is64BitProcess, progress);
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "CloseProgressTask: attempt to call CloseProgress with empty AppName");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CloseProgressTask: error sending close progress: {0}", ex);
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }

        /// <summary>
        /// This is called by the main thread.
        /// </summary>
        /// <param name="queryID"></param>
        public void FreeDevice(Exception queryID)
        {
            // Runs the send on a separate task so the caller is not held up by the pipe call.
            // FlagErrorTask logs any exception it throws.
            new Task(FlagErrorTask, queryID).Start();
        }

        /// <summary>
        /// Sends synchronously on the caller's thread and lets channel exceptions propagate. A null
        /// exception is reported as the text "No exception information".
        /// </summary>
        public void CloseEmulator(Exception queryID)
        {
            lock (clientLock)
            {
                CreateClient();

                if (IsClientValid())
                {
                    string appName = this.AppName;
                    if (!string.IsNullOrWhiteSpace(appName))
                    {
                        client.FlagError(this.AppName, queryID != null ? queryID.ToString() : "No exception information");
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "FlagError: attempt to call FlagError with empty AppName");
                    }
                }
            }
        }

        private void FlagErrorTask(object state)
        {
            Exception ex = state as Exception;
            try
            {
                CommandTableAspectToken.UncheckRegistry("FlagErrorTask");
                CloseEmulator(ex);
            }
            catch (Exception sendException)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "FlagErrorTask: error sending error information: {0}", sendException);
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }

        private void RequestGcDump(string appId)
        {
            // The returned task is not kept. Failures are logged and rethrown inside
            // RequestGcDumpTask.
            Task.Factory.StartNew(() => RequestGcDumpTask(appId));
        }

        public void ExtractPackage(string queryID, string activeFont)
        {
            string appId = queryID;
            string reason = activeFont;

            // Runs the request on a new task. An empty or whitespace appId is logged there and not
            // sent.
            Task.Factory.StartNew(() => RequestRestartTask(appId, reason));
        }

        /// <summary>
        /// Asks the sequencer to exit, unless the sequencer has already asked this application to exit.
        /// </summary>
        public void CleanDockingPane()
        {
            // Exceptions from building or calling the channel are logged, not rethrown. An invalid
            // channel skips the request without logging.
            if (!exitRequested)
            {
                try
                {
                    lock (clientLock)
                    {
                        CreateClient();

                        if (IsClientValid())
                        {
                            client.RequestExit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "RequestExit: error sending exit request: {0}", ex);
                }
            }
        }

        public bool SplitFunction()
        {
            // Returns true only when the channel was valid and the call returned without throwing.
            // An invalid channel or an exception gives false.
            bool returnValue = false;
            try
            {
                lock (clientLock)
                {
                    CreateClient();

                    if (IsClientValid())
                    {
                        client.RequestExitAndShutdown();
                        returnValue = true;
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "RequestExitAndShutdown: error sending exit request: {0}", ex);
                returnValue = false;
            }

            return returnValue;
        }

        protected override void CleanStub()
        {
            CommandTableAspectToken.ExitXmlFile();
            // Loops until the base wait handle is signalled, checking in with the sequencer every
            // checkTime (3000 ms). A client found in the Closed state is dropped and CreateClient
            // builds a new one on the next pass, so pinging carries on.
            while (!base.RemoveAssembly.WaitOne(checkTime))
            {
                // If we are in trouble - close the client.
                try
                {
                    lock (clientLock)
                    {
                        CreateClient();

                        if (IsClientValid())
                        {
                            try
                            {
                                // stopPing and stopGuiPing turn off the two pings independently.
                                // The GUI probe further down still runs when either is set.
                                if (!stopPing)
                                {
                                    string appName = this.AppName;
                                    if (!string.IsNullOrWhiteSpace(appName))
                                    {
                                        client.Ping(appName, Environment.Is64BitProcess);
                                    }
                                    else
                                    {
                                        trace.TraceEvent(TraceEventType.Error, 0, "OnRun: Attempt to call Ping with empty AppName");
                                    }
                                }

                                // guiIsResponsive starts as true, so GUI pings are sent from the
                                // first pass, before the two-minute delay has run out. After that
                                // they go out only while the last probe has been answered.
                                if (guiIsResponsive && !stopGuiPing)
                                {
                                    string appName = this.AppName;
                                    if (!string.IsNullOrWhiteSpace(appName))
                                    {
                                        client.PingGui(appName);
                                    }
                                    else
                                    {
                                        trace.TraceEvent(TraceEventType.Error, 0, "OnRun: Attempt to call PingGui with empty AppName");
                                    }
                                }

                                if (hasGui)
                                {
                                    // A probe is posted only when the delay has run out and the
                                    // previous probe has come back. While a probe is pending,
                                    // later passes skip both the probe and PingGui.
                                    if (remainingGuiTestingStartDelay <= 0 && guiIsResponsive)
                                    {
                                        guiIsResponsive = false;
                                        // NOTE: this might become null just before our check so check within the try.
                                        if (System.Windows.Application.Current == null || System.Windows.Application.Current.Dispatcher == null)
                                        {
                                            // This is a console app, so treat it as responsive.
                                            guiIsResponsive = true;
                                        }
                                        else
                                        {
                                            // BeginInvoke queues MarkGuiResponsive without
                                            // waiting. If the dispatcher is busy for longer than
                                            // checkTime, the next pass finds guiIsResponsive still
                                            // false and sends no PingGui.
                                            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                                new Action(MarkGuiResponsive));
                                        }
                                    }
                                    else
                                    {
                                        remainingGuiTestingStartDelay -= checkTime;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, "OnRun: Ping failed: " + ex);
                                // lock is re-entrant for the thread that already holds clientLock,
                                // so this nested lock does not block. Aborting the channel and
                                // setting client to null makes the next pass rebuild it.
                                lock (clientLock)
                                {
                                    if (client != null)
                                    {
                                        ((IChannel)client).Abort();
                                        client = null;
                                    }
                                }
                            }
                        }
                        else if (client != null && ((IChannel)client).State == CommunicationState.Closed)
                        {
                            // Only a channel that has closed reaches this branch, because Created
                            // and Opened channels take the branch above. A Faulted channel matches
                            // neither branch and stays until OnClientFaulted clears it.
                            trace.TraceEvent(TraceEventType.Information, 0, "OnRun: client state: " + ((IChannel)client).State + ". Closing client ...");
                            ((IChannel)client).Abort();
                            client = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches everything so that one failed pass never ends the loop.
                    trace.TraceEvent(TraceEventType.Error, 0, "OnRun: Main thread exception: " + ex);
                }
            }
        }

        #region Disposable Pattern
        public void Dispose()
        {
            // The inherited Exit runs before the discovery client is closed. discoveryClient is
            // set to null under clientLock, so a second Dispose skips the Close call.
            Exit();
            lock (clientLock)
            {
                if (discoveryClient != null)
                {
                    discoveryClient.Close();
                    discoveryClient = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Initialises the client with the application name, whether it has a GUI and the exit and restart callbacks.
        /// </summary>
        /// <param name="queryID"></param>
        public void ResolveFile(string queryID, bool activeFont, Action sessionCache, Action uriHandle = null)
        {
            // AppName must be non-blank before anything is sent. Until then, every ping, progress
            // or error send logs an error and skips the call. uriHandle becomes restartedAction,
            // which decides in OnRestarted whether close progress starts at 0 or jumps to 100.
            AppName = queryID;
            hasGui = activeFont;
            exitAction = sessionCache;
            restartedAction = uriHandle;
            ListPane("System Start Sequencer Client");
        }

        private void OnClientFaulted(object sender, EventArgs e)
        {
            // Clearing client here lets the next CreateClient build a fresh channel. This handler
            // waits for clientLock if another thread is using the channel.
            trace.TraceEvent(TraceEventType.Error, 0, "CommsObFaulted: Aborting current client");
            lock (clientLock)
            {
                if (client != null)
                {
                    ((IChannel)client).Abort();
                    client = null;
                }
            }
        }

        private void CreateClient()
        {
            // Reuses the existing channel; a new factory and channel are built only when client is
            // null.
            if (client != null)
            {
                return;
            }

            Binding binding = new NetNamedPipeBinding();
            EndpointAddress endpoint = new EndpointAddress("net.pipe://localhost/SSS/pipe");

            // Passing the callback lets the service call OnExit, OnDumpStack and OnRestarted over
            // the same duplex channel.
            var channelFactory = new DuplexChannelFactory<ISystemStartSequencer>(new InstanceContext(callback), binding, endpoint);
            // Each channel has its own factory. The Closed handler aborts that factory when its
            // channel closes, so no factory outlives its channel.
            client = channelFactory.CreateChannel();
            ((IChannel)client).Faulted += OnClientFaulted;
            ((IChannel)client).Closed += (sender, e) => channelFactory.Abort();
        }

        private void RegisterDiagnosticCommands()
        {
            // Registers five commands under the StartSequencer group. RequestRestart takes an
            // appid argument and the others take none.
            var userDefinedCommands = new DatabaseSite("StartSequencer", "Start Sequencer Diagnostics");
            userDefinedCommands.SelectIcon(new ToolbarOptions("STop", "Stop sending ping messages to SSS server.", StopPing));
            userDefinedCommands.SelectIcon(new ToolbarOptions("StopGui", "Stop sending ping messages to SSS server.", StopGuiPing));
            userDefinedCommands.SelectIcon(new ToolbarOptions("Show", "Show some useful info.", ShowInfo));
            userDefinedCommands.SelectIcon(new ToolbarOptions("RequestRestart", "Request that the SSS restart the app with the given ID", RequestRestartCommand, new StubInfo("appid", "Application ID, something like CLive.FrontPanle perhaps. Case sensitive.")));
            userDefinedCommands.SelectIcon(new ToolbarOptions("CTest", "test the close percent func.", TestCloseProgress));

            Singleton<DatabaseScope>.Instance.ConnectStore(userDefinedCommands);
        }

        private void StopPing()
        {
            stopPing = true;
        }

        private void StopGuiPing()
        {
            stopGuiPing = true;
        }

        private void TestCloseProgress()
        {
            // Has an effect only after OnRestarted has set restarted, and only if no value above
            // 44 has already been sent. Otherwise SendCloseProgress drops it.
            SendCloseProgress(44);
        }

        private void ShowInfo()
        {
            // Prints to the console. "Last progress sent" shows the start progress only, not the
            // close progress.
            Console.WriteLine("Check time {0}ms", checkTime);
            Console.WriteLine("Total GuiTestingStartDelay {0}ms", guiTestingStartDelay);
            Console.WriteLine("Remaining GUI testing start delay {0}ms", remainingGuiTestingStartDelay);
            Console.WriteLine("GUI is responsive {0}", guiIsResponsive);
            Console.WriteLine("Has GUI {0}", hasGui);
            Console.WriteLine("Last progress sent {0}%", lastStartProgress);
            Console.WriteLine("Dumping stack {0}", dumpingStack);
            Console.WriteLine("Stop ping {0}", stopPing);
            Console.WriteLine("Stop GUI ping {0}", stopGuiPing);
            Console.WriteLine("App name {0}", AppName);
        }

        private void RequestRestartCommand(PluginTable arguments)
        {
            string appId;
            // A null or blank appid reaches RequestRestartTask, which logs it and sends nothing.
            arguments.ExitXmlFile("appid", out appId);
            ExtractPackage(appId, "User requested restart from the TERMINAL!");
        }

        private void PrintStackTraceToLogFile()
        {
            try
            {
                CommandTableAspectToken.UncheckRegistry("OnPrintStacktraceToLogfile");
                // Writing diag to 'SystemEvent' category for this one.
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT REQUEST OF THE SYSTEM START SEQUENCER BEGINS.. ####");
                // Same dump as at session ending, but it runs on a pool task started by
                // OnDumpStack.
                Diagnostics.XmlFileProvider.SaveDialog();
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT REQUEST OF THE SYSTEM START SEQUENCER COMPLETE ####");
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to dump stack because {0}", ex);
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
                // Cleared last so OnDumpStack accepts a new request and OnExit stops waiting.
                dumpingStack = false;
            }
        }

        private void MarkGuiResponsive()
        {
            // Runs on the dispatcher thread once it reaches the queued probe. The restored flag
            // lets the next CleanStub pass send PingGui and post another probe.
            guiIsResponsive = true;
        }
        private static WindowCollectionAspectToken CreateInstance()
        {
            return new WindowCollectionAspectToken();
        }

        private void RequestGcDumpTask(string appId)
        {
            // Logged at Error level before sending, so every request is recorded even if the send
            // then fails.
            trace.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Request GC dump of AppId \"{0}\"", appId);
            try
            {
                CommandTableAspectToken.UncheckRegistry("RequestGcDump");
                lock (clientLock)
                {
                    CreateClient();

                    if (IsClientValid())
                    {
                        if (!string.IsNullOrWhiteSpace(appId))
                        {
                            client.RequestGcDump(appId);
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: attempt to call RequestGcDump with empty AppId");
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Cannot RequestGcDump as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: error sending GC dump request: {0}", ex);
                // Rethrows after logging, so the task started by RequestGcDump ends in the faulted
                // state.
                throw;
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }

        private void RequestRestartTask(string appId, string reason)
        {
            // Logged at Error level before sending, so every restart request and its reason are
            // recorded even if the send fails.
            trace.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Request restart with AppId \"{0}\" because \"{1}\"", appId, reason);
            try
            {
                CommandTableAspectToken.UncheckRegistry("RequestRestart");
                lock (clientLock)
                {
                    CreateClient();

                    if (IsClientValid())
                    {
                        if (!string.IsNullOrWhiteSpace(appId))
                        {
                            client.RequestRestart(appId, reason);
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "RequestRestart: attempt to call RequestRestart with empty AppId");
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Cannot RequestRestart as client is not created and opened.");
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestRestart: error sending restart request: {0}", ex);
                // Rethrows after logging, so the task started by ExtractPackage ends in the
                // faulted state.
                throw;
            }
            finally
            {
                CommandTableAspectToken.ShowDevice();
            }
        }
    }
}
