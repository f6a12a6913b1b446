/*
 * Supervises one application process for the start sequencer, using the shared per-app state in
 * _ps and the peer _spmc. OpenSymbol runs the monitor loop: every few seconds it reads the state
 * and either starts, restarts, dumps or garbage-collects the process. Users act through console
 * commands registered in DisconnectOutline and through request flags on _ps, which the loop clears
 * when it acts on them. CopyDialog is the common shutdown path: it optionally collects stack
 * dumps, then asks the peer to close the app, optionally waiting for a graceful close first.
 * InsertClient and ReplaceTextFile start and stop monitoring and set or clear IncludeInProgress on
 * the shared state.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.SystemStartSequencerService;

namespace SystemStartSequencer
{
    /// <summary>
    /// Adds the monitoring policy on top of PluginInvoker. The restart-on-critical and
    /// restart-on-unresponsive flags default to off; AutoStart defaults to on.
    /// </summary>
    public class PluginService : PluginInvoker
    {
        /// <summary>
        /// It is also the unit for the other timings: pingTimeCycles counts down by it, and
        /// CopyDialog caps its close wait at ten of it, which is 30000 ms.
        /// </summary>
        private const int _monitorLoopTimeMS = 3000; // Monitor thread should wake up to do someting every 3 seconds
        /// <summary>
        /// Interval between duplicate-process checks. At 3000 ms per pass, a check runs on every
        /// fifth pass that is not skipped (15000 / 3000 = 5).
        /// </summary>
        private const int _processDoubleCheckMS = 15000;

        /// <summary>
        /// Per-app state that the rest of the sequencer shares; the same object is also passed to
        /// the base constructor. The loop reads its request flags and timestamps and clears the
        /// flags it acts on.
        /// </summary>
        private readonly DomainList _ps;
        /// <summary>
        /// Holds only the executable's file name, e.g. a path ending in App.exe gives App.exe. It
        /// is used only in log text.
        /// </summary>
        private readonly string _processNameString;

        /// <summary>
        /// Seconds to delay the first monitor pass. It is exposed as CloseTemplate, shown as Start
        /// Delay, and reset to zero once used.
        /// </summary>
        private int _startedCount;

        /// <summary>
        /// Peer that is asked to dump, close and collect the app. It may be null, in which case
        /// CopyDialog sends no close requests.
        /// </summary>
        private readonly TreeNodeInvoker _spmc;
        private static readonly SeverityTraceSource _tracer = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);

        private bool _restartOnCritical;
        private bool _restartOnUnresponsive;

        /// <summary>
        /// Countdown to the next duplicate-process check. Because it starts at one loop interval,
        /// the first pass that is not skipped runs the check at once.
        /// </summary>
        private int pingTimeCycles = _monitorLoopTimeMS;
        private bool _autoStart = true;


        /// <summary>
        /// appPath gets " -ssss" appended before it reaches the base. The stack-dump permission can
        /// be changed later with the AllowAttach command.
        /// </summary>
        public PluginService(string sspmPath, 
                             string appPath,
                             string appId,
                             bool autoStart,
                             DomainList vts,
                             TreeNodeInvoker spmc,
                             bool allowAttachAndStackDump)
              : base(sspmPath, appPath + " -ssss", appId, autoStart, vts)
        {
            _ps = vts;
            _processNameString = Path.GetFileName(sspmPath);
            _spmc = spmc;
            AllowAttchAndGetStackDump = allowAttachAndStackDump;
        }

        public bool RestartOnCritical
        {
            get => _restartOnCritical;
            set => _restartOnCritical = value;
        }

        public bool RestartOnUnresponsive
        {
            get => _restartOnUnresponsive;
            set => _restartOnUnresponsive = value;
        }

        public bool AutoStart
        {
            get => _autoStart;
            set => _autoStart = value;
        }

        public int CloseTemplate
        {
            get => _startedCount;
            set => _startedCount = value;
        }

        /// <summary>
        /// App Id from the shared state. It is the key in every _spmc call and appears in all log
        /// and console text.
        /// </summary>
        public string DisableToolbox => _ps.Id;

        public bool AllowAttchAndGetStackDump { get; set; }

        /// <summary>
        /// Maps the action to a base-invoker call on the argument text. An action other than
        /// RemoveArg or AddArg is only logged, and no call is made.
        /// </summary>
        public void PrintToolbox(string nextOutput, CommandLineArgAction urlCollection)
        {
            switch (urlCollection)
            {
                case CommandLineArgAction.RemoveArg:
                    QuoteTemplate.SelectAssistant(nextOutput);
                    break;
                case CommandLineArgAction.AddArg:
                    QuoteTemplate.ReplaceContext(nextOutput);
                    break;
                default:
                    _tracer.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: the CommandLineArgAction action commandLineArgAction doesn't have a corresponding case in this switch statement.");
                    break;
            }
        }

        /// <summary>
        /// Runs ConnectDockingPane first when HidePath is true, then runs the base TestMemory in
        /// every case.
        /// </summary>
        public override void TestMemory()
        {
            if (HidePath)
                ConnectDockingPane();
            base.TestMemory();
        }

        /// <summary>
        /// Refuses a second start while Monitoring is true and logs instead. Otherwise it runs
        /// TestMemory and marks the app as counted in progress.
        /// </summary>
        public void InsertClient()
        {
            if (Monitoring)
            {
                _tracer.TraceEvent(TraceEventType.Error, 0, "Start: Asked to start but this process monitor is already running.");
                return;
            }

            TestMemory();

            _ps.IncludeInProgress = true;
        }

        /// <summary>
        /// Stops unconditionally: if the process is not being monitored, that is logged but the
        /// stop sequence still runs. The order is EditView, then CopyDialog(true) for dumps and a
        /// graceful close request, then ConnectDockingPane. Last, the app is dropped from progress.
        /// </summary>
        public void ReplaceTextFile()
        {
            if (!Monitoring)
                _tracer.TraceEvent(TraceEventType.Error, 0, "Stop: Asked to stop but this process is not being monitored.");

            EditView();
            CopyDialog(true);
            ConnectDockingPane();

            _ps.IncludeInProgress = false;
        }

        /// <summary>
        /// Does nothing unless HidePath is true. Each step has its own try/catch, so a failed
        /// memory report or dump does not stop the close requests. The outer catch keeps any
        /// exception from reaching the monitor loop. When doesNotHaveIssues is true, a graceful
        /// close request and a wait are added before the final close request.
        /// </summary>
        private void CopyDialog(bool doesNotHaveIssues = false)
        {
            try
            {
                if (!HidePath)
                    return;

                _tracer.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", DisableToolbox);

                try
                {
                    QuoteTemplate.DeleteQueue();
                }
                catch (Exception exception)
                {
                    _tracer.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", exception);
                }

                // The dump is waited for and written only if starting it did not throw.
                if (AllowAttchAndGetStackDump)
                {
                    bool waitForEvent = false;
                    try
                    {
                        QuoteTemplate.DisposeDomain();

                        waitForEvent = true;
                    }
                    catch (Exception exception)
                    {
                        _tracer.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", exception);
                    }
                    if (waitForEvent)
                    {
                        try
                        {
                            QuoteTemplate.AllocateMenuItem();
                        }
                        catch (Exception exception)
                        {
                            _tracer.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", exception);
                        }
                    }
                }

                if (HidePath)
                {
                    try
                    {
                        // No close requests go out when there is no peer or while the system
                        // session is ending.
                        if (_spmc != null && !LifetimeManagement.SessionIsEnding)
                        {
                            _tracer.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", DisableToolbox);

                            _spmc.Hide(DisableToolbox);

                            if (doesNotHaveIssues)
                            {
                                _tracer.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...", DisableToolbox);

                                _spmc.ExtractBookmark(DisableToolbox);

                                Thread.Sleep(1000); // Give client a second to start the shut-down process 

                                // Polls once a second until PercentClosed reaches 100 or 30000 ms
                                // (_monitorLoopTimeMS * 10) have been counted. That is at most 30
                                // polls after the first one-second pause. The counter adds up
                                // sleeps, not measured wall time.
                                for (int timeWaited = 0; _ps.PercentClosed < 100 && timeWaited < _monitorLoopTimeMS * 10; timeWaited += 1000)
                                {
                                    _tracer.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed", DisableToolbox, _ps.PercentClosed);
                                    Thread.Sleep(1000);
                                }
                                // The final close request below is sent whether or not the app
                                // finished closing.
                                if (_ps.PercentClosed < 100)
                                    _tracer.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%", DisableToolbox, _ps.PercentClosed);
                                else
                                    _tracer.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", DisableToolbox);
                            }

                            _tracer.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", DisableToolbox);

                            _spmc.EditView(DisableToolbox);
                        }
                    }
                    catch (Exception exception)
                    {
                        _tracer.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", DisableToolbox, exception);
                    }
                }
            }
            catch (Exception exception)
            {
                _tracer.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", exception);
            }
        }

        /// <summary>
        /// Runs CloneReference only when LoadComponent returns true. Exceptions are logged, so a
        /// GC-dump request never throws into the loop.
        /// </summary>
        private void FindAddin()
        {
            try
            {
                if (QuoteTemplate.LoadComponent())
                    QuoteTemplate.CloneReference();
            }
            catch (Exception exception)
            {
                _tracer.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", exception);
            }
        }

        /// <summary>
        /// Each pass waits on activeData with a 3000 ms timeout. It then acts on at most one
        /// condition, checked in this order: process not running, user restart, GC dump, critical
        /// fault, ping timeout, GUI timeout, garbage-collection request. An exception in a pass is
        /// logged and the loop goes on.
        /// </summary>
        protected override void OpenSymbol()
        {
            ThreadManager.Add(null); // Identify the Worker thread

            // Start delay: e.g. CloseTemplate = 5 sleeps 5000 ms before the first pass. Zeroing it
            // means a later run of the loop starts at once unless the delay is set again.
            Thread.Sleep(_startedCount * 1000);
            _startedCount = 0;

            while (Monitoring)
            {
                activeData.WaitOne(_monitorLoopTimeMS);

                // Rechecked after the wait, so a stop during the wait ends the loop without
                // running another pass.
                if (!Monitoring)
                    break;

                try
                {
                    // PublishBuilder is called on each suspended pass. In ViewEventArgs it
                    // restarts both stopwatches, so time spent suspended does not count toward the
                    // ping or GUI timeout.
                    if (_ps.Suspended) // Are we suspended?
                    {
                        _ps.PublishBuilder();
                        continue;
                    }

                    // A skipped pass also skips the duplicate-check countdown below.
                    if (LifetimeManagement.SessionIsEnding)
                        continue; // System session is ending --> skip this monitoring cycle

                    // One snapshot serves every timeout check and log line in this pass.
                    LineCollection currentTimestamp = _ps.ConnectStub;

                    // Example: starting at 3000, the first pass brings it to 0 and runs the check.
                    // It is then set to 15000 and reaches 0 again after five more passes.
                    pingTimeCycles -= _monitorLoopTimeMS;
                    if (pingTimeCycles <= 0)
                    {
                        _tracer.TraceEvent(TraceEventType.Verbose, 0, "OnMonitor: check for multiple processes with name {0}", _processNameString);

                        pingTimeCycles = _processDoubleCheckMS;

                        // If the process list cannot be read, the pass waits a further 10 s and
                        // skips the rest, including the not-running check.
                        if (!QuoteTemplate.ReplaceAspect(out Process[] processesList, false))
                        {
                            _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: failed getting processes for process name {0}.", _processNameString);
                            Thread.Sleep(10000);
                            continue;
                        }
                        else
                        {
                            if (processesList.Length > 1)
                            {
                                _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: detected multiple instances of process: {0}, {1}. Check processes again...", _processNameString, QuoteTemplate.FileName);

                                // A second listing, with a true argument, confirms the duplicates
                                // before anything is killed. If it shows one process or none, the
                                // pass ends without killing.
                                if (!QuoteTemplate.ReplaceAspect(out Process[] processesList2, true))
                                {
                                    _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: failed getting processes for name {0} when double-checking...", _processNameString);
                                    Thread.Sleep(10000);
                                    continue;
                                }

                                if (processesList2.Length <= 1)
                                {
                                    _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: process list does not contain multiple processes after double-check for name {0}", _processNameString);
                                    continue;
                                }

                                // The peer, if any, is told first. Then every process in the
                                // second list is killed, and each is given up to 2000 ms to exit.
                                // A failed kill is logged and the next process is still tried. The
                                // pass then goes on to the checks below.
                                _spmc?.UpdateToolbox(DisableToolbox);

                                foreach (Process process in processesList2)
                                {
                                    try
                                    {
                                        int timeStarted = Environment.TickCount;
                                        _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: killing process: {0} ID {1} Started {2}",
                                            process.ProcessName,
                                            process.Id,
                                            process.StartTime);
                                        process.Kill();
                                        bool exited = process.WaitForExit(2000);
                                        _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: killing process: {0} ID {1} Took {2} Exit OK {3}",
                                            process.ProcessName,
                                            process.Id,
                                            Environment.TickCount - timeStarted,
                                            exited);

                                    }
                                    catch (Exception exception)
                                    {
                                        _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception killing process: {0}", exception);
                                    }
                                }
                            }
                        }
                    }

                    // A pending user restart is cleared, because a fresh start serves it. The
                    // process is then started with Navigate, and PublishBuilder resets the timers.
                    if (!QuoteTemplate.HidePath) // Is process not running?
                    {
                        _tracer.TraceEvent(TraceEventType.Information, 0, "OnMonitor: starting process: {0}, {1}, {2}",
                            _ps.Id,
                            _processNameString,
                            QuoteTemplate.FileName);

                        _ps.RestartRequested = false;
                        QuoteTemplate.Navigate();
                        _ps.PublishBuilder();
                    }
                    else if (_ps.RestartRequested) // Has a restart been requested by the user?
                    {
                        _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                            _ps.Id,
                            _processNameString,
                            QuoteTemplate.FileName,
                            TimeSpan.FromTicks(currentTimestamp.Timestamp).TotalSeconds,
                            TimeSpan.FromTicks(currentTimestamp.TimestampGui).TotalSeconds);

                        _ps.RestartRequested = false;
                        // A user restart asks for a graceful close (true) before ExtractForm.
                        CopyDialog(true);
                        QuoteTemplate.ExtractForm();
                        _ps.PublishBuilder();
                    }
                    else if (_ps.GcDumpRequested) // Has a GC dump been requested by the user?
                    {
                        _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                            _ps.Id,
                            _processNameString,
                            QuoteTemplate.FileName,
                            TimeSpan.FromTicks(currentTimestamp.Timestamp).TotalSeconds,
                            TimeSpan.FromTicks(currentTimestamp.TimestampGui).TotalSeconds);

                        // The flag is cleared before the dump, so each request gets exactly one
                        // attempt.
                        _ps.GcDumpRequested = false;
                        FindAddin();
                    }
                    else if (_restartOnCritical && _ps.Faulted) // Did the process report back that it has a critical error?
                    {
                        _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                            _ps.Id,
                            _processNameString,
                            QuoteTemplate.FileName,
                            TimeSpan.FromTicks(currentTimestamp.Timestamp).TotalSeconds,
                            TimeSpan.FromTicks(currentTimestamp.TimestampGui).TotalSeconds);

                        // Fault restarts skip the graceful close wait. In ViewEventArgs,
                        // PublishBuilder then clears Faulted, so the same fault does not restart
                        // the app again on the next pass.
                        CopyDialog();
                        QuoteTemplate.ExtractForm();
                        _ps.PublishBuilder();
                    }
                    else if (_restartOnUnresponsive && currentTimestamp.Timestamp > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000) // Is the process unresponsive?
                    {
                        // Timestamp is in TimeSpan ticks (10000 per ms), so the millisecond
                        // setting is scaled by 10000. E.g. PingTimeoutMS = 20000 gives 200,000,000
                        // ticks, which is 20 s since the last ping.
                        _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                            _ps.Id,
                            _processNameString,
                            QuoteTemplate.FileName,
                            TimeSpan.FromTicks(currentTimestamp.Timestamp).TotalSeconds,
                            TimeSpan.FromTicks(currentTimestamp.TimestampGui).TotalSeconds);

                        CopyDialog();
                        QuoteTemplate.ExtractForm();
                        _ps.PublishBuilder();
                    }
                    else if (_restartOnUnresponsive && currentTimestamp.TimestampGui > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000) // Is the process unresponsive?
                    {
                        // Same test on the GUI timestamp. It is reached only when the ping
                        // timestamp is within the limit.
                        _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                            _ps.Id,
                            _processNameString,
                            QuoteTemplate.FileName,
                            TimeSpan.FromTicks(currentTimestamp.Timestamp).TotalSeconds,
                            TimeSpan.FromTicks(currentTimestamp.TimestampGui).TotalSeconds);

                        CopyDialog();
                        QuoteTemplate.ExtractForm();
                        _ps.PublishBuilder();
                    }
                    else if (_ps.GarbageCollectionRequested)
                    {
                        _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                            _ps.Id,
                            _processNameString,
                            QuoteTemplate.FileName,
                            TimeSpan.FromTicks(currentTimestamp.Timestamp).TotalSeconds,
                            TimeSpan.FromTicks(currentTimestamp.TimestampGui).TotalSeconds);

                        // The flag is cleared first. The request goes to the peer only if the
                        // process is running; otherwise it is dropped.
                        _ps.GarbageCollectionRequested = false;
                        if (QuoteTemplate.HidePath)
                            _spmc.DetachDeployment(DisableToolbox);
                    }
                }
                catch (Exception exception)
                {
                    _tracer.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", exception);
                }
            }
        }

        /// <summary>
        /// Prints this monitor's settings, then the base details one indent level deeper.
        /// </summary>
        public override void ChangeAspect(string indent)
        {
            Console.WriteLine("{0}App ID {1}", indent, DisableToolbox);
            Console.WriteLine("  {0}Restart On Critical {1}", indent, RestartOnCritical);
            Console.WriteLine("  {0}Restart On Unresponsive {1}", indent, RestartOnUnresponsive);
            Console.WriteLine("  {0}Auto Start {1}", indent, AutoStart);
            Console.WriteLine("  {0}Start Delay {1}", indent, CloseTemplate);
            Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", indent, AllowAttchAndGetStackDump);
            base.ChangeAspect("  " + indent);
        }

        public void DisconnectOutline(CmdLevel parentLevel)
        {
            // The command level is named after the app Id with dots removed, e.g. App.Main becomes
            // AppMain.
            CmdLevel level = new CmdLevel(DisableToolbox.Replace(".", string.Empty), "Commands for application's process monitor");
            level.AddCmd(new Cmd("Show", "Show all info on this app's Sequencer Process Monitor", AddGroup));
            level.AddCmd(new Cmd("RestartOnCritical", "Toggle the state of the RestartOnCritial flag", CmdRestartOnCritical));
            level.AddCmd(new Cmd("RestartOnUnresponsive", "Toggle the state of the RestartOnUnresponsive flag", CmdRestartOnUnresponsive));
            level.AddCmd(new Cmd("AllowAttach", "Toggle state of the Allow attach & get stack dump flag", CmdAllowAttach));
            level.AddCmd(new Cmd("StartMonitor", "Start this process monitor if it's not already started.", CmdStartMonitor));
            level.AddCmd(new Cmd("STopMonitor", "Stop this process monitor if started, and cleanly shut down the process if running.", CmdStopMonitor));
            parentLevel.AddCmd(level);
        }

        /// <summary>
        /// The console stop and start commands map directly to ReplaceTextFile and InsertClient.
        /// </summary>
        private void CmdStopMonitor()
        {
            ReplaceTextFile();
        }

        private void CmdStartMonitor()
        {
            InsertClient();
        }

        /// <summary>
        /// Console Show command; prints what ChangeAspect prints, with a four-space indent.
        /// </summary>
        public void AddGroup()
        {
            ChangeAspect("    ");
        }

        /// <summary>
        /// Each toggle flips its flag and echoes the new value. The monitor loop and CopyDialog
        /// read these flags on every use, so the change applies from the next pass.
        /// </summary>
        private void CmdRestartOnCritical()
        {
            RestartOnCritical = !RestartOnCritical;
            Console.WriteLine("Restart on critical set to {0} for {1}", RestartOnCritical, DisableToolbox);
        }

        private void CmdRestartOnUnresponsive()
        {
            RestartOnUnresponsive = !RestartOnUnresponsive;
            Console.WriteLine("Restart on unresponsive set to {0} to {1}", RestartOnUnresponsive , DisableToolbox);
        }

        private void CmdAllowAttach()
        {
            AllowAttchAndGetStackDump = !AllowAttchAndGetStackDump;
            Console.WriteLine("Allow attach & get stack dump set to {0} for {1}", AllowAttchAndGetStackDump, DisableToolbox);
        }
    }
}
