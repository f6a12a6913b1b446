using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerLib.Properties;
using PRIRORA.SystemStartSequencerService;
using TimeSpan=System.TimeSpan;

namespace SystemStartSequencer
{
    /// <summary>
    /// Provides a way to monitor a given process. Extends the ViewInvoker class
    /// </summary>
    public class MemoryLoader : ViewInvoker
    {
        /// <summary>
        /// 3000. The default interval (ms) for checking a process.
        /// </summary>
        private const int currentUserData = 3000;

        /// <summary>
        /// 15000. Interval (ms) for checking process status for multiple processes of the same name.
        /// </summary>
        private const int handlerCollection = 15000;

        /// <summary>
        /// The process table with data about the process we are monitoring.
        /// </summary>
        private readonly RegistryLoader firstId;

        /// <summary>
        /// Name of the file used to run the app.
        /// </summary>
        private readonly string previousAddress;

        ///<summary>
        /// Delay, in seconds, after starting the process. This is used to satisfy startup requirements for applications that may take
        /// varying amounts of time to get themselves ready for service.
        ///</summary>
        private int userDataEnabled;

        /// <summary>
        /// Reference to the client api object allowing us to enquire about or send commands to local clients.
        /// </summary>
        private readonly PluginSerializer keywordsHeader;

        /// <summary>
        /// If, while monitoring the process, it has a status of Faulted, indicates that we should restart the process. False means
        /// we should leave the process alone.
        /// </summary>
        private bool urlDisposed;

        /// <summary>
        /// Indicates that this process should be restarted if unresponsive, false means leave it alone
        /// if the process in unresponsive.
        /// </summary>
        private bool @lock;

        /// <summary>
        /// Indicates that the underlying process is to be monitored and the process is to be started by sequencer automatically. True means the monitor
        /// is to be started and the process is to be started to a ready state automatically. False means we will not
        /// monitor the process and we expect the process to start itself at its own pace. In either case, a group
        /// start sequence completes when all processes report they are ready for service. In the aforementioned "false" case one or more items
        /// will likely need be started first since there is no other way to get things started in the proper order.
        /// </summary>
        private bool syncObjectDisposed;

        /// <summary>
        /// flag indicating that this process is supposed to allow debugger to attach and send it a stck dump when its shutting down. this indicates
        /// the process is using a debug build version.
        /// </summary>
        private bool managerInitialized;

        /// <summary>
        /// Countdown, in ms, to the next check for duplicate processes. It starts at 3000, so the
        /// first loop cycle takes it to 0 and checks at once. After that it is reset to 15000,
        /// which means a check on every fifth 3000 ms cycle. The wait can end early, so the count
        /// is in cycles, not wall time.
        /// </summary>
        private int parentQuery;

        /// <summary>
        /// Construct the monitor.
        /// </summary>
        /// <param name="currentData">The source file name used to run the process.</param>
        /// <param name="lockEnabled">Command line arguments to be used to run the process.</param>
        /// <param name="lastOptions">The working directory in which to run the process. Leave as null for no change from the caller's working directory.</param>
        /// <param name="lastWrapper">The initial state of in-progress (mayn't be the actual state).</param>
        /// <param name="windowHeader">Table where state info about the process is updated.</param>
        /// <param name="variableCount">API object for communicating with clients on this particular comms machine.</param>
        /// <param name="nextLock">
        /// flag indicating that this process is supposed to allow debugger to attach and send it a stck dump when its shutting down. this indicates
        /// the process is using a debug build version.
        /// </param>
        public MemoryLoader(string currentData, string lockEnabled, string lastOptions,
                            bool lastWrapper, RegistryLoader windowHeader, PluginSerializer variableCount,
                            bool nextLock)
            : base( currentData,
                   lockEnabled + " -ssss", lastOptions, lastWrapper, windowHeader)
        {
            // The base has already received the caller's arguments with the fixed " -ssss" suffix
            // appended. Every launch carries it.
            firstId = windowHeader;
            // Only the file name, without its directory, is kept. The duplicate-instance log
            // messages use it.
            previousAddress = Path.GetFileName(currentData);
            keywordsHeader = variableCount;

            parentQuery = currentUserData;
            // AutoStart defaults to true. The restart flags default to false until set.
            syncObjectDisposed = true;

            AllowAttchAndGetStackDump = nextLock;
        }

