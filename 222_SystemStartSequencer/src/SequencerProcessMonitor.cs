using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using SystemStartSequencerService;
using PRIRORA.UtilsLib;
using SystemStartSequencerPelberia;

namespace SystemStartSequencer
{
    /// <summary>
    /// Represents a process and it's propperties to be monitored
    /// </summary>
    public class FileInfo : LineStack
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        public FileInfo(string id)
        {
            // Both stopwatches are already running from their field initializers, so elapsed time
            // counts from construction even before the process starts.
            Id = id;
            Suspended = false;
            Faulted = false;
            PercentStarted = 0;
            ProcessBitness = ConnectionScope.UNKNOWN;
        }

        /// <summary>
        /// Id of the system start sequencer app that owns this file to be monitored
        /// </summary>
        public string Id { get; private set; }
        /// <summary>
        /// If true, suspend monitoring of this process
        /// </summary>
        public bool Suspended { get; set; }
        /// <summary>
        /// If true, the process monitor detects a critical failure in the process
        /// </summary>
        public bool Faulted { get; set; }
        /// <summary>
        /// Percent started
        /// </summary>
        public int PercentStarted { get; set; }
        /// <summary>
        /// Include in progress
        /// </summary>
        public bool IncludeInProgress { get; set; }
        /// <summary>
        /// Process bitness
        /// </summary>
        public ConnectionScope ProcessBitness { get; set; }
        /// <summary>
        /// Restarted
        /// </summary>
        public bool Restarted { get; set; }
        /// <summary>
        /// Restart requested
        /// </summary>
        public bool RestartRequested { get; set; }
        /// <summary>
        /// Garbage collection requested
        /// </summary>
        public bool GarbageCollectionRequested { get; set; }
        /// <summary>
        /// GC dump requested
        /// </summary>
        public bool GcDumpRequested { get; set; }
        /// <summary>
        /// Percent closed 
        /// </summary>
        public int PercentClosed { get; set; }
        /// <summary>
        /// Local information endpoint
        /// </summary>
        public string LocalInformationEndpoint { get; set; }
        /// <summary>
        /// Stop watch to measure time since the process was started
        /// </summary>
        private readonly Stopwatch sessionPosition = Stopwatch.StartNew();
        /// <summary>
        /// Stop watch to measure time since the GUI on the process was last responsive.
        /// </summary>
        private readonly Stopwatch rootUri = Stopwatch.StartNew();

        /// <summary>
        /// Shows the current state of this data class to the console.  
        /// </summary>
        /// <param name="indent"></param>
        public void ShowIcon(string indent)
        {
            Console.WriteLine("{0}Id {1}", indent, Id);
            Console.WriteLine("  {0}Suspended {1}", indent, Suspended);
            Console.WriteLine("  {0}Faulted {1}", indent, Faulted);
            // Elapsed times are shown in milliseconds, while LoadClient reports them in ticks.
            Console.WriteLine("  {0}Stopwatch {1}ms", indent, sessionPosition.ElapsedMilliseconds);
            Console.WriteLine("  {0}Stopwatch GUI {1}ms", indent, rootUri.ElapsedMilliseconds);
            Console.WriteLine("  {0}Percent Started {1}", indent, PercentStarted);
            Console.WriteLine("  {0}Include In Progress {1}", indent, IncludeInProgress);
            Console.WriteLine("  {0}Process Bitness {1}", indent, ProcessBitness);
            Console.WriteLine("  {0}Restarted {1}", indent, Restarted);
            Console.WriteLine("  {0}Restart Requested {1}", indent, RestartRequested);
            Console.WriteLine("  {0}Garbage Collection Requested {1}", indent, GarbageCollectionRequested);
            Console.WriteLine("  {0}GC Dump Requested {1}", indent, GcDumpRequested);
            Console.WriteLine("  {0}Percent Closed {1}", indent, PercentClosed);
            Console.WriteLine("  {0}Local Information Endpoint {1}", indent, LocalInformationEndpoint);
        }

