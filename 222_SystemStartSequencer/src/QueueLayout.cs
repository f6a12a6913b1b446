/*
 * Supervises one external application process: it starts it, checks on it every few seconds,
 * restarts it on request, fault or missed pings, and shuts it down. The constructor hands the path
 * and arguments to the base class. CleanAssembly and DisconnectPackage start and stop monitoring.
 * ReplacePage is the loop that runs while Monitoring is true. Each pass reads the request flags
 * and the two ping timestamps from processData, which other code updates, and acts on at most one
 * of them. SelectConfig is the shared close helper, and DeleteProject exposes the start, stop,
 * show and toggle actions as console menu commands.
 */
namespace SystemStartSequencer
{
    using PRIRORA.CmdInterp;
    using PRIRORA.Severity;
    using Utils;
    using PRIRORA;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using PRIRORA.SystemStartSequencerService;

    /// <summary>
    /// This class allows you to start, monitor, and stop an application process.
    /// </summary>
    public class QueueLayout : SelectionOptions
    {
        /// <summary>
        ///  milliseconds to wait between monitor cycles.
        /// </summary>
        private const int monitorCycle = 3000;       // 3 seconds long

        /// <summary>
        ///  milliseconds between checks for multiple instances of the process running. Extra instances are killed.
        /// </summary>
        private const int multipleInstanceCheckPeriod = 15000; // multiple instance check 15 seconds long

        /// <summary>
        ///  state of the monitored process.
        /// </summary>
        private readonly AssemblyScope processData;
        /// <summary>
        /// Bare file name of the assembly, used in this class only inside trace messages.
        /// </summary>
        private readonly string processName;
        /// <summary>
        /// Start delay in seconds. ReplacePage waits this long once and then sets it to zero, so a
        /// later run of the loop starts without waiting.
        /// </summary>
        private int startDelay;
        /// <summary>
        /// Its methods are called with CloseAspect as the key. SelectConfig skips its close
        /// requests when this is null.
        /// </summary>
        private readonly FunctionToken sequencerLib;            // interface token
        /// <summary>
        /// Defaults to false, so a faulted process is restarted only after the property is set or
        /// the menu toggle flips it.
        /// </summary>
        private bool restartOnCritical;
        /// <summary>
        /// Defaults to false, which turns off both the ping timeout check and the GUI timeout check
        /// in ReplacePage.
        /// </summary>
        private bool restartOnUnresponsive;
        private bool allowAttachAndGetStackDump;
        /// <summary>
        /// Starts at one monitorCycle, so on the first pass 3000 - 3000 = 0 and the
        /// multiple-instance check runs at once instead of after a full period.
        /// </summary>
        private int multipleInstanceCountdown = monitorCycle;
        private bool autoStart = true;
        public QueueLayout(
            string assemblyName,
            string processPath,
            string arguments,
            bool stackDump,
            AssemblyScope command,
            FunctionToken sequencerLib,
            bool allowAttachAndGetStackDump)
            : base(assemblyName, processPath + " -ssss", arguments, stackDump, command)
        {
            // The same object also goes to the base constructor as command, so flags that other
            // code sets on it are the ones the monitor loop reads.
            this.processData = command;
            // Path.GetFileName drops any directory part, so "bin/Foo.exe" becomes "Foo.exe".
            this.processName = Path.GetFileName(assemblyName);
            this.sequencerLib = sequencerLib;
            // Set through the property, so the value is the same one SelectConfig reads when
            // deciding whether to attach for a stack dump.
            this.AllowAttchAndGetStackDump = allowAttachAndGetStackDump;
        }
        // Trace levels used:
        // Verbose: verbose startup and shutdown info
        // Information: startup and shutdown info
        // Error: exceptions and restarts
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);


        /// <summary>
        /// Get and set RestartOnCritical flags which will restart the process if it faults
        /// </summary>
        public bool RestartOnCritical
        {
            get { return this.restartOnCritical; }
            set { this.restartOnCritical = value; }
        }

        /// <summary>
        /// Get and set  RestartOnUnresponsive flags which will restart the process if it doesn't ping soon enough
        /// </summary>
        public bool RestartOnUnresponsive
        {
            get { return this.restartOnUnresponsive; }
            set { this.restartOnUnresponsive = value; }
        }

