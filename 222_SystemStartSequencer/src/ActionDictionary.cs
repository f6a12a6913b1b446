/*
 * Watches one guest executable from a polling loop and restarts, dumps or closes it according to
 * request flags and fault and ping state held on a shared guestState object. ViewPath and
 * FreeDrive start and stop the watch, and RebuildControl is the loop, which wakes about every 3
 * seconds. RequestStackDumpsAndCloseIfRunning gathers diagnostics and then sends close requests
 * through guestAppClient before a restart or stop. Request flags on guestState are cleared by the
 * loop as it acts on them, and each pass runs at most one branch of the request chain.
 * ReplaceClient registers console commands that show the settings, toggle the policy flags, and
 * start or stop the monitor.
 */
namespace SystemStartSequencer
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using PRIRORA.CmdInterp;
    using PRIRORA.SystemStartSequencerService;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform;
    using PRIRORA.Severity;
    using PRIRORA.SystemStartSequencerLib.Properties;

    /// <summary>
    /// An object that monitors an application and restarts it in reponse to certain events.
    /// </summary>
    public class ActionDictionary : ConfigTree
    {
        /// <summary>
        /// Shared by every instance, so trace output from all monitored apps goes to one source at
        /// Information level.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);

        /// <summary>
        /// Each monitor pass waits this long. The duplicate-process check runs once every
        /// processCheckIntervalMs / monitorIntervalMs = 15000 / 3000 = 5 passes.
        /// </summary>
        private const int monitorIntervalMs = 3000;
        private const int processCheckIntervalMs = 15000;
        private readonly IconCollection guestState;
        private readonly string processName;
        private int startDelaySeconds;
        private readonly StreamFactory guestAppClient;
        private bool restartOnCritical;
        private bool restartOnUnresponsive;
        private bool allowAttachAndGetStackDump;
        /// <summary>
        /// Starts at one interval rather than the full 15000, so the first pass counts it down to 0
        /// and runs the duplicate-process check at once.
        /// </summary>
        private int processCheckCountdownMs = monitorIntervalMs;
        private bool autoStart = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionDictionary"/> class. 
        /// </summary>
        public ActionDictionary(
            string exePath,
            string commandLineArgs,
            string configValue,
            bool configFlag,
            IconCollection guestState,
            StreamFactory guestAppClient,
            bool allowAttachAndGetStackDump)
            : base(exePath, commandLineArgs + " -ssss", configValue, configFlag, guestState)
        {
            // The same guestState is also passed to the base constructor. This class reads request
            // flags from it and writes them back to clear them once they have been handled.
            this.guestState = guestState;
            // Only the file name is kept, for example bin\Guest.exe gives Guest.exe, and it is
            // used in the trace messages.
            this.processName = Path.GetFileName(exePath);
            this.guestAppClient = guestAppClient;
            this.AllowAttchAndGetStackDump = allowAttachAndGetStackDump;
        }

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets flag indicating whether to restart this guest on
        /// receiving a critical guest event indicating a fatal error.
        /// </summary>
        public bool RestartOnCritical
        {
            get
            {
                return this.restartOnCritical;
            }

            set
            {
                this.restartOnCritical = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets flag indicating whether to restart this app when it doesn't send any data to the Sequencer
        /// on regular watchdog pings. This indicates a hang or stall or very heavy processing load.
        /// </summary>
        public bool RestartOnUnresponsive
        {
            get
            {
                return this.restartOnUnresponsive;
            }

            set
            {
                this.restartOnUnresponsive = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets flag indicating whether to start this app when the Sequencer starts.
        /// </summary>
        public bool AutoStart
        {
            get
            {
                return this.autoStart;
            }

            set
            {
                this.autoStart = value;
            }
        }

        /// <summary>
        /// Gets or sets number of seconds to wait after starting application before starting process monitor.
        /// </summary>
        public int UpdateBitmap
        {
            get
            {
                return this.startDelaySeconds;
            }

            set
            {
                // Consumed once by RebuildControl, which sleeps for value × 1000 ms and then
                // resets it to 0.
                this.startDelaySeconds = value;
            }
        }

        /// <summary>
        /// Gets a string identifier for this application to the GuestInControlState. It has only letters and
        /// numbers.
        /// </summary>
        public string GenerateAssembly
        {
            get
            {
                // Not stored here: it is read from guestState each time. It names the app in
                // traces, in guestAppClient requests and in the console command level.
                return this.guestState.Id;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets flag indicating whether to allow developers to
        /// attach to and get stack dumps from this application.
        /// </summary>
        public bool AllowAttchAndGetStackDump
        {
            get
            {
                return this.allowAttachAndGetStackDump;
            }

            set
            {
                this.allowAttachAndGetStackDump = value;
            }
        }

        /// <summary>
        /// Modify the normal command line args given to the guest app: pass in a custom
        /// or empty command line to start the exe instead.
        /// </summary>
        /// <param name="commandLineArg">Command line arg to pass on startup or empty command line</param>
        /// <param name="commandLineArgAction">Add to or remove from command line args</param>
        public void InsertStub(string commandLineArg, CommandLineArgAction commandLineArgAction)
        {
            // Only Add and Remove are handled. Any other value, such as an integer cast to the
            // enum, is logged as an error and the command line is left unchanged.
            switch (commandLineArgAction)
            {
                case CommandLineArgAction.Add:
                    this.UpdateOutline.PublishActivity(commandLineArg);
                    break;
                case CommandLineArgAction.Remove:
                    this.UpdateOutline.ExitControl(commandLineArg);
                    break;
                default:
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        $"ModifyAppCommandLineArg: the {nameof(CommandLineArgAction)} action {commandLineArgAction} doesn't have a corresponding case in this switch statement.");
                    break;
            }
        }

        /// <summary>
        /// Print all knowledge of the monitored application to the console.
        /// </summary>
        public override void PrintCommand()
        {
            // DisconnectFunction runs only when SelectServer is true, and always before the base
            // implementation.
            if (this.SelectServer)
            {
                this.DisconnectFunction();
            }

            base.PrintCommand();
        }

        /// <summary>
        /// Creates and starts a thread to monitor a process and restart it if it quits.
        /// </summary>
        public void ViewPath()
        {
            // A second start is refused and logged, so calling ViewPath twice never runs
            // PrintCommand twice for one running monitor.
            if (this.Monitoring)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    // Lint -e{705} // (Info -- Constant expression in operator)
                    "{0}: Asked to start but this process monitor is already running.",
                    "Start");
                return;
            }

            // The overridden PrintCommand runs first. Only after it returns is the guest marked as
            // included in progress.
            this.PrintCommand();

            this.guestState.IncludeInProgress = true;
        }

        /// <summary>
        /// Stop monitoring this process and shut it down.
        /// </summary>
        public void FreeDrive()
        {
            // The error is only logged. The shutdown steps below still run when the process is not
            // being monitored.
            if (!this.Monitoring)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0, 
                    // Lint -e{705} // (Info -- Constant expression in operator)
                    "{0}: Asked to stop but this process is not being monitored.",
                    "Stop");
            }

            this.IncreaseFunction();

            // Passing true makes the close wait for the guest's close progress, which can take
            // about 31 seconds, before DisconnectFunction runs.
            this.RequestStackDumpsAndCloseIfRunning(true);

            this.DisconnectFunction();

            this.guestState.IncludeInProgress = false;
        }

        /// <summary>
        /// Each diagnostic step has its own try, so a failure in one is logged and the later steps
        /// still run. The outer catch keeps any other exception from leaving this method, so its
        /// callers carry on with their restart or stop.
        /// </summary>
        private void RequestStackDumpsAndCloseIfRunning(bool waitForCleanClose = false)
        {
            try
            {
                if (this.SelectServer)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", this.GenerateAssembly);
                    try
                    {
                        // Runs whether or not AllowAttchAndGetStackDump is set. Only the
                        // InsertForm and TestOptions steps below depend on that flag.
                        this.UpdateOutline.AttachServer();
                    }
                    catch (Exception innerException)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", innerException);
                    }

                    if (this.AllowAttchAndGetStackDump)
                    {
                        bool stackDumpStarted = false;
                        try
                        {
                            this.UpdateOutline.InsertForm();
                            stackDumpStarted = true;
                        }
                        catch (Exception innerException)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", innerException);
                        }

                        // TestOptions is called only if InsertForm returned without throwing.
                        if (stackDumpStarted)
                        {
                            try
                            {
                                this.UpdateOutline.TestOptions();
                            }
                            catch (Exception innerException)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", innerException);
                            }
                        }
                    }

                    // SelectServer is checked again after the dump steps, so the close requests
                    // below are sent only if it still holds.
                    if (this.SelectServer)
                    {
                        try
                        {
                            // No requests are sent when there is no client or when the session is
                            // ending. In those cases the caller goes on with its next step without
                            // the guest being asked to close.
                            if (this.guestAppClient != null && !LifetimeManagement.SessionIsEnding)
                            {
                                traceSource.TraceEvent(TraceEventType.Information, 0,
                                    "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump",
                                    this.GenerateAssembly);
                                this.guestAppClient.DeleteBuilder(this.GenerateAssembly);

                                // Only callers passing true wait for close progress: FreeDrive and
                                // the user-requested restarts. Restarts after a fault or a ping
                                // timeout pass false and skip the wait.
                                if (waitForCleanClose)
                                {
                                    traceSource.TraceEvent(TraceEventType.Information, 0,
                                        "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...",
                                        this.GenerateAssembly);
                                    this.guestAppClient.DeletePlugin(this.GenerateAssembly);

                                    // Waits 1 s, then polls once a second while PercentClosed <
                                    // 100, for at most 30 polls. The longest wait is 1 + 30 = 31
                                    // s, and a guest that reaches 100% stops the loop early.
                                    Thread.Sleep(1000);
                                    // Wait for the guest app to tell us it's done closing...
                                    for (int totalSleepMs = 0; this.guestState.PercentClosed < 100 && totalSleepMs < 30000; totalSleepMs += 1000)
                                    {
                                        traceSource.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed", this.GenerateAssembly, this.guestState.PercentClosed);
                                        Thread.Sleep(1000);
                                    }

                                    // A timeout is only logged. The final UpdateOutline request
                                    // below is still sent either way.
                                    if (this.guestState.PercentClosed < 100)
                                    {
                                        traceSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%", this.GenerateAssembly, this.guestState.PercentClosed);
                                    }
                                    else
                                    {
                                        traceSource.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", this.GenerateAssembly);
                                    }
                                }

                                traceSource.TraceEvent(TraceEventType.Information, 0,
                                    "RequestStackDumpsAndCloseIfRunning: request that {0} closes",
                                    this.GenerateAssembly);
                                this.guestAppClient.UpdateOutline(this.GenerateAssembly);
                            }
                        }
                        catch (Exception e)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", this.GenerateAssembly, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", e);
            }
        }

        /// <summary>
        /// UncheckStream is called only when DisconnectPage returns true. Any exception is logged
        /// and not rethrown, so the monitor loop goes on.
        /// </summary>
        private void FullMemoryDump()
        {
            try
            {
                if (this.UpdateOutline.DisconnectPage())
                {
                    this.UpdateOutline.UncheckStream();
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "FullMemoryDump: exception {0}", e);
            }
        }

        /// <summary>
        /// Same pattern as FullMemoryDump: AttachConfig is called only if InsertPath returns true,
        /// and exceptions are only logged.
        /// </summary>
        private void GcDump()
        {
            try
            {
                if (this.UpdateOutline.InsertPath())
                {
                    this.UpdateOutline.AttachConfig();
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", e);
            }
        }

        /// <summary>
        /// Monitor a process in this thread method.
        /// </summary>
        protected override void RebuildControl()
        {
            // Registers this thread with ThreadManager before anything else, including the start
            // delay.
            ThreadManager.Add();

            // Pause on startup if we need to
            Thread.Sleep(this.startDelaySeconds * 1000);
            this.startDelaySeconds = 0;

            while (this.Monitoring && this.IsMonitorThread)
            {
                // Waits on lastPropStore for up to 3000 ms. The flags are tested again afterwards
                // because the monitor can be stopped during the wait.
                this.lastPropStore.WaitOne(monitorIntervalMs);
                if (!this.Monitoring || !this.IsMonitorThread)
                {
                    // wait time expired and monitoring set to false
                    continue;
                }

                try
                {
                    // A suspended guest gets DisposeAction and nothing else on this pass: no
                    // process check and no request handling.
                    if (this.guestState.Suspended)
                    {
                        this.guestState.DisposeAction();
                        continue;
                    }

                    // If the system is powering down, don't bother monitoring this guest,
                    if (LifetimeManagement.SessionIsEnding)
                    {
                        continue;
                    }

                    // Get the timestamps of the last ping associated with the guest
                    var header = this.guestState.LoadBuilder;

                    // Counts down 3000 ms per pass. For example 15000 → 12000 → … → 0 triggers the
                    // check and resets the countdown to 15000.
                    this.processCheckCountdownMs -= monitorIntervalMs;
                    if (this.processCheckCountdownMs <= 0)
                    {
                        // Ensure we don't have more than one of the processes we're monitoring
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "OnMonitor: check for multiple processes with name {0}", this.processName);
                        this.processCheckCountdownMs = processCheckIntervalMs;

                        Process[] knownProcesses;
                        // If the process list cannot be read, the loop sleeps another 10 s on top
                        // of the normal wait and skips the rest of the pass.
                        if (!this.UpdateOutline.NavigateEmulator(out knownProcesses, false))
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "OnMonitor: failed getting processes for process name {0}.", this.processName);
                            Thread.Sleep(10000);
                            continue;
                        }

                        // Duplicates are confirmed with a second lookup, this time passing true,
                        // before anything is killed.
                        if (knownProcesses.Length > 1)
                        {
                            traceSource.TraceEvent(TraceEventType.Information, 0, "OnMonitor: detected multiple instances of process: {0}, {1}. Check processes again...", this.processName, this.UpdateOutline.FileName);

                            Process[] processes;
                            if (!this.UpdateOutline.NavigateEmulator(out processes, true))
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, "OnMonitor: failed getting processes for name {0} when double-checking...", this.processName);
                                Thread.Sleep(10000);
                                continue;
                            }

                            if (processes.Length <= 1)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, "OnMonitor: process list does not contain multiple processes after double-check for name {0}", this.processName);
                                continue;
                            }

                            // Uses ?. so a missing client skips this request, and the kills below
                            // still happen.
                            this.guestAppClient?.OrderComponent(this.GenerateAssembly);

                            // Every process in the confirmed list is killed, not only the extra
                            // ones. Each gets up to 2 s to exit and is disposed in finally even if
                            // Kill throws.
                            foreach (Process p in processes)
                            {
                                try
                                {
                                    int nowMs = Environment.TickCount;
                                    traceSource.TraceEvent(TraceEventType.Information, 0, "OnMonitor: killing process: {0} ID {1} Started {2}", p.ProcessName, p.Id, p.StartTime);
                                    p.Kill();

                                    bool result = p.WaitForExit(2000);
                                    traceSource.TraceEvent(TraceEventType.Information, 0, "OnMonitor: killing process: {0} ID {1} Took {2} Exit OK {3}", p.ProcessName, p.Id, Environment.TickCount - nowMs, result);
                                }
                                catch (Exception e)
                                {
                                    traceSource.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception killing process: {0}", e);
                                }
                                finally
                                {
                                    p.Dispose();
                                }
                            }
                        }

                        // Disposes the Process objects from the first lookup once they have been
                        // used.
                        foreach (Process p in knownProcesses)
                        {
                            p.Dispose();
                        }
                    }

                    // This chain is ordered, and only the first matching branch runs per pass.
                    // Starting the app comes first, then user restart and dump requests, then GC
                    // dump, fault restart, ping and GUI timeouts, and finally a garbage-collection
                    // request.
                    if (!this.UpdateOutline.SelectServer)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "OnMonitor: starting process: {0}, {1}, {2}", this.guestState.Id, this.processName, this.UpdateOutline.FileName);
                        // The restart request is cleared when the app is started here, so a
                        // request made while it was not running does not restart it again on the
                        // next pass.
                        this.guestState.RestartRequested = false;
                        this.UpdateOutline.AllocateTemplate();
                        this.guestState.DisposeAction();
                    }
                    else if (this.guestState.RestartRequested && !this.guestState.FullMemoryDumpRequested)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.guestState.Id, this.processName, this.UpdateOutline.FileName, TimeSpan.FromTicks(header.Timestamp).TotalSeconds, TimeSpan.FromTicks(header.TimestampGui).TotalSeconds);
                        this.guestState.RestartRequested = false;
                        // The restart flag is cleared before the slow close, which can take up to
                        // 31 s, so the next pass does not start a second restart.
                        this.RequestStackDumpsAndCloseIfRunning(true);
                        this.UpdateOutline.FreeClient();
                        this.guestState.DisposeAction();
                        continue; // We want to sleep and check if we're supposed to be monitoring until the process has exited.
                    }
                    else if (this.guestState.FullMemoryDumpRequested && !this.guestState.RestartRequested)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            "OnMonitor: Dumping full process memory due to FullMemoryDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                            this.guestState.Id, this.processName, this.UpdateOutline.FileName, TimeSpan.FromTicks(header.Timestamp).TotalSeconds, TimeSpan.FromTicks(header.TimestampGui).TotalSeconds);
                        this.guestState.FullMemoryDumpRequested = false;
                        this.FullMemoryDump();
                    }
                    else if (this.guestState.FullMemoryDumpRequested && this.guestState.RestartRequested)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            "OnMonitor: Dumping full process memory and then restarting due to FullMemoryDump and Restart requests from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                            this.guestState.Id, this.processName, this.UpdateOutline.FileName, TimeSpan.FromTicks(header.Timestamp).TotalSeconds, TimeSpan.FromTicks(header.TimestampGui).TotalSeconds);
                        this.guestState.FullMemoryDumpRequested = false;
                        this.FullMemoryDump();
                        this.guestState.RestartRequested = false;
                        this.RequestStackDumpsAndCloseIfRunning(true);
                        this.UpdateOutline.FreeClient();
                        this.guestState.DisposeAction();
                        continue; // We want to sleep and check if we're supposed to be monitoring until the process has exited.
                    }
                    else if (this.guestState.GcDumpRequested)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "OnMonitor: GC dumping process due to GcDump request: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.guestState.Id, this.processName, this.UpdateOutline.FileName, TimeSpan.FromTicks(header.Timestamp).TotalSeconds, TimeSpan.FromTicks(header.TimestampGui).TotalSeconds);
                        this.guestState.GcDumpRequested = false;
                        this.GcDump();
                    }
                    else if (this.RestartOnCritical && this.guestState.Faulted)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.guestState.Id, this.processName, this.UpdateOutline.FileName, TimeSpan.FromTicks(header.Timestamp).TotalSeconds, TimeSpan.FromTicks(header.TimestampGui).TotalSeconds);
                        this.RequestStackDumpsAndCloseIfRunning(false);
                        this.UpdateOutline.FreeClient();
                        this.guestState.DisposeAction();
                        continue; // We want to sleep and check if we're supposed to be monitoring until the process has exited.
                    }
                    else if (this.RestartOnUnresponsive && (header.Timestamp > (Settings.Default.PingTimeoutMS * 10000)))
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.guestState.Id, this.processName, this.UpdateOutline.FileName, TimeSpan.FromTicks(header.Timestamp).TotalSeconds, TimeSpan.FromTicks(header.TimestampGui).TotalSeconds);
                        this.RequestStackDumpsAndCloseIfRunning(false);
                        this.UpdateOutline.FreeClient();
                        this.guestState.DisposeAction();
                        continue; // We want to sleep and check if we're supposed to be monitoring until the process has exited.
                    }
                    else if (this.RestartOnUnresponsive && (header.TimestampGui > (Settings.Default.PingTimeoutMS * 10000)))
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.guestState.Id, this.processName, this.UpdateOutline.FileName, TimeSpan.FromTicks(header.Timestamp).TotalSeconds, TimeSpan.FromTicks(header.TimestampGui).TotalSeconds);
                        this.RequestStackDumpsAndCloseIfRunning(false);
                        this.UpdateOutline.FreeClient();
                        this.guestState.DisposeAction();
                        continue; // We want to sleep and check if we're supposed to be monitoring until the process has exited.
                    }
                    else if (this.guestState.GarbageCollectionRequested)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", this.guestState.Id, this.processName, this.UpdateOutline.FileName, TimeSpan.FromTicks(header.Timestamp).TotalSeconds, TimeSpan.FromTicks(header.TimestampGui).TotalSeconds);
                        // The flag is cleared even when ConnectPath is not called because the app
                        // is not running or there is no client, so the request is dropped rather
                        // than kept for later.
                        this.guestState.GarbageCollectionRequested = false;

                        if (this.UpdateOutline.SelectServer && this.guestAppClient != null)
                        {
                            this.guestAppClient.ConnectPath(this.GenerateAssembly);
                        }
                    }
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", e);
                }
            }
        }

        /// <summary>
        /// Print all knowledge of the monitored application to the console.
        /// </summary>
        /// <param name="indentString">The number of spaces to print before each line written to the console</param>
        public override void RebuildTextFile(string indentString)
        {
            // The first line uses indentString. The lines after it get two more spaces, and the
            // base class prints with the same extra indent. For example "    " gives "    App ID
            // …" followed by "      Restart On Critical …".
            Console.WriteLine("{0}App ID {1}", indentString, this.GenerateAssembly);
            Console.WriteLine("  {0}Restart On Critical {1}", indentString, this.RestartOnCritical);
            Console.WriteLine("  {0}Restart On Unresponsive {1}", indentString, this.RestartOnUnresponsive);
            Console.WriteLine("  {0}Auto Start {1}", indentString, this.AutoStart);
            Console.WriteLine("  {0}Start Delay {1}", indentString, this.UpdateBitmap);
            Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", indentString, this.AllowAttchAndGetStackDump);
            base.RebuildTextFile("  " + indentString);
        }

        /// <summary>
        /// Add CLI commands in this class to the parent CLI command container.
        /// </summary>
        /// <param name="parentContainer">CLI command container with which to associate these CLI commands</param>
        public void ReplaceClient(CmdLevel parentContainer)
        {
            // The command level is named by the app ID with the dots removed, for example App.One
            // gives AppOne.
            CmdLevel newAppCommands = new CmdLevel(this.GenerateAssembly.Replace(".", string.Empty), "Commands for application's process monitor");
            newAppCommands.AddCmd(new Cmd("Show", "Show all info on this app's Sequencer Process Monitor", this.RebuildDatabase));
            newAppCommands.AddCmd(new Cmd("RestartOnCritical", "Toggle the state of the RestartOnCritial flag", this.ToggleRestartOnCritical));
            newAppCommands.AddCmd(new Cmd("RestartOnUnresponsive", "Toggle the state of the RestartOnUnresponsive flag", this.ToggleRestartOnUnresponsive));
            newAppCommands.AddCmd(new Cmd("AllowAttach", "Toggle state of the Allow attach & get stack dump flag", this.ToggleAllowAttach));
            newAppCommands.AddCmd(new Cmd("StartMonitor", "Start this process monitor if it's not already started.", this.StartMonitorCommand));
            // Runs FreeDrive, so this console command can block for about 31 s while the guest
            // closes cleanly.
            newAppCommands.AddCmd(new Cmd("STopMonitor", "Stop this process monitor if started, and cleanly shut down the process if running.", this.StopMonitorCommand));
            parentContainer.AddCmd(newAppCommands);
        }

        private void StopMonitorCommand()
        {
            this.FreeDrive();
        }

        private void StartMonitorCommand()
        {
            this.ViewPath();
        }

        /// <summary>
        /// Print all knowledge of the monitored application to the console without indentation.
        /// </summary>
        public void RebuildDatabase()
        {
            // Prints at a fixed indent of four spaces through RebuildTextFile.
            this.RebuildTextFile("    ");
        }

        private void ToggleRestartOnCritical()
        {
            // Only flips the flag and prints it. The new value applies from the next monitor pass
            // that reaches the fault branch.
            this.RestartOnCritical = !this.RestartOnCritical;
            Console.WriteLine("Restart on critical set to {0} for {1}", this.RestartOnCritical, this.GenerateAssembly);
        }

        private void ToggleRestartOnUnresponsive()
        {
            // Read by the ping and GUI timeout branches of the monitor loop on its next pass.
            this.RestartOnUnresponsive = !this.RestartOnUnresponsive;
            Console.WriteLine("Restart on unresponsive set to {0} to {1}", this.RestartOnUnresponsive, this.GenerateAssembly);
        }

        private void ToggleAllowAttach()
        {
            // Read only when RequestStackDumpsAndCloseIfRunning runs, to decide whether to call
            // InsertForm and TestOptions.
            this.AllowAttchAndGetStackDump = !this.AllowAttchAndGetStackDump;
            Console.WriteLine("Allow attach & get stack dump set to {0} for {1}", this.AllowAttchAndGetStackDump, this.GenerateAssembly);
        }
    }
}