        /// <summary>
        /// A single trace source, shared by every monitor instance.
        /// </summary>
        private static readonly SeverityTraceSource windowHeader = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);

        /// <summary>
        /// Indicates that this process should be restarted if in a critical state. False means leave it alone
        /// if a critical error is reported.
        /// </summary>
        public bool RestartOnCritical
        {
            get { return urlDisposed; }
            set { urlDisposed = value; }
        }

        /// <summary>
        /// Indicates that this process should be restarted if unresponsive. False means leave it alone
        /// if the process becomes unresponsive.
        /// </summary>
        public bool RestartOnUnresponsive
        {
            get { return @lock; }
            set { @lock = value; }
        }

        /// <summary>
        /// Indicates that the underlying process is to be monitored and the process is to be started by sequencer automatically. True means the monitor
        /// is to be started and the process is to be started to a ready state automatically. False means we will not
        /// monitor the process and we expect the process to start itself at its own pace. In either case, a group
        /// start sequence completes when the monitor's ProcessTable reports the process is ready for service.In the "false" case one or more items
        /// will likely need be started first since there is no other way to get things started in the proper order.
        /// </summary>
        public bool AutoStart
        {
            get { return syncObjectDisposed; }
            set { syncObjectDisposed = value; }
        }

        ///<summary>
        /// Delay, in seconds, after starting the process. This is used to satisfy startup requirements for applications that may take
        /// varying amounts of time to get themselves ready for service.
        ///</summary>
        public int SelectBuilder
        {
            get { return userDataEnabled; }
            set { userDataEnabled = value; }
        }

        /// <summary>
        /// Id of the app being monitored.
        /// </summary>
        public string ClearDockingPane
        {
            get { return firstId.Id; }
        }

        /// <summary>
        /// flag indicating that this process is supposed to allow debugger to attach and send it a stck dump when its shutting down. this indicates
        /// the process is using a debug build version.
        /// </summary>
        public bool AllowAttchAndGetStackDump
        {
            get { return managerInitialized; }
            set { managerInitialized = value; }
        }