        /// <summary>
        /// Thread safe retrieval of loader info
        /// </summary>
        public PageLoader LoadClient
        {
            get
            {
                PageLoader state = new PageLoader();
                // Both values are read under the same lock that ChangeAssembly, CheckWindow and
                // DeployBuilder take, so the pair reflects one consistent moment.
                lock (this)
                {
                    state.Timestamp = sessionPosition.Elapsed.Ticks;
                    state.TimestampGui = rootUri.Elapsed.Ticks;
                }
                return state;
            }
        }

        /// <summary>
        /// Thread safe call to notify this class that the process has started and that timers should be reset.
        /// </summary>
        public void ChangeAssembly()
        {
            lock (this)
            {
                sessionPosition.Restart();
            }
        }

        /// <summary>
        /// Thread safe call to notify this class that a ping has completed and that timers should be reset.
        /// </summary>
        public void CheckWindow()
        {
            lock (this)
            {
                rootUri.Restart();
            }
        }

        /// <summary>
        /// Thread safe call to notify this class that the process and the GUI are running and responcive so timers are reset.  The Faulted flag is also cleared.
        /// </summary>
        public void BuildServer()
        {
            // Each timer restart takes the lock on its own, and Faulted is set outside the lock.
            ChangeAssembly();
            CheckWindow();
            Faulted = false;
        }

        /// <summary>
        /// Thread safe call to notify this class that the process should be suspended.  This should be called if the process is being killed or if there was a start error.
        /// </summary>
        public void DeployBuilder()
        {
            lock (this)
            {
                Suspended = true;
                // Reset stops both stopwatches at zero. They stay at zero until ChangeAssembly or
                // CheckWindow restarts them, so no timeout can build up while they are stopped.
                sessionPosition.Reset();
                rootUri.Reset();
            }
        }

