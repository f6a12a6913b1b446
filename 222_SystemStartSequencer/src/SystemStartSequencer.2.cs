/*
 * Keeps an external program running and restarts it when it stops answering. ActivatorType holds
 * one program's status flags and two stopwatches: one for time since the last ping, one for time
 * since the last GUI signal. ToolboxSerializer's CloseStore loop reads those values every few
 * seconds. In each pass it starts the program if it is not running, kills duplicate copies, and
 * handles restart or GC dump requests, faults and ping or GUI timeouts, one per pass. Before a
 * restart, UncheckReference collects diagnostics and asks the controller to close the program.
 * After any start or restart, NavigateActivator resets the timers so the next check starts from
 * zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;
using Microsoft.Win32;
using Process = System.Diagnostics.Process;
using PRIRORA.EmbeddedUtils;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.SecurityUtils;
using PRIRORA.UtilsLib;
using Trace = PRIRORA.UtilsLib.Trace;

namespace SystemStartSequencer
{
    /// <summary>
    /// Status record for one monitored program, keyed by Id. The flags are written by other code
    /// and read by the monitor loop. The stopwatches are read and changed only under lock(this).
    /// </summary>
    public class ActivatorType : ToolbarSettings
    {
        /// <summary>
        /// Starts running when the object is built, so a program that never pings still builds up
        /// elapsed time until ClearPackage restarts it.
        /// </summary>
        private readonly Stopwatch sinceLastPing = Stopwatch.StartNew();
        private readonly Stopwatch sinceLastGui = Stopwatch.StartNew();

        public ActivatorType(string id)
        {
            Id = id;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            // PercentStarted and ProcessBitness start at zero and Noop; IncludeInProgress keeps
            // its default of false.
            ProcessBitness = IconInfo.Noop;
        }

        public string Id { get; private set; }
        public bool Suspended { get; set; }
        public bool Faulted { get; set; }
        public int PercentStarted { get; set; }
        public bool IncludeInProgress { get; set; }
        public IconInfo ProcessBitness { get; set; }

        public bool Restarted { get; set; }
        public bool RestartRequested { get; set; }
        public bool GcDumpRequested { get; set; }
        public int PercentClosed { get; set; }

        /// <summary>
        /// Writes every status value and both stopwatch readings to the console, for diagnostics
        /// only; no state is changed.
        /// </summary>
        public void DeleteBuilder()
        {
            Console.WriteLine("Id {0}", Id);
            Console.WriteLine("    Suspended {0}", Suspended);
            Console.WriteLine("    Faulted {0}", Faulted);
            Console.WriteLine("    Stopwatch {0}ms", sinceLastPing.ElapsedMilliseconds);
            Console.WriteLine("    Stopwatch GUI {0}ms", sinceLastGui.ElapsedMilliseconds);
            Console.WriteLine("    Percent Started {0}", PercentStarted);
            Console.WriteLine("    Include In Progress {0}", IncludeInProgress);
            Console.WriteLine("    Process Bitness {0}", ProcessBitness);
            Console.WriteLine("    Restarted {0}", Restarted);
            Console.WriteLine("    Restart Requested {0}", RestartRequested);
            Console.WriteLine("    GC Dump Requested {0}", GcDumpRequested);
        }

        /// <summary>
        /// Copies both elapsed times, in ticks, into a new ComponentSet under one lock. The two
        /// values are therefore read together and are never split by a concurrent restart or reset.
        /// </summary>
        public ComponentSet FindConfig
        {

            get
            {
             ComponentSet ts = new ComponentSet();
             lock (this)
             {
              ts.Timestamp    = sinceLastPing.Elapsed.Ticks;
              ts.TimestampGui = sinceLastGui.Elapsed.Ticks;
             }

             return ts;
            }
        }

        /// <summary>
        /// Called when a ping arrives, and by NavigateActivator, so the ping timeout is measured
        /// from this moment.
        /// </summary>
        public void ClearPackage()
        {
            lock (this)
            {
                sinceLastPing.Restart();
            }
        }

        /// <summary>
        /// Does the same as ClearPackage, but for the GUI stopwatch, which drives the separate GUI
        /// timeout.
        /// </summary>
        public void SelectDrive()
        {
            lock (this)
            {
                sinceLastGui.Restart();
            }
        }

        /// <summary>
        /// Gives a freshly started or restarted program a clean slate: both timers restart from
        /// zero and Faulted is cleared, so the same stale reading or fault cannot trigger another
        /// restart on the next pass.
        /// </summary>
        public void NavigateActivator()
        {
            ClearPackage();
            SelectDrive();
            Faulted = false;
        }

        /// <summary>
        /// Marks the program as deferred. Reset both stops the stopwatches and sets them to zero,
        /// so no time builds up until NavigateActivator restarts them.
        /// </summary>
        public void EditImage()
        {
            lock (this)
            {
                Suspended = true;
                sinceLastPing.Reset();
                sinceLastGui.Reset();
            }
        }

        /// <summary>
        /// Only clears Suspended; the timers stay as they are until the monitor loop's next pass
        /// calls NavigateActivator.
        /// </summary>
        public void CheckView()
        {
            Suspended = false;
        }
    }

    /// <summary>
    /// Monitors one program on a polling loop and restarts it according to the RestartOn flags and
    /// the shared ActivatorType state.
    /// </summary>
    public class ToolboxSerializer : FunctionSerializer
    {

        private static readonly SeverityTraceSource monitorTrace
            = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information, true, false);

        /// <summary>
        /// Polling period of the monitor loop, and also the amount subtracted from timeRemainMs on
        /// each pass.
        /// </summary>
        private const int SleepMS = 3000;
        /// <summary>
        /// With 3000 ms passes, this makes the duplicate-process check run on every fifth pass
        /// after the first.
        /// </summary>
        private const int MultiProcessCheckIntervalMS = 15000;
        private readonly ToolbarSettings configInfo;
        int startDelaySec;
        private readonly string procName;

        private bool restartOnCritical;

        private bool restartOnUnresponsive;
        /// <summary>
        /// Starts equal to SleepMS, so the first subtraction reaches 0 and the duplicate check runs
        /// on the very first pass.
        /// </summary>
        int timeRemainMs = SleepMS;
        private readonly TeltanexDesigner controller;
        private bool restartAllowed;

        /// <summary>
        /// Both restart flags default to false, so faults and timeouts are only logged-free no-ops
        /// until a caller turns them on.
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
        /// Delay in seconds before the first pass of CloseStore; it is consumed once and then set
        /// to zero.
        /// </summary>
        public int PublishPage
        {
            get { return startDelaySec; }
            set { startDelaySec = value; }
        }

        /// <summary>
        /// The ActivatorType Id. It is used in log messages and as the key passed to the controller
        /// when asking it to dump and close the program.
        /// </summary>
        public string RegisterVector
        {
            get
            {
                return configInfo.Id;
            }
        }

        /// <summary>
        /// When false, UncheckReference skips the CloneNode/UncheckTemplate stack-dump steps but
        /// still does the other steps.
        /// </summary>
        public bool AllowAttchAndGetStackDump
        {
            get { return restartAllowed; }
            set { restartAllowed = value; }
        }

        public ToolboxSerializer(string filePath, string arguments, 
            string workingDirectory, bool interactive,
            ToolbarSettings configInfo, TeltanexDesigner controller, bool stackDumpAllowed) :

            base(filePath, arguments, workingDirectory, interactive, configInfo)
        {
            this.configInfo = configInfo;
            // Only the file name part is kept, e.g. a path ending in \bin\Server.exe gives
            // "Server.exe"; it appears only in log messages.
            this.procName = Path.GetFileName(filePath);
            this.controller = controller;
            this.AllowAttchAndGetStackDump = stackDumpAllowed;
        }

        /// <summary>
        /// Calls AddPlugin only while FindBuilder is true, then always calls EditToolbox.
        /// </summary>
        public override void ChangeWindow()
        {
            if (FindBuilder)
                AddPlugin();

            EditToolbox();
        }

        /// <summary>
        /// Collects diagnostics from a running program before it is closed. Each step has its own
        /// try, so a failure in one step is logged and the later steps still run. The outer catch
        /// keeps any other exception from reaching the monitor loop.
        /// </summary>
        private void UncheckReference()
        {
            try
            {
                bool wasRunning = false;
                try
                {
                    // If reading the state throws, wasRunning stays false and every diagnostic
                    // step is skipped.
                    wasRunning = HideBuilder.FindBuilder;  
                }
                catch (Exception ex)
                {
                    monitorTrace.TraceEvent(TraceEventType.Information, 0,
                        "RequestStackDumpsAndCloseIfRunning: exception checking if process was running: {0}", ex);
                }

                if (wasRunning)
                {
                    monitorTrace.TraceEvent(TraceEventType.Information, 0,
                        "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", RegisterVector);

                    try
                    {
                        // Runs whether or not stack dumps are allowed; its errors are logged under
                        // "memory stats".
                        HideBuilder.ExitClient();
                    }
                    catch (Exception ex)
                    {
                        monitorTrace.TraceEvent(TraceEventType.Error, 0,
                            "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", ex);
                    }

                    if (AllowAttchAndGetStackDump)
                    {
                        bool stackDumpCreated = false;
                        try
                        {
                            HideBuilder.CloneNode();
                            stackDumpCreated = true;
                        }
                        catch (Exception ex)
                        {
                            monitorTrace.TraceEvent(TraceEventType.Error, 0,
                                "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", ex);
                        }

                        // UncheckTemplate is called only when CloneNode returned without throwing,
                        // so a dump that never started is never waited on.
                        if (stackDumpCreated)
                        {
                            try
                            {
                                HideBuilder.UncheckTemplate();
                            }
                            catch (Exception ex)
                            {

                                monitorTrace.TraceEvent(TraceEventType.Error, 0,
                                    "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", ex);
                            }
                        }
                    }

                    // FindBuilder is checked again because the steps above may have ended the
                    // program. The controller is asked to act only if the program is still up, a
                    // controller exists and the session is not ending.
                    if (HideBuilder.FindBuilder)
                    {
                        try
                        {
                            // Ask the controller to dump a stack and close the process.
                            if (controller != null && !ProcessUtil.SessionEnding)
                            {
                                monitorTrace.TraceEvent(TraceEventType.Information, 0,
                                    "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", RegisterVector);

                                // Asks for a stack dump first and a close second, both keyed by
                                // RegisterVector; the call that follows in the monitor loop then
                                // ends whatever is left.
                                controller.DisposeActivator(RegisterVector);

                                monitorTrace.TraceEvent(TraceEventType.Information, 0,
                                    "RequestStackDumpsAndCloseIfRunning: request that {0} closes", RegisterVector);

                                controller.EditTreeNode(RegisterVector);
                            }
                        }
                        catch (Exception ex)
                        {
                            monitorTrace.TraceEvent(TraceEventType.Error, 0,
                                "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", RegisterVector, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                monitorTrace.TraceEvent(TraceEventType.Error, 0,
                    "RequestStackDumpsAndClose: exception {0}", ex);
            }
        }

        /// <summary>
        /// Handles a user's GcDump request: SaveImage runs only when FindCommand returns true, and
        /// any exception is logged rather than thrown.
        /// </summary>
        private void BatchBuildPackage()
        {
            // Dump the garbage collector heap stats.
            try
            {
                if (HideBuilder.FindCommand())
                {
                    HideBuilder.SaveImage();
                }

            }
            catch (Exception ex)
            {
                monitorTrace.TraceEvent(TraceEventType.Error, 0,
                    "GcDump: exception {0}", ex);
            }
        }

        /// <summary>
        /// Main monitor loop. It runs until Monitoring becomes false, making one pass about every
        /// SleepMS, and each pass catches and logs its own exceptions so the loop keeps going.
        /// </summary>
        protected override void CloseStore()
        {
            Utils.ProjectStack.QuoteCondition();

            // Blocks this thread for the configured start delay, e.g. PublishPage = 5 gives 5000
            // ms. Setting it to zero afterwards means a later run of CloseStore will not wait
            // again unless PublishPage is set again.
            Thread.Sleep(startDelaySec*1000);
            startDelaySec = 0;


            while (Monitoring)
            {
                RemoveXmlAttribute.WaitOne(SleepMS); // Wait SleepMS

                // Monitoring is checked again after the wait, so no pass runs once monitoring has
                // stopped during the wait.
                if (Monitoring)
                {
                    try
                    {
                        // A suspended program is never started or restarted. Each pass only
                        // refreshes its timers, so no timeout has built up when it resumes.
                        if (configInfo.Suspended)
                        {
                            // Process start is being deferred.
                            configInfo.NavigateActivator();
                        }
                        else
                        {
                            // Nothing is started, checked or restarted while the session is
                            // ending.
                            if (!ProcessUtil.SessionEnding)
                            {
                                var ts = configInfo.FindConfig;
                                // Trace of timeRemainMs: 3000 becomes 0 and the check runs, then
                                // it is reset to 15000. The next passes give 12000, 9000, 6000,
                                // 3000 and 0, so the check runs again on the fifth pass.
                                Process[] serverProcs;

                                // Check for multiple processes and close any extra one.
                                if ((timeRemainMs -= SleepMS) <= 0)
                                {
                                    monitorTrace.TraceEvent(TraceEventType.Verbose, 0,
                                        "OnMonitor: check for multiple processes with name {0}", procName);

                                    timeRemainMs = MultiProcessCheckIntervalMS;

                                    serverProcs = HideBuilder.PublishBookmark();

                                    // When more than one matching process is found, all of them
                                    // are killed, the monitored one included; a later pass then
                                    // sees the program as not running and starts a new copy.
                                    if (serverProcs.Count() > 1)
                                    {
                                        monitorTrace.TraceEvent(TraceEventType.Error, 0,
                                            "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..",
                                            procName, HideBuilder.FileName);

                                        foreach (var serverProc in serverProcs)
                                        {
                                            try
                                            {
                                                // Waits at most 2 seconds per process; a kill that
                                                // fails is logged and the loop goes on to the next
                                                // process.
                                                serverProc.Kill();
                                                serverProc.WaitForExit(2000);
                                            }
                                            catch (Exception ex)
                                            {
                                                monitorTrace.TraceEvent(TraceEventType.Error, 0,
                                                    "OnMonitor: exception killing process: {0}", ex);
                                            }
                                        }
                                    }
                                }

                                if (!HideBuilder.FindBuilder)
                                {
                                    monitorTrace.TraceEvent(TraceEventType.Information, 0,
                               "OnMonitor: starting process: {0}, {1}, {2}",
                               configInfo.Id, procName, HideBuilder.FileName);

                                    // Clearing the request before the start means a restart asked
                                    // for while the program was down does not cause a second
                                    // restart straight after it starts.
                                    configInfo.RestartRequested = false;

                                    HideBuilder.ShowSymbol();

                                    configInfo.NavigateActivator();
                                }
                                else
                                {
                                    // Only one action runs per pass, in this order: user restart,
                                    // GC dump, critical fault, ping timeout, GUI timeout. A
                                    // pending GcDumpRequested stays set through a restart pass and
                                    // is handled on a later pass.
                                    if (configInfo.RestartRequested)
                                    {
                                        monitorTrace.TraceEvent(TraceEventType.Error, 0,
                                            "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", configInfo.Id, procName, HideBuilder.FileName, 
                                                TimeSpan.FromTicks(ts.Timestamp).TotalSeconds, TimeSpan.FromTicks(ts.TimestampGui).TotalSeconds);

                                        // Cleared before the restart runs, so a restart that
                                        // throws is not repeated on every pass unless the user
                                        // asks again.
                                        configInfo.RestartRequested = false;

                                        UncheckReference();

                                        // Each restart path runs the same three steps:
                                        // diagnostics, CloseDrive, then NavigateActivator so the
                                        // new process starts with fresh timers and no fault.
                                        HideBuilder.CloseDrive();

                                        configInfo.NavigateActivator();
                                    }
                                    else
                                    if (configInfo.GcDumpRequested)
                                    {
                                        monitorTrace.TraceEvent(TraceEventType.Error, 0,
                                            "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", configInfo.Id, procName, HideBuilder.FileName, 
                                                TimeSpan.FromTicks(ts.Timestamp).TotalSeconds, TimeSpan.FromTicks(ts.TimestampGui).TotalSeconds);

                                        configInfo.GcDumpRequested = false;

                                        BatchBuildPackage();
                                    }
                                    else if (RestartOnCritical && configInfo.Faulted)
                                    {
                                        monitorTrace.TraceEvent(TraceEventType.Error, 0,
                                            "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", configInfo.Id, 
                                            procName, HideBuilder.FileName, 
                                            TimeSpan.FromTicks(ts.Timestamp).TotalSeconds, TimeSpan.FromTicks(ts.TimestampGui).TotalSeconds);

                                        UncheckReference();

                                        HideBuilder.CloseDrive();

                                        configInfo.NavigateActivator();
                                    }
                                    else if (RestartOnUnresponsive && (ts.Timestamp > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS*10000))
                                    {
                                        // PingTimeoutMS is multiplied by 10000 to turn
                                        // milliseconds into ticks, since one tick is 100 ns. For
                                        // example, a setting of 30000 gives 300,000,000 ticks,
                                        // which is 30 seconds since the last ping.
                                        monitorTrace.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", configInfo.Id, 
                                    procName, HideBuilder.FileName, 
                    TimeSpan.FromTicks(ts.Timestamp).TotalSeconds, TimeSpan.FromTicks(ts.TimestampGui).TotalSeconds);

                                        UncheckReference();

                                        HideBuilder.CloseDrive();

                                        configInfo.NavigateActivator();
                                    }
                                    else if (RestartOnUnresponsive && (ts.TimestampGui > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS*10000))
                                    {
                                        // This is the same test as the ping timeout but on the GUI
                                        // stopwatch. It is reached only when the ping test did not
                                        // fire on this pass.
                                        monitorTrace.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", configInfo.Id, 
                                    procName, HideBuilder.FileName, 
                    TimeSpan.FromTicks(ts.Timestamp).TotalSeconds, TimeSpan.FromTicks(ts.TimestampGui).TotalSeconds);

                                        UncheckReference();

                                        HideBuilder.CloseDrive();

                                        configInfo.NavigateActivator();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in a pass is logged here, and the loop goes on to the next
                        // wait.
                        monitorTrace.TraceEvent(TraceEventType.Error, 0,
                            "OnMonitor: exception monitoring process: {0}", ex);
                    }
                }
            }
        }

    }
}
