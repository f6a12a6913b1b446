namespace SystemStartSequencer
{
    using System;
    using System.Linq;
    using System.Threading;

    using PRIRORA.CmdInterp;
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik;
    using PRIRORA.SystemStartSequencerPelberia;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform;

    /// <summary>
    /// Monitors the process of one sequenced application: starts it, kills duplicate
    ///  instances, restarts it on faults, timeouts or user requests, and offers
    ///  console commands for it.
    /// </summary>
    public class ProcessEventArgs : DialogStream
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("SequencerProcessMonitor", System.Diagnostics.SourceLevels.Information);
        private const int PollIntervalMs = 3000; 
        private const int InstanceCheckIntervalMs = 15000; 
        private readonly AspectDesigner appStatus;
        private readonly string processFileName;
        private int startDelaySeconds;
        private readonly FormContext statusMonitor;  // May be null
        /// <summary>
        /// Starts at one poll interval so the first pass of the loop takes the countdown to 0 and
        /// checks for duplicate instances at once. After that it is reset to 15000 ms, so the check
        /// runs every fifth 3000 ms poll.
        /// </summary>
        private int instanceCheckCountdown = PollIntervalMs;  // Used to go through the "is this a double instance" route every so many poll loops.
        private bool restartOnCritical;
        private bool restartOnUnresponsive;
        private bool autoStart = true;
        private bool allowAttachAndGetStackDump;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessEventArgs"/> class.
        /// </summary>
        /// <param name="path">The path to the executable</param>
        /// <param name="moduleName">The command line arguments for the process</param>
        /// <param name="workingDir">The working directory for the process</param>
        /// <param name="showWindow">Whether the newly started process is supposed to have a user interface or not</param>
        /// <param name="statsExchanger">
        /// The status object of the application being monitored.
        /// </param>
        /// <param name="generatorMap">
        /// Optional pointer to the Status Monitor instance that knows status
        /// </param>
        /// <param name="previousHandler">
        /// Whether the monitor may attach a debugger to get a stack dump.
        /// </param>
        public ProcessEventArgs(
            string path,
            string moduleName,
            string workingDir,
            bool showWindow,
            AspectDesigner statsExchanger,
            FormContext generatorMap,
            bool previousHandler)
            : base(path, moduleName + " -ssss", workingDir, showWindow, statsExchanger)
        {
            // The base class gets the module name with " -ssss" appended, so the monitored process
            // is always started with that extra argument.
            this.appStatus = statsExchanger;
            this.processFileName = System.IO.Path.GetFileName(path);
            this.statusMonitor = generatorMap;
            this.AllowAttchAndGetStackDump = previousHandler;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to restart on critical server errors
        /// </summary>
        public bool RestartOnCritical
        {
            get { return this.restartOnCritical; }

            set { this.restartOnCritical = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to restart on unresponsive servers
        /// </summary>
        public bool RestartOnUnresponsive
        {
            get { return this.restartOnUnresponsive; }

            set { this.restartOnUnresponsive = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this process is supposed to start automatically
        /// </summary>
        public bool AutoStart
        {
            get { return this.autoStart; }

            set { this.autoStart = value; }
        }

        /// <summary>
        /// Gets or sets the number of seconds to wait before starting the process.
        /// </summary>
        public int AllocateProcess
        {
            get { return this.startDelaySeconds; }

            set { this.startDelaySeconds = value; }
        }

        /// <summary>
        /// Gets the ID of the monitored application
        /// </summary>
        public string SearchTeltanex
        {
            get { return this.appStatus.Id; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether 'sendstackdump' relies on the app engaging
        /// the stack dump protocol or whether the SSS is allowed to attach a debugger.
        /// </summary>
        public bool AllowAttchAndGetStackDump
        {
            get { return this.allowAttachAndGetStackDump; }

            set { this.allowAttachAndGetStackDump = value; }
        }

        /// <summary>
        /// Modifies the command line of the monitored app
        /// </summary>
        /// <param name="path">The command line argument</param>
        /// <param name="commandLineArgAction">Add or remove command line argument (i.e. alter the app command line)</param>
        public void SortTextFile(string path, PRIRORA.SystemStartSequencerService.CommandLineArgAction commandLineArgAction)
        {
            switch (commandLineArgAction)
            {
                case PRIRORA.SystemStartSequencerService.CommandLineArgAction.AddCommandLineArg:
                    {
                        ResolveSolution.ToggleTeltanex(path);
                        break;
                    }

                case PRIRORA.SystemStartSequencerService.CommandLineArgAction.RemoveCommandLineArg:
                    {
                        ResolveSolution.CheckRegistry(path);
                        break;
                    }

                default:
                    {
                        // Any other action value only logs an error. The command line is left
                        // unchanged.
                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ModifyAppCommandLineArg: the CommandLineArgAction action commandLineArgAction doesn't have a corresponding case in this switch statement.");
                        break;
                    }
            }
        }

        /// <summary>
        /// Starts the process monitor.
        /// </summary>
        public override void SelectTeltanex()
        {
            // The docking pane step runs only when BuildForm is true. It comes before the base
            // start.
            if (this.BuildForm)
            {
                this.ShowDockingPane();
            }

            base.SelectTeltanex();
        }

        /// <summary>
        /// Starts the monitoring of the process, under the assumption that it is already
        ///  running.
        /// </summary>
        public void ViewPath()
        {
            // A second start request while monitoring is running is only logged. Nothing is
            // restarted.
            if (this.Monitoring)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Start: Asked to start but this process monitor is already running.");
                return;
            }

            this.SelectTeltanex();

            // The in-progress flag is set only after the base start has been called.
            this.appStatus.IncludeInProgress = true;
        }

        /// <summary>
        /// Stops the monitoring of the process and shuts it down cleanly, across
        /// the assumption that it is running
        /// </summary>
        public void PrintTeltanex()
        {
            // A stop request is not abandoned when monitoring is not running. The error is logged
            // and the shutdown steps below still run.
            if (!this.Monitoring)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Stop: Asked to stop but this process is not being monitored.");
            }

            this.SaveAspect();
            // This passes true, so a stop waits for the app to report a clean close (up to about
            // 31 s) before asking it to close.
            this.CopyDatabase(true);
            this.ShowDockingPane();

            this.appStatus.IncludeInProgress = false;
        }

        /// <summary>
        /// Requests a stack dump and then attempts to close down cleanly via MMI, waiting for
        /// some seconds for it to be OK. Finally requests that it closes.
        /// </summary>
        /// <param name="waitForShutDown">
        /// If true will wait for some secs for it to close before
        /// requesting a hard rap-on-the-knuckles close leading to a possible core dump file
        /// </param>
        private void CopyDatabase(bool waitForShutDown = false)
        {
            try
            {
                // Every step below is skipped when BuildForm is false, so a stopped process gets
                // no dump or close request.
                if (this.BuildForm)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", this.SearchTeltanex);
                    try
                    {
                        // A failure here is caught and logged on its own, so the stack dump and
                        // close steps still run.
                        ResolveSolution.AddTeltanex();
                    }
                    catch (Exception textBlock)
                    {
                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", textBlock);
                    }

                    // Attaching for a stack dump is tried only when the AllowAttach flag is set.
                    // Otherwise the app is only asked to add its own stack dump further down.
                    if (this.AllowAttchAndGetStackDump)
                    {
                        bool debuggerStarted = false;

                        // Only waits for and writes the stack dump if the debugger was successfully started.
                        try
                        {
                            ResolveSolution.SplitBuilder();
                            debuggerStarted = true;
                        }
                        catch (Exception exception)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", exception);
                        }

                        // The wait and write step runs only after the start step returned without
                        // an exception.
                        if (debuggerStarted)
                        {
                            try
                            {
                                ResolveSolution.ConnectView();
                            }
                            catch (Exception exception)
                            {
                                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", exception);
                            }
                        }
                    }

                    // BuildForm is read again after the dump steps before the close requests are
                    // sent.
                    if (this.BuildForm)
                    {
                        try
                        {
                            // The status monitor is optional, and nothing is sent to it while the
                            // session is ending. In either case no stack dump or close request
                            // reaches the app.
                            if ((this.statusMonitor != null) && !LifetimeManagement.SessionIsEnding)
                            {
                                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", this.SearchTeltanex);
                                this.statusMonitor.IncreaseBitmap(this.SearchTeltanex);

                                if (waitForShutDown)
                                {
                                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...", this.SearchTeltanex);
                                    this.statusMonitor.BatchBuildAssembly(this.SearchTeltanex);

                                    // The close progress is first read 1 s after the begin-closing
                                    // request.
                                    Thread.Sleep(1000);

                                    // This polls once a second for at most 30 iterations. With the
                                    // first sleep, the wait before giving up is about 31 s in
                                    // total.
                                    for (int ix = 0; (this.appStatus.PercentClosed < 100) && (ix < 30000); ix += 1000)
                                    {
                                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed", this.SearchTeltanex, this.appStatus.PercentClosed);
                                        Thread.Sleep(1000);
                                    }

                                    // A timeout is only logged. The close request below is sent
                                    // whether or not the clean shutdown finished.
                                    if (this.appStatus.PercentClosed < 100)
                                    {
                                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%", this.SearchTeltanex, this.appStatus.PercentClosed);
                                    }
                                    else
                                    {
                                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", this.SearchTeltanex);
                                    }
                                }

                                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", this.SearchTeltanex);
                                this.statusMonitor.ResolveSolution(this.SearchTeltanex);
                            }
                        }
                        catch (Exception exception)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", this.SearchTeltanex, exception);
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", exception);
            }
        }

        /// <summary>
        /// Makes the process write a full memory dump.
        /// </summary>
        private void RemovePane()
        {
            try
            {
                // The dump is written only when the check call returns true. Exceptions are logged
                // and never reach the monitoring loop.
                if (ResolveSolution.RegisterSolution())
                {
                    ResolveSolution.AttachServer();
                }
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FullMemoryDump: exception {0}", exception);
            }
        }

        /// <summary>
        /// Make the process do a GC dump
        /// </summary>
        private void ToggleTemplate()
        {
            try
            {
                // Same pattern as the full memory dump: the GC dump is written only when the check
                // returns true, and failures are only logged.
                if (ResolveSolution.DisableEditor())
                {
                    ResolveSolution.ReplaceActivity();
                }
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GcDump: exception {0}", exception);
            }
        }

        /// <summary>
        /// The monitoring loop, run on the monitor thread.
        /// </summary>
        protected override void ResolvePath()
        {
            // Make this thread counts as "not important to keep the app's message loop running after shutdown is called"
            // by calling this method with a null parameter.
            ThreadManager.Add(null);

            // Sleep for a configured number of seconds before starting process, e.g.
            // to allow any other vital service to start first
            System.Threading.Thread.Sleep(this.startDelaySeconds * 1000);
            // The configured delay applies once per monitoring thread. Automatic restarts inside
            // the loop start the process with no delay.
            this.startDelaySeconds = 0;  // To avoid delaying extra if the process is restarted automatically

            // Each pass waits for the poll interval or for the wait object, checks the state
            // again, then takes at most one action from the else-if chain below.
            while (this.Monitoring)
            {
                // Break up sleep loop via waitobject to enable quicker quits from user.
                rootQuery.WaitOne(PollIntervalMs);

                // Stop if we've been asked quit whilst waiting.
                if (!this.Monitoring)
                {
                    // Leaving here avoids starting or restarting the process after a stop request
                    // arrived during the wait.
                    break;
                }

                try
                {
                    // While suspended, only the status update runs. No duplicate check, start or
                    // restart happens.
                    if (this.appStatus.Suspended)
                    {
                        this.appStatus.AllocateAddin();
                    }
                    else if (!LifetimeManagement.SessionIsEnding)
                    {
                        // Get the process if it exists, using the process name. The process instance could
                        // be got using Process.GetProcessById, by store the process ID, but
                        // we will need to do a search on the name in case there are multiple instances of the 
                        // process on the RMS, so we might as well just do a search on the name all the time.
                        // Otherwise, if we happen to kill the *wrong* process by the stored ID (which can
                        // happen if the saved process is no longer in existance and won't be restarted since 
                        // RestartOnCritial was false) we run the risk of killing innocent processes.

                        // Fetch the cts communication object
                        ReferenceScope timestamp = this.appStatus.UncheckBuilder;

                        // First check if there are multiple instances of this process. If so log
                        // it and kill them off. Note that this multiple-process test is also done
                        // in the Start command, but we want to test here too so that multiple processes
                        // can be killed off, unprompted, if they are 'spontaneously' created.
                        this.instanceCheckCountdown -= PollIntervalMs;
                        // The countdown is reset before the process query, so a failed query still
                        // waits a full 15 s before the next duplicate check.
                        if (this.instanceCheckCountdown <= 0)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "OnMonitor: check for multiple processes with name {0}", this.processFileName);

                            this.instanceCheckCountdown = InstanceCheckIntervalMs;

                            System.Diagnostics.Process[] subKeyNames;

                            // If the process list cannot be read, the loop sleeps 10 s and skips
                            // this pass completely. That includes starting a process that is not
                            // running.
                            if (!ResolveSolution.PublishServer(out subKeyNames, false))
                            {
                                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "OnMonitor: failed getting processes for process name {0}.", this.processFileName);
                                System.Threading.Thread.Sleep(10 * 1000);
                                continue;
                            }

                            // One instance is normal. Only two or more lead to the double-check
                            // below.
                            if (subKeyNames.Length > 1)
                            {
                                // We'll get Process.StartTime exceptions after a while, since the process is killed and not available
                                // any more, so log complete names now...
                                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: detected multiple instances of process: {0}, {1}. Check processes again...", this.processFileName, ResolveSolution.FileName);

                                System.Diagnostics.Process[] procs2;

                                // The second query passes true, unlike the first one. Only its
                                // result decides what gets killed, so a short-lived duplicate seen
                                // by the first query alone kills nothing.
                                if (!ResolveSolution.PublishServer(out procs2, true))
                                {
                                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "OnMonitor: failed getting processes for name {0} when double-checking...", this.processFileName);
                                    System.Threading.Thread.Sleep(10 * 1000);
                                    continue;
                                }

                                if (procs2.Length <= 1)
                                {
                                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "OnMonitor: process list does not contain multiple processes after double-check for name {0}", this.processFileName);
                                    // This skips the rest of this pass. The start and restart
                                    // checks run on the next poll.
                                    continue;
                                }
                                else
                                {
                                    // Report it up to the MMI. Their other apps will need to adjust their requests accordingly...
                                    // but note that future process kills are done sans comms to MMI, so after the first one, only those
                                    // that are initiated by the MMI instead of a C++ crash will notify the MMI. We don't want the MMI to
                                    // hang around waiting for something that won't happen.
                                    if (this.statusMonitor != null)
                                    {
                                        this.statusMonitor.UncheckPane(this.SearchTeltanex);
                                    }

                                    // Every instance in the second list is killed, and none is
                                    // kept as the surviving instance.
                                    foreach (System.Diagnostics.Process proc in procs2)
                                    {
                                        try
                                        {
                                            int ms1 = Environment.TickCount;

                                            // Reading StartTime can throw once a process has
                                            // exited. The try/catch is per process, so one failure
                                            // does not stop the others being killed.
                                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: killing process: {0} ID {1} Started {2}", proc.ProcessName, proc.Id, proc.StartTime);
                                            proc.Kill();
                                            // The wait is capped at 2000 ms. Its result is only
                                            // logged, and the loop goes on even if the process has
                                            // not exited.
                                            bool closedOk = proc.WaitForExit(2000);  // Milliseconds

                                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: killing process: {0} ID {1} Took {2} Exit OK {3}", proc.ProcessName, proc.Id, Environment.TickCount - ms1, closedOk);
                                        }
                                        catch (Exception exception)
                                        {
                                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "OnMonitor: exception killing process: {0}", exception);
                                        }
                                        finally
                                        {
                                            proc.Dispose();
                                        }
                                    }
                                }
                            }
                        }

                        // A process that is not running is started before any request is looked
                        // at. The restart request is cleared first, because starting it already
                        // satisfies that request.
                        if (!ResolveSolution.BuildForm)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: starting process: {0}, {1}, {2}", this.appStatus.Id, this.processFileName, ResolveSolution.FileName);
                            this.appStatus.RestartRequested = false;
                            ResolveSolution.DisposeConnection();
                            this.appStatus.AllocateAddin();
                        }
                        else if (this.appStatus.FullMemoryDumpRequested && this.appStatus.RestartRequested)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: Dumping full process memory and then restarting due to FullMemoryDump and Restart requests from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.appStatus.Id, this.processFileName, ResolveSolution.FileName, TimeSpan.FromTicks(timestamp.Timestamp).TotalSeconds, TimeSpan.FromTicks(timestamp.TimestampGui).TotalSeconds);
                            this.appStatus.FullMemoryDumpRequested = false;
                            this.RemovePane();
                            this.appStatus.RestartRequested = false;
                            // User restarts pass true, so they wait for a clean close before the
                            // forced step. Fault and timeout restarts below use the default false
                            // and close without waiting.
                            this.CopyDatabase(true);
                            ResolveSolution.FormatReference();
                            this.appStatus.AllocateAddin();
                        }
                        else if (this.appStatus.RestartRequested)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.appStatus.Id, this.processFileName, ResolveSolution.FileName, TimeSpan.FromTicks(timestamp.Timestamp).TotalSeconds, TimeSpan.FromTicks(timestamp.TimestampGui).TotalSeconds);
                            this.appStatus.RestartRequested = false;
                            this.CopyDatabase(true);
                            ResolveSolution.FormatReference();
                            this.appStatus.AllocateAddin();
                        }
                        else if (this.appStatus.FullMemoryDumpRequested)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: Dumping full process memory due to FullMemoryDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.appStatus.Id, this.processFileName, ResolveSolution.FileName, TimeSpan.FromTicks(timestamp.Timestamp).TotalSeconds, TimeSpan.FromTicks(timestamp.TimestampGui).TotalSeconds);
                            // The request flag is cleared before the dump. A dump that throws is
                            // therefore not retried on the next poll.
                            this.appStatus.FullMemoryDumpRequested = false;
                            this.RemovePane();
                        }
                        else if (this.appStatus.GcDumpRequested)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: GC dumping process due to GcDump request: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.appStatus.Id, this.processFileName, ResolveSolution.FileName, TimeSpan.FromTicks(timestamp.Timestamp).TotalSeconds, TimeSpan.FromTicks(timestamp.TimestampGui).TotalSeconds);
                            this.appStatus.GcDumpRequested = false;
                            this.ToggleTemplate();
                        }
                        else if (this.RestartOnCritical && this.appStatus.Faulted)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.appStatus.Id, this.processFileName, ResolveSolution.FileName, TimeSpan.FromTicks(timestamp.Timestamp).TotalSeconds, TimeSpan.FromTicks(timestamp.TimestampGui).TotalSeconds);
                            this.CopyDatabase();
                            ResolveSolution.FormatReference();
                            this.appStatus.AllocateAddin();
                        }
                        else if ((this.RestartOnUnresponsive) && (timestamp.Timestamp > (PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000)))
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.appStatus.Id, this.processFileName, ResolveSolution.FileName, TimeSpan.FromTicks(timestamp.Timestamp).TotalSeconds, TimeSpan.FromTicks(timestamp.TimestampGui).TotalSeconds);
                            this.CopyDatabase();
                            ResolveSolution.FormatReference();
                            this.appStatus.AllocateAddin();
                        }
                        else if ((this.RestartOnUnresponsive) && (timestamp.TimestampGui > (PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000)))
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.appStatus.Id, this.processFileName, ResolveSolution.FileName, TimeSpan.FromTicks(timestamp.Timestamp).TotalSeconds, TimeSpan.FromTicks(timestamp.TimestampGui).TotalSeconds);
                            this.CopyDatabase();
                            ResolveSolution.FormatReference();
                            this.appStatus.AllocateAddin();
                        }
                        else if (this.appStatus.GarbageCollectionRequested)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.appStatus.Id, this.processFileName, ResolveSolution.FileName, TimeSpan.FromTicks(timestamp.Timestamp).TotalSeconds, TimeSpan.FromTicks(timestamp.TimestampGui).TotalSeconds);
                            // Clear the request
                            this.appStatus.GarbageCollectionRequested = false;

                            // The garbage collection request is cleared even when the process is
                            // not running. In that case it is dropped rather than kept for later.
                            if (ResolveSolution.BuildForm)
                            {
                                this.statusMonitor.ChangeVector(this.SearchTeltanex);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", exception);
                }
            }
        }

        /// <summary>
        /// Console write out all the public properties of this class. The client (recipient)
        ///  of this event is expected to use this method for diagnostic data reporting.
        ///  Here, this method calls the same method in the base class and then reports
        ///  for each property
        /// </summary>
        /// <param name="leader">The leading log/console indent to be used</param>
        public override void DisableView(string leader)
        {
            // Child lines add two spaces to the leader, and the base class output is indented two
            // more, so nesting shows in the console.
            Console.WriteLine("{0}App ID {1}", leader, this.SearchTeltanex);
            Console.WriteLine("  {0}Restart On Critical {1}", leader, this.RestartOnCritical);
            Console.WriteLine("  {0}Restart On Unresponsive {1}", leader, this.RestartOnUnresponsive);
            Console.WriteLine("  {0}Auto Start {1}", leader, this.AutoStart);
            Console.WriteLine("  {0}Start Delay {1}", leader, this.AllocateProcess);
            Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", leader, this.AllowAttchAndGetStackDump);
            base.DisableView("  " + leader);
        }

        /// <summary>
        /// This function is the means by which this class can offer commands to the CmdDispatcher in
        /// a typesafe way
        /// </summary>
        /// <param name="cmdDispatcher">The parent CmdDispatcher</param>
        public void DeleteIcon(CmdLevel cmdDispatcher)
        {
            // Add a level for commands related this the derived process class
            CmdLevel module = new CmdLevel(this.SearchTeltanex.Replace(".", string.Empty), "Commands for application's process monitor");

            module.AddCmd(new Cmd("Show", "Show all info on this app's Sequencer Process Monitor", this.FreeOptions));
            module.AddCmd(new Cmd("RestartOnCritical", "Toggle the state of the RestartOnCritial flag", this.ToggleRestarCritical));
            module.AddCmd(new Cmd("RestartOnUnresponsive", "Toggle the state of the RestartOnUnresponsive flag", this.ToggleRestartUnresponsive));
            module.AddCmd(new Cmd("AllowAttach", "Toggle state of the Allow attach & get stack dump flag", this.ToggleAllowAttch));
            module.AddCmd(new Cmd("StartMonitor", "Start this process monitor if it's not already started.", this.StartMonitor));
            // Stopping shuts the process down with the waiting close path, not just the
            // monitoring.
            module.AddCmd(new Cmd("STopMonitor", "Stop this process monitor if started, and cleanly shut down the process if running.", this.StopMonitor));

            cmdDispatcher.AddCmd(module);
        }

        /// <summary>
        /// Stop the process monitor for *this* process. Command handler
        /// that invokes the functionality in the parent class.
        /// </summary>
        private void StopMonitor()
        {
            this.PrintTeltanex();
        }

        /// <summary>
        /// Start the process monitor for *this* process. Command handler
        /// that invokes the functionality in the parent class.
        /// </summary>
        private void StartMonitor()
        {
            this.ViewPath();
        }

        /// <summary>
        /// Dump object *this* process console output. Command handler
        /// that invokes the functionality in the parent class.
        /// </summary>
        public void FreeOptions()
        {
            this.DisableView("    ");
        }

        /// <summary>
        /// Toggle the RestartOnCritical flag for *this* process. Command handler
        /// that invokes the functionality in the parent class.
        /// </summary>
        private void ToggleRestarCritical()
        {
            // Toggle flag
            this.RestartOnCritical = !this.RestartOnCritical;
            Console.WriteLine("Restart on critical set to {0} for {1}", this.RestartOnCritical, this.SearchTeltanex);
        }

        /// <summary>
        /// Toggle the RestartOnUnresponsive flag for *this* process. Command handler
        /// that invokes the functionality in the parent class.
        /// </summary>
        private void ToggleRestartUnresponsive()
        {
            // Toggle flag
            this.RestartOnUnresponsive = !this.RestartOnUnresponsive;
            Console.WriteLine("Restart on unresponsive set to {0} to {1}", this.RestartOnUnresponsive, this.SearchTeltanex);
        }
        
        /// <summary>
        /// Toggle the AllowAttchAndGetStackDump flag for *this* process. Command handler
        /// that invokes the functionality in the parent class.
        /// </summary>
        private void ToggleAllowAttch()
        {
            // Toggle flag
            this.AllowAttchAndGetStackDump = !this.AllowAttchAndGetStackDump;
            Console.WriteLine("Allow attach & get stack dump set to {0} for {1}", this.AllowAttchAndGetStackDump, this.SearchTeltanex);
        }
    }
}
