/*
 * Supervises one external process and the flags kept on its shared appItem. ListXmlFile calls
 * SortPage and marks appItem as in progress. TestServer then loops while Monitoring is true,
 * waking about every 3 s to kill duplicate instances, start the process if it is not running, or
 * run the first flag-driven action that applies: a user restart, a GC dump, a fault or
 * ping-timeout restart, or a garbage-collection request. EnableRegistry and each restart go
 * through RequestStackDumpsAndCloseIfRunning, which asks the process for memory stats, an optional
 * attached stack dump and, through networkInfo, a dump and a close. DisposeActivity exposes
 * console commands that show status, toggle the restart and attach flags, and start or stop the
 * monitor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerLib.Properties;
using Severity = PRIRORA.Severity;
using TextFileContext = Utils.TextFileContext;
using CommandLineArgAction = PRIRORA.SystemStartSequencerService.CommandLineArgAction;
using ActionLib = CmdInterp;

namespace SystemStartSequencer
{
    /// <summary>
    /// Builds on ControlScope, which supplies Monitoring, FreeActivity, SearchPartition, queryMap,
    /// Check and AddReference. This class adds the per-application restart policy and the monitor
    /// loop body.
    /// </summary>
    public class MemoryStack : ControlScope
    {
        #region properties
        /// <summary>
        /// Restart this monitored process if it goes into critical state.
        /// </summary>
        public bool RestartOnCritical
        {
            get { return restartOnCritical; }

            set { restartOnCritical = value; }
        }
        /// <summary>
        /// Read on every monitor tick. It only takes effect when appItem.Faulted is true and no
        /// earlier branch in the loop's else-if chain has matched.
        /// </summary>
        private bool restartOnCritical;

        /// <summary>
        /// Restart if process is not responsive/doesn't "ping"
        /// </summary>
        public bool RestartOnUnresponsive
        {
            get { return restartOnUnresponsive; }
            set { restartOnUnresponsive = value; }
        }
        /// <summary>
        /// Gates both ping-timeout branches in the loop: first the process Timestamp, then, only if
        /// that one is within the limit, TimestampGui.
        /// </summary>
        private bool restartOnUnresponsive;

        /// <summary>
        /// Whether to start this process in automatic mode...
        /// </summary>
        public bool AutoStart
        {
            get { return autoStart; }
            set { autoStart = value; }
        }
        private bool autoStart = true;

        /// <summary>
        /// No. seconds after the monitor is started that the process will be started if autostart is true.
        /// </summary>
        public int FreeDatabase
        {
            get { return startDelaySec; }
            set { startDelaySec = value; }
        }
        /// <summary>
        /// Read once at the top of TestServer, which sleeps this many seconds and then sets the
        /// field to zero. A value set through FreeDatabase therefore delays only the next
        /// monitoring run, not later ones.
        /// </summary>
        private int startDelaySec;

        /// <summary>
        /// The item ID of the process this monitor is connected to.
        /// </summary>
        public string SplitQueue
        {
            // Reads through appItem on every call. The same Id is used for log messages,
            // networkInfo requests and the console command group name.
            get { return appItem.Id; }
        }

        /// <summary>
        /// Whether or not to allow this process to be attached to by a debugging process that's not this one.
        /// Who might want a dump on close, or to gui debug and set breakpoints etc.
        /// </summary>
        public bool AllowAttchAndGetStackDump
        {
            get { return allowAttachAndGetStackDump; }
            set { allowAttachAndGetStackDump = value; }
        }
        /// <summary>
        /// When true, RequestStackDumpsAndCloseIfRunning runs the CopyDomain and ResolvePage pair.
        /// The constructor sets it and the AllowAttach console command flips it.
        /// </summary>
        private bool allowAttachAndGetStackDump;

        #endregion

        // GUI sends 'close' and 'restart' commands - others might tooo.
        // this does most of communication for such commands and they're processed
        // by process monitor loop on restates.
        public void HidePage(string commandLineArg, CommandLineArgAction commandLineArgAction)
        {
            // Only Close and Restart are forwarded to SearchPartition, each with the raw argument
            // string. Any other action value is logged as an error and otherwise ignored.
            switch (commandLineArgAction)
            {
                case CommandLineArgAction.Close:      // i.e. shut this app down now
                    SearchPartition.SearchView(commandLineArg);
                    break;

                case CommandLineArgAction.Restart:    // i.e. request this app restart - the app may not want to, but supports this command if it wants to.
                    SearchPartition.UncheckAspect(commandLineArg);
                    break;

                default:
                    ErrorSeverity.TraceEvent(TraceEventType.Error, 0,
                        "ModifyAppCommandLineArg: the CommandLineArgAction action commandLineArgAction doesn't have a corresponding case in this switch statement.");
                    break;
            } // switch
        }

        /// <summary>
        /// Start the monitor
        /// </summary>
        public override void SortPage()
        {
            // Check runs only when FreeActivity is true, and it always runs before the base start.
            if (FreeActivity)           // kill it off first...
            {
                Check();
            }

            base.SortPage();
        }

        /// <summary>
        /// Main monitored-process start function
        /// </summary>
        public void ListXmlFile()
        {
            // A second start while the loop is already running is refused, so SortPage and the
            // IncludeInProgress flag are not applied twice.
            if (Monitoring)
            {
                ErrorSeverity.TraceEvent(TraceEventType.Error, 0,
                    "Start: Asked to start but this process monitor is already running.");
                return;
            }

            // Base connection handler starts the connection & monitor threads...
            SortPage();

            // Set only after SortPage returns. If SortPage throws, appItem is not marked as in
            // progress.
            appItem.IncludeInProgress = true;
        }

        /// <summary>
        /// Shut Down gracefully
        /// </summary>
        public void EnableRegistry()
        {
            // A stop request while not monitoring is only logged. The shutdown steps below still
            // run, so the process is still asked to close and Check is still called.
            if (!Monitoring)
            {
                ErrorSeverity.TraceEvent(TraceEventType.Error, 0,
                    "Stop: Asked to stop but this process is not being monitored.");
            }

            // stop the monitoring thread...
            AddReference();

            // Then try and shut it down gracefully...
            RequestStackDumpsAndCloseIfRunning(true);

            // Then kill it if we had to...
            Check();

            // Mirrors the true set in ListXmlFile. It is cleared after Check so the item stays
            // marked for the whole shutdown.
            appItem.IncludeInProgress = false;
        }

        /// <summary>
        /// If the monitored process is running, ask it for a stack dump and then ask it to close.
        /// When closing, first wait up to 30 sec for the process to report that it has closed cleanly.
        /// </summary>
        /// <param name="closeApp">if 'true' asks the app to begin closing and waits for it.</param>
        private void RequestStackDumpsAndCloseIfRunning(bool closeApp = false)
        {
            // The outer catch means this method never throws. Its callers (EnableRegistry and the
            // restart branches of the loop) always go on to Check or FindMenuItem and BuildAspect.
            try
            {
                // Does nothing unless FreeActivity reports the process as active. Stopping an
                // already-exited process skips straight to the caller's next step.
                if (FreeActivity)
                {
                    ErrorSeverity.TraceEvent(TraceEventType.Information,
                        0,
                        "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"",
                        SplitQueue);

                    #region optional memory stats update

                    // The memory-stats step has its own try, so a failure there is logged and the
                    // stack-dump and close steps still run.
                    try
                    {
                        SearchPartition.UpdateMenuItem();
                    }
                    catch (Exception ex)
                    {
                        ErrorSeverity.TraceEvent(TraceEventType.Error,
                            0,
                            "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", ex);
                    }

                    #endregion optional memory stats update

                    #region request stack dump from app - may not be attached...

                    // CopyDomain and ResolvePage are paired through the attached flag. ResolvePage
                    // runs only when CopyDomain returned without throwing, and each step's
                    // exception is logged separately.
                    if (AllowAttchAndGetStackDump)
                    {
                        var attached = false;

                        try
                        {
                            SearchPartition.CopyDomain();
                            attached = true;
                        }
                        catch (Exception ex)
                        {
                            ErrorSeverity.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", ex);
                        }

                        if (attached)
                        {
                            try
                            {
                                SearchPartition.ResolvePage();
                            }
                            catch (Exception ex)
                            {
                                ErrorSeverity.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", ex);
                            }
                        } // attached ok
                    }

                    #endregion request stack dump from app

                    #region ask app nicely to close

                    // FreeActivity is checked again after the dump steps. If it has become false
                    // while they ran, none of the networkInfo close requests are sent.
                    if (FreeActivity)
                    {
                        try
                        {
                            // No messaging happens without a networkInfo or while
                            // Utils.DeviceSite.PublishActivator is true. In either case the method
                            // returns with only the stats and dump steps done.
                            if (networkInfo != null && !Utils.DeviceSite.PublishActivator)
                            {
                                ErrorSeverity.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", SplitQueue);
                                // This request is sent whenever the guard passes, whether or not
                                // closeApp is set. The fault and timeout restarts therefore get it
                                // too, without the close wait.
                                networkInfo.SplitWindow(SplitQueue);
                                if (closeApp)
                                {
                                    ErrorSeverity.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...", SplitQueue);
                                    networkInfo.ViewQueue(SplitQueue);

                                    // wait at least a little for the process report it's closing....
                                    Thread.Sleep(1000);

                                    // Waits about 1 s first, then polls once a second while
                                    // PercentClosed is below 100. msecond runs 0, 1000, … 29000,
                                    // so there are at most 30 polls and the total wait is about 31
                                    // s.
                                    for (var msecond = 0;
                                        appItem.PercentClosed < 100 && msecond < 30000;
                                        msecond += 1000)
                                    {
                                        ErrorSeverity.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed",
                                            SplitQueue, appItem.PercentClosed);
                                        Thread.Sleep(1000);
                                    }

                                    // PercentClosed is read again here rather than kept from the
                                    // loop. A value that reaches 100 just after the last poll is
                                    // still reported as a clean shutdown.
                                    if (appItem.PercentClosed < 100)
                                    {
                                        ErrorSeverity.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%", SplitQueue, appItem.PercentClosed);
                                    } 
                                    else
                                    {
                                        ErrorSeverity.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", SplitQueue);
                                    }
                                }

                                ErrorSeverity.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", SplitQueue);
                                // The final close request is sent in every case that passes the
                                // guard: after a clean close, after a timeout, and when closeApp
                                // is false.
                                networkInfo.AddReference(SplitQueue);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorSeverity.TraceEvent(TraceEventType.Error, 0,
                                "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", SplitQueue, ex);
                        }
                    }
                    #endregion ask app nicely to close
                }
            }
            catch (Exception ex)
            {
                ErrorSeverity.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", ex);
            }
        }

        /// <summary>
        /// Dump the monitored process GC memory stats to file.
        /// </summary>
        private void GcDump()
        {
            try
            {
                // DetachCommand runs only when CleanProject returns true. Any exception from
                // either call is logged and swallowed, so the monitor loop carries on.
                if (SearchPartition.CleanProject())
                {
                    SearchPartition.DetachCommand();
                }
            }
            catch (Exception ex)
            {
                ErrorSeverity.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", ex);
            }
        }

        #region members and consts
        private readonly ProcessLayout appItem;
        private readonly string processName;
        /// <summary>
        /// Each loop pass subtracts this tick from multipleProcessCheckCountdownMs. The countdown
        /// starts at 3000, so the first pass reaches 0 and checks at once. It is then reset to
        /// 15000, so the next check comes after 15000 / 3000 = 5 more passes, about every 15 s.
        /// </summary>
        private const int MonitorTickMs = 3000;

        /// <summary>
        /// Countdown in msec to the next check for multiple instances of the monitored process.
        /// </summary>
        private int multipleProcessCheckCountdownMs = 3000;

        /// <summary>
        /// No. msec between checks for multiple instances of the monitored process.
        /// </summary>
        private const int MultipleProcessCheckIntervalMs = 15000;

        /// <summary>
        /// May be null. Every use in this class tests for null first, and when it is null the
        /// close, stack-dump and garbage-collection requests are skipped.
        /// </summary>
        private readonly NetworkInfo networkInfo;
        #endregion members and consts

        #region static members and functions
        // Set the severity level to Information, and we'll start seeing info-level messages.
        private static readonly PRIRORA.Severity.SeverityTraceSource ErrorSeverity = 
            new PRIRORA.Severity.SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);

        #endregion static members and functions

        #region ctor
        /// <summary>
        /// The base receives the arguments with " -ssss" appended, so the launched command line
        /// always ends with that switch. An empty arguments value yields " -ssss".
        /// </summary>
        public MemoryStack(string processPath,
                                                string arguments,
                                                string workingDirectory,
                                                bool showWindow,
                                                ProcessLayout appItem,
                                                NetworkInfo networkInfo,
            bool allowAttachAndGetStackDump)
            : base(processPath,
                            arguments + " -ssss",      // Note the "-ssss" argument is appended...
                            workingDirectory,
                            showWindow,
                            appItem)
        {
            // The same appItem goes to the base constructor and is kept here. The loop reads and
            // clears its flags, so both sides work on one shared object.
            this.appItem = appItem;

            // For abbreviated messages...
            this.processName = Path.GetFileName(processPath);
            // processName keeps only the file-name part of processPath, for example "app.exe" from
            // "bin\app.exe", and is used only in log text.
            this.networkInfo = networkInfo;
            // Assigned through the property so the toggle command and the constructor write the
            // same field.
            AllowAttchAndGetStackDump = allowAttachAndGetStackDump;
        }
        #endregion ctor

        #region monitor thread loop
        /// <summary>
        /// Body of the monitoring run. It waits for the one-time start delay, then loops while
        /// Monitoring is true, and each pass runs under one try so an exception is logged and the
        /// next pass still happens.
        /// </summary>
        protected override void TestServer()
        {
            const string CodeLocation = "OnMonitor";
            TextFileContext.ExitContext();

            // The delay is in seconds and is converted to milliseconds here. A negative value
            // makes Thread.Sleep throw, and this call is outside the loop's try.
            Thread.Sleep(startDelaySec * 1000);

            startDelaySec = 0;      // sec start delay, only ever used once by design...

            #region monitor loop start

            // Monitoring is tested here and again after the wait. A stop that arrives during the
            // wait ends the loop without running another pass.
            while (Monitoring)
            {
                // The wait lasts up to MonitorTickMs, and a signal on queryMap can end it early.
                queryMap.WaitOne(MonitorTickMs);
                if (Monitoring)
                {
                    try
                    {
                        #region null process?
                        // A suspended item gets BuildAspect and the rest of the pass is skipped.
                        // In ResourceList, BuildAspect restarts both stopwatches, so no ping
                        // timeout builds up while suspended; it does not clear Suspended, so this
                        // repeats every pass.
                        if (appItem.Suspended)
                        {
                            appItem.BuildAspect();
                            continue;
                        }
                        #endregion null process?

                        #region critical and timeout triggers
                        // When Utils.DeviceSite.PublishActivator is true, every duplicate, start,
                        // restart and request check below is skipped for this pass.
                        if (!Utils.DeviceSite.PublishActivator)
                        {
                            // The timestamps are taken once per pass, before any action, so every
                            // log line in this pass shows the values that triggered the decision.
                            var timestamps = appItem.PublishActivator;

                            // control multiple process check frequency...
                            if ((multipleProcessCheckCountdownMs -= MonitorTickMs) <= 0)
                            {
                                ErrorSeverity.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "{0}: check for multiple processes with name {1}",
                                    CodeLocation, processName);

                                // Multiple monitored process check every MultipleProcessCheckIntervalMs msec...
                                multipleProcessCheckCountdownMs = MultipleProcessCheckIntervalMs;

                                Process[] osProcessInstance;
                                // ExitView reports success as its return value and fills
                                // osProcessInstance. The countdown has already been reset, so
                                // after a failure the next check still waits about 15 s.
                                var gotProcesses = SearchPartition.ExitView(out osProcessInstance, false);
                                if (!gotProcesses)
                                {
                                    ErrorSeverity.TraceEvent(TraceEventType.Error, 0, "{0}: failed getting processes.", CodeLocation);
                                    // Continue skips the start and flag checks for this pass. The
                                    // 10 s sleep also delays the loop's reaction to a stop.
                                    Thread.Sleep(10000);   // wait a little to avoid flooding out the logs...
                                    continue;
                                }

                                // With more than one instance, every instance in the array is
                                // killed, not only the extras. Each Kill waits up to 2 s for exit,
                                // and a failure on one is logged while the rest are still tried.
                                if (osProcessInstance.Length > 1)
                                {
                                    ErrorSeverity.TraceEvent(TraceEventType.Error,
                                            0,
                                            "{0}: detected multiple instances of process: {1}, {2}. Close them..",
                                            CodeLocation, processName, SearchPartition.FileName);

                                    // kill all and start again...
                                    foreach (var proc in osProcessInstance)
                                    {
                                        try
                                        {
                                            proc.Kill();
                                            proc.WaitForExit(2000);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorSeverity.TraceEvent(TraceEventType.Error, 0,
                                                "{0}: exception killing process: {1}", CodeLocation, ex);
                                        }
                                    }
                                }
                            }

                            // This branch comes first in the else-if chain, so while the process
                            // is not running no flag request is acted on. Each pass runs at most
                            // one branch of the chain.
                            if (!SearchPartition.FreeActivity)
                            {
                                #region process not running - start it
                                ErrorSeverity.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "{0}: starting process: {1}, {2}, {3}",
                                    CodeLocation, appItem.Id, processName, SearchPartition.FileName);


                                // A pending restart request is cleared on a fresh start, so the
                                // new process is not restarted again on the next pass.
                                appItem.RestartRequested = false;
                                SearchPartition.SaveOutline();
                                // Resets the item once the process has started. In ResourceList
                                // this restarts both stopwatches, so ping timeouts count from this
                                // start.
                                appItem.BuildAspect();
                                #endregion process not running - start it
                            }
                            else if (appItem.RestartRequested)
                            {
                                #region restart requested by user
                                ErrorSeverity.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "{0}: restarting process due to restart request from user: {1}, {2}, {3}, Timestamp[sec] = {4}, TimestampGUI[sec] = {5}",
                                    CodeLocation, appItem.Id, processName, SearchPartition.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);

                                // The flag is cleared before the up-to-31-second close wait. A new
                                // restart request set during that wait is therefore kept for a
                                // later pass instead of being wiped.
                                appItem.RestartRequested = false;

                                // Try and shut it down gracefully for a restart...
                                // Note - same as close, please Besure clean shutdown method
                                // does kill off the process if it fails to shut down
                                RequestStackDumpsAndCloseIfRunning(true);

                                // Unlike the fault and timeout restarts, a user restart asks the
                                // process to close and waits for PercentClosed (closeApp true).
                                // After that, FindMenuItem and BuildAspect run as in the other
                                // restart branches.
                                SearchPartition.FindMenuItem();

                                appItem.BuildAspect();
                                #endregion restart requested
                            }
                            else if (appItem.GcDumpRequested)
                            {
                                #region gc dump requested by user
                                ErrorSeverity.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "{0}: GC dumping process due to GcDump request from user: {1}, {2}, {3}, Timestamp[sec] = {4}, TimestampGUI[sec] = {5}",
                                    CodeLocation, appItem.Id, processName, SearchPartition.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);

                                // The flag is cleared before GcDump runs, so a failing dump is
                                // logged once and not retried every pass.
                                appItem.GcDumpRequested = false;
                                GcDump();
                                #endregion gc dump requested by user
                            }
                            else if (RestartOnCritical && appItem.Faulted)
                            {
                                #region restart on critical fault
                                // Reached only when RestartOnCritical is set and no user restart
                                // or GC dump request is pending in this pass.
                                ErrorSeverity.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "{0}: restarting process due to critical fault: {1}, {2}, {3}, Timestamp[sec] = {4}, TimestampGUI[sec] = {5}",
                                    CodeLocation, appItem.Id, processName, SearchPartition.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);

                                // Try and shut it down gracefully for a restart...
                                // Note - same as close, please Besure clean shutdown method
                                // does kill off the process if it fails to shut down
                                RequestStackDumpsAndCloseIfRunning(false);

                                SearchPartition.FindMenuItem();

                                appItem.BuildAspect();
                                #endregion restart on critical
                            }
                            else if (RestartOnUnresponsive &&
                                     timestamps.Timestamp > Settings.Default.PingTimeoutMS * TimeSpan.TicksPerMillisecond)
                            {
                                #region restart timed out process
                                ErrorSeverity.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "{0}: restarting process due to ping timeout: {1}, {2}, {3}, Timestamp[sec] = {4}, TimestampGUI[sec] = {5}",
                                    CodeLocation, appItem.Id, processName, SearchPartition.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);

                                // Try and shut it down gracefully for a restart...
                                // Note - same as close, please Besure clean shutdown method
                                // does kill off the process if it fails to shut down
                                RequestStackDumpsAndCloseIfRunning(false);

                                SearchPartition.FindMenuItem();

                                appItem.BuildAspect();
                                #endregion restart timed out process
                            }
                            else if (RestartOnUnresponsive &&
                                       timestamps.TimestampGui >
                                            Settings.Default.PingTimeoutMS*TimeSpan.TicksPerMillisecond)
                            {
                                #region restart timed out GUI
                                ErrorSeverity.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "{0}: restarting process due to GUI timeout: {1}, {2}, {3}, Timestamp[sec] = {4}, TimestampGUI[sec] = {5}",
                                    CodeLocation, appItem.Id, processName, SearchPartition.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);

                                // Try and shut it down gracefully for a restart...
                                // Note - same as close, please Besure clean shutdown method
                                // does kill off the process if it fails to shut down
                                RequestStackDumpsAndCloseIfRunning(false);

                                SearchPartition.FindMenuItem();

                                appItem.BuildAspect();
                                #endregion restart timed out process
                            }
                            else if (appItem.GarbageCollectionRequested)
                            {
                                #region gargage collection
                                ErrorSeverity.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "{0}: Requesting process garbage collects: {1}, {2}, {3}, Timestamp[sec] = {4}, TimestampGUI[sec] = {5}",
                                    CodeLocation, appItem.Id, processName, SearchPartition.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);

                                // Reset GC requested flag...
                                appItem.GarbageCollectionRequested = false;

                                // Ask process to GC itself...
                                if (SearchPartition.FreeActivity && networkInfo != null)
                                {
                                    networkInfo.SearchVector(SplitQueue);
                                }
                                #endregion garbage collection
                            }

                            #endregion critical and timeout triggers
                        }
                    }
                    #region handle monitor loop exceptions

                    catch (Exception ex)
                    {
                        // Any exception in the pass ends up here and is logged. The while loop
                        // then goes on to the next wait.
                        ErrorSeverity.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "{0}: exception monitoring process: {1}", CodeLocation, ex);
                    }
                    #endregion handle monitor loop exceptions
                }
            } // monitor loop end

            #endregion monitor loop end
        }
        #endregion monitor thread loop

        #region status display....
        /// <summary>
        /// Prints this class's settings one level deeper than indent, then passes "  " + indent to
        /// the base. For example, CheckMemory's four spaces print the settings at six and give the
        /// base six.
        /// </summary>
        public override void CloseAssistant(string indent)
        {
            Console.WriteLine("{0}App ID {1}", indent, SplitQueue);
            Console.WriteLine("  {0}Restart On Critical {1}", indent, RestartOnCritical);
            Console.WriteLine("  {0}Restart On Unresponsive {1}", indent, RestartOnUnresponsive);
            Console.WriteLine("  {0}Auto Start {1}", indent, AutoStart);
            Console.WriteLine("  {0}Start Delay {1}", indent, FreeDatabase);
            Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", indent, AllowAttchAndGetStackDump);

            base.CloseAssistant("  " + indent);
        }
        #endregion

        #region commands....

        /// <summary>
        /// Console Command Implementations  & associations....
        /// </summary>
        public void DisposeActivity(ActionLib.ConnectionStream parentCommandGroup)
        {
            // The group name is the item Id with every dot removed, for example "App.Main" becomes
            // "AppMain". Two Ids that differ only by dots therefore get the same group name.
            var monAppCommandGroup =
                    new ActionLib.ConnectionStream(
                        SplitQueue.Replace(".", string.Empty),
                        "Commands for application's process monitor");

            // Each entry pairs a command name and help text with a parameterless method of this
            // monitor. All six are added before the group is attached to the parent.
            monAppCommandGroup.BatchBuildNetwork(
                new ActionLib.DeploymentSerializer(
                    "Show",
                    "Show all info on this app's Sequencer Process Monitor",
                    CheckMemory));

            monAppCommandGroup.BatchBuildNetwork(
                new ActionLib.DeploymentSerializer(
                    "RestartOnCritical",
                    "Toggle the state of the RestartOnCritial flag",
                    ToggleRestartOnCritical));

            monAppCommandGroup.BatchBuildNetwork(
                new ActionLib.DeploymentSerializer(
                    "RestartOnUnresponsive",
                    "Toggle the state of the RestartOnUnresponsive flag",
                    ToggleRestartOnUnresponsive));

            monAppCommandGroup.BatchBuildNetwork(
                new ActionLib.DeploymentSerializer(
                    "AllowAttach",
                    "Toggle state of the Allow attach & get stack dump flag",
                    ToggleAllowAttach));

            monAppCommandGroup.BatchBuildNetwork(
                new ActionLib.DeploymentSerializer(
                    "StartMonitor",
                    "Start this process monitor if it's not already started.",
                    StartMonitor));

            monAppCommandGroup.BatchBuildNetwork(
                new ActionLib.DeploymentSerializer(
                    "STopMonitor",
                    "Stop this process monitor if started, and cleanly shut down the process if running.",
                    StopMonitor));

            // The group is registered under parentCommandGroup only after it holds all its
            // commands.
            parentCommandGroup.BatchBuildNetwork(monAppCommandGroup);

        }
        private void StopMonitor()
        {
            // Console stop runs the full EnableRegistry sequence: the graceful close request with
            // its wait, then Check.
            EnableRegistry();
        }

        private void StartMonitor()
        {
            // Console start goes through ListXmlFile, so a start while already monitoring is
            // logged and refused.
            ListXmlFile();
        }

        public void CheckMemory()
        {
            // Uses the same four-space indent for every console Show command.
            CloseAssistant("    ");
        }

        private void ToggleRestartOnCritical()
        {
            // Flips the flag the loop reads on its next pass, so the new value applies from the
            // next tick.
            RestartOnCritical = !RestartOnCritical;

            Console.WriteLine("Restart on critical set to {0} for {1}",
               RestartOnCritical, SplitQueue);
        }

        private void ToggleRestartOnUnresponsive()
        {
            // Affects both the process and the GUI ping-timeout branches in the monitor loop.
            RestartOnUnresponsive = !RestartOnUnresponsive;

            Console.WriteLine("Restart on unresponsive set to {0} to {1}",
               RestartOnUnresponsive, SplitQueue);
        }

        private void ToggleAllowAttach()
        {
            // Takes effect on the next call to RequestStackDumpsAndCloseIfRunning; a dump already
            // in progress is not affected.
            AllowAttchAndGetStackDump = !AllowAttchAndGetStackDump;

            Console.WriteLine("Allow attach & get stack dump set to {0} for {1}",
               AllowAttchAndGetStackDump, SplitQueue);
        }
        #endregion
    } // class end...
}
