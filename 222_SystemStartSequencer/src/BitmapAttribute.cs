/*
 * Supervises one external process for the start sequencer. After a one-time start delay, the
 * monitor loop wakes about every three seconds and reads the process's heartbeat ages from its
 * Deployment state. From these it decides whether to start, restart, GC-dump or leave the process
 * alone. A restart first runs a stack-dump-and-close routine through OrderMenu and the
 * SymbolSerializer, then calls ViewConfig and resets the heartbeat timers. A slower periodic check
 * kills every copy when more than one process with the same name is running.
 */
using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Management;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA;

namespace SystemStartSequencer
{
    /// <summary>
    /// Adds restart policy and the monitoring loop on top of PartitionCollection. Its per-process
    /// state (suspension, fault, request flags and heartbeat timers) lives in the Deployment passed
    /// in.
    /// </summary>
    public class BitmapAttribute : PartitionCollection
    {
        /// <summary>
        /// The Deployment is handed to the base and also kept here. processName is only the file
        /// name of exePath, so it is what the duplicate-process log messages report.
        /// allowAttachAndGetStackDump decides whether the close routine also tries to attach and
        /// write a stack dump.
        /// </summary>
        public BitmapAttribute(string exePath, string commandLineParams, string workingDirectory, bool showWindow, Deployment sData, SymbolSerializer cmdInterpreter, bool allowAttachAndGetStackDump)
            :
            base(exePath, commandLineParams, workingDirectory, showWindow, sData)
        {
            this.sData = sData;
            this.processName = Path.GetFileName(exePath);
            this.cmdInterpreter = cmdInterpreter;
            AllowAttchAndGetStackDump = allowAttachAndGetStackDump;
        }

        /// <summary>
        /// Static, so every monitored process writes to the same trace source.
        /// </summary>
        static readonly SeverityTraceSource tSource = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information, true, false);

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
        /// Seconds that BatchBuildServer sleeps before its first pass. It is zeroed after that
        /// sleep, so a value set later has no effect unless the loop is entered again.
        /// </summary>
        public int DisableDrive
        {
            get { return startDelaySeconds; }
            set { startDelaySeconds = value; }
        }

        /// <summary>
        /// The Deployment Id, used both in log messages and as the name sent to cmdInterpreter when
        /// asking the process to dump and close.
        /// </summary>
        public string CloseSymbol
        {
            get { return sData.Id; }
        }

        public bool AllowAttchAndGetStackDump
        {
            get { return allowAttachAndGetStackDump; }
            set { allowAttachAndGetStackDump = value; }
        }

        /// <summary>
        /// TestDeployment runs only when TestSolution is true; FormatAssistant runs either way.
        /// </summary>
        public override void OrderTextFile()
        {
            if (TestSolution)
            {
                TestDeployment();
            }

            FormatAssistant();
        }

