/*
 * Supervises one child program on a dedicated monitor thread: after an optional start delay it
 * wakes about every three seconds, launches the program when needed, restarts it on user request,
 * critical fault or stale timestamps, and serves GC dump and garbage-collection requests. Status
 * and request flags live in a shared state object that other parties set and this loop reads and
 * clears. Close, stack-dump and collection requests go out through an optional sequencer object
 * keyed by the app's Id. Console commands registered by DetachNode toggle the flags and start or
 * stop monitoring, and stopping runs a blocking shutdown that can take over thirty seconds.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerLib.Properties;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib.Platform;

namespace SystemStartSequencer
{
    public class ResourceCollection : StubProvider
    {
        /// <summary>
        /// sleepTimeoutMS is both the longest wait per monitor pass and the amount taken off the
        /// multiple-process countdown each pass; reloading that countdown with checkMetaAppsMS
        /// makes the scan run every fifth pass (15000 / 3000 = 5), roughly every 15 seconds.
        /// </summary>
        const int sleepTimeoutMS = 3000, checkMetaAppsMS = 15000;
        /// <summary>
        /// Shared status object: other parties set its request flags and close progress, the
        /// monitor loop reads and clears them, and the same instance is handed to the base
        /// constructor.
        /// </summary>
        private readonly DirectoryStream sequencerMonitorInfo;
        /// <summary>
        /// Bare file name of the program path, used in this class only in log messages.
        /// </summary>
        private readonly string processName;
        private int startDelaySec;              // The number of seconds to delay between the time the monitored program is started and monitoring begins.
        /// <summary>
        /// May be null; every call through it in this class is guarded by a null check, so a null
        /// value quietly skips the dump, close and garbage-collection requests.
        /// </summary>
        private readonly GroupStack systemStartSequencer;              // Used to remove monitors.
        /// <summary>
        /// Starting at sleepTimeoutMS means the first pass that reaches the check drops it to 0 and
        /// scans at once.
        /// </summary>
        private int timeToCheckMetaApps = sleepTimeoutMS;      // Wait this many ms before checking for multiple processes. They should almost never happen.
        private bool restartOnCritical;            // Restart the monitored program if it reports a critical fault.
        private bool restartOnUnresponsive;      // Restart the monitored program if it stops sending timestamp pings.
        private bool autoStart = true;               // True means the monitor should auto start the process automatically.
        private bool allowAttachAndGetStackDump; // Is it OK for this, typically controlled, app to attach a debugger and get a stack dump.

        ///////////////////////////////////////////////////////////////////////
        public ResourceCollection(
            string path,
            string commandLine,
            string appId,
            bool nonRestartable,
            DirectoryStream sequencerMonitorInfoInstance,
            GroupStack systemStartSequencer,
            bool allowAttchAndGetStackDump) :
        base (path, commandLine + " -ssss", appId, nonRestartable, sequencerMonitorInfoInstance)
        {
            // The base receives the command line with " -ssss" appended, so the launched program
            // always gets that switch; this class keeps its own reference to the same state
            // object.
            sequencerMonitorInfo = sequencerMonitorInfoInstance;
            // For example bin/tool.exe gives tool.exe.
            processName = System.IO.Path.GetFileName(path);
            this.systemStartSequencer = systemStartSequencer;
            AllowAttchAndGetStackDump = allowAttchAndGetStackDump;
        }
        /// <summary>
        /// One static trace source shared by every instance, so log lines are told apart by the app
        /// Id and process name inside each message.
        /// </summary>
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);

        /// <summary>
        /// Read on each monitor pass, so a change from the console toggle takes effect on the next
        /// pass.
        /// </summary>
        public bool RestartOnCritical
        {
            get { return restartOnCritical; }
            set { restartOnCritical = value; }
        }

        public bool RestartOnUnresponsive
        {
            get { return restartOnUnresponsive; }
            set { restartOnUnresponsive = value; }
        }

        /// <summary>
        /// Within this class it is only printed by ClosePath; the monitor loop does not consult it.
        /// </summary>
        public bool AutoStart
        {
            get { return autoStart; }
            set { autoStart = value; }
        }

        /// <summary>
        /// Backs the start delay in seconds; EnableFile sleeps that long once and then sets it to
        /// 0, so reading it after monitoring has begun returns 0.
        /// </summary>
        public int FreeActivity
        {
            get { return startDelaySec; }
            set { startDelaySec = value; }
        }

        /// <summary>
        /// The shared state's Id, used as the key for every sequencer request and as the tag in log
        /// lines and console output.
        /// </summary>
        public string ExtractView => sequencerMonitorInfo.Id;

        /// <summary>
        /// Gates only the ExtractDeployment and GenerateCommand steps in RequestStackDumpsAndClose;
        /// the memory step and the sequencer requests run regardless.
        /// </summary>
        public bool AllowAttchAndGetStackDump
        {
            get { return allowAttachAndGetStackDump; }
            set { allowAttachAndGetStackDump = value; }
        }

        ////////////////////////////////////////////////////////////////////////
        public void DetachStub(string connectionIndex, CommandLineArgAction commandLineArgAction)
        {
            // SSSS maps to GenerateFile.RemoveDockingPane and Restart to GenerateFile.DetachStore,
            // each given the index; any other action is only logged and changes nothing.
            switch (commandLineArgAction)
            {
                case CommandLineArgAction.SSSS:
                    GenerateFile.RemoveDockingPane(connectionIndex);
                    break;

                case CommandLineArgAction.Restart:
                    GenerateFile.DetachStore(connectionIndex);
                    break;

                default:
                    logger.TraceEvent(TraceEventType.Error, 0, $"ModifyAppCommandLineArg: the CommandLineArgAction action commandLineArgAction doesn't have a corresponding case in this switch statement.");
                    break;
            }
        }
        ////////////////////////////////////////////////////////////////////////
        public override void DisableDeployment()
        {
            // ConnectEditor runs first, and only when HideStream holds; the base implementation
            // runs in every case.
            if (HideStream)
            {
                ConnectEditor();
            }

            base.DisableDeployment();
        }
        //////////////////////////////////////////////////////////////////////
        public void CopyProcess()
        {
            // Guard against a second start: when Monitoring is already true it logs and returns
            // without touching the state flag.
            if (Monitoring)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Start: Asked to start but this process monitor is already running.");
                return;
            }

            // This dispatches to the override above, so the ConnectEditor step applies here too;
            // IncludeInProgress is set only after that call returns.
            DisableDeployment();
            sequencerMonitorInfo.IncludeInProgress = true;
        }
        //////////////////////////////////////////////////////////////////////
        public void ChangeCommand()
        {
            if (!Monitoring)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Stop: Asked to stop but this process is not being monitored.");
            }

            // Order: AllocateStore first, then the blocking dump-and-close sequence with close
            // set, then ConnectEditor; IncludeInProgress is cleared only after all of them return,
            // so a stop can hold the calling thread for over 30 seconds.
            AllocateStore();
            RequestStackDumpsAndClose(true);
            ConnectEditor();
            sequencerMonitorInfo.IncludeInProgress = false;
        }

        ///////////////////////////////////////////////////////////////////////
        private void RequestStackDumpsAndClose(bool close = false)
        {
            // Each step has its own try so one failure does not skip the later ones, and the outer
            // try keeps remaining exceptions from reaching the caller, which is either the monitor
            // loop or ChangeCommand.
            try
            {
                // When HideStream is false the method does nothing at all.
                if (HideStream)
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", ExtractView);

                    // Try to get rough memory consumption level of the app
                    try
                    {
                        GenerateFile.ShowTeltanex();
                    }
                    catch (Exception e)
                    {
                        logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", e);
                    }

                    if (AllowAttchAndGetStackDump)
                    {
                        // The wait-and-write step in GenerateCommand runs only if
                        // ExtractDeployment returned without throwing.
                        bool stopEventCreated = false;
                        try
                        {
                            GenerateFile.ExtractDeployment();
                            stopEventCreated = true;
                        }
                        catch (Exception e)
                        {
                            logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", e);
                        }

                        if (stopEventCreated)
                        {
                            try
                            {
                                GenerateFile.GenerateCommand();
                            }
                            catch (Exception e)
                            {
                                logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", e);
                            }
                        }
                    }

                    // HideStream is read again here rather than reusing the earlier result, so a
                    // change during the steps above is seen before any sequencer request is sent.
                    if (HideStream)
                    {
                        try
                        {
                            // Requests are skipped when no sequencer was supplied or the session
                            // is ending.
                            if (systemStartSequencer != null && !LifetimeManagement.SessionIsEnding)
                            {
                                logger.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", ExtractView);

                                // The stack-dump request is sent before any close request, so the
                                // app is asked to dump while it is still running.
                                systemStartSequencer.PublishFile(ExtractView);

                                if (close)
                                {
                                    logger.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...", ExtractView);
                                    // With close set, the app is asked to begin closing and its
                                    // progress is then polled through PercentClosed, which another
                                    // party updates.
                                    systemStartSequencer.ReduceResource(ExtractView);

                                    System.Threading.Thread.Sleep(1000);

                                    // Polls once per second for at most 30 passes, so with the
                                    // initial 1-second sleep the wait is bounded at about 31
                                    // seconds; if PercentClosed reaches 100 after, say, 4 seconds,
                                    // the loop exits at the next check.
                                    for (int percentclosedwaittime = 0; sequencerMonitorInfo.PercentClosed < 100 && percentclosedwaittime < 30000; percentclosedwaittime += 1000)
                                    {
                                        logger.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed", ExtractView, sequencerMonitorInfo.PercentClosed);
                                        System.Threading.Thread.Sleep(1000);
                                    }

                                    // Reaching the timeout only logs an error; the close request
                                    // below is sent either way.
                                    if (sequencerMonitorInfo.PercentClosed < 100)
                                    {
                                        logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%", ExtractView, sequencerMonitorInfo.PercentClosed);
                                    }
                                    else
                                    {
                                        logger.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", ExtractView);
                                    }
                                }

                                logger.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", ExtractView);
                                // Sent whether or not close was requested and whatever progress
                                // was reached, so fault and timeout restarts, which pass close as
                                // false, still get this request without the wait.
                                systemStartSequencer.AllocateStore(ExtractView);
                            }
                        }
                        catch (Exception e)
                        {
                            logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", ExtractView, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", e);
            }
        }
        //////////////////////////////////////////////////////////////////////
        private void GcDump()
        {
            try
            {
                // OpenView runs only when InsertMenuItem returns true; any exception is logged and
                // swallowed so the monitor loop keeps running.
                if (GenerateFile.InsertMenuItem())
                {
                    GenerateFile.OpenView();
                }
            }
            catch (Exception e)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", e);
            }
        }

        //////////////////////////////////////////////////////////////////////
        // This is the thread function. It is responsible for:
        // 1. Monitoring the state of the process and automatically restarting it in response to state changes.
        protected override void EnableFile()
        {
            // The cast picks the string overload of ThreadManager.Add for the null argument.
            ThreadManager.Add((string)null);

            // Thread.Sleep throws for negative values other than -1, so startDelaySec must not be
            // negative, and above about 2,147,483 seconds the multiplication overflows.
            System.Threading.Thread.Sleep(startDelaySec * 1000);

            startDelaySec = 0; // After initial wait, don't delay again.

            // The loop ends only when Monitoring turns false; a failure inside a pass is logged
            // and the next pass follows.
            while (Monitoring)
            {
                // Waits up to 3 seconds on the base's lastNode handle, returning early if it is
                // signalled; Monitoring is tested again after waking so a stop that arrived during
                // the wait ends the loop without acting.
                this.lastNode.WaitOne(sleepTimeoutMS);

                if (Monitoring)
                {
                    try
                    {
                        // While suspended, CheckDevice is called each pass, which in SymbolInfo
                        // restarts both stopwatches, so the ages stay near zero and resuming does
                        // not trigger an immediate timeout restart; the continue also freezes the
                        // multiple-process countdown.
                        if (sequencerMonitorInfo.Suspended)
                        {
                            sequencerMonitorInfo.CheckDevice();
                            continue;
                        }

                        // While the session is ending nothing below is acted on.
                        if (LifetimeManagement.SessionIsEnding)
                        {
                            continue;
                        }

                        // Snapshot of both ages in ticks, taken once and shared by the timeout
                        // tests and log lines below. After the process check, at most one branch
                        // runs per pass, tried in this order: start, user restart, GC dump,
                        // critical fault, ping timeout, GUI timeout, garbage-collection request.
                        var monitorInfo = this.sequencerMonitorInfo.TestDrive;

                        timeToCheckMetaApps -= sleepTimeoutMS;

                        if (timeToCheckMetaApps <= 0)
                        {
                            logger.TraceEvent(TraceEventType.Verbose, 0, "OnMonitor: check for multiple processes with name {0}", processName);
                            timeToCheckMetaApps = checkMetaAppsMS;

                            // On failure the countdown has already been reloaded, so after the
                            // 10-second sleep the next scan waits another full interval.
                            if (!GenerateFile.FreeToolbox(out Process[] metaApps, false))
                            {
                                logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: failed getting processes.");
                                System.Threading.Thread.Sleep(10000);
                                continue;
                            }
                            // With more than one match every returned instance is killed and given
                            // up to 2 seconds to exit; a kill that throws is logged and the rest
                            // are still attempted.
                            if (metaApps.Length > 1)
                            {
                                logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..", processName, GenerateFile.FileName);

                                foreach (Process process in metaApps)
                                {
                                    try
                                    {
                                        process.Kill();
                                        process.WaitForExit(2000);
                                    }
                                    catch (Exception e)
                                    {
                                        logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception killing process: {0}", e);
                                    }
                                }
                            }
                            // Every returned Process is disposed, whether or not it was killed.
                            foreach (Process process in metaApps)
                            {
                                process.Dispose();
                            }
                        }

                        // Start it.
                        if (!GenerateFile.HideStream)
                        {
                            logger.TraceEvent(TraceEventType.Information, 0, "OnMonitor: starting process: {0}, {1}, {2}", sequencerMonitorInfo.Id, processName, GenerateFile.FileName);
                            // Clearing RestartRequested before starting keeps a request made while
                            // the program was down from restarting it straight away on the next
                            // pass.
                            sequencerMonitorInfo.RestartRequested = false;
                            GenerateFile.SelectPlugin();
                            // Restarts the stopwatches and clears the fault and close progress, so
                            // the new process starts with a fresh timeout window.
                            sequencerMonitorInfo.CheckDevice();
                        }
                        // Restart it.
                        else if (sequencerMonitorInfo.RestartRequested)
                        {
                            logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", sequencerMonitorInfo.Id, processName, GenerateFile.FileName, TimeSpan.FromTicks(monitorInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(monitorInfo.TimestampGui).TotalSeconds);
                            // Cleared before the blocking close, so a new request arriving during
                            // that close stays set and causes another restart on a later pass.
                            sequencerMonitorInfo.RestartRequested = false;
                            // User restarts pass close as true and wait for the app's close
                            // progress; the fault and timeout restarts below skip that wait.
                            RequestStackDumpsAndClose(true);
                            GenerateFile.ReplaceBuilder();
                            sequencerMonitorInfo.CheckDevice();
                        }
                        else if (sequencerMonitorInfo.GcDumpRequested)
                        {
                            logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", sequencerMonitorInfo.Id, processName, GenerateFile.FileName, TimeSpan.FromTicks(monitorInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(monitorInfo.TimestampGui).TotalSeconds);
                            // Cleared before dumping so each request is served once.
                            sequencerMonitorInfo.GcDumpRequested = false;
                            GcDump();
                            // Don't restart it.
                        }
                        else if (RestartOnCritical && sequencerMonitorInfo.Faulted)
                        {
                            // Faulted is cleared by the CheckDevice call after the restart, so
                            // this branch fires again only if Faulted is set anew.
                            logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", sequencerMonitorInfo.Id, processName, GenerateFile.FileName, TimeSpan.FromTicks(monitorInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(monitorInfo.TimestampGui).TotalSeconds);
                            RequestStackDumpsAndClose();
                            GenerateFile.ReplaceBuilder();
                            sequencerMonitorInfo.CheckDevice();
                            // Restart it.
                        }
                        else if (RestartOnUnresponsive && monitorInfo.Timestamp > Settings.Default.PingTimeoutMS * 10000)
                        {
                            // A tick is 100 ns, so PingTimeoutMS * 10000 converts milliseconds to
                            // ticks; for example PingTimeoutMS = 5000 gives 50,000,000 ticks, and
                            // a Timestamp of 60,000,000 (6 s since the stopwatch was last
                            // restarted) triggers this restart.
                            logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", sequencerMonitorInfo.Id, processName, GenerateFile.FileName, TimeSpan.FromTicks(monitorInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(monitorInfo.TimestampGui).TotalSeconds);

                            RequestStackDumpsAndClose();
                            GenerateFile.ReplaceBuilder();
                            sequencerMonitorInfo.CheckDevice();
                            // Restart it.
                        }
                        else if (RestartOnUnresponsive && monitorInfo.TimestampGui > Settings.Default.PingTimeoutMS * 10000)
                        {
                            // Same threshold as the ping check but applied to the GUI stopwatch;
                            // when both are stale the ping branch wins and this one is not reached
                            // on that pass.
                            logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", sequencerMonitorInfo.Id, processName, GenerateFile.FileName, TimeSpan.FromTicks(monitorInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(monitorInfo.TimestampGui).TotalSeconds);

                            RequestStackDumpsAndClose();
                            GenerateFile.ReplaceBuilder();
                            sequencerMonitorInfo.CheckDevice();
                            // Restart it.
                        }
                        else if (sequencerMonitorInfo.GarbageCollectionRequested)
                        {
                            logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", sequencerMonitorInfo.Id, processName, GenerateFile.FileName, TimeSpan.FromTicks(monitorInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(monitorInfo.TimestampGui).TotalSeconds);
                            // Cleared even when no request can be sent below, so the request is
                            // dropped rather than retried.
                            sequencerMonitorInfo.GarbageCollectionRequested = false;

                            // Needs both the GenerateFile.HideStream state and a sequencer;
                            // otherwise only the log line and the cleared flag remain.
                            if (GenerateFile.HideStream && systemStartSequencer != null)
                            {
                                systemStartSequencer.RemoveDomain(ExtractView);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception ends only the current pass; the loop goes on after the next
                        // wait.
                        logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", e);
                    }
                }
            }
        }
        /// <summary>
        /// Prints this monitor's settings, each indented two spaces past the prefix, then passes a
        /// prefix two spaces deeper to the base so its lines nest below.
        /// </summary>
        public override void ClosePath(string surfacePrefix)
        {
            Console.WriteLine("{0}App ID {1}", surfacePrefix, ExtractView);
            Console.WriteLine("  {0}Restart On Critical {1}", surfacePrefix, RestartOnCritical);
            Console.WriteLine("  {0}Restart On Unresponsive {1}", surfacePrefix, RestartOnUnresponsive);
            Console.WriteLine("  {0}Auto Start {1}", surfacePrefix, AutoStart);
            Console.WriteLine("  {0}Start Delay {1}", surfacePrefix, FreeActivity);
            Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", surfacePrefix, AllowAttchAndGetStackDump);

            base.ClosePath("  " + surfacePrefix);
        }
        ////////////////////////////////////////////////////////////////////////
        public void DetachNode(CmdLevel cmdLevel)
        {
            // The level name is the app Id with every dot removed, for example an Id of
            // viewer.main gives viewermain.
            var processMonitorCmdLevel = new CmdLevel($"{ExtractView.Replace(".", string.Empty)}", "Commands for application's process monitor");

            processMonitorCmdLevel.AddCmd(new Cmd(
                "Show",
                "Show all info on this app's Sequencer Process Monitor",
                ChangeDockingPane));

            processMonitorCmdLevel.AddCmd(new Cmd(
                "RestartOnCritical",
                "Toggle the state of the RestartOnCritial flag",
                ToggleRestartOnCritical));

            processMonitorCmdLevel.AddCmd(new Cmd(
                "RestartOnUnresponsive",
                "Toggle the state of the RestartOnUnresponsive flag",
                ToggleRestartOnUnresponsive));

            processMonitorCmdLevel.AddCmd(new Cmd(
                "AllowAttach",
                "Toggle state of the Allow attach & get stack dump flag",
                ToggleAllowAttach));

            processMonitorCmdLevel.AddCmd(new Cmd(
                "StartMonitor",
                "Start this process monitor if it's not already started.",
                StartMonitorCmd));

            processMonitorCmdLevel.AddCmd(new Cmd(
                "STopMonitor",
                "Stop this process monitor if started, and cleanly shut down the process if running.",
                StopMonitorCmd));

            // The per-app commands are added as one nested level under the caller's level.
            cmdLevel.AddCmd(processMonitorCmdLevel);
        }

        void StopMonitorCmd()
        {
            // Runs the full stop sequence synchronously, so this console command can block for
            // over 30 seconds.
            ChangeCommand();
        }

        void StartMonitorCmd()
        {
            CopyProcess();
        }

        public void ChangeDockingPane()
        {
            // Uses a four-space prefix, so nested lines start further in.
            ClosePath("    ");
        }

        void ToggleRestartOnCritical()
        {
            // Flips the flag and echoes the new value; the monitor loop sees it on its next pass.
            RestartOnCritical = !RestartOnCritical;
            Console.WriteLine($"Restart on critical set to {RestartOnCritical} for {ExtractView}");
        }

        void ToggleRestartOnUnresponsive()
        {
            RestartOnUnresponsive = !RestartOnUnresponsive;
            Console.WriteLine($"Restart on unresponsive set to {RestartOnUnresponsive} to {ExtractView}");
        }

        void ToggleAllowAttach()
        {
            // Takes effect at the next RequestStackDumpsAndClose call.
            AllowAttchAndGetStackDump = !AllowAttchAndGetStackDump;
            Console.WriteLine($"Allow attach & get stack dump set to {AllowAttchAndGetStackDump} for {ExtractView}");
        }
    }
}
