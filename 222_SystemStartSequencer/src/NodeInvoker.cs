/*
 * Runs an external process under a monitor thread and restarts it when needed. Restarts happen on
 * a missing process, a user request, a critical fault, or a ping or GUI timeout; the monitor also
 * handles dump and garbage-collection requests. The loop in RemoveFunction wakes every 3 seconds
 * and takes a single timing snapshot from the shared AssemblyCollection scope. It then walks a
 * priority chain of checks and acts on only the first one that matches. Closing goes through
 * RequestStackDumpsAndClose. That method can take stack dumps, ask the process to close cleanly
 * and wait about 31 seconds for progress, then ask it to close. Console commands registered by
 * BuildReference toggle the restart flags and start or stop the monitor.
 */
namespace SystemStartSequencer
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using PRIRORA.CmdInterp;
    using PRIRORA.Severity;
    using PRIRORA.SystemStartSequencerLib.Properties;
    using PRIRORA.SystemStartSequencerService;
    using Utils;

    public class NodeInvoker : BookmarkHelper
    {
        /// <summary>
        /// Length of one monitor pass: the loop waits up to this long on uriToken before checking
        /// again.
        /// </summary>
        private const int MonitorIntervalMs = 3000;

        /// <summary>
        /// Gap between duplicate-process checks, which run only every few passes. At 3000 ms per
        /// pass, 15000 ms means every fifth pass.
        /// </summary>
        private const int ProcessCheckIntervalMs = 15000;

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);

        private readonly ConnectionScope appScope;

        private readonly string processName;

        private readonly DeviceDesigner nodeProxy;

        /// <summary>
        /// Seconds to sleep before the first monitor pass. RemoveFunction sets it to zero after
        /// use, so later passes and later runs of the loop do not sleep again.
        /// </summary>
        private int startDelaySeconds;

        /// <summary>
        /// Starts equal to one pass, so the first pass brings it to 0 and runs the
        /// duplicate-process check at once.
        /// </summary>
        private int processCheckCountdownMs = MonitorIntervalMs;

        private bool autoStart = true;

        private bool restartOnCritical;

        private bool restartOnUnresponsive;

        private bool allowAttachAndGetStackDump;

        /// <summary>
        /// The base receives the caller's arguments with " -ssss" added. processName keeps only the
        /// file name from the path, for example "bin/app.exe" becomes "app.exe", and is used in log
        /// messages.
        /// </summary>
        public NodeInvoker(
            string fileName,
            string arguments,
            string directory,
            bool startFlag,
            ConnectionScope scope,
            DeviceDesigner proxy,
            bool allowAttach)
            : base(fileName, arguments + " -ssss", directory, startFlag, scope)
        {
            this.appScope = scope;
            this.processName = Path.GetFileName(fileName);
            this.nodeProxy = proxy;
            this.AllowAttchAndGetStackDump = allowAttach;
        }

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
        /// Start delay in seconds, stored in startDelaySeconds and read once by RemoveFunction.
        /// </summary>
        public int SearchActivator
        {
            get
            {
                return this.startDelaySeconds;
            }

            set
            {
                this.startDelaySeconds = value;
            }
        }

        /// <summary>
        /// The scope's Id. It is the key passed to every nodeProxy call and appears in log lines
        /// and command names.
        /// </summary>
        public string ClearMenuItem
        {
            get
            {
                return this.appScope.Id;
            }
        }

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
        /// Add and Remove are forwarded to ViewControl. Any other enum value is only logged, and
        /// the command line is left as it was.
        /// </summary>
        public void InsertActivity(string argument, CommandLineArgAction action)
        {
            switch (action)
            {
                case CommandLineArgAction.Add:
                    ViewControl.BuildDirectory(argument);
                    break;
                case CommandLineArgAction.Remove:
                    ViewControl.LoadIcon(argument);
                    break;
                default:
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "{0}: the {1} action {2} doesn't have a corresponding case in this switch statement.",
                        "ModifyAppCommandLineArg",
                        "CommandLineArgAction",
                        "commandLineArgAction");
                    break;
            }
        }

        /// <summary>
        /// When AddDeployment is true, RegisterQueue runs before the base implementation.
        /// </summary>
        public override void ToggleEmulator()
        {
            if (this.AddDeployment)
            {
                this.RegisterQueue();
            }

            base.ToggleEmulator();
        }

        /// <summary>
        /// Refuses a second start while Monitoring is true: it logs and returns, and
        /// IncludeInProgress is left as it was. Otherwise it starts through ToggleEmulator and
        /// marks the app as counted in progress.
        /// </summary>
        public void CloseFunction()
        {
            if (this.Monitoring)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Start: Asked to start but this process monitor is already running.");
                return;
            }

            this.ToggleEmulator();
            this.appScope.IncludeInProgress = true;
        }

        /// <summary>
        /// When the process is not being monitored, the error is logged but the stop still
        /// proceeds. SelectOutline runs first, before the close request. The clean close that
        /// follows can block for about 31 seconds. RegisterQueue and clearing IncludeInProgress
        /// happen only after it returns.
        /// </summary>
        public void RebuildDialog()
        {
            if (!this.Monitoring)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Stop: Asked to stop but this process is not being monitored.");
            }

            this.SelectOutline();

            // Ask the process to shut itself down cleanly.
            this.RequestStackDumpsAndClose(true);

            this.RegisterQueue();
            this.appScope.IncludeInProgress = false;
        }

        /// <summary>
        /// Every step has its own catch that logs and moves on, so a failed memory report or stack
        /// dump does not stop the close requests. The outer catch covers anything else, so callers
        /// such as the monitor loop never see an exception. With closeCleanly false, the proxy is
        /// asked for a stack dump and then to close, with no wait.
        /// </summary>
        private void RequestStackDumpsAndClose(bool closeCleanly = false)
        {
            try
            {
                if (this.AddDeployment)
                {
                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"",
                        this.ClearMenuItem);

                    try
                    {
                        ViewControl.RegisterDialog();
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}",
                            e);
                    }

                    if (this.AllowAttchAndGetStackDump)
                    {
                        // Guards the wait so InsertRegistry only runs after ChangeDomain returned
                        // without throwing.
                        bool startOk = false;

                        // Stack dump process starting is fire and forget. If it fails, just eat the exceptions, log them and move on.
                        try
                        {
                            ViewControl.ChangeDomain();
                            startOk = true;
                        }
                        catch (Exception e)
                        {
                            trace.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}",
                                e);
                        }

                        if (startOk)
                        {
                            // Wait for stack dump process to finish and write out the stack dump, again just logging any exceptions that it fails.
                            try
                            {
                                ViewControl.InsertRegistry();
                            }
                            catch (Exception e)
                            {
                                trace.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}",
                                    e);
                            }
                        }
                    }

                    // AddDeployment is checked again after the dump steps, so the proxy calls are
                    // skipped if it has turned false since the first check.
                    if (this.AddDeployment)
                    {
                        try
                        {
                            // All proxy calls need a proxy and need PathScope.ReduceGroup to be
                            // false. When either fails, nothing is sent and no wait happens.
                            if (this.nodeProxy != null && !PathScope.ReduceGroup)
                            {
                                trace.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump",
                                    this.ClearMenuItem);
                                this.nodeProxy.HideStore(this.ClearMenuItem);

                                if (closeCleanly)
                                {
                                    // Ask the process to close cleanly. 
                                    trace.TraceEvent(
                                        TraceEventType.Information,
                                        0,
                                        "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...",
                                        this.ClearMenuItem);

                                    // This returns immediately - the shutdown completes asynchronously so we need to check the progress.
                                    this.nodeProxy.UnregisterTextFile(this.ClearMenuItem);

                                    // Wait a bit before starting the IPC calls or we might conflict with the shutting down call.
                                    Thread.Sleep(1000);

                                    // Wait for the close to complete, checking progress periodically.
                                    for (int iterations = 0;
                                        this.appScope.PercentClosed < 100 && iterations < 30000;
                                        iterations += 1000)
                                    {
                                        // iterations counts milliseconds in steps of 1000 up to
                                        // 30000. That gives at most 30 passes of a 1 s sleep, plus
                                        // the 1 s before the loop: about 31 s in all. The loop
                                        // ends early only if PercentClosed reaches 100 while it
                                        // sleeps.
                                        trace.TraceEvent(
                                            TraceEventType.Information,
                                            0,
                                            "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed",
                                            this.ClearMenuItem,
                                            this.appScope.PercentClosed);
                                        Thread.Sleep(1000);
                                    }

                                    // A timeout is only logged; the method still goes on to send
                                    // the close request below.
                                    if (this.appScope.PercentClosed < 100)
                                    {
                                        trace.TraceEvent(
                                            TraceEventType.Error,
                                            0,
                                            "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%",
                                            this.ClearMenuItem,
                                            this.appScope.PercentClosed);
                                    }
                                    else
                                    {
                                        trace.TraceEvent(
                                            TraceEventType.Information,
                                            0,
                                            "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.",
                                            this.ClearMenuItem);
                                    }
                                }

                                trace.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "RequestStackDumpsAndCloseIfRunning: request that {0} closes",
                                    this.ClearMenuItem);
                                // Sent whether the clean close finished, timed out or was not
                                // asked for.
                                this.nodeProxy.SelectOutline(this.ClearMenuItem);
                            }
                        }
                        catch (Exception e)
                        {
                            trace.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}",
                                this.ClearMenuItem,
                                e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestStackDumpsAndClose: exception {0}",
                    e);
            }
        }

        /// <summary>The gc dump.</summary>
        private void GcDump()
        {
            try
            {
                // ExitStream runs only when FindSymbol returns true; any exception from either
                // call is logged and swallowed.
                if (ViewControl.FindSymbol())
                {
                    ViewControl.ExitStream();
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "GcDump: exception {0}",
                    e);
            }
        }

        /// <summary>
        /// Body of the monitor thread. It runs until Monitoring turns false.
        /// </summary>
        protected override void RemoveFunction()
        {
            LineContext.EnableToolbar();

            // Wait a bit after spawning off the process in case we need to some initialisation systems or attach it to a debugger.
            Thread.Sleep(
                this.startDelaySeconds * 1000);

            // The start delay only applies once.
            this.startDelaySeconds = 0;

            // Each pass waits, rechecks Monitoring and then acts on at most one condition. The
            // conditions are checked in a fixed priority order.
            while (this.Monitoring)
            {
                // Waits up to 3000 ms, or less if the handle is signalled, so a stop does not have
                // to wait out the full interval.
                this.uriToken.WaitOne(MonitorIntervalMs);
                // Checked again because the monitor may have been stopped during the wait; in that
                // case the pass does nothing and the loop ends.
                if (this.Monitoring)
                {
                    try
                    {
                        // While suspended, each pass only restarts the timers, so the process
                        // returns with fresh timeouts. Suspended stays true until DisposeResource
                        // clears it.
                        if (this.appScope.Suspended)
                        {
                            // The process has been shut down, but it will automatically respawn.
                            // Restart process attaching its timing information again.
                            this.appScope.CloneForm();
                        }
                        else if (!PathScope.ReduceGroup)
                        {
                            // One snapshot per pass, so the timeout checks and every log line
                            // below use the same pair of values.
                            RegistryScope timingInformation = this.appScope.ReduceGroup;

                            // Only check for multiple matching processes once every 15 seconds because it takes too long.
                            this.processCheckCountdownMs -= MonitorIntervalMs;
                            // Worked example: the countdown starts at 3000, the first pass brings
                            // it to 0 and the check runs, then it resets to 15000. The next four
                            // passes bring it to 3000, and the fifth brings it to 0 again.
                            if (this.processCheckCountdownMs <= 0)
                            {
                                trace.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "OnMonitor: check for multiple processes with name {0}",
                                    this.processName);
                                this.processCheckCountdownMs = ProcessCheckIntervalMs;

                                Process[] processes;
                                // On failure the pass sleeps an extra 10 s and continue skips
                                // every check below. The countdown is already reset, so the next
                                // attempt comes one full interval later.
                                if (!ViewControl.TestAssistant(out processes, false))
                                {
                                    trace.TraceEvent(
                                        TraceEventType.Error,
                                        0,
                                        "OnMonitor: failed getting processes.");
                                    Thread.Sleep(10000);
                                    continue;
                                }

                                // When more than one process is found, every one in the array is
                                // killed and waited on for up to 2 s each. A failure on one is
                                // logged and the rest are still tried.
                                if (processes.Length > 1)
                                {
                                    trace.TraceEvent(
                                        TraceEventType.Error,
                                        0,
                                        "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..",
                                        this.processName,
                                        ViewControl.FileName);
                                    foreach (Process process in processes)
                                    {
                                        try
                                        {
                                            process.Kill();
                                            process.WaitForExit(2000);
                                        }
                                        catch (Exception e)
                                        {
                                            trace.TraceEvent(
                                                TraceEventType.Error,
                                                0,
                                                "OnMonitor: exception killing process: {0}",
                                                e);
                                        }
                                    }
                                }

                                // Every Process object from the lookup is disposed, whether or not
                                // any were killed.
                                foreach (Process process in processes)
                                {
                                    process.Dispose();
                                }
                            }

                            // When nothing is running, the process is started and any pending
                            // restart request is dropped. CloneForm then gives the new process
                            // full timeout windows.
                            if (!ViewControl.AddDeployment)
                            {
                                trace.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "OnMonitor: starting process: {0}, {1}, {2}",
                                    this.appScope.Id,
                                    this.processName,
                                    ViewControl.FileName);
                                this.appScope.RestartRequested = false;
                                ViewControl.CloneMenu();
                                this.appScope.CloneForm();
                            }
                            else if (this.appScope.RestartRequested)
                            {
                                trace.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.appScope.Id,
                                    this.processName,
                                    ViewControl.FileName,
                                    TimeSpan.FromTicks(timingInformation.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timingInformation.TimestampGui).TotalSeconds);
                                // The flag is cleared before acting, so one request causes one
                                // restart. This path asks for a clean close and can block for
                                // about 31 s before FormatDomain and the timer reset.
                                this.appScope.RestartRequested = false;
                                this.RequestStackDumpsAndClose(true);
                                ViewControl.FormatDomain();
                                this.appScope.CloneForm();
                            }
                            else if (this.appScope.GcDumpRequested)
                            {
                                trace.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.appScope.Id,
                                    this.processName,
                                    ViewControl.FileName,
                                    TimeSpan.FromTicks(timingInformation.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timingInformation.TimestampGui).TotalSeconds);
                                // Cleared first so each request produces a single dump attempt.
                                this.appScope.GcDumpRequested = false;
                                this.GcDump();
                            }
                            else if (this.RestartOnCritical && this.appScope.Faulted)
                            {
                                trace.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.appScope.Id,
                                    this.processName,
                                    ViewControl.FileName,
                                    TimeSpan.FromTicks(timingInformation.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timingInformation.TimestampGui).TotalSeconds);
                                // A critical fault closes without the clean-close wait, because
                                // closeCleanly defaults to false. CloneForm clears Faulted
                                // afterwards, so the same fault does not restart the process
                                // again.
                                this.RequestStackDumpsAndClose();
                                ViewControl.FormatDomain();
                                this.appScope.CloneForm();
                            }
                            else if (this.RestartOnUnresponsive && timingInformation.Timestamp > Settings.Default.PingTimeoutMS * 10000)
                            {
                                // PingTimeoutMS times 10000 turns milliseconds into TimeSpan
                                // ticks. For example, 20000 ms gives 200,000,000 ticks, which is
                                // 20 s. This check comes before the GUI one, so when both times
                                // are over the limit, the log names the ping timeout.
                                trace.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.appScope.Id,
                                    this.processName,
                                    ViewControl.FileName,
                                    TimeSpan.FromTicks(timingInformation.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timingInformation.TimestampGui).TotalSeconds);

                                this.RequestStackDumpsAndClose();
                                ViewControl.FormatDomain();
                                this.appScope.CloneForm();
                            }
                            else if (this.RestartOnUnresponsive && timingInformation.TimestampGui > Settings.Default.PingTimeoutMS * 10000)
                            {
                                // Uses the same limit as the ping check, applied to the GUI
                                // stopwatch.
                                trace.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.appScope.Id,
                                    this.processName,
                                    ViewControl.FileName,
                                    TimeSpan.FromTicks(timingInformation.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timingInformation.TimestampGui).TotalSeconds);

                                this.RequestStackDumpsAndClose();
                                ViewControl.FormatDomain();
                                this.appScope.CloneForm();
                            }
                            else if (this.appScope.GarbageCollectionRequested)
                            {
                                trace.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    this.appScope.Id,
                                    this.processName,
                                    ViewControl.FileName,
                                    TimeSpan.FromTicks(timingInformation.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timingInformation.TimestampGui).TotalSeconds);
                                // The request is cleared even when the process is not deployed, so
                                // in that case it is dropped without reaching the proxy.
                                this.appScope.GarbageCollectionRequested = false;
                                if (ViewControl.AddDeployment)
                                {
                                    this.nodeProxy.DisposeResource(this.ClearMenuItem);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in a pass is logged, and the loop carries on with the next
                        // pass.
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "OnMonitor: exception monitoring process: {0}",
                            e);
                    }
                }
            }
        }

        /// <summary>
        /// Prints this monitor's settings, then the base class's details, indented two more spaces.
        /// </summary>
        public override void SaveIcon(string indent)
        {
            Console.WriteLine("{0}App ID {1}", indent, this.ClearMenuItem);
            Console.WriteLine("  {0}Restart On Critical {1}", indent, this.RestartOnCritical);
            Console.WriteLine("  {0}Restart On Unresponsive {1}", indent, this.RestartOnUnresponsive);
            Console.WriteLine("  {0}Auto Start {1}", indent, this.AutoStart);
            Console.WriteLine("  {0}Start Delay {1}", indent, this.SearchActivator);
            Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", indent, this.AllowAttchAndGetStackDump);
            base.SaveIcon("  " + indent);
        }

        /// <summary>
        /// The command group takes its name from the app Id with the dots removed, for example
        /// "a.b.c" becomes "abc". It bundles show, toggle, start and stop commands bound to this
        /// instance's methods, then adds the group to the parent.
        /// </summary>
        public void BuildReference(DatabaseDictionary parent)
        {
            DatabaseDictionary appCommands =
                new DatabaseDictionary(this.ClearMenuItem.Replace(".", string.Empty), "Commands for application's process monitor");
            appCommands.ResolvePackage(new AspectResolver("Show", "Show all info on this app's Sequencer Process Monitor", this.DeployStream));

            appCommands.ResolvePackage(
                new AspectResolver(
                    "RestartOnCritical",
                    "Toggle the state of the RestartOnCritial flag",
                    this.ToggleRestartOnCritical));
            appCommands.ResolvePackage(
                new AspectResolver(
                    "RestartOnUnresponsive",
                    "Toggle the state of the RestartOnUnresponsive flag",
                    this.ToggleRestartOnUnresponsive));
            appCommands.ResolvePackage(
                new AspectResolver(
                    "AllowAttach",
                    "Toggle state of the Allow attach & get stack dump flag",
                    this.ToggleAllowAttach));

            appCommands.ResolvePackage(
                new AspectResolver("StartMonitor", "Start this process monitor if it's not already started.", this.StartMonitorCommand));
            appCommands.ResolvePackage(
                new AspectResolver(
                    "STopMonitor",
                    "Stop this process monitor if started, and cleanly shut down the process if running.",
                    this.StopMonitorCommand));
            parent.ResolvePackage(appCommands);
            return;
        }

        /// <summary>
        /// Console handler for the stop command; see RebuildDialog, which can block during a clean
        /// close.
        /// </summary>
        private void StopMonitorCommand()
        {
            this.RebuildDialog();
        }

        /// <summary>
        /// Console handler for the start command; when the monitor is already running, it only logs
        /// an error.
        /// </summary>
        private void StartMonitorCommand()
        {
            this.CloseFunction();
        }

        /// <summary>
        /// Prints the full settings with a four-space base indent.
        /// </summary>
        public void DeployStream()
        {
            this.SaveIcon("    ");
        }

        /// <summary>
        /// The monitor loop reads this flag on every pass, so the change takes effect on the next
        /// pass.
        /// </summary>
        private void ToggleRestartOnCritical()
        {
            this.RestartOnCritical = !this.RestartOnCritical;
            Console.WriteLine(
                "Restart on critical set to {0} for {1}",
                this.RestartOnCritical,
                this.ClearMenuItem);
        }

        /// <summary>
        /// Like ToggleRestartOnCritical; this flag enables both the ping and the GUI timeout
        /// restarts.
        /// </summary>
        private void ToggleRestartOnUnresponsive()
        {
            this.RestartOnUnresponsive = !this.RestartOnUnresponsive;
            Console.WriteLine(
                "Restart on unresponsive set to {0} to {1}",
                this.RestartOnUnresponsive,
                this.ClearMenuItem);
        }

        /// <summary>
        /// RequestStackDumpsAndClose reads this flag each time it runs, so the change affects the
        /// next close.
        /// </summary>
        private void ToggleAllowAttach()
        {
            this.AllowAttchAndGetStackDump = !this.AllowAttchAndGetStackDump;
            Console.WriteLine(
                "Allow attach & get stack dump set to {0} for {1}",
                this.AllowAttchAndGetStackDump,
                this.ClearMenuItem);
        }
    }
}