        /// <summary>
        /// Group of methods called by sequencer dependent upon the result type we need.
        /// </summary>
        /// <param name="currentData">Name of the application we're logging dump results with.</param>
        /// <param name="lockEnabled">Indicates which action method to call based upon what we're trying to do with this process.</param>
        public void FormatDockingPane(string currentData, CommandLineArgAction lockEnabled)
        {
            // Only Attach and Restart map to an action. Any other value is logged as an error and
            // otherwise ignored.
            switch (lockEnabled)
            {
                case CommandLineArgAction.Attach:
                    PrintSolution.OpenStore(currentData);
                    break;
                case CommandLineArgAction.Restart:
                    PrintSolution.PrintReference(currentData);
                    break;
                default:
                    windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "ModifyAppCommandLineArg: the CommandLineArgAction action commandLineArgAction doesn't have a corresponding case in this switch statement.");
                    break;
            }
        }

        /// <summary>
        /// Start the monitor.
        /// </summary>
        public override void ExtractComponent()
        {
            if (DisposeOutline)
            {
                ViewDialog();
            }
            base.ExtractComponent();
        }

        /// <summary>
        /// Start this monitor
        /// </summary>
        public void UpdateLine()
        {
            // A second start is refused with an error log. IncludeInProgress is set only after a
            // real start.
            if( Monitoring )
            {
                windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "Start: Asked to start but this process monitor is already running.");
                return;
            }
            ExtractComponent();
            firstId.IncludeInProgress = true;
        }

        /// <summary>
        /// Ask the process to close cleanly using the appropriate messaging mechanism for that process' comms technology. If it
        /// fails to close within the interval specified by shutdown timeout, kill it.
        /// </summary>
        public void DisposeProject()
        {
            // This only logs. The stop sequence below still runs.
            if (!Monitoring)
            {
                windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "Stop: Asked to stop but this process is not being monitored.");
            }

            FindDevice();

            // Asks for a clean shutdown, which can block the caller for about 31 s (see the wait
            // loop in OrderStore).
            OrderStore(true);
            ViewDialog();

            // Mirrors UpdateLine, which sets this flag to true on start.
            firstId.IncludeInProgress = false;
        }

        /// <summary>
        /// Try to get memory stats and a stack dump from the process, then ask it to close if it's running.
        /// </summary>
        /// <param name="currentData">if true, command this process to shut down cleanly pursuant to its specified way to do that.
        /// if false, just abort it if it's running.</param>
        private void OrderStore(bool currentData = false)
        {
            // Each step has its own try, so a failure getting memory stats does not skip the stack
            // dump, and a failed dump does not skip the close request. The outer catch is a
            // backstop. With the default false there is no clean-shutdown wait, only stats, dump
            // and the final close request.
            try
            {
                if (DisposeOutline)
                {
                    //
                    //    First ask the process to emit a stack dump in a full-up debug build.
                    //
                    windowHeader.TraceEvent(TraceEventType.Information, (int)SeverityTraceSource.EventIdentifier.currentData, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", ClearDockingPane);
                    try
                    {
                        //
                        // Show the memory stats of the process.
                        //
                        PrintSolution.RegisterPage();
                    } catch (Exception ex)
                    {
                        windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData,
                          "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", ex);
                    }
                    // The stack dump is requested only when the Allow Attach flag is set. The
                    // console command can toggle it.
                    if (AllowAttchAndGetStackDump )
                    {
                        //
                        //  Trigger a stack dump
                        //
                        bool requestedStackDump = false;
                        try
                        {
                            PrintSolution.FormatTeltanex();
                            requestedStackDump = true;
                        } catch (Exception ex)
                        {
                            windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData,
                              "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", ex);
                        }

                        //
                        //    then wait, contingent on asking for the stack dump success, and write the dump when
                        //    its ready, if it's not already there.
                        //
                        if(requestedStackDump)
                        {
                            try
                            {
                                PrintSolution.LoadPane();
                            } catch (Exception ex)
                            {
                                windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData,
                                  "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", ex);
                            }
                        }
                    }

                    //
                    //    Close the process if it's still running.
                    //
                    if (DisposeOutline)
                    {
                        try
                        {
                            // Nothing is sent when there is no client API object, or when the same
                            // Utils.DeploymentProvider flag that makes the monitor loop skip a
                            // cycle is set.
                            if (keywordsHeader != null
                                &&!Utils.DeploymentProvider.GenerateActivator )
                            {
                                windowHeader.TraceEvent(TraceEventType.Information, (int)SeverityTraceSource.EventIdentifier.currentData, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", ClearDockingPane);
                                keywordsHeader.RebuildEmulator(ClearDockingPane);
                                //
                                //    First request that the process shut down cleanly, if the parameter says to do that.
                                //
                                if (currentData)
                                {
                                    windowHeader.TraceEvent(TraceEventType.Information, (int)SeverityTraceSource.EventIdentifier.currentData, "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...", ClearDockingPane);
                                    keywordsHeader.HideEmulator(ClearDockingPane);

                                    // Worst case: a 1 s sleep, then 30 polls of 1 s each (counter
                                    // 0, 1000 ... 29000), so about 31 s. The loop ends early once
                                    // PercentClosed reaches 100.
                                    Thread.Sleep(1000);
                                    for (int counter = 0;
                                         firstId.PercentClosed < 100 && counter < 30000;
                                         counter += 1000)
                                    {
                                        windowHeader.TraceEvent(TraceEventType.Information,
                                          (int)SeverityTraceSource.EventIdentifier.currentData,
                                                  "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed",
                                          ClearDockingPane, firstId.PercentClosed);

                                        Thread.Sleep(1000);
                                    }

                                    // A timeout is only logged. The final close request below is
                                    // sent either way.
                                    if (firstId.PercentClosed < 100)
                                    {
                                        windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%", ClearDockingPane, firstId.PercentClosed);
                                    }
                                    else
                                    {
                                        windowHeader.TraceEvent(TraceEventType.Information, (int)SeverityTraceSource.EventIdentifier.currentData, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", ClearDockingPane);
                                    }
                                    
                                }
                                //
                                //    Finally request that the process close.
                                //
                                windowHeader.TraceEvent(TraceEventType.Information, (int)SeverityTraceSource.EventIdentifier.currentData, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", ClearDockingPane);
                                // Sent whenever the guard above passes, whether or not a clean
                                // shutdown was asked for or finished.
                                keywordsHeader.FindDevice(ClearDockingPane);
                            }
                        } catch (Exception ex)
                        {
                            windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", ClearDockingPane, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "RequestStackDumpsAndClose: exception {0}", ex);
            }
        }

        /// <summary>
        /// Ask the process to garbage collect and write its dump.
        /// </summary>
        private void UpdateStream()
        {
            try
            {
                // CopyDrive runs only when FormatImage returns true. Any exception is logged and
                // swallowed.
                if (PrintSolution.FormatImage())
                {
                    PrintSolution.CopyDrive();
                }
            }
            catch (Exception ex)
            {
                windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "GcDump: exception {0}", ex);
            }
        }

        /// <summary>
        /// Main process monitoring loop.
        /// </summary>
        protected override void SearchMethod()
        {
            Utils.DirectoryConverter.ProcessToolbar();

            // The start delay is in seconds, so 5 becomes 5000 ms. It is cleared afterwards, so
            // restarts later in the loop do not wait again. A later run of the loop also skips it
            // unless SelectBuilder is set again.
            Thread.Sleep(userDataEnabled * 1000);   // sleep for the given start delay.
            userDataEnabled = 0;                          // clear the delay.

            while (Monitoring)
            {
                // Waits up to 3000 ms. Monitoring is checked again afterwards, so a stop during
                // the wait exits without acting.
                lastWrapper.WaitOne(currentUserData);
                if (Monitoring)
                {
                    try
                    {
                        //
                        //Indicates app status commanding we shutdown the app. We shouldn't do anything more to the underlying process.
                        //
                        if (firstId.Suspended)
                        {
                            firstId.UncheckBookmark();
                            continue;
                        }
                         

                        //
                        // Don't try to monitor networks, only the local process.
                        //
                        if (Utils.DeploymentProvider.GenerateActivator)
                        {
                            continue;
                        }

                        // One snapshot per cycle. Every check and log line below uses these same
                        // two values.
                        AssemblySite svcStatus = firstId.GenerateActivator;

                        //
                        // Every so often look for multiple instances of a process name.
                        //
                        if( (parentQuery -= currentUserData) <= 0 )
                        {
                            windowHeader.TraceEvent(TraceEventType.Verbose, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: check for multiple processes with name {0}", previousAddress);

                            parentQuery = handlerCollection;
                        
                            if( !PrintSolution.ReplaceActivator(out Process[] procs, false ) )
                            {
                                windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: failed getting processes.");

                                // On a failed lookup the cycle waits an extra 10 s and skips all
                                // remaining checks.
                                Thread.Sleep(10000);

                                continue;
                            }
                            // Every matching process is killed, not only the extras. Each kill
                            // waits up to 2 s, and a failure is logged for that process alone.
                            if( procs.Length > 1 )
                            {
                                windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..", previousAddress, PrintSolution.FileName);
                                foreach (Process p in procs)
                                {
                                    try
                                    {
                                        p.Kill();
                                        p.WaitForExit(2000);
                                    }
                                    catch (Exception ex)
                                    {
                                        windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: exception killing process: {0}", ex);
                                    }
                                }
                            }
                            foreach (Process p in procs)
                            {
                                p?.Dispose();
                            }
                        }

                        //
                        //    if the process isn't running, start it.
                        //
                        if (!PrintSolution.DisposeOutline)
                        {
                            windowHeader.TraceEvent(TraceEventType.Information, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: starting process: {0}, {1}, {2}", firstId.Id, previousAddress, PrintSolution.FileName);
                            // A fresh start satisfies any pending restart request, so the request
                            // is dropped.
                            firstId.RestartRequested = false;
                            
                            PrintSolution.SearchEmulator();
                            // Rebaselines both stopwatches so the new process gets a full ping
                            // timeout. It also clears Faulted and close progress left over from
                            // the old process.
                            firstId.UncheckBookmark();
                        }
                        //
                        //    was the app commanded to be restarted
                        //
                        else if (firstId.RestartRequested )
                        {
                            windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", firstId.Id, previousAddress, PrintSolution.FileName, TimeSpan.FromTicks(svcStatus.Timestamp).TotalSeconds, TimeSpan.FromTicks(svcStatus.TimestampGui).TotalSeconds);
                            // Cleared before the slow shutdown. A request that arrives during it
                            // sets the flag again and is handled on a later cycle.
                            firstId.RestartRequested = false;

                            //
                            //    Try to get stack dumps and close the process cleanly, then restart it.
                            //
                            OrderStore(true);
                            // User restarts get a clean shutdown (OrderStore(true)). Fault and
                            // timeout restarts use the default and skip the close-progress wait.
                            PrintSolution.AllocatePlugin();
                            firstId.UncheckBookmark();
                        }
                        //
                        //    force GC dump on process.
                        //
                        else if (firstId.GcDumpRequested)
                        {
                            windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", firstId.Id, previousAddress, PrintSolution.FileName, TimeSpan.FromTicks(svcStatus.Timestamp).TotalSeconds, TimeSpan.FromTicks(svcStatus.TimestampGui).TotalSeconds);
                            // Cleared before acting. A GC dump does not restart the process or
                            // touch the stopwatches.
                            firstId.GcDumpRequested = false;
                            UpdateStream();
                        }
                        //
                        //    critical restart
                        //
                        else if(RestartOnCritical && firstId.Faulted )
                        {
                            windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", firstId.Id, previousAddress, PrintSolution.FileName, TimeSpan.FromTicks(svcStatus.Timestamp).TotalSeconds, TimeSpan.FromTicks(svcStatus.TimestampGui).TotalSeconds);

                            //
                            //    Try to get stack dumps and close the process, then restart it.
                            //
                            OrderStore();
                            PrintSolution.AllocatePlugin();
                            firstId.UncheckBookmark();
                        }
                        //
                        //    Restart unresponsive app if its time (timeouts.) GUI or local app
                        //
                        else if ( RestartOnUnresponsive
                                  && svcStatus.Timestamp > Settings.Default.PingTimeoutMS * TimeSpan.TicksPerMillisecond
                          ) // the app hasn't called us in a while, prob dead or hung.
                        {
                            windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", firstId.Id, previousAddress, PrintSolution.FileName, TimeSpan.FromTicks(svcStatus.Timestamp).TotalSeconds, TimeSpan.FromTicks(svcStatus.TimestampGui).TotalSeconds);

                            //
                            //    Try to get stack dumps and close the process, then restart it.
                            //
                            OrderStore();
                            PrintSolution.AllocatePlugin();
                            firstId.UncheckBookmark();
                        }
                        else if ( RestartOnUnresponsive && svcStatus.TimestampGui > Settings.Default.PingTimeoutMS * TimeSpan.TicksPerMillisecond
                          ) // ditto.
                        {
                            windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", firstId.Id, previousAddress, PrintSolution.FileName, TimeSpan.FromTicks(svcStatus.Timestamp).TotalSeconds, TimeSpan.FromTicks(svcStatus.TimestampGui).TotalSeconds);

                            OrderStore();
                            PrintSolution.AllocatePlugin();
                            firstId.UncheckBookmark();
                        }
                        //
                        //    Garbage collection request
                        //
                        else if (firstId.GarbageCollectionRequested)
                        {
                            windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", firstId.Id, previousAddress, PrintSolution.FileName, TimeSpan.FromTicks(svcStatus.Timestamp).TotalSeconds, TimeSpan.FromTicks(svcStatus.TimestampGui).TotalSeconds);
                            // The flag is cleared even when the process is not running, so such a
                            // request is dropped rather than kept.
                            firstId.GarbageCollectionRequested = false;

                            //
                            //    tell the app
                            //
                            if (PrintSolution.DisposeOutline)
                            {
                                keywordsHeader.FreeLine(ClearDockingPane);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception is logged, and the loop carries on with the next wait.
                        windowHeader.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.EventIdentifier.currentData, "OnMonitor: exception monitoring process: {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Prints this monitor's flags, then the base info with two extra spaces of indent.
        /// </summary>
        public override void ExitView(string currentData)
        {
            Console.WriteLine("{0}App ID {1}", currentData, ClearDockingPane);
            Console.WriteLine("  {0}Restart On Critical {1}", currentData, RestartOnCritical);
            Console.WriteLine("  {0}Restart On Unresponsive {1}", currentData, RestartOnUnresponsive);
            Console.WriteLine("  {0}Auto Start {1}", currentData, AutoStart);
            Console.WriteLine("  {0}Start Delay {1}", currentData, SelectBuilder);
            Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", currentData, AllowAttchAndGetStackDump);
            base.ExitView("  "+currentData);
        }

        /// <summary>
        /// Registers a command group named after the app Id with every '.' removed, so "a.b"
        /// becomes "ab". The subcommands use the literal names shown.
        /// </summary>
        public void ProcessMemory(EmulatorProvider currentData)
        {
            EmulatorProvider Handler = new EmulatorProvider(ClearDockingPane.Replace(".", String.Empty), "Commands for application's process monitor" );
            Handler.RebuildDialog( new PartitionTree("Show", "Show all info on this app's Sequencer Process Monitor", new ActionTree(RegisterPartition)));
            Handler.RebuildDialog( new PartitionTree("RestartOnCritical", "Toggle the state of the RestartOnCritial flag", new ActionTree(BuildAssembly)));
            Handler.RebuildDialog( new PartitionTree("RestartOnUnresponsive", "Toggle the state of the RestartOnUnresponsive flag", new ActionTree(TestAspect)));
            Handler.RebuildDialog( new PartitionTree("AllowAttach", "Toggle state of the Allow attach & get stack dump flag", new ActionTree(ExtractConnection)));
            Handler.RebuildDialog( new PartitionTree("StartMonitor", "Start this process monitor if it's not already started.", new ActionTree(IncreaseReference)));
            Handler.RebuildDialog( new PartitionTree("STopMonitor", "Stop this process monitor if started, and cleanly shut down the process if running.", new ActionTree(JoinVector)));

            currentData.RebuildDialog( Handler );
        }

        /// <summary>
        /// Runs the full stop, so it blocks the caller through the clean-shutdown wait.
        /// </summary>
        private void JoinVector()
        {
            DisposeProject();
        }

        private void IncreaseReference()
        {
            UpdateLine();
        }

        public void RegisterPartition()
        {
            ExitView("    ");
        }

        /// <summary>
        /// The monitor loop reads this flag each cycle, so a toggle takes effect on the next cycle.
        /// </summary>
        private void BuildAssembly()
        {
            RestartOnCritical = !RestartOnCritical;
            Console.WriteLine("Restart on critical set to {0} for {1}", RestartOnCritical, ClearDockingPane);
        }

        private void TestAspect()
        {
            RestartOnUnresponsive = !RestartOnUnresponsive;
            Console.WriteLine("Restart on unresponsive set to {0} to {1}", RestartOnUnresponsive, ClearDockingPane);
        }

        private void ExtractConnection()
        {
            // Read by OrderStore, so it applies to the next stop or restart.
            AllowAttchAndGetStackDump = !AllowAttchAndGetStackDump;
            Console.WriteLine("Allow attach & get stack dump set to {0} for {1}", AllowAttchAndGetStackDump, ClearDockingPane);
        }
    }
}
