/*
 * Supervises one application process on a background loop and restarts, dumps or closes it as its
 * state requires. The constructor stores a SelectionInfo that holds the app's flags and liveness
 * timestamps, and a ConditionDictionary used to send requests to the app by its id.
 * FormatDirectory starts monitoring through TestCommand, and TestView stops it after asking the
 * process for a stack dump and a clean close. While Monitoring is true, DisableEditor wakes every
 * few seconds, scans for duplicate processes from time to time, and then takes at most one action
 * per pass from a fixed priority chain. A console command level exposes show, toggle, start and
 * stop actions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA;
using PRIRORA.CmdInterp;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;

namespace SystemStartSequencer
{
    public class DriveToken : ClientList
    {
        /// <summary>
        /// Poll period of the monitor loop in milliseconds; it is also the amount subtracted from
        /// childName on each pass.
        /// </summary>
        private const int nodeHeader = 3000;
        /// <summary>
        /// Countdown to the next duplicate-process scan. Starting it at nodeHeader makes the first
        /// pass scan, because 3000 - 3000 = 0.
        /// </summary>
        private int childName = nodeHeader;
        /// <summary>
        /// Reload value for childName. With a 3000 ms step, the scan runs on every fifth pass after
        /// the first (15000 → 12000 → 9000 → 6000 → 3000 → 0).
        /// </summary>
        private const int colorHandle = 15000;
        /// <summary>
        /// Backs AutoStart and defaults to true.
        /// </summary>
        private bool output = true;

        /// <summary>
        /// Per-app state read and written on every pass: restart, dump and suspend flags, close
        /// progress, and the liveness timestamps.
        /// </summary>
        private readonly SelectionInfo nextWindow;
        /// <summary>
        /// File name part of the executable path, used in log lines, including the
        /// duplicate-process scan message.
        /// </summary>
        private readonly string rootOptions;
        /// <summary>
        /// Start delay in seconds. DisableEditor uses it once and then sets it to zero.
        /// </summary>
        private int timerLength;
        /// <summary>
        /// Channel for requests sent to the app by id. When it is null, stack-dump, close and
        /// garbage-collection requests are skipped.
        /// </summary>
        private readonly ConditionDictionary lineSet;
        private bool namesToken;
        private bool generatorLength;
        /// <summary>
        /// Trace source shared by all instances. Inside the constructor, the parameter with the
        /// same name hides it.
        /// </summary>
        private static readonly SeverityTraceSource versionPosition = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);
        private bool currentFilter;

        #region public functions
        /// <summary>
        /// Passes the executable path, the second argument with " -ssss" appended, the third
        /// argument, the flag and the SelectionInfo to the base class. In this body,
        /// versionPosition is the SelectionInfo parameter, not the static trace source.
        /// </summary>
        public DriveToken(string captionAvailable, string firstAddress, string keywordsInstance, bool colorEnabled, SelectionInfo versionPosition, ConditionDictionary variableList, bool activeUserData)
            : base(captionAvailable, firstAddress + " -ssss", keywordsInstance, colorEnabled, versionPosition)
        {
            nextWindow = versionPosition;
            rootOptions = Path.GetFileName(captionAvailable);
            lineSet = variableList;
            AllowAttchAndGetStackDump = activeUserData;
        }

        public bool RestartOnCritical
        {
            get { return namesToken; }
            set { namesToken = value; }
        }
        public bool RestartOnUnresponsive
        {
            get { return generatorLength; }
            set { generatorLength = value; }
        }
        public bool AutoStart
        {
            get { return output; }
            set { output = value; }
        }
        /// <summary>
        /// Start delay in seconds before the monitor loop begins. DisableEditor resets it to 0
        /// after waiting, so it applies only once.
        /// </summary>
        public int CloseImage
        {
            get { return timerLength; }
            set { timerLength = value; }
        }

        /// <summary>
        /// App id taken from the SelectionInfo. It is the key for every lineSet request and appears
        /// in all log lines.
        /// </summary>
        public string LoadStore
        {
            get { return nextWindow.Id; }
        }

        public bool AllowAttchAndGetStackDump
        {
            get { return currentFilter; }
            set { currentFilter = value; }
        }
        /// <summary>
        /// Applies a command-line change for this app through LoadActivator. Remove and Replace
        /// each map to their own call; any other action value is only logged as an error.
        /// </summary>
        public void BatchBuildTeltanex(string captionAvailable, CommandLineArgAction firstAddress)
        {
            switch (firstAddress)
            {
                case CommandLineArgAction.Remove:
                    LoadActivator.DisableCondition(captionAvailable);
                    break;
                case CommandLineArgAction.Replace:
                    LoadActivator.SearchSymbol(captionAvailable);
                    break;
                default:
                    versionPosition.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: the CommandLineArgAction action commandLineArgAction doesn't have a corresponding case in this switch statement.");
                    break;
            }
        }

        #endregion
        #region ClientList overrides

        /// <summary>
        /// If OpenDirectory is already true, DisconnectPane runs before the base start logic.
        /// </summary>
        public override void TestCommand()
        {
            if (OpenDirectory)
            {
                DisconnectPane();
            }
            base.TestCommand();
        }

        #endregion

        #region public commands
        /// <summary>
        /// If monitoring is already running, it logs and returns without touching
        /// IncludeInProgress. Otherwise it starts monitoring and marks the app as included in
        /// progress.
        /// </summary>
        public void FormatDirectory()
        {
            if (Monitoring)
            {
                versionPosition.TraceEvent(TraceEventType.Error, 0, "Start: Asked to start but this process monitor is already running.");
                return;
            }
            TestCommand();
            nextWindow.IncludeInProgress = true;
        }
        /// <summary>
        /// Shuts the app down in a fixed order: IncreasePath, then a stack-dump request and clean
        /// close with up to about 31 seconds of waiting, then DisconnectPane, then clearing
        /// IncludeInProgress. When not monitoring, it logs an error but still runs every step.
        /// </summary>
        public void TestView()
        {
            if (!Monitoring)
            {
                versionPosition.TraceEvent(TraceEventType.Error, 0, "Stop: Asked to stop but this process is not being monitored.");
            }
            IncreasePath();
            InsertActivity(captionAvailable: true);
            DisconnectPane();
            nextWindow.IncludeInProgress = false;
        }

        #endregion

        #region private functions

        /// <summary>
        /// Requests diagnostics and a close from the running process. With captionAvailable true,
        /// it also asks for a clean close and polls PercentClosed before the final close request.
        /// Each step has its own try/catch so a failure in one still lets the later ones run, and
        /// the outer catch keeps any exception away from the monitor loop and the stop command.
        /// Nothing happens if OpenDirectory is false on entry.
        /// </summary>
        private void InsertActivity(bool captionAvailable = false)
        {
            try
            {
                if (OpenDirectory)
                {
                    versionPosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", LoadStore);
                    try
                    {
                        LoadActivator.OrderTeltanex();
                    }
                    catch (Exception e)
                    {
                        versionPosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", e);
                    }
                    if (AllowAttchAndGetStackDump)
                    {
                        // Set only when PrintWindow returns normally, so ReplaceSymbol is never
                        // called after a failed start.
                        bool stackDumpStarted = false; 
                        try
                        {
                            LoadActivator.PrintWindow();
                            stackDumpStarted = true;
                        }
                        catch (Exception e)
                        {
                            versionPosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", e);
                        }                       
                        if (stackDumpStarted)
                        {
                            try
                            {
                                LoadActivator.ReplaceSymbol();
                            }
                            catch (Exception e)
                            {
                                versionPosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", e);
                            }
                        }
                    }

                    // check if the process is still running - it might have quit after starting the stack dump.
                    if (OpenDirectory)
                    {
                        try
                        {
                            // No request is sent when there is no lineSet or the session is
                            // ending.
                            if (lineSet != null && !LifetimeManagement.SessionIsEnding)
                            {
                                versionPosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", LoadStore);
                                lineSet.QuoteEmulator(LoadStore);
                                if (captionAvailable)
                                {
                                    versionPosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...", LoadStore);
                                    lineSet.ViewBookmark(LoadStore);
                                    Thread.Sleep(1000); // give it a chance to change state before testing it in a loop below
                                    // Polls once per second while close progress is below 100, at
                                    // most 30 times. For an app stuck below 100, i runs 0, 1000,
                                    // …, 29000; with the sleep above, that is about 31 seconds
                                    // before the timeout is logged.
                                    for (int i = 0; nextWindow.PercentClosed < 100 && i < 30000; i += 1000) // Total time to wait in ms
                                    {
                                        versionPosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed", LoadStore, nextWindow.PercentClosed);
                                        Thread.Sleep(1000);
                                    }
                                    if (nextWindow.PercentClosed < 100)
                                    {
                                        versionPosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%", LoadStore, nextWindow.PercentClosed);
                                    }
                                    else
                                    {
                                        versionPosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", LoadStore);
                                    }
                                }
                                // The final close request is sent whether or not a clean close was
                                // asked for or finished.
                                versionPosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", LoadStore);
                                lineSet.IncreasePath(LoadStore);
                            }
                        }
                        catch (Exception kse)
                        {
                            versionPosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", LoadStore, kse);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                versionPosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", e);
            }
        }
        /// <summary>
        /// Calls UnregisterDrive only when SplitPartition returns true. Any exception is logged
        /// under GcDump, so the monitor loop keeps running.
        /// </summary>
        private void CheckPane()
        {
            try
            {
                if (LoadActivator.SplitPartition())
                {
                    LoadActivator.UnregisterDrive();
                }
            }
            catch (Exception gcde)
            {
                versionPosition.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", gcde);
            }
        }
        #endregion

        #region DispatcherHookedClientList implementation

        /// <summary>
        /// Body of the monitor loop. It waits CloseImage seconds once, then repeats while
        /// Monitoring is true. Each pass waits up to nodeHeader ms on colorEnabled, then rechecks
        /// Monitoring so a stop during the wait exits without acting. It then performs at most one
        /// action, and any exception in the pass is logged before the loop carries on.
        /// </summary>
        protected override void DisableEditor()
        {
            ThreadManager.Add(null);
            Thread.Sleep(timerLength * 1000); // sleep for this many seconds before starting this thread
            // Zeroed so the start delay is not applied again.
            timerLength = 0;

            while (Monitoring)
            {
                // Returns after at most 3000 ms, or earlier if the handle is signalled.
                colorEnabled.WaitOne(nodeHeader);
                if (Monitoring)
                {
                    try
                    {
                        // While Suspended holds, the continue skips the session check, the
                        // duplicate scan and every restart branch for this pass.
                        if (nextWindow.Suspended)
                        {
                            nextWindow.PublishCommand(); // Delay start to give the app a chance to finish whatever it was doing that made it unresponsive
                            continue;
                        }
                        // No start, restart or request is issued while the session is ending.
                        if (!LifetimeManagement.SessionIsEnding)
                        {
                            // time since the last sign of life from the app in question
                            DiskSerializer timeout = nextWindow.AllocateOptions;
                            // The check for multiple processes below is expensive, so only do it every colorHandle milliseconds.
                            childName -= nodeHeader;
                            // The scan runs only when the countdown reaches zero; the cadence is
                            // described at childName and colorHandle.
                            if (childName <= 0)
                            {
                                versionPosition.TraceEvent(TraceEventType.Verbose, 0, "OnMonitor: check for multiple processes with name {0}", rootOptions);
                                // Reloaded before the lookup, so even a failed lookup waits five
                                // more passes before the next scan.
                                childName = colorHandle;
                                Process[] processes;
                                // On failure the pass sleeps 10 seconds and goes back to the top
                                // of the loop without running any start or restart check.
                                if (!LoadActivator.CleanConfig(out processes, false))
                                {
                                    versionPosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: failed getting processes.");
                                    Thread.Sleep(10000);
                                    continue;
                                }
                                // When more than one instance is found, every instance is killed,
                                // not only the extras. Each kill waits up to 2 seconds for exit,
                                // and failures are logged per process.
                                if (processes.Length > 1)
                                {
                                    versionPosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..", rootOptions, LoadActivator.FileName);
                                    foreach (Process running in processes)
                                    {
                                        try
                                        {
                                            running.Kill();
                                            running.WaitForExit(2000);
                                        }
                                        catch (Exception kse)
                                        {
                                            versionPosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception killing process: {0}", kse);
                                        }
                                    }
                                }

                                // Every Process object from the lookup is disposed, whether or not
                                // any were killed.
                                foreach (Process running in processes)
                                {
                                    running.Dispose();
                                }
                            }

                            // The branches below form a priority chain, and only the first match
                            // runs in a pass. A process that is not open is started first; the
                            // other branches apply only to an open process.
                            if (!LoadActivator.OpenDirectory)
                            {
                                versionPosition.TraceEvent(TraceEventType.Information, 0, "OnMonitor: starting process: {0}, {1}, {2}", nextWindow.Id, rootOptions, LoadActivator.FileName);
                                // Clearing the request here stops a restart asked for while the
                                // process was down from triggering a second restart once it is up.
                                nextWindow.RestartRequested = false;
                                LoadActivator.RemoveControl();
                                nextWindow.PublishCommand();
                            }
                            else if (nextWindow.RestartRequested)
                            {
                                versionPosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", nextWindow.Id, rootOptions, LoadActivator.FileName, TimeSpan.FromTicks(timeout.Timestamp).TotalSeconds, TimeSpan.FromTicks(timeout.TimestampGui).TotalSeconds);
                                nextWindow.RestartRequested = false;
                                InsertActivity(captionAvailable: true);
                                LoadActivator.ReplaceDatabase();
                                nextWindow.PublishCommand();                            
                            }
                            else if (nextWindow.GcDumpRequested)
                            {
                                versionPosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", nextWindow.Id, rootOptions, LoadActivator.FileName, TimeSpan.FromTicks(timeout.Timestamp).TotalSeconds, TimeSpan.FromTicks(timeout.TimestampGui).TotalSeconds);
                                nextWindow.GcDumpRequested = false;
                                CheckPane();
                            }
                            else if (RestartOnCritical && nextWindow.Faulted)
                            {
                                versionPosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", nextWindow.Id, rootOptions, LoadActivator.FileName, TimeSpan.FromTicks(timeout.Timestamp).TotalSeconds, TimeSpan.FromTicks(timeout.TimestampGui).TotalSeconds);
                                InsertActivity();
                                LoadActivator.ReplaceDatabase();
                                nextWindow.PublishCommand();
                            }
                            else if (RestartOnUnresponsive && timeout.Timestamp > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000)
                            {
                                versionPosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", nextWindow.Id, rootOptions, LoadActivator.FileName, TimeSpan.FromTicks(timeout.Timestamp).TotalSeconds, TimeSpan.FromTicks(timeout.TimestampGui).TotalSeconds);
                                InsertActivity();
                                LoadActivator.ReplaceDatabase();
                                nextWindow.PublishCommand();
                            }
                            else if (RestartOnUnresponsive && timeout.TimestampGui > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000)
                            {
                                versionPosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", nextWindow.Id, rootOptions, LoadActivator.FileName, TimeSpan.FromTicks(timeout.Timestamp).TotalSeconds, TimeSpan.FromTicks(timeout.TimestampGui).TotalSeconds);
                                InsertActivity();
                                LoadActivator.ReplaceDatabase();
                                nextWindow.PublishCommand();
                            }
                            else if (nextWindow.GarbageCollectionRequested)
                            {
                                versionPosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", nextWindow.Id, rootOptions, LoadActivator.FileName, TimeSpan.FromTicks(timeout.Timestamp).TotalSeconds, TimeSpan.FromTicks(timeout.TimestampGui).TotalSeconds);
                                nextWindow.GarbageCollectionRequested = false;
                                if (LoadActivator.OpenDirectory && lineSet != null)
                                {
                                    lineSet.OpenNode(LoadStore);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        versionPosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", e);
                    }
                }
            }
        }

        #endregion
        #region Debug functions

        /// <summary>
        /// Prints this monitor's settings after the given prefix, then the base class details with
        /// two more leading spaces.
        /// </summary>
        public override void OpenResource(string captionAvailable)
        {
            System.Console.WriteLine("{0}App ID {1}", captionAvailable, LoadStore);
            System.Console.WriteLine("  {0}Restart On Critical {1}", captionAvailable, RestartOnCritical);
            System.Console.WriteLine("  {0}Restart On Unresponsive {1}", captionAvailable, RestartOnUnresponsive);
            System.Console.WriteLine("  {0}Auto Start {1}", captionAvailable, AutoStart);
            System.Console.WriteLine("  {0}Start Delay {1}", captionAvailable, CloseImage);
            System.Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", captionAvailable, AllowAttchAndGetStackDump);
            base.OpenResource("  " + captionAvailable);
        }

        #endregion
        #region Command functions

        /// <summary>
        /// Adds a command level for this app under the given parent, named by the app id with every
        /// dot removed ("App.Main" gives "AppMain"). It holds a show command, three flag toggles,
        /// and start and stop commands.
        /// </summary>
        public void NavigateDatabase(CmdLevel captionAvailable)
        {
            CmdLevel cmdLevel = new CmdLevel(LoadStore.Replace(".", string.Empty),
                        "Commands for application's process monitor");
            cmdLevel.AddCmd(new Cmd("Show", "Show all info on this app's Sequencer Process Monitor", OpenNetwork));
            cmdLevel.AddCmd(new Cmd("RestartOnCritical", "Toggle the state of the RestartOnCritial flag", ShowTeltanex));
            cmdLevel.AddCmd(new Cmd("RestartOnUnresponsive", "Toggle the state of the RestartOnUnresponsive flag", BatchBuildPage));
            cmdLevel.AddCmd(new Cmd("AllowAttach", "Toggle state of the Allow attach & get stack dump flag", IncreaseAction));
            cmdLevel.AddCmd(new Cmd("StartMonitor", "Start this process monitor if it's not already started.", SelectDevice));
            cmdLevel.AddCmd(new Cmd("STopMonitor", "Stop this process monitor if started, and cleanly shut down the process if running.", FreeAspect));
            captionAvailable.AddCmd(cmdLevel);
        }
        /// <summary>
        /// Console stop command; runs the full TestView shutdown.
        /// </summary>
        private void FreeAspect()
        {
            TestView();
        }
        /// <summary>
        /// Console start command; if monitoring is already running, it only logs.
        /// </summary>
        private void SelectDevice()
        {
            FormatDirectory();
        }
        public void OpenNetwork()
        {
            OpenResource("    ");
        }
        /// <summary>
        /// Each toggle flips its flag and echoes the new value with the app id. The change takes
        /// effect the next time the monitor loop or InsertActivity reads the flag.
        /// </summary>
        private void ShowTeltanex()
        {
            RestartOnCritical = !RestartOnCritical;
            System.Console.WriteLine("Restart on critical set to {0} for {1}",
                RestartOnCritical, LoadStore);
        }
        private void BatchBuildPage()
        {
            RestartOnUnresponsive = !RestartOnUnresponsive;
            System.Console.WriteLine("Restart on unresponsive set to {0} to {1}",
                RestartOnUnresponsive, LoadStore);
        }
        private void IncreaseAction()
        {
            AllowAttchAndGetStackDump = !AllowAttchAndGetStackDump;
            System.Console.WriteLine("Allow attach & get stack dump set to {0} for {1}",
                AllowAttchAndGetStackDump, LoadStore);
        }
        #endregion
    }
}