        /// <summary>
        /// Begins process monitoring
        /// </summary>
        public void BuildCondition()
        {
            // This does not restart the timers. If they were reset by DeployBuilder, they stay
            // stopped until ChangeAssembly or CheckWindow runs.
            Suspended = false;
        }
    }

    /// <summary>
    /// Class that monitors a system start sequencer controlled process.
    /// </summary>
    public class EditorSite : ControlAttribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="commandLine"></param>
        /// <param name="workingDirectory"></param>
        /// <param name="runOnStart"></param>
        /// <param name="sessionCount"></param>
        /// <param name="filterCache"></param>
        /// <param name="childFilter"></param>
        public EditorSite(string filePath, string commandLine, string workingDirectory, bool runOnStart, LineStack sessionCount, XmlFileAttribute filterCache, bool childFilter) : base(filePath, commandLine + " -ssss", workingDirectory, runOnStart, sessionCount)
        {
            keywordsInstance = sessionCount;
            // Only the file name is kept. It is used in log messages to identify this
            // application's processes.
            handlerEnabled = Path.GetFileName(filePath);
            currentName = filterCache;
            AllowAttchAndGetStackDump = childFilter;
        }
        /// <summary>
        /// Gets or sets the restart on critical flag
        /// </summary>
        public bool RestartOnCritical { get { return managerAvailable; } set { managerAvailable = value; } }
        /// <summary>
        /// gets or sets the restart on unresponsive flag
        /// </summary>
        public bool RestartOnUnresponsive { get { return syncObjectPosition; } set { syncObjectPosition = value; } }
        /// <summary>
        /// Gets or sets the amount of time that the monitor will wait after starting the process
        /// </summary>
        public int EnableMenuItem { get { return sessionList; } set { sessionList = value; } }
        /// <summary>
        /// gets the id of the monitored process
        /// </summary>
        public string FreeTemplate { get { return keywordsInstance.Id; } }
        /// <summary>
        /// gets or sets the flag indicating if a stack dump should be taken before the process is closed
        /// </summary>
        public bool AllowAttchAndGetStackDump { get { return wrapperList; } set { wrapperList = value; } }

        /// <summary>
        /// Starts the process monitor
        /// </summary>
        public override void EditFile()
        {
            if (GenerateDockingPane)
            {
                JoinBookmark();
            }
            BuildEmulator();
        }

        /// <summary>
        /// This trace source is static and shared by every monitor instance.
        /// </summary>
        private static readonly SeverityTraceSource lockInstance = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information, true, false);

        /// <summary>
        /// If the associated process is running, requests stack dumps and asks it to close.
        /// </summary>
        /// <param name="shutdown"></param>
        private void ToggleConfig(bool shutdown = false)
        {
            try
            {
                bool isRunning = false;
                try
                {
                    // If this check throws, the process is treated as not running, and no dumps or
                    // close requests are sent.
                    isRunning = SplitActivator.GenerateDockingPane;
                }
                catch (Exception ex)
                {
                    lockInstance.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: exception checking if process was running: {0}", ex);
                }
                if (isRunning)
                {
                    lockInstance.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", FreeTemplate);
                    try
                    {
                        SplitActivator.Reduce();
                    }
                    catch (Exception ex)
                    {
                        lockInstance.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", ex);
                    }
                    if (AllowAttchAndGetStackDump)
                    {
                        bool success = false;
                        try
                        {
                            SplitActivator.BuildImage();
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            lockInstance.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", ex);
                        }
                        // The dump is only awaited if starting it did not throw.
                        if (success)
                        {
                            try
                            {
                                SplitActivator.TestFile();//could take some time - there is no timeout
                            }
                            catch (Exception ex)
                            {
                                lockInstance.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", ex);
                            }
                        }
                    }
                    // now try to shutdown the process.
                    if (SplitActivator.GenerateDockingPane)
                    {
                        try
                        {
                            if (currentName != null && !ServerList.ShowIcon)
                            {
                                lockInstance.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", FreeTemplate);
                                // The dump request must come before the close request, because
                                // asking the process to close may end it before it writes the
                                // dump.
                                currentName.BuildCondition(FreeTemplate);// because the act of asking the process to shut down may kill it, we want to ask it for a stack dump first.
                                if (shutdown)
                                {
                                    lockInstance.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...", FreeTemplate);
                                    currentName.SplitActivator(FreeTemplate);//process should start taking down its GUI
                                    //don't wait too long, we don't want ssqs to end up frozen
                                    Thread.Sleep(1000);
                                    // After the first 1 s sleep, this loop runs at most 20 times
                                    // at 1 s each, so the graceful wait lasts at most about 21 s.
                                    // It ends early once PercentClosed reaches 100.
                                    for (int i = 0; keywordsInstance.PercentClosed < 100 && i < 20000; i += 1000)
                                    {
                                        lockInstance.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed", FreeTemplate, keywordsInstance.PercentClosed);
                                        Thread.Sleep(1000);
                                    }
                                    if (keywordsInstance.PercentClosed < 100)
                                    {
                                        lockInstance.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%", FreeTemplate, keywordsInstance.PercentClosed);
                                    }
                                    else
                                    {
                                        lockInstance.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", FreeTemplate);
                                    }
                                }
                                // continue shutdown even if we never got confirmation that the process is shutting down.
                                lockInstance.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", FreeTemplate); // if the process has higher priority and hangs this ssqs process will probably not progress beyond here
                                // The close request is sent whether or not close progress reached
                                // 100, so a timeout still leads on to closing.
                                currentName.SelectFile(FreeTemplate);//process should close itself
                            }
                        }
                        catch (Exception ex)
                        {
                            lockInstance.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", FreeTemplate, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // just swallow any exceptions
                lockInstance.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", ex);
            }
        }

        private void CheckPane()
        {
            try
            {
                // The GC dump is only requested when ConnectAddin returns true. Otherwise this
                // call does nothing.
                if (SplitActivator.ConnectAddin())
                {
                    SplitActivator.UncheckCondition();
                }
            }
            catch (Exception ex)
            {
                lockInstance.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", ex);
            }
        }

        /// <summary>
        /// Function that executes in the monitor thread.
        /// </summary>
        protected override void SelectFile()
        {
            DatabaseFactory.DetachPane();
            // delay
            Thread.Sleep(sessionList * 1000);
            // It is zeroed so that a later run of this method starts without the delay. After
            // this, EnableMenuItem reads 0.
            sessionList = 0;

            while (Monitoring)
            {
                // The wait returns after 3 s or when signalled. Monitoring is checked again
                // afterwards, so stopping does not run one more pass.
                optionsInitialized.WaitOne(3000);
                if(Monitoring)
                {
                    try
                    {
                        if (keywordsInstance.Suspended)
                        {
                            // Don't monitor this process if it's suspended
                            keywordsInstance.BuildServer();
                            continue;
                        }
                        // While ServerList.ShowIcon is set, nothing is checked, started or
                        // restarted. ToggleConfig also skips its close requests under the same
                        // flag.
                        if (!ServerList.ShowIcon)
                        {
                            // Both timer values are read once per pass. Later waits in this pass,
                            // such as killing duplicates, are not reflected until the next pass.
                            PageLoader state = keywordsInstance.LoadClient;
                            // See if a process needs to be restarted.  There might be cases where multiple processes have been started for this application.
                            if ((rootGenerator -= 3000) <= 0)
                            {
                                lockInstance.TraceEvent(TraceEventType.Verbose, 0, "OnMonitor: check for multiple processes with name {0}", handlerEnabled);
                                rootGenerator = 15000;
                                Process[] workerList;
                                // If there is more than one process, terminate them all.  At the next iteration, a single process will be started.
                                bool result = SplitActivator.RebuildSolution(out workerList, false);
                                if (!result)
                                {
                                    lockInstance.TraceEvent(TraceEventType.Error, 0, "OnMonitor: failed getting processes.");
                                    // rootGenerator has already been reset, so after this 10 s
                                    // pause the process enumeration is only retried on the next
                                    // 15000 countdown.
                                    Thread.Sleep(10000);
                                    continue;
                                }
                                if (workerList.Count() > 1)
                                {
                                    lockInstance.TraceEvent(TraceEventType.Error, 0, "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..", handlerEnabled, SplitActivator.FileName);
                                    // Every instance is killed, including the one that may be
                                    // wanted. Each kill has its own try, so one failure does not
                                    // stop the others. Each kill waits up to 2 s for exit.
                                    foreach (Process workerProcess in workerList)
                                    {
                                        try
                                        {
                                            workerProcess.Kill();
                                            workerProcess.WaitForExit(2000);
                                        }
                                        catch (Exception ex)
                                        {
                                            lockInstance.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception killing process: {0}", ex);
                                        }
                                    }
                                } // if we have multiple processes

                                foreach (Process workerProcess in workerList)
                                {
                                    workerProcess.Dispose();
                                }
                            } // check for multiple processes

                            // Only one branch runs per pass, in this order: start, user restart,
                            // GC dump, critical fault, ping timeout, GUI timeout, garbage
                            // collection. A lower request waits until the higher conditions clear.
                            if (!SplitActivator.GenerateDockingPane)
                            {
                                // If the process isn't running, start it up
                                lockInstance.TraceEvent(TraceEventType.Information, 0, "OnMonitor: starting process: {0}, {1}, {2}", keywordsInstance.Id, handlerEnabled, SplitActivator.FileName);
                                // A restart request pending while the process was down is dropped,
                                // so the fresh start is not followed straight away by another
                                // restart.
                                keywordsInstance.RestartRequested = false;//no need to restart after restart
                                SplitActivator.AllocateNode();
                                keywordsInstance.BuildServer();
                            }
                            else if (keywordsInstance.RestartRequested)
                            {
                                // If we want to restart this process
                                lockInstance.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", keywordsInstance.Id, handlerEnabled, SplitActivator.FileName, TimeSpan.FromTicks(state.Timestamp).TotalSeconds, TimeSpan.FromTicks(state.TimestampGui).TotalSeconds);
                                keywordsInstance.RestartRequested = false;
                                // Only a user restart waits for a graceful close. Automatic
                                // restarts pass false and go straight to the close request.
                                ToggleConfig(true);
                                SplitActivator.DisposePath();
                                // Each restart or start ends with BuildServer. In FileInfo, this
                                // restarts both timers and clears Faulted, so the next pass
                                // measures timeouts from now instead of restarting again at once.
                                keywordsInstance.BuildServer();
                            }
                            else if (keywordsInstance.GcDumpRequested)
                            {
                                // If we want to GC the process
                                lockInstance.TraceEvent(TraceEventType.Error, 0, "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", keywordsInstance.Id, handlerEnabled, SplitActivator.FileName, TimeSpan.FromTicks(state.Timestamp).TotalSeconds, TimeSpan.FromTicks(state.TimestampGui).TotalSeconds);
                                keywordsInstance.GcDumpRequested = false;
                                CheckPane();
                            }
                            else if (RestartOnCritical && keywordsInstance.Faulted)
                            {
                                // If it's determined that there is a critical fault, restart the process
                                lockInstance.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", keywordsInstance.Id, handlerEnabled, SplitActivator.FileName, TimeSpan.FromTicks(state.Timestamp).TotalSeconds, TimeSpan.FromTicks(state.TimestampGui).TotalSeconds);
                                ToggleConfig(false);
                                SplitActivator.DisposePath();
                                keywordsInstance.BuildServer();
                            }
                            else if (RestartOnUnresponsive && state.Timestamp > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000)
                            {
                                // If the process has timed out without a ping, restart 
                                lockInstance.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", keywordsInstance.Id, handlerEnabled, SplitActivator.FileName, TimeSpan.FromTicks(state.Timestamp).TotalSeconds, TimeSpan.FromTicks(state.TimestampGui).TotalSeconds);
                                ToggleConfig(false);
                                SplitActivator.DisposePath();
                                keywordsInstance.BuildServer();
                            }
                            else if (RestartOnUnresponsive && state.TimestampGui > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000)
                            {
                                // If the process does not have it's GUI running.
                                lockInstance.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", keywordsInstance.Id, handlerEnabled, SplitActivator.FileName, TimeSpan.FromTicks(state.Timestamp).TotalSeconds, TimeSpan.FromTicks(state.TimestampGui).TotalSeconds);
                                ToggleConfig(false);
                                SplitActivator.DisposePath();
                                keywordsInstance.BuildServer();
                            }
                            else if (keywordsInstance.GarbageCollectionRequested)
                            {
                                lockInstance.TraceEvent(TraceEventType.Error, 0, "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", keywordsInstance.Id, handlerEnabled, SplitActivator.FileName, TimeSpan.FromTicks(state.Timestamp).TotalSeconds, TimeSpan.FromTicks(state.TimestampGui).TotalSeconds);
                                // The request flag is cleared before the running check, so a
                                // request made while the process is down is dropped and not kept
                                // for later.
                                keywordsInstance.GarbageCollectionRequested = false; // done with gc request
                                if (SplitActivator.GenerateDockingPane && currentName != null)
                                {
                                    currentName.DisposeMemory(FreeTemplate);
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Just swallow any exceptions
                        lockInstance.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Shows this wrapper instance
        /// </summary>
        /// <param name="indent"></param>
        public override void ExitDisk(string indent)
        {
            Console.WriteLine("{0}App ID {1}", indent, FreeTemplate);
            Console.WriteLine("  {0}Restart On Critical {1}", indent, RestartOnCritical);
            Console.WriteLine("  {0}Restart On Unresponsive {1}", indent, RestartOnUnresponsive);
            Console.WriteLine("  {0}Start Delay {1}", indent, EnableMenuItem);
            Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", indent, AllowAttchAndGetStackDump);
            base.ExitDisk("  " + indent);
        }

        /// <summary>
        /// Adds command interpretter commands.
        /// </summary>
        /// <param name="options"></param>
        public void AttachFunction(DatabaseProvider options)
        {
            // The commands are grouped under the app id, so each monitored application gets its
            // own command set.
            DatabaseProvider dp = new DatabaseProvider(FreeTemplate, "Commands for application's process monitor");

            dp.ChangeAssembly(new ProjectHelper("Show", "Show all info on this app's Sequencer Process Monitor", BatchBuildPartition));
            dp.ChangeAssembly(new ProjectHelper("RestartOnCritical", "Toggle the state of the RestartOnCritial flag", PublishVector));
            dp.ChangeAssembly(new ProjectHelper("RestartOnUnresponsive", "Toggle the state of the RestartOnUnresponsive flag", ExtractBookmark));
            dp.ChangeAssembly(new ProjectHelper("AllowAttach", "Toggle state of the Allow attach & get stack dump flag", SplitMethod));
            options.ChangeAssembly(dp);
        }

        /// <summary>
        /// Calls show function
        /// </summary>
        public void BatchBuildPartition()
        {
            ExitDisk("    ");
        }

        /// <summary>
        /// Toggles the state of the restart on critical flag
        /// </summary>
        private void PublishVector()
        {
            RestartOnCritical = !RestartOnCritical;
            Console.WriteLine("Restart on crital set to {0} for {1}", RestartOnCritical, FreeTemplate);
        }

        /// <summary>
        /// Toggles the state of the restart on unresponsive flag
        /// </summary>
        private void ExtractBookmark()
        {
            RestartOnUnresponsive = !RestartOnUnresponsive;
            Console.WriteLine("Restart on unresponsive set to {0} to {1}", RestartOnUnresponsive, FreeTemplate);
        }

        /// <summary>
        /// Toggles the state of the stack dump flag
        /// </summary>
        private void SplitMethod()
        {
            AllowAttchAndGetStackDump = !AllowAttchAndGetStackDump;
            Console.WriteLine("Allow attach & get stack dump set to {0} for {1}", AllowAttchAndGetStackDump, FreeTemplate);
        }

        /// <summary>
        /// Interval in ms between monitor iterations.
        /// </summary>
        const int lastOutput = 3000;
        /// <summary>
        /// Amount of time between checks for multiple processes
        /// </summary>
        const int parentTimer = 15000;
        /// <summary>
        /// The timer for the above
        /// </summary>
        private int rootGenerator = lastOutput;
        /// <summary>
        /// Backing variable for the FileInfo instance
        /// </summary>
        readonly private LineStack keywordsInstance;
        /// <summary>
        /// Backing variable for the process file name
        /// </summary>
        readonly private string handlerEnabled;
        /// <summary>
        /// Backing variable for the EnableMenuItem
        /// </summary>
        private int sessionList = 0;
        /// <summary>
        /// Backing variable for the Sequencer instance
        /// </summary>
        readonly XmlFileAttribute currentName;
        /// <summary>
        /// Backing variable for the RestartOnCritical attribute
        /// </summary>
        private bool managerAvailable = false;
        /// <summary>
        /// Backing variable for the RestartOnUnresponsive attribute
        /// </summary>
        private bool syncObjectPosition = false;
        /// <summary>
        /// Backing variable for the AllowAttchAndGetStackDump attribute
        /// </summary>
        private bool wrapperList = false;
    }
}