        /// <summary>
        /// Stack-dump-and-close sequence used before every restart. Each call is wrapped in its own
        /// try/catch, so one failure is logged and the later steps still run. The outer catch keeps
        /// any exception from reaching the monitor loop.
        /// </summary>
        void BatchBuildReference()
        {
            try
            {
                var processRunning = false;

                try
                {
                    // If this check throws, processRunning stays false and the whole sequence is
                    // skipped.
                    processRunning = OrderMenu.TestSolution;
                }
                catch (Exception ex)
                {
                    tSource.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: exception checking if process was running: {0}", ex);
                }

                if (processRunning)
                {
                    tSource.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", CloseSymbol);

                    try
                    {
                        OrderMenu.UnregisterProcess();
                    }
                    catch (Exception ex)
                    {
                        tSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", ex);
                    }

                    // The attach-and-dump pair runs only when allowed. CopyReference is reached
                    // only when ConnectDisk returned without throwing.
                    if (AllowAttchAndGetStackDump)
                    {
                        var processAvailable = false;

                        try
                        {
                            OrderMenu.ConnectDisk();
                            processAvailable = true;
                        }
                        catch (Exception ex)
                        {
                            tSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", ex);
                        }

                        if (processAvailable)
                        {
                            try
                            {
                                OrderMenu.CopyReference();
                            }
                            catch (Exception ex)
                            {
                                tSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", ex);
                            }
                        }
                    }

                    // more of a "shutdown" than a just close, so if it doesn't close it doesn't matter
                    if (OrderMenu.TestSolution)
                    {
                        try
                        {
                            // The close request is sent only when an interpreter was supplied and
                            // the session is not ending. The dump request goes before the close
                            // request so the dump is asked for while the process is still up.
                            if (cmdInterpreter != null && !ProcessUtil.SessionEnding)
                            {
                                tSource.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", CloseSymbol);
                                cmdInterpreter.UncheckActivity(CloseSymbol);

                                tSource.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", CloseSymbol);
                                cmdInterpreter.SelectComponent(CloseSymbol);
                            }
                        }
                        catch (Exception ex)
                        {
                            tSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", CloseSymbol, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tSource.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", ex);
            }
        }

        /// <summary>
        /// Runs the GC dump path. ExtractAssistant is called only when ReplaceDirectory returns
        /// true, and any exception is logged rather than thrown.
        /// </summary>
        void BatchBuildBookmark()
        {
            try
            {
                if (OrderMenu.ReplaceDirectory())
                {
                    OrderMenu.ExtractAssistant();
                }
            }
            catch (Exception ex)
            {
                tSource.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", ex);
            }
        }

        /// <summary>
        /// Monitoring loop. Each pass acts on at most one branch of the if/else chain, in priority
        /// order: not running, user restart, GC dump, critical fault, ping timeout, GUI timeout.
        /// </summary>
        protected override void BatchBuildServer()
        {
            Utils.ConfigService.UncheckDomain();

            Thread.Sleep(startDelaySeconds * 1000);
            // Zeroed so the start delay applies only once.
            startDelaySeconds = 0;

            while (Monitoring)
            {
                // Waits up to logInterval milliseconds or until addressID is signalled, whichever
                // comes first.
                addressID.WaitOne(logInterval);

                // Checked again after the wait so a stop signalled during the wait ends the loop
                // without one more pass.
                if (Monitoring)
                {
                    try
                    {
                        // While suspended, the heartbeat timers are restarted and Faulted is
                        // cleared on every pass. As a result, resuming does not immediately look
                        // like a timeout or fault.
                        if (sData.Suspended)
                        {
                            sData.JoinNode();
                        }
                        else
                        {
                            if (!ProcessUtil.SessionEnding)
                            {
                                // Takes both heartbeat ages in one snapshot, so every branch and
                                // log line below uses the same values.
                                var activity = sData.DeployAddin;

                                // The counter drops by logInterval each pass. It starts at 3000,
                                // so the first pass checks at once (3000 - 3000 = 0). It is then
                                // reset to 15000 and reaches 0 again on the fifth pass (12000,
                                // 9000, 6000, 3000, 0), which is about every 15 s when the waits
                                // time out.
                                if ((processTickCounter -= logInterval) <= 0)
                                {
                                    tSource.TraceEvent(TraceEventType.Verbose, 0,
                                        "OnMonitor: check for multiple processes with name {0}", processName);

                                    processTickCounter = checkMultipleRate;

                                    var procsFound = OrderMenu.ExitDisk().ToList();
                                    // With more than one match, every found process is killed, not
                                    // just the extras. The next pass then sees nothing running and
                                    // starts a single fresh copy.
                                    if (procsFound.Count() > 1)
                                    {
                                        tSource.TraceEvent(TraceEventType.Error, 0,
                                            "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..",
                                            processName, OrderMenu.FileName);

                                        foreach (var p in procsFound)
                                        {
                                            try
                                            {
                                                p.Kill();
                                                // Waits at most two seconds for each kill before
                                                // moving on.
                                                p.WaitForExit(2000);
                                            }
                                            catch (Exception ex)
                                            {
                                                tSource.TraceEvent(TraceEventType.Error, 0,
                                                    "OnMonitor: exception killing process: {0}",
                                                    ex);
                                            }
                                        }
                                    }

                                    // Every process object returned is disposed, including when
                                    // only one was found.
                                    foreach (var found in procsFound)
                                    {
                                        found.Dispose();
                                    }
                                }

                                // A process that is not running is started regardless of the
                                // restart flags. RestartRequested is cleared here too, so a
                                // pending request is not acted on again after this start.
                                if (!OrderMenu.TestSolution)
                                {
                                    tSource.TraceEvent(TraceEventType.Information, 0,
                                        "OnMonitor: starting process: {0}, {1}, {2}",
                                        sData.Id, processName, OrderMenu.FileName);

                                    // Try to restart
                                    sData.RestartRequested = false;
                                    // The timers are reset after the start call, so the new
                                    // process is measured from now rather than from its old
                                    // heartbeat.
                                    OrderMenu.ReplaceTextFile();
                                    sData.JoinNode();
                                }
                                else if (sData.RestartRequested)
                                {
                                    tSource.TraceEvent(TraceEventType.Error, 0,
                                        "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                        sData.Id, processName, OrderMenu.FileName, TimeSpan.FromTicks(activity.Timestamp).TotalSeconds, TimeSpan.FromTicks(activity.TimestampGui).TotalSeconds);

                                    // Try to restart
                                    sData.RestartRequested = false;
                                    // A user restart runs the same dump-and-close, ViewConfig and
                                    // timer-reset sequence as the fault and timeout restarts. It
                                    // differs only in clearing RestartRequested first.
                                    BatchBuildReference();
                                    OrderMenu.ViewConfig();
                                    sData.JoinNode();
                                }
                                else if (sData.GcDumpRequested)
                                {
                                    tSource.TraceEvent(TraceEventType.Error, 0,
                                        "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                        sData.Id, processName, OrderMenu.FileName,  TimeSpan.FromTicks(activity.Timestamp).TotalSeconds, TimeSpan.FromTicks(activity.TimestampGui).TotalSeconds);

                                    // The flag is cleared before the dump so a failing dump is not
                                    // repeated on every pass.
                                    sData.GcDumpRequested = false;
                                    BatchBuildBookmark();
                                }
                                else if (RestartOnCritical && sData.Faulted)
                                {
                                    // Try to restart
                                    tSource.TraceEvent(TraceEventType.Error, 0,
                                        "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                        sData.Id, processName, OrderMenu.FileName,  TimeSpan.FromTicks(activity.Timestamp).TotalSeconds, TimeSpan.FromTicks(activity.TimestampGui).TotalSeconds);

                                    // No flag is cleared here; Faulted is cleared by the JoinNode
                                    // call that follows.
                                    BatchBuildReference();
                                    OrderMenu.ViewConfig();
                                    sData.JoinNode();
                                }
                                else if (RestartOnUnresponsive && activity.Timestamp > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * TimeSpan.TicksPerMillisecond)
                                {
                                    // Try to restart
                                    tSource.TraceEvent(TraceEventType.Error, 0,
                                        "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                        sData.Id, processName, OrderMenu.FileName, TimeSpan.FromTicks(activity.Timestamp).TotalSeconds, TimeSpan.FromTicks(activity.TimestampGui).TotalSeconds);

                                    // Timestamp is in stopwatch ticks, so the setting in
                                    // milliseconds is scaled by TicksPerMillisecond. For example,
                                    // PingTimeoutMS = 10000 gives 100,000,000 ticks, meaning no
                                    // heartbeat for 10 s.
                                    BatchBuildReference();
                                    OrderMenu.ViewConfig();
                                    sData.JoinNode();
                                }
                                else if (RestartOnUnresponsive && activity.TimestampGui > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * TimeSpan.TicksPerMillisecond)
                                {
                                    // Try to restart
                                    tSource.TraceEvent(TraceEventType.Error, 0,
                                        "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                        sData.Id, processName, OrderMenu.FileName, TimeSpan.FromTicks(activity.Timestamp).TotalSeconds, TimeSpan.FromTicks(activity.TimestampGui).TotalSeconds);

                                    // Reached only when the main heartbeat is within the limit but
                                    // the GUI heartbeat has gone past the same PingTimeoutMS
                                    // limit.
                                    BatchBuildReference();
                                    OrderMenu.ViewConfig();
                                    sData.JoinNode();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        tSource.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", ex);
                    }
                }
            }
        }

        readonly Deployment sData;

        readonly string processName;
        /// <summary>
        /// Starts at checkMultipleRateInit rather than checkMultipleRate so the duplicate check
        /// runs on the first pass instead of after 15 s.
        /// </summary>
        int processTickCounter = checkMultipleRateInit;
        const int checkMultipleRateInit = 3000;
        const int checkMultipleRate = 15000;
        /// <summary>
        /// Maximum wait between passes in milliseconds. It is also the amount subtracted from
        /// processTickCounter each pass.
        /// </summary>
        const int logInterval = 3000;

        int startDelaySeconds;
        readonly SymbolSerializer cmdInterpreter;

        bool restartOnCritical;

        bool restartOnUnresponsive;
        bool allowAttachAndGetStackDump;
    }
}
