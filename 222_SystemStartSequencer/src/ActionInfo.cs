using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using PRIRORA.SystemStartSequencerLib.Properties;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;


namespace SystemStartSequencer
{
    #region Methods

    /// <summary>
    /// Monitors one application process on its own thread. It starts the process, kills duplicate
    /// copies, and restarts it on request, on a critical fault, or when an update timer runs out.
    /// It also registers console commands to toggle these options.
    /// </summary>
    public class ActionInfo : ViewScope
    {
        #region Static Fields

        /// <summary>
        ///     Trace source for this process monitor's events.
        /// </summary>
        private static readonly SeverityTraceSource eventSource =
            new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);

        #endregion

        #region Constants

        /// <summary>
        ///     The of how much time the monitor will wait between checks for ping, stack dumps, signals and process still
        ///     running.
        /// </summary>
        private const int defaultValue = 3000;

        /// <summary>
        ///     The of time we wait after a check with no status changes before scanning for multiple instances again
        /// </summary>
        private const int defaultTimeout = 15000;

        #endregion

        #region Fields

        // Status of the process this monitor is monitoring.
        private readonly ConfigSerializer windowDisposed;

        // Reference to object with which we can ask the application to dump, close or garbage collect.
        private readonly ControlContext outputAvailable;

        // Copy of the executable's name extracted from the process
        private readonly string lastQuery;

        // Whether to restart this process when it's in a critical fault state.
        private bool dataPosition;

        // Whether to restart this process if it's unresponsive.
        private bool dataMap;

        // Whether to ask for a stack dump if this process becomes unresponsive.
        private bool nextMessage;

        // If non-zero, the number of ms to wait at startup restart, supposedly to give time for dependencies to come up
        // or something.
        private int valuesEnabled;

        // How long should the monitor wait between checking for new instances
        private int versionHandle = defaultValue;

