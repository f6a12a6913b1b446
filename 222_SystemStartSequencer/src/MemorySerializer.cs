/*
 * Supervises one external application process. A loop in DeployResource checks every few seconds
 * whether the process is running, duplicated, faulted or unresponsive, or has pending user
 * requests, and then starts it, restarts it, dumps it or asks it to collect garbage. The shared
 * status object appStatus carries the flags and timing snapshots the loop reads, and appControl
 * sends commands to the running application by its id. ReplaceToolbox and ToggleOutline start and
 * stop monitoring, EditXmlFile exposes these and the flag toggles as console commands, and
 * UncheckEmulator prints the settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.SystemStartSequencerLib.Properties;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using static System.TimeSpan;

namespace SystemStartSequencer
{
    public class MemorySerializer : ProjectSerializer
    {
        /// <summary>
        /// Shared by all instances, so messages about a single app include its id or process file
        /// name.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);
        /// <summary>
        /// Longest wait between monitor passes; the loop wakes sooner when activeLine is signalled.
        /// </summary>
        private const int MonitorIntervalMs = 3000;
        /// <summary>
        /// Milliseconds between duplicate-process checks. The counter drops by MonitorIntervalMs on
        /// each pass, so 15000 / 3000 gives a check on every fifth pass.
        /// </summary>
        private const int DuplicateCheckIntervalMs = 15000;
        /// <summary>
        /// Shared status object: the loop reads its flags and time snapshots and clears the
        /// requests it has handled.
        /// </summary>
        private readonly TeltanexEditor appStatus;
        private readonly string processFileName;
        /// <summary>
        /// Start delay in seconds, exposed as EditTextFile; DeployResource sleeps for it once and
        /// then sets it to zero.
        /// </summary>
        private int startDelay;
        /// <summary>
        /// May be null; every use below checks for null first.
        /// </summary>
        private readonly LineList appControl;
        private bool restartOnCritical;
        private bool restartOnUnresponsive;
        private bool allowAttachAndGetStackDump;
        /// <summary>
        /// Starting at one interval makes the first pass reach 0, so the duplicate check runs at
        /// once.
        /// </summary>
        private int duplicateCheckCountdown = MonitorIntervalMs;
        private bool autoStart = true;
        /// <summary>
        /// The base class receives the arguments with a fixed switch appended. processFileName
        /// keeps only the last path segment for log messages, for example dir/app.exe gives
        /// app.exe.
        /// </summary>
        public MemorySerializer(string path, string arguments, string directory, bool option, TeltanexEditor appStatus, LineList appControl, bool allowAttachAndGetStackDump)
            : base(path, arguments + " -ssss", directory, option, appStatus)
        {
            this.appStatus = appStatus;
            processFileName = Path.GetFileName(path);
            this.appControl = appControl;
            AllowAttchAndGetStackDump = allowAttachAndGetStackDump;
        }

        public bool RestartOnCritical {
            get {
                return restartOnCritical;
            }
            set {
                restartOnCritical = value;
            }
        }

        public bool RestartOnUnresponsive {
            get {
                return restartOnUnresponsive;
            }
            set {
                restartOnUnresponsive = value;
            }
        }

        public bool AutoStart {
            get {
                return autoStart;
            }
            set {
                autoStart = value;
            }
        }

        public int EditTextFile {
            get {
                return startDelay;
            }
            set {
                startDelay = value;
            }
        }

        /// <summary>
        /// The application id taken from the status object; it names the app in logs, in the
        /// command tree and in every appControl call.
        /// </summary>
        public string QuoteCommand {
            get {
                return appStatus.Id;
            }
        }

        public bool AllowAttchAndGetStackDump {
            get {
                return allowAttachAndGetStackDump;
            }
            set {
                allowAttachAndGetStackDump = value;
            }
        }

        /// <summary>
        /// Enable and Disable map to SearchBookmark.SortConnection and FreeAssembly with the same
        /// argument; any other action value is logged as an error and changes nothing.
        /// </summary>
        public void PublishQueue(string argument, CommandLineArgAction action)
        {
            switch (action) {
                case CommandLineArgAction.Enable:
                    SearchBookmark.SortConnection(argument);
                    break;
                case CommandLineArgAction.Disable:
                    SearchBookmark.FreeAssembly(argument);
                    break;
                default:
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "ModifyAppCommandLineArg: the CommandLineArgAction action " +
                        "commandLineArgAction doesn't have a corresponding case in this switch statement.");
                    break;
            }
        }

        /// <summary>
        /// When ResolveServer is true, TestFunction runs before the base class's CloseForm.
        /// </summary>
        public override void CloseForm()
        {
            if (ResolveServer)
                TestFunction();

            base.CloseForm();
        }

        /// <summary>
        /// A second start is refused with only an error trace; otherwise CloseForm runs and the app
        /// is marked as included in progress.
        /// </summary>
        public void ReplaceToolbox()
        {
            if (Monitoring) {
                trace.TraceEvent(TraceEventType.Error, 0, "Start: Asked to start but this process monitor is already running.");
                return;
            }

            CloseForm();

            appStatus.IncludeInProgress = true;
        }

        /// <summary>
        /// When not monitoring, this logs an error but still runs the shutdown steps: JoinFunction,
        /// then a stack-dump request with a close wait, then TestFunction. IncludeInProgress is
        /// cleared last.
        /// </summary>
        public void ToggleOutline()
        {
            if (!Monitoring)
                trace.TraceEvent(TraceEventType.Error, 0, "Stop: Asked to stop but this process is not being monitored.");

            JoinFunction();
            RequestStackDumpsAndCloseIfRunning(true);
            TestFunction();

            appStatus.IncludeInProgress = false;
        }

        /// <summary>
        /// Runs a fixed sequence against the process while ResolveServer is true. Each step has its
        /// own try, so one failure is logged and the rest still run: ViewContext, then
        /// IncreaseBuilder when AllowAttchAndGetStackDump is set, and FindDatabase only after
        /// IncreaseBuilder succeeds, then the appControl calls. The outer catch keeps any other
        /// exception from reaching the monitor loop.
        /// </summary>
        private void RequestStackDumpsAndCloseIfRunning(bool close = false)
        {
            try {
                if (ResolveServer) {
                    trace.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", QuoteCommand);

                    try {
                        SearchBookmark.ViewContext();
                    } catch (Exception ex) {
                        trace.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", ex);
                    }

                    if (AllowAttchAndGetStackDump) {
                        var success = false;

                        try {
                            SearchBookmark.IncreaseBuilder();
                            success = true;
                        } catch (Exception ex) {
                            trace.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", ex);
                        }

                        if (success) {
                            try {
                                SearchBookmark.FindDatabase();
                            } catch (Exception ex) {
                                trace.TraceEvent(TraceEventType.Error,
                                    0,
                                    "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}",
                                    ex);
                            }
                        }
                    }

                    // Checked again because the steps above take time and ResolveServer may have
                    // changed meanwhile.
                    if (ResolveServer) {
                        try {
                            // Skipped entirely when there is no appControl or when
                            // DirectoryList.SplitEditor is set, the same flag that makes the
                            // monitor loop skip its checks.
                            if (appControl != null && !DirectoryList.SplitEditor) {
                                trace.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", QuoteCommand);
                                appControl.ExitProject(QuoteCommand);

                                // Close wait: one initial second, then up to 30 polls one second
                                // apart (timeout 0, 1000, ..., 29000) while PercentClosed stays
                                // below 100. At most about 31 seconds pass before the close
                                // request below.
                                if (close) {
                                    trace.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...", QuoteCommand);
                                    appControl.JoinFunction(QuoteCommand);
                                    Thread.Sleep(1000);
                                    for (var timeout = 0; appStatus.PercentClosed < 100 && timeout < 30000; timeout += 1000) {
                                        trace.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed", QuoteCommand, appStatus.PercentClosed);
                                        Thread.Sleep(1000);
                                    }

                                    if (appStatus.PercentClosed < 100)
                                        trace.TraceEvent(
                                            TraceEventType.Error,
                                            0,
                                            "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%",
                                            QuoteCommand,
                                            appStatus.PercentClosed);
                                    else
                                        trace.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", QuoteCommand);
                                }

                                // Sent whether or not the close wait ran or reached 100%.
                                trace.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", QuoteCommand);
                                appControl.EnablePath(QuoteCommand);
                            }
                        } catch (Exception ex) {
                            trace.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", QuoteCommand, ex);
                        }
                    }
                }
            } catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", ex);
            }
        }

        /// <summary>
        /// ExtractTextFile runs only when ConnectStream returns true; exceptions are logged so the
        /// monitor loop keeps going.
        /// </summary>
        private void GcDump()
        {
            try {
                if (SearchBookmark.ConnectStream())
                    SearchBookmark.ExtractTextFile();
            } catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", ex);
            }
        }

        /// <summary>
        /// The monitor loop. After the start delay, each pass waits up to MonitorIntervalMs and
        /// then handles suspension first. Unless DirectoryList.SplitEditor is set, it then runs the
        /// periodic duplicate check and at most one action from a priority chain of start, restart,
        /// dump and garbage-collection branches. An exception in a pass is logged and the loop
        /// continues.
        /// </summary>
        protected override void DeployResource()
        {
            ToolboxList.ListView();
            // startDelay is in seconds. Zeroing it after the sleep means a later run of this
            // method does not wait again unless a new delay is set.
            Thread.Sleep(startDelay * 1000);
            startDelay = 0;
            while (Monitoring) {
                activeLine.WaitOne(MonitorIntervalMs);

                // A stop during the wait ends the loop here, because continue re-tests the while
                // condition, so no action runs after stopping.
                if (!Monitoring)
                    continue;

                try {
                    // While suspended, the clocks are restarted on every pass so no timeout builds
                    // up, and nothing else is checked, not even whether the process is running.
                    if (appStatus.Suspended) {
                        appStatus.SplitEditor();
                        continue;
                    }

                    if (!DirectoryList.SplitEditor) {
                        // One snapshot per pass, so every branch below compares and logs the same
                        // elapsed ticks.
                        var time = appStatus.DeleteImage;
                        // Countdown example: after a check it is 15000, then 12000, 9000, 6000 and
                        // 3000, and the fifth pass reaches 0 and checks again.
                        if ((duplicateCheckCountdown -= MonitorIntervalMs) <= 0) {
                            trace.TraceEvent(TraceEventType.Verbose, 0, "OnMonitor: check for multiple processes with name {0}", processFileName);
                            // Reset before the lookup, so a failed lookup also waits a full
                            // interval before the next try.
                            duplicateCheckCountdown = DuplicateCheckIntervalMs;
                            Process[] processes;
                            if (!SearchBookmark.NavigateNetwork(out processes)) {
                                trace.TraceEvent(TraceEventType.Error, 0, "OnMonitor: failed getting processes.");
                                // A failed lookup pauses 10 s more and skips the rest of the pass.
                                Thread.Sleep(10000);
                                continue;
                            }

                            // When more than one process matches, every process returned is killed
                            // and given up to 2 s to exit; a failure on one is logged and the loop
                            // moves on to the next.
                            if (processes.Length > 1) {
                                trace.TraceEvent(TraceEventType.Error,
                                    0,
                                    "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..",
                                    processFileName,
                                    SearchBookmark.FileName);
                                foreach (var process in processes)
                                    try {
                                        process.Kill();
                                        process.WaitForExit(2000);
                                    } catch (Exception ex) {
                                        trace.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception killing process: {0}", ex);
                                    }
                            }
                        }

                        // The branches form a priority order and only the first match runs in a
                        // pass, so a process that is not running is started before any request or
                        // fault is looked at.
                        if (!SearchBookmark.ResolveServer) {
                            trace.TraceEvent(TraceEventType.Information,
                                0,
                                "OnMonitor: starting process: {0}, {1}, {2}",
                                appStatus.Id,
                                processFileName,
                                SearchBookmark.FileName);
                            // Clearing the restart request here keeps a request made while the
                            // process was down from restarting the newly started one.
                            appStatus.RestartRequested = false;
                            SearchBookmark.RemoveXmlFile();
                            // Gives the new process a fresh timing window and clears any old fault
                            // before the next pass checks them.
                            appStatus.SplitEditor();
                        } else if (appStatus.RestartRequested) {
                            trace.TraceEvent(TraceEventType.Error,
                                0,
                                "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                appStatus.Id,
                                processFileName,
                                SearchBookmark.FileName,
                                FromTicks(time.Timestamp).TotalSeconds,
                                FromTicks(time.TimestampGui).TotalSeconds);
                            // The flag is cleared before acting so a failing restart is not
                            // repeated on every pass. This path waits for a clean close, unlike
                            // the fault and timeout restarts below.
                            appStatus.RestartRequested = false;
                            RequestStackDumpsAndCloseIfRunning(true);
                            SearchBookmark.TestStore();
                            appStatus.SplitEditor();
                        } else if (appStatus.GcDumpRequested) {
                            trace.TraceEvent(TraceEventType.Error,
                                0,
                                "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                appStatus.Id,
                                processFileName,
                                SearchBookmark.FileName,
                                FromTicks(time.Timestamp).TotalSeconds,
                                FromTicks(time.TimestampGui).TotalSeconds);
                            // Cleared before the dump for the same reason; GcDump logs its own
                            // failures.
                            appStatus.GcDumpRequested = false;
                            GcDump();
                        } else if (RestartOnCritical && appStatus.Faulted) {
                            trace.TraceEvent(TraceEventType.Error,
                                0,
                                "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                appStatus.Id,
                                processFileName,
                                SearchBookmark.FileName,
                                FromTicks(time.Timestamp).TotalSeconds,
                                FromTicks(time.TimestampGui).TotalSeconds);
                            // No close wait here: the default close = false skips the
                            // PercentClosed polling.
                            RequestStackDumpsAndCloseIfRunning();
                            SearchBookmark.TestStore();
                            // Clearing Faulted and restarting the clocks stops the same fault from
                            // restarting the process again on the next pass.
                            appStatus.SplitEditor();
                        } else if (RestartOnUnresponsive && time.Timestamp > Settings.Default.PingTimeoutMS*10000) {
                            trace.TraceEvent(TraceEventType.Error,
                                0,
                                "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                appStatus.Id,
                                processFileName,
                                SearchBookmark.FileName,
                                FromTicks(time.Timestamp).TotalSeconds,
                                FromTicks(time.TimestampGui).TotalSeconds);
                            RequestStackDumpsAndCloseIfRunning();
                            SearchBookmark.TestStore();
                            appStatus.SplitEditor();
                        } else if (RestartOnUnresponsive && time.TimestampGui > Settings.Default.PingTimeoutMS*10000) {
                            trace.TraceEvent(TraceEventType.Error,
                                0,
                                "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                appStatus.Id,
                                processFileName,
                                SearchBookmark.FileName,
                                FromTicks(time.Timestamp).TotalSeconds,
                                FromTicks(time.TimestampGui).TotalSeconds);
                            RequestStackDumpsAndCloseIfRunning();
                            SearchBookmark.TestStore();
                            appStatus.SplitEditor();
                        } else if (appStatus.GarbageCollectionRequested) {
                            trace.TraceEvent(TraceEventType.Error,
                                0,
                                "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                appStatus.Id,
                                processFileName,
                                SearchBookmark.FileName,
                                FromTicks(time.Timestamp).TotalSeconds,
                                FromTicks(time.TimestampGui).TotalSeconds);
                            // Cleared even when the recheck below fails or appControl is null, so
                            // such a request is dropped rather than kept for a later pass.
                            appStatus.GarbageCollectionRequested = false;

                            if (SearchBookmark.ResolveServer && appControl != null)
                                appControl.IncreaseBitmap(QuoteCommand);
                        }
                    }
                } catch (Exception ex) {
                    trace.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Prints this monitor's settings, then the base class's output two spaces deeper.
        /// </summary>
        public override void UncheckEmulator(string indent)
        {
            Console.WriteLine("{0}App ID {1}", indent, QuoteCommand);
            Console.WriteLine("  {0}Restart On Critical {1}", indent, RestartOnCritical);
            Console.WriteLine("  {0}Restart On Unresponsive {1}", indent, RestartOnUnresponsive);
            Console.WriteLine("  {0}Auto Start {1}", indent, AutoStart);
            Console.WriteLine("  {0}Start Delay {1}", indent, EditTextFile);
            Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", indent, AllowAttchAndGetStackDump);
            base.UncheckEmulator("  " + indent);
        }

        /// <summary>
        /// The node name is the app id with its dots removed, for example App.Main gives AppMain;
        /// the six commands call the private wrappers and toggles below.
        /// </summary>
        public void EditXmlFile(PRIRORA.CmdInterp.TreeNodeInfo parent)
        {
            var treeNodeInfo = new PRIRORA.CmdInterp.TreeNodeInfo(
                QuoteCommand.Replace(".", string.Empty),
                "Commands for application's process monitor");
            treeNodeInfo.OrderAspect(
                new PRIRORA.CmdInterp.PaneEventArgs(
                    "Show",
                    "Show all info on this app's Sequencer Process Monitor",
                    PrintBookmark));
            treeNodeInfo.OrderAspect(
                new PRIRORA.CmdInterp.PaneEventArgs(
                    "RestartOnCritical",
                    "Toggle the state of the RestartOnCritial flag",
                    ToggleRestartOnCritical));
            treeNodeInfo.OrderAspect(
                new PRIRORA.CmdInterp.PaneEventArgs(
                    "RestartOnUnresponsive",
                    "Toggle the state of the RestartOnUnresponsive flag",
                    ToggleRestartOnUnresponsive));
            treeNodeInfo.OrderAspect(
                new PRIRORA.CmdInterp.PaneEventArgs(
                    "AllowAttach",
                    "Toggle state of the Allow attach & get stack dump flag",
                    ToggleAllowAttach));
            treeNodeInfo.OrderAspect(
                new PRIRORA.CmdInterp.PaneEventArgs(
                    "StartMonitor",
                    "Start this process monitor if it's not already started.",
                    StartMonitor));
            treeNodeInfo.OrderAspect(
                new PRIRORA.CmdInterp.PaneEventArgs(
                    "STopMonitor",
                    "Stop this process monitor if started, and cleanly shut down the process if running.",
                    StopMonitor));
            parent.OrderAspect(treeNodeInfo);
        }

        private void StopMonitor()
        {
            ToggleOutline();
        }

        private void StartMonitor()
        {
            ReplaceToolbox();
        }

        /// <summary>
        /// Uses a four-space indent for console output.
        /// </summary>
        public void PrintBookmark()
        {
            UncheckEmulator("    ");
        }

        private void ToggleRestartOnCritical()
        {
            // Takes effect on the next monitor pass, which reads RestartOnCritical before acting
            // on a fault.
            RestartOnCritical = !RestartOnCritical;
            Console.WriteLine("Restart on critical set to {0} for {1}", RestartOnCritical, QuoteCommand);
        }

        private void ToggleRestartOnUnresponsive()
        {
            // Controls both the ping-timeout and GUI-timeout restarts.
            RestartOnUnresponsive = !RestartOnUnresponsive;
            Console.WriteLine("Restart on unresponsive set to {0} to {1}", RestartOnUnresponsive, QuoteCommand);
        }

        private void ToggleAllowAttach()
        {
            // Decides whether RequestStackDumpsAndCloseIfRunning calls IncreaseBuilder and
            // FindDatabase.
            AllowAttchAndGetStackDump = !AllowAttchAndGetStackDump;
            Console.WriteLine("Allow attach & get stack dump set to {0} for {1}", AllowAttchAndGetStackDump, QuoteCommand); }
    }
}
