using Microsoft.Win32;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.Diagnostics;
using PRIRORA.CmdInterp;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// The SystemStartSequencerClient class is a thread that is created by the system start sequencer if the client component is started via the System Start Sequencer.
    /// It periodically sends pings to the System Start Sequencer in order for the system start sequencer to monitor the known apps that are started via the system start sequencer.
    /// </summary>
    public sealed class TreeNodeEventArgsServerLayout: BuilderLayoutServerLayout, IDisposable
    {
        private DiscoveryClient discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
        private const int PingIntervalMillisecs = 3000;
        private const int GuiTestingStartDelayMillisecs = 120000;
        private const int SessionEndingTimeoutMillisecs = 5000;
        private readonly object syncLock = new object();

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SystemStartSequencerClient", SourceLevels.Warning, true, false);
        private static readonly Lazy<TreeNodeEventArgsServerLayout> LazyInstance = new Lazy<TreeNodeEventArgsServerLayout>(() => new TreeNodeEventArgsServerLayout());

        public GroupLoaderServerLayout urlMap;

        private ISystemStartSequencer client;
        private DuplexChannelFactory<ISystemStartSequencer> clientFactory;
        private readonly ISystemStartSequencerCallback callback;
        private bool hasGui;
        private Action exitAction;
        private Action closingAction;

        private Task startProgressTask;
        private Task closeProgressTask;
        private int lastStartProgress;
        private int lastCloseProgress;
        private bool isDumpingStack;
        private bool exitRequested;
        private bool gcDumpRequested;
        private bool stopPing;
        private bool stopGuiPing;
        private bool isClosing;
        /// <summary>
        /// Starts equal to GuiTestingStartDelayMillisecs and is only ever decreased.
        /// </summary>
        private int remainingGuiTestingStartDelay = 120000;
        private bool guiIsResponsive = true;
        /// <summary>
        /// Constructor
        /// </summary>
        private TreeNodeEventArgsServerLayout()
        {
            // Intialize a callback object that remote client connect to with Ping reply messages
            this.callback = new PathTreeServerLayout(this.OnExitRequested, this.OnPrintStacktraceToLogfile, this.OnClosing, this.OnStartupProgress);

            // Make sure that the session ending event is sent so that we can shut down nicely
            try
            {
                // SystemEvents can throw when the process cannot receive session notifications.
                // Start-up continues without the shutdown stack dump in that case.
                SystemEvents.SessionEnding += this.OnSessionEnding;
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Could not subscribe to SessionEnding event because {0}", exception);
            }

            // register for memory use exceeded event
            FunctionAttribute.queryInstance += OnHighMemoryUse;

            // register for max memory use event
            FunctionAttribute.line += OnMaxMemoryUse;

            // Setup command-line diagnostic functions
            RegisterCommands();

            // Setup Discovery network integration
            NetworkDatabase.Instance.NowDiscoverable += this.OnNowDiscoverable;
        }

        /// <summary>
        /// Lazy gives one shared instance, created on first access in a thread-safe way, which also
        /// runs the constructor's event subscriptions exactly once.
        /// </summary>
        public static TreeNodeEventArgsServerLayout DisconnectEditor => LazyInstance.Value;

        /// <summary>
        /// This method is called when local endpoints become discoverable.
        /// This tells the server where we are listening, so this client will be added to the list of known clients.  Previously this information was
        /// explicitly sent by the client, but the interface has changed to just propagate the information that is already broadcast by WCF Discovery
        /// </summary>
        /// <param name="sender">The parameter is not used.</param>
        /// <param name="e">Latest local endpoint information.</param>
        private void OnNowDiscoverable(object sender, NowDiscoverableEventArgs e)
        {
            try
            {
                // Only run if started via the system start sequencer
                if (!CloseWindow)
                {
                    return;
                }

                // Locate the System Start Sequencer and tell it about the end point information
                lock (this.syncLock)
                {
                    // Create or re-create client proxy
                    this.CreateClient();

                    // Only attempt to call the server if we are in a state where we have a client that is created or opened
                    if (this.IsClientUsable())
                    {
                        // Get a local copy of app name which could potentially change on another thread while we are waiting
                        var appName = this.AppName;
                        // The app name is set only by RegisterQueue. Before registration the name
                        // is empty and nothing is sent.
                        if (!string.IsNullOrWhiteSpace(appName))
                        {
                            try
                            {
                                this.client.InformLocalInformationEndpoint(this.AppName, e.LocalInformationEndpoint);
                            }
                            catch (Exception exception)
                            {
                                Log.TraceEvent(TraceEventType.Error, 0, "OnNowDiscoverable: Failed calling InformLocalInformationEndpoint with {0}", exception.Message);
                            }
                        }
                        else
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "OnNowDiscoverable: OnNowDiscoverable called but AppName is empty!");
                        }
                    }
                }

                // Add a handler to check when NetworkDatabase has got local endpoints and passed it to SSS
                NetworkDatabase.Instance.DeliverLocalEndpoints -= this.OnDeliverLocalEndpoints;
                NetworkDatabase.Instance.DeliverLocalEndpoints += this.OnDeliverLocalEndpoints;

                // Start a check for local endpoints
                NetworkDatabase.Instance.StartLocalDiscovery();
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "OnNowDiscoverable: Exception {0}", exception);
            }
        }

        /// <summary>
        /// Check to see if the network database has found local endpoints, and pass them to SSS
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void OnDeliverLocalEndpoints(object sender, EventArgs e)
        {
            try
            {
                // Only run if started via the system start sequencer
                if (!CloseWindow)
                {
                    // This handler is subscribed only after the same check has passed in
                    // OnNowDiscoverable.
                    Log.TraceEvent(TraceEventType.Error, 0, "OnDeliverLocalEndpoints: Not started via System Start Sequencer!");
                    return;
                }

                // Locate the System Start Sequencer and tell it about the end point information
                lock (this.syncLock)
                {
                    // Create or re-create client proxy
                    this.CreateClient();

                    // Only attempt to call the server if we are in a state where we have a client that is created or opened
                    if (this.IsClientUsable())
                    {
                        // Get a local copy of app name which could potentially change on another thread while we are waiting
                        var appName = this.AppName;
                        if (!string.IsNullOrWhiteSpace(appName))
                        {
                            try
                            {
                                this.client.RequestLocalEndpoints(this.AppName);
                            }
                            catch (Exception exception)
                            {
                                Log.TraceEvent(TraceEventType.Error, 0, "OnDeliverLocalEndpoints: Failed to request local endpoints because {0}", exception.Message);
                            }
                        }
                        else
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "OnNowDiscoverable: OnNowDiscoverable called but AppName is empty!");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "OnDeliverLocalEndpoints: Exception: {0}", exception);
            }
        }

        /// <summary>
        /// Gets or sets a string representing the name of the app (CMdA name + window title).
        /// </summary>
        public string AppName { get; private set; }

        public int TotalStartupProgressPercent { get; private set; }

        /// <summary>
        /// Called when memory use is high; requests a GC dump once.
        /// </summary>
        /// <param name="sender">The parameter is not used.</param>
        /// <param name="e">The parameter is not used.</param>
        private void OnHighMemoryUse(object sender, EventArgs e)
        {
            // Only the first high-memory event in the process lifetime asks for a GC dump. The
            // flag is never reset.
            if (this.gcDumpRequested == false)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "High memory use - requesting a GC dump.");
                this.RequestGcDump(this.AppName);
                this.gcDumpRequested = true;
            }
        }

        /// <summary>
        /// Called when the maximum memory use is exceeded; requests a restart.
        /// </summary>
        /// <param name="sender">The parameter is not used.</param>
        /// <param name="e">The parameter is not used.</param>
        private void OnMaxMemoryUse(object sender, EventArgs e)
        {
            Log.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded - requesting a restart.");
            // Unlike the GC dump, every max-memory event sends another restart request.
            this.BuildDomain(this.AppName, "Maximum memory use exceeded");
        }

        /// <summary>
        /// Called when the Windows session is ending; prints the stacktrace to the logfile.
        /// </summary>
        /// <param name="sender">The parameter is not used.</param>
        /// <param name="e">The parameter is not used.</param>
        private void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            Log.TraceEvent(TraceEventType.Critical, 0, "Got session ending event. ");
            // Shares the isDumpingStack flag with sequencer-requested dumps, so two dumps never
            // run at the same time. OnExitRequested also waits on this flag.
            if (this.isDumpingStack == false)
            {
                this.isDumpingStack = true;

                try
                {
                    // Print stacktrace to event log file
                    SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT SYSTEM SHUTDOWN BEGINS.. ####");
                    TeltanexList.CloseFunction();
                    SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT SYSTEM SHUTDOWN COMPLETE ####");
                }
                catch (Exception exception)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Failed to dump stack because {0}", exception);
                }
                finally
                {
                    // Re-enables the close button even when the dump fails.
                    ToolbarEventArgsServerLayout.ExitActivator();
                    // Cleared in finally, so a failed dump does not block later dumps or hold up
                    // OnExitRequested.
                    this.isDumpingStack = false;
                }
            }
        }

        /// <summary>
        /// Called by the callback object when the system start sequencer wants the app to exit.
        /// </summary>
        private void OnExitRequested()
        {
            // Set first, so SaveAssembly no longer sends its own exit request once the sequencer
            // has asked for an exit.
            this.exitRequested = true;

            // Wait for session ending event to have been run (because otherwise we might have the event run in the middle of the shutdown).
            int waitForProcessingSessionEndingEnd = Environment.TickCount + SessionEndingTimeoutMillisecs;

            // Wait until session ending event finished or timeout
            while (this.isDumpingStack && Environment.TickCount < waitForProcessingSessionEndingEnd)
            {
                // Wait for a little while
                Thread.Sleep(100);
            }

            if (this.exitAction != null)
            {
                this.exitAction();
            }
        }

        /// <summary>
        /// Called when the system start sequencer asks the client to print the stacktrace to the logfile.
        /// </summary>
        private void OnPrintStacktraceToLogfile()
        {
            // The flag is set before the task starts, so a second request arriving while the first
            // is queued is ignored. PrintStacktraceToLogfile clears it when it ends.
            if (this.isDumpingStack == false)
            {
                this.isDumpingStack = true;
                Task.Factory.StartNew(this.PrintStacktraceToLogfile);
            }
        }

        /// <summary>
        /// Called when the process is being asked to exit (if the app responds properly to the exit request)
        /// </summary>
        private void OnClosing()
        {
            // Repeated close requests from the sequencer run the closing action only once.
            if (this.isClosing == true)
            {
                // We already know that the app is closing
                return;
            }

            this.isClosing = true;

            // Now run the event handler if it has been set
            if (this.closingAction != null)
            {
                // The 0% is queued before the app's closing action runs, so the sequencer sees
                // closing has begun. The app is then expected to report further progress through
                // ReplaceDisk.
                this.SendCloseProgress(0);
                this.closingAction();
            }
            else
            {
                // Without a closing action there is nothing to wait for, so completion is reported
                // at once.
                this.SendCloseProgress(100);
            }
        }

        /// <summary>
        /// Called when we are starting, closing or loading.
        /// </summary>
        private void OnStartupProgress(int percent)
        {
            this.TotalStartupProgressPercent = percent;

            // Reads the delegate once, so a concurrent unsubscribe between the null check and the
            // call cannot cause a NullReferenceException.
            var onStartupProgressChanged = this.urlMap; // Get local copy for thread safety
            onStartupProgressChanged?.Invoke(percent);
        }

        private void SendStartProgress(int percent)
        {
            // Note: downloading and unloading takes you down from the initial 100% to 0, so we must check for values that are larger than the last sent value..
            if (percent < this.lastStartProgress)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as last sent was {1}", percent, this.lastStartProgress);
                return;
            }

            // Values above 100 are rejected. Negative values are caught only by the check against
            // the last value, which starts at 0.
            if (percent > 100)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as larger than 100", percent);
                return;
            }

            // The last value is recorded before the send is queued, so the ordering check uses
            // accepted values, not values the sequencer has confirmed.
            this.lastStartProgress = percent;
            if (this.startProgressTask == null)
            {
                // The first send starts the chain. Later calls extend it through ContinueWith,
                // which also runs after a faulted predecessor.
                this.startProgressTask = Task.Factory.StartNew(this.StartProgressTask, percent);
            }
            else
            {
                // Each send is chained after the previous one, so values reach the sequencer one
                // at a time and in the order they were accepted, even though every send runs on a
                // pool thread.
                this.startProgressTask = this.startProgressTask.ContinueWith(t => this.StartProgressTask(percent));
            }
        }

        /// <summary>
        /// True only if one command-line argument is exactly "-ssss", with case and whole-token
        /// match. The arguments are re-read on every access.
        /// </summary>
        public static bool CloseWindow => Environment.GetCommandLineArgs().Any(s => s == "-ssss");

        public static void RebuildCondition(int nextPropStore)
        {
            // Under the sequencer, progress goes over the pipe. Otherwise it is raised locally
            // through urlMap, so a standalone app still gets progress updates.
            if (CloseWindow)
            {
                DisconnectEditor.SendStartProgress(nextPropStore);
            }
            else
            {
                // Skips the forward-only and 0..100 checks that SendStartProgress applies.
                DisconnectEditor.OnStartupProgress(nextPropStore);
            }
        }

        private void SendCloseProgress(int percent)
        {
            // Close progress is sent only after OnClosing has run. Calls made before that, such as
            // the CTest command, are silently ignored.
            if (this.isClosing)
            {
                // Close progress follows the same forward-only, 0..100 rules as start progress,
                // with a separate last value.
                if (percent < this.lastCloseProgress)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as last sent was {1}", percent, this.lastCloseProgress);
                    return;
                }

                if (percent > 100)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "Not sending progress {0} as larger than 100", percent);
                    return;
                }

                this.lastCloseProgress = percent;
                if (this.closeProgressTask == null)
                {
                    this.closeProgressTask = Task.Factory.StartNew(this.CloseProgressTask, percent);
                }
                else
                {
                    // Chained like start progress, so close percentages arrive in order.
                    this.closeProgressTask = this.closeProgressTask.ContinueWith(t => this.CloseProgressTask(percent));
                }
            }
        }

        public static void ReplaceDisk(int nextPropStore)
        {
            // Outside the sequencer, close progress is dropped.
            if (CloseWindow)
            {
                DisconnectEditor.SendCloseProgress(nextPropStore);
            }
        }

        /// <summary>
        /// Call this function in head of the program or after frameworkelement has been rendered.
        /// </summary>
        /// <param name="nextPropStore">Attach dispatcher framework to check for dispatcher catched exceptions.</param>
        public static void InsertEditor(bool nextPropStore = false)
        {
            // Handle any unhandled exceptions at the application level so us and
            // perhaps other threads continue to live
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            // Application.Current must already exist when this flag is set, or reading its
            // Dispatcher throws.
            if (nextPropStore)
            {
                // This setup is mostly only really required if we are working off a GUI application
                // so that the Dispatcher exceptions can also get handled correctly
                Application.Current.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
            }

            // Make sure that all unobserved task exceptions are handled so our app does not die
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        // Checks if WCF channel is created and opened
        private bool IsClientUsable()
        {
            // A channel in the Created state counts as usable because WCF opens it implicitly on
            // the first call. Faulted, Closing and Closed channels are skipped.
            return this.client != null && (((IChannel)this.client).State == CommunicationState.Created || ((IChannel)this.client).State == CommunicationState.Opened);
        }

        /// <summary>
        /// Sends the start progress to the system start sequencer.
        /// </summary>
        /// <param name="state">Progress that should be displayed. Between 1-100.</param>
        private void StartProgressTask(object state)
        {
            int currentProgress;
            string appName;

            try
            {
                // Disable the close button, for the moment
                ToolbarEventArgsServerLayout.DisableWindow("StartProgressTask");

                // Get a local copy of the current progress for thread safety
                currentProgress = (int)state;

                // Every use of the proxy is serialised under syncLock, so creating, calling and
                // aborting the channel never overlap between the ping thread, progress tasks and
                // callbacks.
                lock (this.syncLock)
                {
                    // Create or re-create client proxy
                    this.CreateClient();

                    // Only attempt to call the server if we are in a state where we have a client that is created or opened
                    if (this.IsClientUsable())
                    {
                        // Get a local copy of app name which could potentially change on another thread while we are waiting
                        appName = this.AppName;
                        // Progress reported before RegisterQueue has set a name is logged and
                        // lost; it is not retried.
                        if (!string.IsNullOrWhiteSpace(appName))
                        {
                            this.client.StartProgress(this.AppName, Environment.Is64BitProcess, currentProgress);
                        }
                        else
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "StartProgressTask: attempt to call StartProgress with empty AppName");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "StartProgressTask: error sending start progress: {0}", e);
            }
            finally
            {
                // Enable the close button again
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        /// <summary>
        /// Sends the close progress to the system start sequencer.
        /// </summary>
        /// <param name="state">Progress that should be displayed. Between 1-100.</param>
        private void CloseProgressTask(object state)
        {
            int currentProgress;
            string appName;

            try
            {
                // Disable the close button, for the moment
                ToolbarEventArgsServerLayout.DisableWindow("CloseProgressTask");

                // Get a local copy of the current progress for thread safety
                currentProgress = (int)state;

                lock (this.syncLock)
                {
                    // Create or re-create client proxy
                    this.CreateClient();

                    // Only attempt to call the server if we are in a state where we have a client that is created or opened
                    if (this.IsClientUsable())
                    {
                        // Get a local copy of app name which could potentially change on another thread while we are waiting
                        appName = this.AppName;
                        if (!string.IsNullOrWhiteSpace(appName))
                        {
                            this.client.CloseProgress(this.AppName, Environment.Is64BitProcess, currentProgress);
                        }
                        else
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "CloseProgressTask: attempt to call CloseProgress with empty AppName");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "CloseProgressTask: error sending close progress: {0}", e);
            }
            finally
            {
                // Enable the close button again
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        /// <summary>
        /// Sets up a task to send the error in a seperate task as FlagError might be called on the dispatcher thread.
        /// </summary>
        /// <param name="nextPropStore">An exception.</param>
        public void NavigateMethod(Exception nextPropStore)
        {
            // The send runs on a pool thread because the caller may be the dispatcher thread, and
            // the WCF call under the lock could otherwise block the UI.
            Task task = new Task(this.FlagErrorTask, nextPropStore);
            task.Start();
        }

        /// <summary>
        /// The application has encountered a fatal error. Let the SSS know which error that occurred so the SSS can decide what to do next.
        /// </summary>
        /// <param name="nextPropStore">An exception.</param>
        public void ExitComponent(Exception nextPropStore)
        {
            try
            {
                lock (this.syncLock)
                {
                    // Create or re-create client proxy
                    this.CreateClient();

                    // Only attempt to call the server if we are in a state where we have a client that is created or opened
                    if (this.IsClientUsable())
                    {
                        // Get a local copy of app name which could potentially change on another thread while we are waiting
                        var appName = this.AppName;
                        if (!string.IsNullOrWhiteSpace(appName))
                        {
                            try
                            {
                                // A null exception still produces a non-empty message for the
                                // sequencer.
                                this.client.FlagError(this.AppName, nextPropStore != null ? nextPropStore.ToString() : "No exception information");
                            }
                            catch (Exception e)
                            {
                                Log.TraceEvent(TraceEventType.Error, 0, "FlagError: Failed calling FlagError with {0}", e.Message);
                            }
                        }
                        else
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "FlagError: attempt to call FlagError with empty AppName");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "FlagError: Exception {0}", e);
            }
        }

        /// <summary>
        /// The application has encountered a fatal error. Let the SSS know which error that occurred so the SSS can decide what to do next.
        /// </summary>
        /// <param name="state">An exception.</param>
        private void FlagErrorTask(object state)
        {
            // A state that is not an Exception becomes null and is reported as "No exception
            // information".
            var exception = state as Exception;
            try
            {
                // Disable the close button, for the moment
                ToolbarEventArgsServerLayout.DisableWindow("FlagErrorTask");
                this.ExitComponent(exception);
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "FlagErrorTask: error sending error information: {0}", e);
            }
            finally
            {
                // Enable the close button again
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        private void RequestGcDump(string appId)
        {
            Task.Factory.StartNew(() =>
            {
                Log.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Request GC dump of AppId \"{0}\"", appId);
                try
                {
                    // Disable the close button, for the moment
                    ToolbarEventArgsServerLayout.DisableWindow("RequestGcDump");
                    lock (this.syncLock)
                    {
                        // Create or re-create client proxy
                        this.CreateClient();

                        // Only attempt to call RequestGcDump if we are in a state where we have a client that is created or opened
                        if (this.IsClientUsable())
                        {
                            // The app id comes from the caller, not AppName, so the terminal
                            // command can target another app.
                            if (string.IsNullOrWhiteSpace(appId) == false)
                            {
                                this.client.RequestGcDump(appId);
                            }
                            else
                            {
                                Log.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: attempt to call RequestGcDump with empty AppId");
                            }
                        }
                        else
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: Cannot RequestGcDump as client is not created and opened.");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "RequestGcDump: error sending GC dump request: {0}", e);
                    // The rethrow leaves the task faulted. Nothing observes the task, so the
                    // exception later reaches OnUnobservedTaskException when the task is
                    // collected.
                    throw;
                }
                finally
                {
                    // Enable the close button again
                    ToolbarEventArgsServerLayout.ExitActivator();
                }
            });
        }

        public void FreeNode()
        {
            Log.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Request Stack dump of all Apps");
            try
            {
                lock (this.syncLock)
                {
                    // Create or re-create client proxy
                    this.CreateClient();

                    // Only attempt to call RequestCompleteStackDump if we are in a state where we have a client that is created or opened
                    if (this.IsClientUsable())
                    {
                        this.client.RequestCompleteStackDump();
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: Cannot RequestCompleteStackDump as client is not created and opened.");
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "RequestCompleteStackDump: error sending Complete Stack dump request: {0}", e);
                // Unlike the task-based requests, this runs on the caller's thread, so the
                // rethrown exception reaches the caller.
                throw;
            }
            finally
            {
                // Called without a matching DisableWindow in this method.
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        /// <summary>
        /// Client application has detected that something has gone wrong and need to be restarted.
        /// cLive system start sequencer is notified and will handle the restart.
        /// </summary>
        /// <param name="nextPropStore">An apps unique AppId.</param>
        /// <param name="syncObjectCache">A text that is given by the client app that describes the reason it want's to restart.</param>
        public void BuildDomain(string nextPropStore, string syncObjectCache)
        {
            Task.Factory.StartNew(() =>
            {
                Log.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Request restart with AppId \"{0}\" because \"{1}\"", nextPropStore, syncObjectCache);
                try
                {
                    // Disable the close button, for the moment
                    ToolbarEventArgsServerLayout.DisableWindow("RequestRestart");
                    lock (this.syncLock)
                    {
                        // Create or re-create client proxy
                        this.CreateClient();

                        // Only attempt to call the server if we are in a state where we have a client that is created or opened
                        if (this.IsClientUsable())
                        {
                            // The id is the caller's, so the terminal command can ask for a
                            // restart of any app.
                            if (string.IsNullOrWhiteSpace(nextPropStore) == false)
                            {
                                this.client.RequestRestart(nextPropStore, syncObjectCache);
                            }
                            else
                            {
                                Log.TraceEvent(TraceEventType.Error, 0, "RequestRestart: attempt to call RequestRestart with empty AppId");
                            }
                        }
                        else
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "RequestRestart: Cannot RequestRestart as client is not created and opened.");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "RequestRestart: error sending restart request: {0}", e);
                    // Rethrown inside the task, so it ends up as an unobserved task exception
                    // rather than reaching the caller of BuildDomain.
                    throw;
                }
                finally
                {
                    // Enable the close button again
                    ToolbarEventArgsServerLayout.ExitActivator();
                }
            });
        }

        /// <summary>
        /// Try and order our client app to shut down nicely
        /// </summary>
        public void SaveAssembly()
        {
            // Tell the System Start Sequencer that we want to exit
            // Note. Don't disable the close button when waiting for the SSS to force us to exit as the SSS might encounter an error and if so show the wait forever box.
            if (this.exitRequested == false)
            {
                try
                {
                    lock (this.syncLock)
                    {
                        // Create or re-create client proxy
                        this.CreateClient();

                        // Only attempt to call the server if we are in a state where we have a client that is created or opened
                        if (this.IsClientUsable())
                        {
                            // Failures are only logged. The caller gets no sign whether the
                            // request reached the sequencer.
                            this.client.RequestExit(false);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "RequestExit: error sending exit request: {0}", e);
                }
            }
        }

        /// <summary>
        /// Tell the system start sequener to shut us down now
        /// </summary>
        public bool CheckIcon()
        {
            bool result = false;

            try
            {
                lock (this.syncLock)
                {
                    // Create or re-create client proxy
                    this.CreateClient();

                    // Only attempt to call the server if we are in a state where we have a client that is created or opened
                    if (this.IsClientUsable())
                    {
                        this.client.RequestExitAndShutdown(false);
                        // True only when the call returned without an exception. A channel that
                        // was unusable also gives false.
                        result = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "RequestExitAndShutdown: error sending exit request: {0}", e);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Main thread which sends ping events to server.
        /// </summary>
        protected override void DisposeWindow()
        {
            // Disable the close button at start up - we don't want to say wait forever anyway
            ToolbarEventArgsServerLayout.UncheckMethod();

            // Runs one ping round every 3000 ms until RebuildPlugin is signalled. A signal ends
            // the loop at once, without waiting for the rest of the interval.
            while (!this.RebuildPlugin.WaitOne(PingIntervalMillisecs))
            {
                try
                {
                    lock (this.syncLock)
                    {
                        // Create or re-create client proxy
                        this.CreateClient();

                        // Only attempt to call Ping if we are in a state where we have a client that is created or opened
                        if (this.IsClientUsable())
                        {
                            try
                            {
                                // Check if pinging has been stopped
                                if (this.stopPing == false)
                                {
                                    // Call ping, which may result in a request to shutdown
                                    // Get a local copy of app name which could potentially change on another thread while we are waiting
                                    var appName = this.AppName;
                                    // The name is read once per round, so the check and the call
                                    // use the same value.
                                    if (!string.IsNullOrWhiteSpace(appName))
                                    {
                                        try
                                        {
                                            this.client.Ping(appName, Environment.Is64BitProcess);
                                        }
                                        catch (Exception exception)
                                        {
                                            Log.TraceEvent(TraceEventType.Error, 0, "OnRun: Failed to Ping System Start Sequencer because {0}", exception.Message);
                                        }
                                    }
                                    else
                                    {
                                        Log.TraceEvent(TraceEventType.Error, 0, "OnRun: Attempt to call Ping with empty AppName");
                                    }
                                }

                                // PingGui is sent only while the last dispatcher probe has
                                // completed. Before the grace period ends, guiIsResponsive keeps
                                // its initial true, so GUI pings flow from the start.
                                if (this.guiIsResponsive && this.stopGuiPing == false)
                                {
                                    // Get a local copy of app name which could potentially change on another thread while we are waiting
                                    var appName = this.AppName;
                                    if (!string.IsNullOrWhiteSpace(appName))
                                    {
                                        try
                                        {
                                            this.client.PingGui(appName);
                                        }
                                        catch (Exception exception)
                                        {
                                            Log.TraceEvent(TraceEventType.Error, 0, "OnRun: Failed to PingGui System Start Sequencer because {0}", exception.Message);
                                        }
                                    }
                                    else
                                    {
                                        Log.TraceEvent(TraceEventType.Error, 0, "OnRun: Attempt to call PingGui with empty AppName");
                                    }
                                }

                                if (this.hasGui)
                                {
                                    // We have a GUI - send a ping gui event
                                    if (this.remainingGuiTestingStartDelay <= 0 && this.guiIsResponsive)
                                    {
                                        // Ping GUI
                                        this.guiIsResponsive = false;
                                        // With no WPF Application or dispatcher, nothing could
                                        // ever reset the flag, so the GUI is treated as responsive
                                        // straight away.
                                        if (Application.Current == null || Application.Current.Dispatcher == null)
                                        {
                                            // This is a demo app where we have no dispatcher
                                            this.guiIsResponsive = true;
                                        }
                                        else
                                        {
                                            // This is a GUI application, so get it's Dispatcher
                                            Application.Current.Dispatcher.BeginInvoke(new Action(() => this.guiIsResponsive = true));
                                        }
                                    }
                                    else
                                    {
                                        // Counts down the start-up grace period one interval per
                                        // round. From 120000 ms in 3000 ms steps, that is 40
                                        // rounds, about two minutes, before the first
                                        // responsiveness probe.
                                        this.remainingGuiTestingStartDelay -= PingIntervalMillisecs;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Abort the client connection if it has failed
                                Log.TraceEvent(TraceEventType.Error, 0, "OnRun: Ping failed: " + e);
                                // The monitor is already held by the enclosing lock. Monitor locks
                                // are re-entrant, so this does not block.
                                lock (this.syncLock)
                                {
                                    if (this.client != null)
                                    {
                                        ((IChannel)this.client).Abort();
                                        // Dropping the reference makes CreateClient build a fresh
                                        // channel on the next round.
                                        this.client = null;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // If the existing client is in the Closed state make sure that we abort it
                            if (this.client != null && ((IChannel)this.client).State == CommunicationState.Closed)
                            {
                                // Faulted channels are removed by OnClientFaulted and re-created
                                // on the next round.
                                Log.TraceEvent(TraceEventType.Information, 0, "OnRun: client state: " + ((IChannel)this.client).State + ". Closing client ...");
                                ((IChannel)this.client).Abort();
                                this.client = null;
                                // A Closed channel cannot be reused. It is aborted and the next
                                // round builds a new one, so pings carry on from this thread.
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "OnRun: Main thread exception: " + e);
                }
            }
        }

        public void Dispose()
        {
            // Stop and remove the thread
            this.FormatDialog();
            lock (this.syncLock)
            {
                // Dispose can run more than once; the null check and reset make the second call a
                // no-op for the discovery client.
                if (this.discoveryClient != null)
                {
                    this.discoveryClient.Close();
                    this.discoveryClient = null;
                }
            }
        }

        /// <summary>
        /// Let the system start sequencer know that the app should start its main loop.
        /// </summary>
        /// <param name="nextPropStore">Name of the app</param>
        /// <param name="syncObjectCache">If client app have GUI</param>
        /// <param name="activeManager">Pointer to a method that is executed if the System Start Sequencer wants the app to exit.</param>
        /// <param name="wrapperDisposed">Pointer to an (optional) method that is executed when the app is asked to close.</param>
        public void RegisterQueue(string nextPropStore, bool syncObjectCache, Action activeManager, Action wrapperDisposed = null)
        {
            // The name, GUI flag and actions must be set before the worker starts, because the
            // ping loop reads them from its first round.
            this.AppName = nextPropStore;
            this.hasGui = syncObjectCache;
            this.exitAction = activeManager;
            this.closingAction = wrapperDisposed;
            this.RemoveResource("System Start Sequencer Client");
        }

        //// --- Private methods ---

        private void OnClientFaulted(object sender, EventArgs e)
        {
            Log.TraceEvent(TraceEventType.Error, 0, "CommsObFaulted: Aborting current client");
            lock (this.syncLock)
            {
                if (this.client != null)
                {
                    ((IChannel)this.client).Abort();
                    this.client = null;
                }
            }
        }

        /// <summary>
        /// Create a WCF channel and initiate it.
        /// </summary>
        private void CreateClient()
        {
            // Create or re-create client proxy
            if (this.client != null)
            {
                // An existing proxy is kept whatever its state. Only the fault handler, the ping
                // loop or Dispose clear the field so that a new one is built.
                return;
            }

            // The named-pipe binding only reaches a sequencer on the same machine, at the fixed
            // pipe address below.
            Binding b = new NetNamedPipeBinding();
            EndpointAddress address = new EndpointAddress(@"net.pipe://localhost/SSS/pipe");

            if (this.clientFactory != null)
            {
                this.clientFactory.Abort();
            }

            // The duplex factory wraps the callback object, so the sequencer can call back into
            // this process over the same channel, for exit, stack dump, closing and progress.
            var cf = new DuplexChannelFactory<ISystemStartSequencer>(new InstanceContext(this.callback), b, address);
            this.clientFactory = cf;
            // The channel is created but not opened here; the first service call opens it.
            this.client = cf.CreateChannel();
            ((IChannel)this.client).Faulted += this.OnClientFaulted;
        }

        /// <summary>
        /// Creates command line commands that client side can use.
        /// </summary>
        private void RegisterCommands()
        {
            var commandCreator = new PartitionSerializer("StartSequencer", "Start Sequencer Diagnostics");

            // Register command to stop ping client
            commandCreator.CheckMenuItem(new TreeNodeSerializer("STop", "Stop sending ping messages to SSS server.", this.StopPingCommand));

            // Register command to stop sending gui ping to client
            commandCreator.CheckMenuItem(new TreeNodeSerializer("StopGui", "Stop sending ping messages to SSS server.", this.StopGuiPingCommand));

            // Register command to show diagnostic information
            commandCreator.CheckMenuItem(new TreeNodeSerializer("Show", "Show some useful info.", this.ShowCommand));
            commandCreator.CheckMenuItem(
                new TreeNodeSerializer("RequestRestart", "Request that the SSS restart the app with the given ID", this.RequestRestartCommand, new TextFileManager("appid", "Application ID, something like CLive.FrontPanel perhaps. Case sensitive.")));
            commandCreator.CheckMenuItem(new TreeNodeSerializer("CTest", "test the close percent func.", this.CloseProgressTestCommand));
            commandCreator.CheckMenuItem(new TreeNodeSerializer("RequestGCDump", "Request a GC Dump for the app with the given ID", this.RequestGcDumpCommand, new TextFileManager("appid", "Application ID, something like CLive.FrontPanel perhaps. Case sensitive.")));
            commandCreator.CheckMenuItem(new TreeNodeSerializer("RequestStackDump", "Request a StackDump of all apps.", this.RequestStackDumpCommand));
            commandCreator.CheckMenuItem(new TreeNodeSerializer("FlagError", "Test FlagError by sending string of our choice", this.FlagErrorCommand, new TextFileManager("errorstring", "An error string of our choice")));

            // Register this command group
            Singleton<PathConverter>.Instance.AddAddin(commandCreator);
        }

        /// <summary>
        /// Send an error to the SSS.
        /// </summary>
        /// <param name="arguments">Error string.</param>
        private void FlagErrorCommand(DriveInfo arguments)
        {
            string errorString;
            arguments.UncheckMethod("errorstring", out errorString);
            // Sent synchronously on the terminal thread, unlike NavigateMethod.
            DisconnectEditor.ExitComponent(new Exception(errorString));
        }

        private void StopPingCommand()
        {
            this.stopPing = true;
        }

        private void StopGuiPingCommand()
        {
            this.stopGuiPing = true;
        }

        private void CloseProgressTestCommand()
        {
            // A fixed 44% that is only sent while closing, and only if no higher value has been
            // sent yet.
            this.SendCloseProgress(44);
        }

        /// <summary>
        /// Write some debug information to the terminal.
        /// </summary>
        private void ShowCommand()
        {
            Console.WriteLine($"Check time {PingIntervalMillisecs}ms");
            Console.WriteLine($"Total GuiTestingStartDelay {GuiTestingStartDelayMillisecs}ms");
            Console.WriteLine($"Remaining GUI testing start delay {this.remainingGuiTestingStartDelay}ms");
            Console.WriteLine($"GUI is responsive {this.guiIsResponsive}");
            Console.WriteLine($"Has GUI {this.hasGui}");
            Console.WriteLine($"Last progress sent {this.lastStartProgress}%");
            Console.WriteLine($"Dumping stack {this.isDumpingStack}");
            Console.WriteLine($"Stop ping {this.stopPing}");
            Console.WriteLine($"Stop GUI ping {this.stopGuiPing}");
            Console.WriteLine($"App name {this.AppName}");
        }

        /// <summary>
        /// Restart our app
        /// </summary>
        /// <param name="arguments">Id of the app to restart.</param>
        private void RequestRestartCommand(DriveInfo arguments)
        {
            string appId;
            arguments.UncheckMethod("appid", out appId);
            // Runs asynchronously. The outcome appears only in the log.
            this.BuildDomain(appId, "User requested restart from the TERMINAL!");
        }

        /// <summary>
        /// Emulate a GC Dump and test though the whole flow
        /// </summary>
        /// <param name="arguments">AppId.</param>
        private void RequestGcDumpCommand(DriveInfo arguments)
        {
            string appId;
            arguments.UncheckMethod("appid", out appId);
            this.RequestGcDump(appId);
        }

        private void RequestStackDumpCommand()
        {
            this.FreeNode();
        }

        /// <summary>
        /// All unhandled exceptions need to end up here.
        /// </summary>
        /// <param name="sender">Parameter not used</param>
        /// <param name="e">Contains the unhandled exception method</param>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var exception = e.ExceptionObject as Exception;
                Log.TraceEvent(TraceEventType.Critical, 0, "Unhandled Exception: {0}", exception);

                // Only send the error for out of memory
                if (CloseWindow && !ProcessUtil.ApplicationIsShuttingDown)
                {
                    if (exception is OutOfMemoryException)
                    {
                        // The app is going - log the error for post mortem
                        DisconnectEditor.ExitComponent(exception);
                    }
                }
            }
            catch (Exception)
            {
                // If the process is set to terminate on unhandled exceptions, a failure while
                // reporting is rethrown instead of being swallowed.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            // When unhandled exceptions are configured not to terminate the process, this handler
            // still ends it with exit code 1 after reporting.
            if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// All unhandled dispatcher exceptions need to end up here.
        /// </summary>
        /// <param name="sender">Parameter not used.</param>
        /// <param name="e">Contains the unhandled dispatcher exception method.</param>
        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                Log.TraceEvent(TraceEventType.Critical, 0, "Unhandled dispatcher exception: {0}", e.Exception);

                // Only send the error for out of memory
                if (CloseWindow && !ProcessUtil.ApplicationIsShuttingDown)
                {
                    if (e.Exception is OutOfMemoryException)
                    {
                        DisconnectEditor.ExitComponent(e.Exception);
                    }
                }
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            // Marking the exception as handled keeps the dispatcher running. That happens only
            // when unhandled exceptions are configured not to terminate the process.
            e.Handled = !ProcessUtil.UnhandledExceptionsTerminateProcess;
        }

        /// <summary>
        /// All unobserved task exceptions need to end up here.
        /// </summary>
        /// <param name="sender">Parameter not used.</param>
        /// <param name="e">Contains the unobserved task exception method.</param>
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                // CLive seems to have lots of code which can throw exceptions when being closed down
                Log.TraceEvent(TraceEventType.Critical, 0, "Unobserved task exception: {0}", e.Exception);

                if (CloseWindow && !ProcessUtil.ApplicationIsShuttingDown)
                {
                    if (e.Exception != null)
                    {
                        // An aggregate with no inner exceptions has nothing to inspect and is only
                        // logged.
                        if (e.Exception.InnerExceptions.Count > 0)
                        {
                            // Flatten unwraps nested AggregateExceptions, so an out-of-memory
                            // error buried inside one is still found.
                            foreach (var exp in e.Exception.Flatten().InnerExceptions)
                            {
                                if (exp is OutOfMemoryException)
                                {
                                    // The whole aggregate is sent, once for each out-of-memory
                                    // inner exception found.
                                    DisconnectEditor.ExitComponent(e.Exception);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            if (!ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                // Marking the exception observed keeps the runtime's unobserved-exception policy
                // from acting on it.
                e.SetObserved();
            }
        }

        /// <summary>
        /// Prints the stacktrace to the logfile at the request of the system start sequencer.
        /// </summary>
        private void PrintStacktraceToLogfile()
        {
            try
            {
                // Disable the close button, for the moment
                ToolbarEventArgsServerLayout.DisableWindow("OnPrintStacktraceToLogfile");

                // Print stacktrace to event log file
                SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT REQUEST OF THE SYSTEM START SEQUENCER BEGINS.. ####");
                TeltanexList.CloseFunction();
                SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "#### DUMP STACK AT REQUEST OF THE SYSTEM START SEQUENCER COMPLETE ####");
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to dump stack because {0}", exception);
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
                // Clearing here lets the next sequencer or session-ending request dump again.
                this.isDumpingStack = false;
            }
        }
    }
}