        // Whether the monitor is to start this process at startup.
        private bool lineLength = true;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initialize a new instance of the <see cref="ActionInfo" /> class and setting its initial
        ///     values.
        /// </summary>
        /// <param name="path">
        ///     Path to the executable the monitor's monitoring.
        /// </param>
        /// <param name="appId">
        ///     Application pId the monitor should start when checking for Application instances.
        /// </param>
        /// <param name="hostPattern">
        ///     Partial host name the monitor should check for app instances on when scanning for multiple instances
        /// </param>
        /// <param name="suspended">
        ///     Whether the monitor procedure is to be suspended. This indicates whether this monitor is in debugging mode.
        /// </param>
        /// <param name="childLock">
        ///     Object containing the process's status.
        /// </param>
        /// <param name="callback">
        ///     Object used to send requests to the application.
        /// </param>
        /// <param name="allowAttchAndGetStackDump">
        ///     Whether to ask for stack dumps.
        /// </param>
        public ActionInfo(string path, string appId, string hostPattern, bool suspended, ConfigSerializer childLock,
            ControlContext callback, bool allowAttchAndGetStackDump)
            : base(path, appId + @" -ssss", hostPattern, suspended, childLock)
        {
            // The same status object is handed to the base, which receives appId with " -ssss"
            // appended. ExtractAspect reads the Id from this status object, not appId.
            windowDisposed = childLock;

            // Keep the executable's file name to look for running instances.
            lastQuery = Path.GetFileName(path);

            // May be null; BatchBuildLine then skips every request to the application.
            outputAvailable = callback;
            AllowAttchAndGetStackDump = allowAttchAndGetStackDump;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Whether to restart this process when it's in a critical fault state.
        /// </summary>
        public bool RestartOnCritical{
            get
            {
                return dataPosition;
            }
            set
            {
                dataPosition = value;
            }
        }

        /// <summary>
        ///     Whether to restart this process if it's unresponsive.
        /// </summary>
        public bool RestartOnUnresponsive{
            get
            {
                return dataMap;
            }
            set
            {
                dataMap = value;
            }
        }

        /// <summary>
        ///     Whether the monitor is to start this process at startup.
        /// </summary>
        public bool AutoStart{
            get
            {
                return lineLength;
            }
            set
            {
                lineLength = value;
            }
        }

        /// <summary>
        ///     If non-zero, the number of ms to wait at startup restart, supposedly to give time for dependencies to come up or
        ///     something.
        /// </summary>
        public int BuildSolution{
            get
            {
                return valuesEnabled;
            }
            set
            {
                valuesEnabled = value;
            }
        }

        /// <summary>
        ///     The Id the monitor uses in the progress view and to match things up within itself
        /// </summary>
        public string ExtractAspect{
            get
            {
                return windowDisposed.Id;
            }
        }

        /// <summary>
        ///     Whether to ask for a stack dump if this process becomes unresponsive.
        /// </summary>
        public bool AllowAttchAndGetStackDump{
            get
            {
                return nextMessage;
            }
            set
            {
                nextMessage = value;
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Modify a command line parameter of a process.
        /// </summary>
        /// <param name="param">
        ///     The parameter to modify.
        /// </param>
        /// <param name="action">
        ///     The way the parameter should be modified.
        /// </param>
        public void BuildDockingPane(string param, CommandLineArgAction action)
        {
            // Values other than Add and Remove are logged and ignored.
            switch (action)
            {
                case CommandLineArgAction.Add:
                    DisconnectStub.GenerateBookmark(param);
                    break;

                case CommandLineArgAction.Remove:
                    DisconnectStub.ProcessDrive(param);
                    break;

                default:
                    eventSource.TraceEvent(TraceEventType.Error, 0,
                        "ModifyAppCommandLineArg: the CommandLineArgAction action commandLineArgAction doesn't have a corresponding case in this switch statement.");
                    break;
            }
        }

        /// <summary>
        ///     Safely stop package executable monitoring and interruption.
        /// </summary>
        public override void AttachGroup()
        {
            // SaveDeployment runs before the base method only when PrintGroup is set.
            if (PrintGroup)
            {
                SaveDeployment();
            }

            base.AttachGroup();
        }

        /// <summary>
        ///     Safely start package executable monitoring and interruption.
        /// </summary>
        public void ChangeStub()
        {
            // Starting is only allowed when not already monitoring; a second start is logged and
            // ignored.
            if (Monitoring)
            {
                eventSource.TraceEvent(TraceEventType.Error, 0,
                    @"Start: Asked to start but this process monitor is already running.");
                return;
            }

            AttachGroup();

            // Set only after AttachGroup has returned.
            windowDisposed.IncludeInProgress = true;
        }

        /// <summary>
        ///     Signal that we'd like to stop monitoring, but don't wanna do more if we don't need monitoring to do so.
        /// </summary>
        public void ViewStore()
        {
            // Not monitoring is only logged; the stop steps below still run.
            if (!Monitoring)
            {
                eventSource.TraceEvent(TraceEventType.Error, 0,
                    @"Stop: Asked to stop but this process is not being monitored.");
            }

            ClearDomain();
            // Waits for the application to close, up to about 31 seconds. Through
            // HandleStopCommand this blocks the console command thread for that long.
            BatchBuildLine(true);
            SaveDeployment();

            windowDisposed.IncludeInProgress = false;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Request a stack dump from the process and ask it to close, if it's running.
        /// </summary>
        /// <param name="waitForClose">
        ///     true = ask the process to begin closing and wait for it, false = only ask it to close.
        /// </param>
        private void BatchBuildLine(bool waitForClose = false)
        {
            try
            {
                // Nothing is requested when PrintGroup is false.
                if (PrintGroup)
                {
                    eventSource.TraceEvent(TraceEventType.Information, 0,
                        @"RequestStackDumpsAndCloseIfRunning: try to get stack dump for ""{0}""", ExtractAspect);

                    // Each step has its own try, so a failure showing memory stats or taking the
                    // dump doesn't stop the close request.
                    try
                    {
                        DisconnectStub.ClonePane();
                    }
                    catch (Exception e)
                    {
                        eventSource.TraceEvent(TraceEventType.Error, 0,
                            "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", e);
                    }

                    if (AllowAttchAndGetStackDump)
                    {
                        var stackDumpRequested = false;
                        try
                        {
                            DisconnectStub.RemoveVector();
                            stackDumpRequested = true;
                        }
                        catch (Exception e)
                        {
                            eventSource.TraceEvent(TraceEventType.Error, 0,
                                "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", e);
                        }

                        // Waiting and writing only happen if starting the dump did not throw.
                        if (stackDumpRequested)
                        {
                            try
                            {
                              DisconnectStub.SearchForm();
                            }
                            catch (Exception e)
                            {
                                eventSource.TraceEvent(TraceEventType.Error, 0,
                                    "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", e);
                            }
                        }
                    }

                    // If the process is still running, ask the application to dump and close.
                    if (PrintGroup)
                    {
                        // PrintGroup is read again because the process can exit while the dump is
                        // being taken; in that case no close is requested.
                        try
                        {
                            // No requests are sent without a callback object or while the session
                            // is ending.
                            if (outputAvailable != null && !LifetimeManagement.SessionIsEnding)
                            {
                                eventSource.TraceEvent(TraceEventType.Information, 0,
                                    @"RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump",
                                    ExtractAspect);
                                outputAvailable.LoadPane(ExtractAspect);
                                if (waitForClose)
                                {
                                    eventSource.TraceEvent(TraceEventType.Information, 0,
                                        @"RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...",
                                        ExtractAspect);
                                    // After this request the wait lasts at most 1 second plus 30
                                    // polls of 1 second, about 31 seconds in all. It ends early
                                    // once PercentClosed reaches 100. The wait relies on
                                    // FindPackage having set PercentClosed back to 0 since the
                                    // last close; otherwise an old 100 ends it at once.
                                    outputAvailable.TestDisk(ExtractAspect);

                                    // Give it another second in case it send a close progress update before the old data is gone.
                                    Thread.Sleep(1000);

                                    // Wait up to the timeout for the app to close.
                                    for (var wait = 0; windowDisposed.PercentClosed < 100 && wait < 30000; wait += 1000)
                                    {
                                        eventSource.TraceEvent(TraceEventType.Information, 0,
                                            "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed", ExtractAspect,
                                            windowDisposed.PercentClosed);

                                        Thread.Sleep(1000);
                                    }

                                    if (windowDisposed.PercentClosed < 100)
                                    {
                                        eventSource.TraceEvent(TraceEventType.Error, 0,
                                            "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%",
                                            ExtractAspect, windowDisposed.PercentClosed);
                                    }
                                    else
                                    {
                                        eventSource.TraceEvent(TraceEventType.Information, 0,
                                            "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", ExtractAspect);
                                    }
                                }
                                eventSource.TraceEvent(TraceEventType.Information, 0,
                                    @"RequestStackDumpsAndCloseIfRunning: request that {0} closes", ExtractAspect);
                                // The close request is sent with or without waiting, and also
                                // after a timed-out wait.
                                outputAvailable.ClearDomain(ExtractAspect);
                            }
                        }
                        catch (Exception e)
                        {
                            eventSource.TraceEvent(TraceEventType.Error, 0,
                                "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}",
                                ExtractAspect, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // No exception leaves this method, so the restart branches in the monitor loop
                // always go on to JoinToolbox.
                eventSource.TraceEvent(TraceEventType.Error, 0, @"RequestStackDumpsAndClose: exception {0}", e);
            }
        }

        /// <summary>
        ///     Ask the process to write a Gc dump.
        /// </summary>
        private void ConnectSymbol()
        {
            try
            {
                // The GC dump is only written when FreeDrive returns true; exceptions are logged,
                // never rethrown.
                if (DisconnectStub.FreeDrive())
                {
                    DisconnectStub.HideToolbox();
                }
            }
            catch (Exception e)
            {
                eventSource.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", e);
            }
        }

        /// <summary>
        ///     The monitor that checks the present multiple instances of the associated package, checks with the sequenced
        ///     process, updates the GUI, etc.
        /// </summary>
        protected override void InsertStream()
        {
            ThreadManager.Add(null);

            // Wait the start delay before monitoring.
            Thread.Sleep(valuesEnabled * 1000);
            // The start delay is counted in seconds: 5 sleeps 5000 ms. A negative value makes
            // Thread.Sleep throw before the loop starts. It is cleared so a later run of this
            // method starts without waiting.
            valuesEnabled = 0;

            while (Monitoring)
            {
                // Always wait between checks
                containerDisposed.WaitOne(defaultValue);

                // Checked again after the wait, since Monitoring can change while waiting and the
                // wait can end early if the handle is signalled.
                if (Monitoring)
                {
                    try
                    {
                        // While suspended, every pass restarts both timers and clears Faulted, so
                        // no restart is ever decided. After resuming, the timers count from the
                        // last suspended pass.
                        if (windowDisposed.Suspended)
                        {
                            // Only do the rest if we're not suspended
                            windowDisposed.FindPackage();
                        }
                        else if (!LifetimeManagement.SessionIsEnding)
                        {
                            // Obtain progress of the monitor thread.
                            RegistryList timestamps = windowDisposed.OrderClient;

                            // Every so often we check for multiple instances
                            versionHandle -= defaultValue;
                            // versionHandle starts at 3000, so the first pass brings it to 0 and
                            // scans at once. After a scan it is set to 15000; at 3000 per pass,
                            // the next scan comes on the fifth pass, about 15 seconds later.
                            if (versionHandle <= 0)
                            {
                                eventSource.TraceEvent(TraceEventType.Verbose, 0,
                                    @"OnMonitor: check for multiple processes with name {0}", lastQuery);

                                // Try again in the timeout amount of time
                                versionHandle = defaultTimeout;

                                Process[] instances;
                                if (!DisconnectStub.UncheckConfig(out instances, false))
                                {
                                    eventSource.TraceEvent(TraceEventType.Error, 0,
                                        @"OnMonitor: failed getting processes.");

                                    // The counter was already reset, so the next scan is still 15
                                    // seconds away. continue skips the start and restart checks
                                    // for this pass after an extra 10-second pause.
                                    Thread.Sleep(10000);
                                    continue;
                                }

                                if (instances.Length > 1)
                                {
                                    eventSource.TraceEvent(TraceEventType.Error, 0,
                                        "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..",
                                        lastQuery, DisconnectStub.FileName);
                                    // Every listed instance is killed, not just the extra ones;
                                    // the start branch below then launches a single copy.
                                    foreach (Process instance in instances)
                                    {
                                        try
                                        {
                                            // WaitForExit is bounded, so each stuck instance adds
                                            // at most 2 seconds to the pass. The per-instance
                                            // catch lets the remaining instances still be killed.
                                            instance.Kill();
                                            // Give the process time to flush it's data and close
                                            instance.WaitForExit(2000);
                                        }
                                        catch (Exception e)
                                        {
                                            eventSource.TraceEvent(TraceEventType.Error, 0,
                                                @"OnMonitor: exception killing process: {0}", e);
                                        }
                                    }
                                }
                            } // End of if multiple-instance-check-timeout

                            // Only one branch of this chain runs per pass, in this order: start,
                            // user restart, GC dump, critical fault, ping timeout, GUI timeout,
                            // garbage collection.
                            if (!DisconnectStub.PrintGroup)
                            {
                                eventSource.TraceEvent(TraceEventType.Information, 0,
                                    "OnMonitor: starting process: {0}, {1}, {2}", windowDisposed.Id, lastQuery,
                                    DisconnectStub.FileName);

                                // Reset restart-timestamp so we don't restart here since the process is now not running.
                                // the restart will happen below on the next check.
                                windowDisposed.RestartRequested = false;

                                // Start the process. If we are unlucky, there will be a time between we ask the OS to
                                // start the process and until it actually gets started, so it may stay unclaimed for
                                // a while, but in that case, the restart time-stamp should have been reset to 0 so the
                                // monitor knows it asked for a start and that the process is currently starting and
                                // not continusously kill it again while it's starting.
                                DisconnectStub.IncreaseForm();
                                // Restarting the timers here gives the new process a full timeout
                                // before it can be judged unresponsive.
                                windowDisposed.FindPackage();
                            }

                            // Check for:
                            // - an asked restart,
                            // - a asked gc
                            // - a critical fault and auto restartOnCritical
                            // - an unresponsive timeout and auto restartOnUnresponsive
                            else if (windowDisposed.RestartRequested)
                            {
                                eventSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    windowDisposed.Id, lastQuery, DisconnectStub.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);

                                // We restart it whether asked or not. Just reset it so we know it happened if it's
                                // already asked again.
                                windowDisposed.RestartRequested = false;
                                // Only a user restart waits for the application to finish closing;
                                // the fault and timeout restarts below only ask it to close.
                                BatchBuildLine(true);
                                DisconnectStub.JoinToolbox();
                                windowDisposed.FindPackage();
                            }
                            else if (windowDisposed.GcDumpRequested)
                            {
                                eventSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    windowDisposed.Id, lastQuery, DisconnectStub.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);

                                // Reset it so we know it happened if it's asked again.
                                windowDisposed.GcDumpRequested = false;
                                // The flag is cleared before the dump, so a failed dump is not
                                // retried on later passes.
                                ConnectSymbol();
                            }
                            else if (RestartOnCritical && windowDisposed.Faulted)
                            {
                                eventSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    windowDisposed.Id, lastQuery, DisconnectStub.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);
                                // FindPackage clears Faulted after the restart, so the same fault
                                // does not cause a second restart.
                                BatchBuildLine();
                                DisconnectStub.JoinToolbox();
                                windowDisposed.FindPackage();
                            }
                            else if (RestartOnUnresponsive && timestamps.Timestamp >
                                     Settings.Default.PingTimeoutMS*10000)
                            {
                                // Reached when Timestamp exceeds PingTimeoutMS * 10000; a 30000 ms
                                // setting gives a limit of 300,000,000. This is checked before the
                                // GUI timer, so when both have run out only this reason is logged.
                                eventSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    windowDisposed.Id, lastQuery, DisconnectStub.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);
                                BatchBuildLine();
                                DisconnectStub.JoinToolbox();
                                windowDisposed.FindPackage();
                            }
                            else if (RestartOnUnresponsive && timestamps.TimestampGui >
                                     Settings.Default.PingTimeoutMS*10000)
                            {
                                // The same limit applied to the timer that LoadPane restarts.
                                eventSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    windowDisposed.Id, lastQuery, DisconnectStub.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);
                                BatchBuildLine();
                                DisconnectStub.JoinToolbox();
                                windowDisposed.FindPackage();
                            }
                            else if (windowDisposed.GarbageCollectionRequested)
                            {
                                eventSource.TraceEvent(TraceEventType.Error, 0,
                                    "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    windowDisposed.Id, lastQuery, DisconnectStub.FileName,
                                    TimeSpan.FromTicks(timestamps.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(timestamps.TimestampGui).TotalSeconds);
                                // Cleared whether or not the process is running, so a request made
                                // while it is down is dropped.
                                windowDisposed.GarbageCollectionRequested = false;

                                if (DisconnectStub.PrintGroup && outputAvailable != null)
                                {
                                    outputAvailable.ExtractMethod(ExtractAspect);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing pass is logged and the loop goes on with the next wait.
                        eventSource.TraceEvent(TraceEventType.Error, 0,
                            "OnMonitor: exception monitoring process: {0}", e);
                    }
                }
            }
        }


        public override void RegisterNetwork(string param)
        {
            Console.WriteLine(@"{0}App ID {1}", param, ExtractAspect);
            Console.WriteLine(@"  {0}Restart On Critical {1}", param, RestartOnCritical);
            Console.WriteLine(@"  {0}Restart On Unresponsive {1}", param, RestartOnUnresponsive);
            Console.WriteLine(@"  {0}Auto Start {1}", param, AutoStart);
            Console.WriteLine(@"  {0}Start Delay {1}", param, BuildSolution);
            Console.WriteLine(@"  {0}Allow Attach & Get Stack Dump {1}", param, AllowAttchAndGetStackDump);

            // The base lines are printed two spaces deeper than this monitor's own lines.
            base.RegisterNetwork("  " + param);
        }


        public void NavigateNode(CmdLevel cmdLevel)
        {
            // The level name is the Id with dots removed, so "App.Viewer" gives "AppViewer".
            var levelAppId = new CmdLevel(ExtractAspect.Replace(".", string.Empty),
                @"Commands for application's process monitor");

            levelAppId.AddCmd(new Cmd(@"Show", @"Show all info on this app's Sequencer Process Monitor",
                CloseMemory));
            levelAppId.AddCmd(new Cmd(@"RestartOnCritical", @"Toggle the state of the RestartOnCritial flag",
                HandleToggleAppRestartOnCriticalCommand));
            levelAppId.AddCmd(new Cmd(@"RestartOnUnresponsive",
                @"Toggle the state of the RestartOnUnresponsive flag", HandleToggleRestartOnUnresponsiveCommand));
            levelAppId.AddCmd(new Cmd(@"AllowAttach", @"Toggle state of the Allow attach & get stack dump flag",
                HandleToggleStackDumpAttachCommand));
            levelAppId.AddCmd(new Cmd(@"StartMonitor",
                @"Start this process monitor if it's not already started.", HandleStartCommand));
            levelAppId.AddCmd(new Cmd(@"STopMonitor",
                @"Stop this process monitor if started, and cleanly shut down the process if running.",
                HandleStopCommand));

            cmdLevel.AddCmd(levelAppId);
        }

        private void HandleStopCommand()
        {
            ViewStore();
        }

        private void HandleStartCommand()
        {
            ChangeStub();
        }

        /// <summary>
        ///     Command received from user in cmdlib thread to show this process monitor's information.
        /// </summary>
        public void CloseMemory()
        {
            // Four spaces of indent for the first line, which the base output then nests under.
            RegisterNetwork("    ");
        }

        /// <summary>
        ///     Command received from user in cmdlib thread whether the process should be restarted if it's critical faulted.
        /// </summary>
        private void HandleToggleAppRestartOnCriticalCommand()
        {
            // The monitor thread reads this flag on its next pass; the change takes effect from
            // then on.
            RestartOnCritical = !RestartOnCritical;
            Console.WriteLine("Restart on critical set to {0} for {1}", RestartOnCritical, ExtractAspect);
        }

        /// <summary>
        ///     Command received from user in cmdlib thread whether the process should be restarted if it's unresponsive.
        /// </summary>
        private void HandleToggleRestartOnUnresponsiveCommand()
        {
            RestartOnUnresponsive = !RestartOnUnresponsive;
            Console.WriteLine("Restart on unresponsive set to {0} to {1}", RestartOnUnresponsive, ExtractAspect);
        }

        /// <summary>
        ///     Command that gets sent from the user via cmdlib thread when whether to allow attaching to a process and get a
        ///     stack dump.
        /// </summary>
        private void HandleToggleStackDumpAttachCommand()
        {
            AllowAttchAndGetStackDump = !AllowAttchAndGetStackDump;
            Console.WriteLine("Allow attach & get stack dump set to {0} for {1}", AllowAttchAndGetStackDump, ExtractAspect);
        }

        #endregion
    }

    #endregion
}