        /// <summary>
        /// Get and set AutoStart flags which will start the process monitor when system start sequencer implementation is launched
        /// </summary>
        public bool AutoStart
        {
            get { return this.autoStart; }
            set { this.autoStart = value; }
        }

        /// <summary>
        /// Get and set the start delay in seconds before the monitor starts the app
        /// </summary>
        public int SortAddin
        {
            // Value is in seconds, not milliseconds. ReplacePage multiplies it by 1000, so 5 gives
            // a single 5000 ms sleep before the first cycle.
            get { return this.startDelay; }
            set { this.startDelay = value; }
        }

        /// <summary>
        /// Return the id of the monitored app
        /// </summary>
        public string CloseAspect
        {
            // The id is the key for every sequencerLib request and the source of the menu name
            // built in DeleteProject.
            get { return this.processData.Id; }
        }

        /// <summary>
        /// Get and set AllowAttachAndGetStackDump flags which gets a stack dump by attaching to the process before closing it
        /// </summary>
        public bool AllowAttchAndGetStackDump
        {
            get { return this.allowAttachAndGetStackDump; }
            set { this.allowAttachAndGetStackDump = value; }
        }

        /// <summary>
        /// modify the command line arguments for the app
        /// </summary>
        /// <param name="argument">the command-line argument</param>
        /// <param name="commandLineArgAction">add or remove a command-line argument</param>
        public void DisableServer(string argument, CommandLineArgAction commandLineArgAction)
        {
            // Add and Remove are passed on to ClearPage with the same argument. Any other enum
            // value changes nothing and is only traced.
            switch (commandLineArgAction)
            {
                case CommandLineArgAction.Add:
                    this.ClearPage.ViewTemplate(argument);
                    break;
                case CommandLineArgAction.Remove:
                    this.ClearPage.CloneDialog(argument);
                    break;
                // Catches enum values added later without a matching case here. Nothing is thrown,
                // so callers get no signal beyond the error trace.
                default:
                    QueueLayout.traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        string.Format("{0}: the {1} action {2} doesn't have a corresponding case in this switch statement.",
                        "ModifyAppCommandLineArg",
                        "CommandLineArgAction",
                        commandLineArgAction));
                    break;
            }
        }

        #region Monitoring

        /// <summary>
        /// overriden close network routine
        /// </summary>
        public override void CloseNetwork()
        {
            // When JoinGroup is true, EnableSymbol runs before the base CloseNetwork.
            if (this.JoinGroup) this.EnableSymbol();
            base.CloseNetwork();
        }

        /// <summary>
        /// Call to start a thread to monitor a process
        /// </summary>
        public void CleanAssembly()
        {
            // Calling start twice is harmless. The second call only logs an error and returns
            // without touching the process or the IncludeInProgress flag.
            if (this.Monitoring)
            {
                QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Start: Asked to start but this process monitor is already running.");
                return;
            }

            // Starting goes through the CloseNetwork override above rather than straight to the
            // base method.
            this.CloseNetwork();

            // Set only after CloseNetwork returns. If that call throws, the flag keeps its old
            // value.
            this.processData.IncludeInProgress = true;
        }

        /// <summary>
        /// Call to shut down the monitoring thread
        /// </summary>
        public void DisconnectPackage()
        {
            // Unlike start, this check does not return. The full shutdown sequence still runs, so
            // stop also cleans up a process that is running without a monitor.
            if (!this.Monitoring)
            {
                QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Stop: Asked to stop but this process is not being monitored.");
            }

            // CloneDockingPane runs first. The close request then uses waitForCleanClose set to
            // true, so the process gets up to about 31 seconds to report 100 percent closed before
            // it is told to close.
            this.CloneDockingPane();

            // Get stack dump if required
            this.SelectConfig(true);

            this.EnableSymbol();

            // Within this class, this is the only place IncludeInProgress goes back to false.
            // Suspending leaves it true.
            this.processData.IncludeInProgress = false;
        }

        /// <summary>
        /// request stack dumps from a running process and close it
        /// </summary>
        /// <param name="waitForCleanClose">if true ask the process to begin closing and wait
        ///                                  up to 30 seconds for it to finish before closing it.</param> 
        private void SelectConfig(bool waitForCleanClose = false)
        {
            // The outer catch keeps any failure in this helper from reaching the monitor loop or
            // DisconnectPackage. Callers always continue to their next step.
            try
            {
                // Skipped entirely when JoinGroup is false, so asking to close a process that is
                // not running does nothing.
                if (this.JoinGroup)
                {
                    QueueLayout.traceSource.TraceEvent(TraceEventType.Information, 0,
                        "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"",
                        this.CloseAspect);
                    try
                    {
                        // Its own try block means a failure to show memory stats does not stop the
                        // stack dump and close steps that follow.
                        this.ClearPage.FormatMemory();
                    }
                    catch (Exception e)
                    {
                        QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                            "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}",
                            e);
                    }

                    if (this.AllowAttchAndGetStackDump)
                    {
                        // RequestAttachAndGetStackDump will fail if the app is being debugged
                        // in Visual Studio. If we fail requesting the stack dump,
                        // then don't wait for it.
                        bool attachSucceeded = false;
                        try
                        {
                            this.ClearPage.UnregisterImage();
                            attachSucceeded = true;
                        }
                        catch (Exception e)
                        {
                            QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}",
                                e);
                        }

                        // CleanProcess is called only after UnregisterImage returned without
                        // throwing, so a failed attach never leads to a blocking wait.
                        if (attachSucceeded)
                        {
                            try
                            {
                                this.ClearPage.CleanProcess();     // block until its finished
                            }
                            catch (Exception e)
                            {
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                    "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}",
                                    e);
                            }
                        }
                    }

                    // JoinGroup is checked again because the process may have exited during the
                    // stack dump steps above.
                    if (this.JoinGroup)
                    {
                        try
                        {
                            // tell it to close. It might have crashed so the requests may throw
                            if (this.sequencerLib != null && !ProjectToken.OpenWindow)
                            {
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Information, 0,
                                    "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump",
                                    this.CloseAspect);
                                // Sent on every close that reaches this point, whether or not
                                // waitForCleanClose is set. The trace above it logs this as a
                                // stack dump request.
                                this.sequencerLib.PublishResource(this.CloseAspect);

                                // Only the user restart path and DisconnectPackage pass true.
                                // Restarts caused by a fault or a timeout skip the wait and close
                                // at once.
                                if (waitForCleanClose)
                                {
                                    QueueLayout.traceSource.TraceEvent(TraceEventType.Information, 0,
                                        "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...",
                                        this.CloseAspect);
                                    this.sequencerLib.LoadAssistant(this.CloseAspect);
                                    // Gives the process one second before polling starts. The loop
                                    // then checks PercentClosed once a second for up to 30 rounds,
                                    // so the whole wait is about 31 seconds at most. PercentClosed
                                    // has to be updated by other code while this thread sleeps.
                                    Thread.Sleep(1000);

                                    // wait up to 30 sec for process to shutdown
                                    for (int i = 0; this.processData.PercentClosed < 100 && i < 30000; i += 1000)
                                    {
                                        QueueLayout.traceSource.TraceEvent(TraceEventType.Information, 0,
                                            "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed",
                                            this.CloseAspect,
                                            this.processData.PercentClosed);
                                        Thread.Sleep(1000);
                                    }

                                    // A timeout is only logged. The close request below is sent
                                    // either way.
                                    if (this.processData.PercentClosed < 100)
                                    {
                                        QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                            "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%",
                                            this.CloseAspect,
                                            this.processData.PercentClosed);
                                    }
                                    else
                                    {
                                        QueueLayout.traceSource.TraceEvent(TraceEventType.Information, 0,
                                            "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.",
                                            this.CloseAspect);
                                    }
                                }

                                // close the process
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Information, 0,
                                    "RequestStackDumpsAndCloseIfRunning: request that {0} closes",
                                    this.CloseAspect);
                                // Reached after both a clean close and a timeout, so the process
                                // is always asked to close once this branch is entered.
                                this.sequencerLib.CloneDockingPane(this.CloseAspect);
                            }
                        }
                        catch (Exception e)
                        {
                            // Catches failures in the close requests, for example when the process
                            // has already crashed.
                            QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}",
                                this.CloseAspect,
                                e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logs under a shorter name than the inner traces, which makes failures outside
                // the inner try blocks easy to tell apart in the log.
                QueueLayout.traceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "RequestStackDumpsAndClose: exception {0}", e);
            }
        } // SelectConfig

        /// <summary>
        /// Used to present GC Dump
        /// </summary>
        private void UncheckPath()
        {
            try
            {
                // ListAssistant runs only when ProcessBookmark returns true. Exceptions are logged
                // so the monitor loop that calls this keeps running.
                if (this.ClearPage.ProcessBookmark())
                {
                    this.ClearPage.ListAssistant();
                }
            }
            catch (Exception e)
            {
                QueueLayout.traceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "GcDump: exception {0}", e);
            }
        }

        /// <summary>
        /// Monitor loop called on thread. Ends when monitoring stops
        /// </summary>
        protected override void ReplacePage()
        {
            // Delay appropriately
            StoreCollection.ResolveCommand();
            // The delay is a blocking sleep on the monitor thread, so a stop request during it is
            // only seen once the sleep ends.
            Thread.Sleep(this.startDelay * 1000);
            // Set to zero so that if this method runs again, as after a stop and start, it does
            // not repeat the initial delay.
            this.startDelay = 0;

            // start the monitoring loop
            while (this.Monitoring)
            {
                // Waits up to monitorCycle milliseconds before each pass, so the loop runs at most
                // about every 3 seconds.
                this.firstUserData.WaitOne(QueueLayout.monitorCycle);
                // Monitoring is checked again after the wait because a stop may have happened
                // during it. This keeps the loop from restarting a process that was just shut
                // down.
                if (this.Monitoring)
                {
                    try // processing
                    {
                        // While the process is suspended, every pass refreshes the timers and
                        // skips all checks, including restart and dump requests, which stay set
                        // until monitoring resumes.
                        if (this.processData.Suspended)   // process is suspended
                        {
                            this.processData.RegisterProcess();    // update again so we don't trip when the monitor is restarted
                        }
                        else if (!ProjectToken.OpenWindow)
                        {
                            // get current process timestamps
                            ActivityType activityType = this.processData.OpenWindow;

                            // do this only occasionally
                            int countDownTimer = 0; 
                            // The countdown drops by 3000 each pass. After the first check it is
                            // reset to 15000, giving 12000, 9000, 6000, 3000 and then 0, so the
                            // instance check runs on every fifth pass.
                            this.multipleInstanceCountdown = countDownTimer = this.multipleInstanceCountdown - monitorCycle; 
                            if (countDownTimer <= 0)
                            {
                                // Reset before the check, so a failed process lookup below still
                                // waits a full period before trying again.
                                this.multipleInstanceCountdown = QueueLayout.multipleInstanceCheckPeriod;

                                // Check for any left over extra processes, and kill them
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                    "OnMonitor: check for multiple processes with name {0}", this.processName);
                                Process[] processes;
                                // If the process list cannot be read, the pass sleeps 10 seconds
                                // and continue skips the start and restart logic for that round.
                                if (!ClearPage.ExtractSelection(out processes, false))
                                {
                                    // error (probably Remote procedure call failed)
                                    QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                        "OnMonitor: failed getting processes.");
                                    Thread.Sleep(10000);
                                    continue;
                                }
                                else if (processes.Length > 1)
                                {
                                    QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                        "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..",
                                        this.processName,
                                        this.ClearPage.FileName);
                                    // Every process in the array is killed, including the one the
                                    // monitor may be tracking. The start branch below can then
                                    // bring up a single new instance.
                                    foreach (Process process in processes)
                                    {
                                        try
                                        {
                                            process.Kill();
                                            // The wait lasts at most 2 seconds per process, so the
                                            // thread moves on even if a process does not exit.
                                            process.WaitForExit(2000);
                                        }
                                        catch (Exception e)
                                        {
                                            QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                                "OnMonitor: exception killing process: {0}",
                                                e);
                                        }
                                    }
                                }

                                // Every Process object returned is disposed, whether zero, one or
                                // several were found.
                                foreach (Process process in processes)
                                {
                                    process.Dispose();
                                }
                            }

                            // The branches from here form a priority chain, and only the first
                            // match acts in a pass: start, user restart, GC dump, critical fault,
                            // ping timeout, GUI timeout, then garbage collection request.
                            if (!this.ClearPage.JoinGroup)
                            {
                                // The process doesn't exist, so start it
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Information, 0,
                                    "OnMonitor: starting process: {0}, {1}, {2}",
                                    this.processData.Id,
                                    this.processName,
                                    this.ClearPage.FileName);
                                // A fresh start already does what a pending restart request asked
                                // for, so the request is dropped.
                                this.processData.RestartRequested = false;
                                this.ClearPage.ProcessSolution();
                                // Resets the timers so the new process is not judged by pings that
                                // are older than it is.
                                this.processData.RegisterProcess();    // reset timers
                            }
                            else if (this.processData.RestartRequested)
                            {
                                // Kill and restart the process because its restart was requested
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.processData.Id,
                                    this.processName,
                                    this.ClearPage.FileName,
                                    TimeSpan.FromTicks(activityType.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(activityType.TimestampGui).TotalSeconds);
                                // Cleared before the restart begins. If a later step throws, the
                                // catch at the end of the loop logs it and the request does not
                                // fire again on every pass.
                                this.processData.RestartRequested = false;
                                // A user restart passes true and waits for a clean close, unlike
                                // the fault and timeout restarts below, which call SelectConfig
                                // with no argument.
                                this.SelectConfig(true);
                                this.ClearPage.GenerateSolution();
                                this.processData.RegisterProcess();    // reset timers
                            }
                            else if (this.processData.GcDumpRequested)
                            {
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.processData.Id,
                                    this.processName,
                                    this.ClearPage.FileName,
                                    TimeSpan.FromTicks(activityType.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(activityType.TimestampGui).TotalSeconds);
                                // Cleared before UncheckPath runs, so each request produces at
                                // most one dump attempt.
                                this.processData.GcDumpRequested = false;
                                this.UncheckPath();
                            }
                            else if (this.RestartOnCritical && processData.Faulted)
                            {
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.processData.Id,
                                    this.processName,
                                    this.ClearPage.FileName,
                                    TimeSpan.FromTicks(activityType.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(activityType.TimestampGui).TotalSeconds);

                                // No clean-close wait here, because a faulted process may never
                                // report close progress.
                                this.SelectConfig();
                                this.ClearPage.GenerateSolution();
                                this.processData.RegisterProcess();    // reset timers
                            }
                            else if (this.RestartOnUnresponsive && activityType.Timestamp > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000)
                            {
                                // Kill and restart if its ping wasn't any good
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.processData.Id,
                                    this.processName,
                                    this.ClearPage.FileName,
                                    TimeSpan.FromTicks(activityType.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(activityType.TimestampGui).TotalSeconds);
                                // Timestamp holds TimeSpan ticks of 100 ns each, so PingTimeoutMS
                                // * 10000 turns milliseconds into ticks. For example, 30000 ms
                                // gives 300,000,000 ticks, and this branch fires once more than 30
                                // seconds pass without a ping.
                                this.SelectConfig();
                                this.ClearPage.GenerateSolution();
                                this.processData.RegisterProcess();    // reset timers
                            }
                            else if (this.RestartOnUnresponsive && activityType.TimestampGui > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000)
                            {
                                // Kill and restart if its gui ping wasn't any good
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.processData.Id,
                                    this.processName,
                                    this.ClearPage.FileName,
                                    TimeSpan.FromTicks(activityType.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(activityType.TimestampGui).TotalSeconds);
                                // Same restart as the ping timeout, but for the GUI timestamp. It
                                // is checked only when the process ping itself is still within the
                                // limit.
                                this.SelectConfig();
                                this.ClearPage.GenerateSolution();
                                this.processData.RegisterProcess();    // reset timers
                            }
                            else if (this.processData.GarbageCollectionRequested)
                            {
                                QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.processData.Id,
                                    this.processName,
                                    this.ClearPage.FileName,
                                    TimeSpan.FromTicks(activityType.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(activityType.TimestampGui).TotalSeconds);
                                // The flag is cleared even when the process is not running, so a
                                // request made while it is down is dropped instead of waiting for
                                // it.
                                this.processData.GarbageCollectionRequested = false;
                                if (this.ClearPage.JoinGroup)
                                {
                                    this.sequencerLib.IncreaseActivity(this.CloseAspect);
                                }
                            }
                        } // not suspended
                    } // process monitor
                    catch (Exception e)
                    {
                        // Any exception in a pass is logged and the loop keeps going, so one bad
                        // cycle does not stop monitoring.
                        QueueLayout.traceSource.TraceEvent(TraceEventType.Error, 0,
                            "OnMonitor: exception monitoring process: {0}", e);
                    }
                }
            }
        }// ReplacePage
        #endregion Monitoring

        #region Data Transfer
        // Output data members

        /// <summary>
        /// Call this to write contents of all classes to Console. Used for debugging.
        /// </summary>
        /// <param name="indent">indent usually four spaces</param>
        public override void IncreaseBookmark(string indent)
        {
            System.Console.WriteLine("{0}App ID {1}", indent, this.CloseAspect);
            System.Console.WriteLine("  {0}Restart On Critical {1}", indent, this.RestartOnCritical);
            System.Console.WriteLine("  {0}Restart On Unresponsive {1}", indent, this.RestartOnUnresponsive);
            System.Console.WriteLine("  {0}Auto Start {1}", indent, this.AutoStart);
            System.Console.WriteLine("  {0}Start Delay {1}", indent, this.SortAddin);
            System.Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", indent, this.AllowAttchAndGetStackDump);
            // Base class fields are printed two spaces deeper than this class's fields.
            base.IncreaseBookmark("  " + indent);
        }
        #endregion Data Transfer

        #region Parser Commands

        /// <summary>
        /// Sets up the menu structure. Needs to be called after each parse.
        /// </summary>
        /// <param name="root">Parse root</param>
        public void DeleteProject(MenuSite root)
        {
            // Defer to the options class
            MenuSite options = new MenuSite(this.CloseAspect.Replace(".", string.Empty),
                "Commands for application's process monitor");
            // Dots are removed from the id to form the menu name, so "App.Name" becomes "AppName".
            // Each command added here maps to one handler below.
            options.UnregisterActivator(new StoreEditor(
                "Show",
                "Show all info on this app's Sequencer Process Monitor",
                this.UpdateSymbol));

            options.UnregisterActivator(new StoreEditor(
                "RestartOnCritical",
                "Toggle the state of the RestartOnCritial flag",
                this.EditMenuItem));

            options.UnregisterActivator(new StoreEditor(
                "RestartOnUnresponsive",
                "Toggle the state of the RestartOnUnresponsive flag",
                this.LoadActivator));

            options.UnregisterActivator(new StoreEditor(
                "AllowAttach",
                "Toggle state of the Allow attach & get stack dump flag",
                this.ExitDirectory));

            options.UnregisterActivator(new StoreEditor(
                "StartMonitor",
                "Start this process monitor if it's not already started.",
                this.QuoteView));

            options.UnregisterActivator(new StoreEditor(
                "STopMonitor",
                "Stop this process monitor if started, and cleanly shut down the process if running.",
                this.LoadDeployment));

            // add this to current_branch scope
            root.UnregisterActivator(options);
        }

        /// <summary>
        /// Stops the process monitor.
        /// </summary>
        private void LoadDeployment()
        {
            this.DisconnectPackage();
        }

        /// <summary>
        /// Starts the process monitor if it's not already started.
        /// </summary>
        private void QuoteView()
        {
            this.CleanAssembly();
        }

        /// <summary>
        /// Prints info on the process monitor's state to the console.
        /// </summary>
        public void UpdateSymbol()
        {
            // The show command prints with a four-space indent, and the base section is indented
            // two spaces more.
            this.IncreaseBookmark("    ");
        }

        /// <summary>
        /// Toggles the RestartOnCritical flag.
        /// </summary>
        private void EditMenuItem()
        {
            // Each call flips the flag. The monitor loop reads it on its next pass, so the change
            // takes effect within one monitor cycle.
            this.RestartOnCritical = !this.RestartOnCritical;
            System.Console.WriteLine("Restart on critical set to {0} for {1}", this.RestartOnCritical, this.CloseAspect);
        }

        /// <summary>
        /// Toggles the RestartOnUnresponsive flag.
        /// </summary>
        private void LoadActivator()
        {
            this.RestartOnUnresponsive = !this.RestartOnUnresponsive;
            System.Console.WriteLine("Restart on unresponsive set to {0} to {1}", 
                this.RestartOnUnresponsive, this.CloseAspect);
        }

        /// <summary>
        /// Toggles the AllowAttachAndGetStackDump flag.
        /// </summary>
        private void ExitDirectory()
        {
            this.AllowAttchAndGetStackDump = !this.AllowAttchAndGetStackDump;
            System.Console.WriteLine("Allow attach & get stack dump set to {0} for {1}", 
                this.AllowAttchAndGetStackDump, this.CloseAspect);
        }
        #endregion Parser Commands
    }
}
