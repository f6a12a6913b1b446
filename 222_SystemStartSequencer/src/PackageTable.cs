using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.SystemStartSequencerLib.Properties;
using System.Threading;
using System.IO;
using PRIRORA.CmdInterp;

namespace SystemStartSequencer
{
    /// <summary>
    /// A thread-based process monitor that can detect a crashed app or receive stack dump requests. 
    /// </summary>
    public class PackageTable : DeviceDesigner
    {
        /// <summary>
        /// Property startOnCritical.
        /// </summary>
        /// <value>true to start on critical.</value>
        /// <remarks>Enable this if you want the sequencer to restart your app when it reports a critical fault.</remarks>
        public bool RestartOnCritical { get { return propStoreSet; } set { propStoreSet = value; } }
        /// <summary>
        /// Property startOnUnresponsive.
        /// </summary>
        /// <value>true to start on an unresponsive app.</value>
        /// <remarks>Enable this to have the sequencer restart the app based on the absence of a proper ping response from the app. If it doesn't get
        /// a ping response within a timeout period, it will restart the app. This timeout is set by the sequencer's PingTimeoutMS user configuration setting.
        /// </remarks>
        public bool RestartOnUnresponsive { get { return windowInitialized; } set { windowInitialized = value; } }
        /// <summary>
        /// Property start Delay ms.
        /// </summary>
        /// <value>The delay before starting or restarting the run application.</value>
        /// <remarks>If there are multiple applications that need to start up, this parameter dictates the apps start order.</remarks>
        public int IncreaseImage { get { return previousId; } set { previousId = value; } }
        /// <summary>
        /// Gets the displayName of the application.
        /// </summary>
        /// <value>display name of the app.</value>
        /// <remarks>On the attach side, the DisplayName is used to identify your app.</remarks>
        public string ExtractServer => categoryDisposed.Id;
        /// <summary>
        /// Property allowAttachAndGetStackDump.
        /// </summary>
        /// <value>true to allow attach and get stack dump, false to not.</value>
        /// <remarks>You can enable and disable the sequencer's attach functionality between shutdowns and restarts. This is useful if you have other mechanisms to restart your
        /// applications and Attach would interfere in that process. </remarks>
        public bool AllowAttchAndGetStackDump { get { return queryEnabled; } set { queryEnabled = value; } }

        /// <summary>
        /// Poll period in ms for the monitor loop.
        /// </summary>
        private const int uriLength = 3000;

        /// <summary>
        /// Countdown in ms to the next duplicate-process check. Starting at uriLength makes the
        /// first check happen on the first pass.
        /// </summary>
        private int childPath = uriLength;

        /// <summary>
        /// Interval in ms between duplicate-process checks: five poll periods.
        /// </summary>
        private const int reasonSet = 3000 * 5;

        private readonly NodeLayout categoryDisposed;
        private readonly string queryCount;
        private static readonly SeverityTraceSource propStorePosition = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information);
        private int previousId;
        private readonly TextFileService uriHeader;
        private bool propStoreSet;
        private bool windowInitialized;
        private bool queryEnabled;

        public PackageTable(string workDir, string argument, string domainName, bool redirectStdOut, NodeLayout app, TextFileService usr,
            bool queriable)
            : base(workDir, argument + " -ssss", domainName, redirectStdOut, app)
        {
            categoryDisposed = app;
            // The last segment of workDir, used in log messages. A workDir ending in a separator
            // gives an empty string.
            queryCount = Path.GetFileName(workDir);
            uriHeader = usr;
            AllowAttchAndGetStackDump = queriable;
        }

        /// <summary>
        /// Perform black-box-based restart or shutdown (based on request or a failure criteria)
        /// </summary>
        public override void TestDomain()
        {
            if (ChangeTreeNode)
            {
                GenerateSymbol();
            }
            DetachToolbox();
        }

        private void BuildQueue(bool colorEnabled = false)
        {
            try
            {
                // Defaults to false, so if the running check throws, the process is treated as not
                // running and no dump or close is attempted.
                bool cameraAligned = false;
                try
                {
                    cameraAligned = NavigateDatabase.ChangeTreeNode;
                }
                catch (Exception ex)
                {
                    propStorePosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: exception checking if process was running: {0}", ex);
                }
                if (cameraAligned)
                {
                    propStorePosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", ExtractServer);

                    try
                    {
                        NavigateDatabase.IncreaseMenu();
                    }
                    catch (Exception ex)
                    {
                        propStorePosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", ex);
                    }

                    if (AllowAttchAndGetStackDump)
                    {
                        // Once stack dump starts, we start to see exceptions in both sequencer and the child app, likely due to missed pings. So we
                        // don't do stack dump here immediately but at the end after close or timeout
                        bool gcDumpStarted = false;
                        try
                        {
                            NavigateDatabase.ProcessAction();
                            gcDumpStarted = true;
                        }
                        catch (Exception ex)
                        {
                            propStorePosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", ex);
                        }

                        // Note, once an application begins a graceful shutdown while we are GC dumping, it still appears to run its
                        // managed code, causing new memory to be allocated, causing WaitForGcDumpFinished result in an exception. So we
                        // need to detect this and avoid WaitForGcDumpFinished.
                        if (gcDumpStarted)
                        {
                            try
                            {
                                NavigateDatabase.ViewControl();
                            }
                            catch (Exception ex)
                            {
                                propStorePosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", ex);
                            }
                        }
                    }

                    // Checked again because the dump steps above take time and may end with the
                    // process gone.
                    if (NavigateDatabase.ChangeTreeNode)
                    {
                        // The call above may have triggered a close
                        try
                        {
                            // Get the client to stack dump and close
                            if (uriHeader != null &&
                                !Utils.ServerDesigner.DisposeToolbar)
                            {
                                propStorePosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", ExtractServer);
                                uriHeader.ConnectSymbol(ExtractServer);
                                if (colorEnabled)
                                {
                                    propStorePosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} begins closing...", ExtractServer);
                                    uriHeader.RemoveAspect(ExtractServer);

                                    // Give it at least a second to respond
                                    Thread.Sleep(1000);

                                    // Wait for it to report 100% closed
                                    int time;
                                    // Polls once a second for up to 20 s, after the 1 s sleep
                                    // above, so the wait is at most about 21 s. The close request
                                    // below is sent whether or not the app reached 100%.
                                    for (time = 0; categoryDisposed.PercentClosed < 100 && time < 20000; time += 1000)
                                    {
                                        propStorePosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning app {0} is {1}% closed", ExtractServer, categoryDisposed.PercentClosed);
                                        Thread.Sleep(1000);
                                    }
                                    if (categoryDisposed.PercentClosed < 100)
                                    {
                                        propStorePosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: Timed out waiting for {0} to shut down. Close progress got to {1}%", ExtractServer, categoryDisposed.PercentClosed);
                                    }
                                    else
                                    {
                                        propStorePosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: {0} clean shutdown complete.", ExtractServer);
                                    }
                                }
                                propStorePosition.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", ExtractServer);
                                // Sent on every path through this block. With colorEnabled false
                                // it is the only close request and has no wait.
                                uriHeader.GenerateSymbol(ExtractServer);
                            }
                        }
                        catch (Exception e)
                        {
                            propStorePosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", ExtractServer, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                propStorePosition.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", e);
            }
        }

        private void ChangeContext()
        {
            try
            {
                if (NavigateDatabase.DeployDisk())
                {
                    // ClearRegistry runs only when DeployDisk returns true. Any exception is
                    // logged here and never reaches the monitor loop.
                    NavigateDatabase.ClearRegistry();
                }
            }
            catch (Exception ex)
            {
                propStorePosition.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", ex);
            }
        }

        /// <summary>
        /// One process monitoring iteration.
        /// </summary>
        protected override void RebuildClient()
        {
            Utils.ProjectResolver.ResolveActivator();

            // Start delay
            Thread.Sleep(previousId * 1000); previousId = 0;

            while (Monitoring)
            {
                // Waits at most uriLength ms but returns early if signalled. Monitoring is checked
                // again below because a signal may mean monitoring has stopped.
                filterMap.WaitOne(uriLength);

                if (Monitoring)
                {
                    try
                    {
                        // While suspended, the duplicate check and all restart branches are
                        // skipped for this pass.
                        if (categoryDisposed.Suspended)
                        {
                            // The app is still marked as shut down, but then set it for restarting
                            categoryDisposed.DisposeToolbar();
                            continue;
                        }

                        if (!Utils.ServerDesigner.DisposeToolbar)
                        {
                            NodeScope watchdogTime = categoryDisposed.IncreaseOutline;

                            // Counts down by one poll period on every pass. It starts at
                            // uriLength, so the first pass reaches 0 and checks for duplicates at
                            // once. After that it is reset to reasonSet, so the check runs every
                            // fifth pass (15000 / 3000), about every 15 s when the wait is not
                            // signalled early.
                            if ((childPath -= uriLength) <= 0)
                            {
                                propStorePosition.TraceEvent(TraceEventType.Verbose, 0, "OnMonitor: check for multiple processes with name {0}", queryCount);
                                childPath = reasonSet;
                                Process[] processes;
                                bool gotProcesses = NavigateDatabase.CheckComponent(out processes);
                                // On failure, skips this pass after a 10 s pause. childPath is
                                // already reset, so the next attempt comes five passes later.
                                if (!gotProcesses)
                                {
                                    propStorePosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: failed getting processes.");
                                    Thread.Sleep(1000 * 10);
                                    continue;
                                }
                                // Kills every matching process, not only the extras. Each wait is
                                // bounded to 2 s, and a failure on one process is logged so the
                                // others are still killed.
                                if (processes.Count() > 1)
                                {
                                    propStorePosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..", queryCount, NavigateDatabase.FileName);
                                    foreach (Process p in processes)
                                    {
                                        try
                                        {
                                            p.Kill();
                                            p.WaitForExit(2000);
                                        }
                                        catch (Exception ex)
                                        {
                                            propStorePosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception killing process: {0}", ex);
                                        }
                                    }
                                }
                            }

                            // Only one branch runs per pass, in this priority: not running, user
                            // restart, GC dump, critical fault, ping timeout, GUI timeout, garbage
                            // collection. A lower request waits until every higher condition has
                            // cleared.
                            if (!NavigateDatabase.ChangeTreeNode)
                            {
                                // The app is not running, just start it and go back to waiting
                                propStorePosition.TraceEvent(TraceEventType.Information, 0, "OnMonitor: starting process: {0}, {1}, {2}",
                                    categoryDisposed.Id, queryCount, NavigateDatabase.FileName);
                                // Cleared before starting so that a request left from the previous
                                // instance does not restart the new one.
                                categoryDisposed.RestartRequested = false;
                                NavigateDatabase.BatchBuildResource();
                                categoryDisposed.DisposeToolbar();
                            }
                            else if (categoryDisposed.RestartRequested)
                            {
                                // The app has a restart request, asking it to stack dump and close (hopefully it is running) and then execute a
                                // graceful restart
                                propStorePosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    categoryDisposed.Id, queryCount, NavigateDatabase.FileName, TimeSpan.FromTicks(watchdogTime.Timestamp).TotalSeconds, TimeSpan.FromTicks(watchdogTime.TimestampGui).TotalSeconds);
                                categoryDisposed.RestartRequested = false;
                                // Only a user restart passes true and waits for the app to report
                                // it has closed. Fault and timeout restarts ask for the stack dump
                                // and close without waiting.
                                BuildQueue(true);
                                NavigateDatabase.DisposeAssistant();
                                categoryDisposed.DisposeToolbar();
                            }
                            else if (categoryDisposed.GcDumpRequested)
                            {
                                propStorePosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    categoryDisposed.Id, queryCount, NavigateDatabase.FileName, TimeSpan.FromTicks(watchdogTime.Timestamp).TotalSeconds,
                                    TimeSpan.FromTicks(watchdogTime.TimestampGui).TotalSeconds);
                                // Cleared before dumping, so a dump that fails is still not
                                // repeated on later passes.
                                categoryDisposed.GcDumpRequested = false;
                                ChangeContext();
                            }
                            else if (RestartOnCritical && categoryDisposed.Faulted)
                            {
                                propStorePosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    categoryDisposed.Id, queryCount, NavigateDatabase.FileName, TimeSpan.FromTicks(watchdogTime.Timestamp).TotalSeconds, TimeSpan.FromTicks(watchdogTime.TimestampGui).TotalSeconds);
                                BuildQueue();
                                NavigateDatabase.DisposeAssistant();
                                categoryDisposed.DisposeToolbar();
                            }
                            else if (RestartOnUnresponsive && watchdogTime.Timestamp > Settings.Default.PingTimeoutMS * 10000)
                            {
                                propStorePosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    categoryDisposed.Id, queryCount, NavigateDatabase.FileName, TimeSpan.FromTicks(watchdogTime.Timestamp).TotalSeconds, TimeSpan.FromTicks(watchdogTime.TimestampGui).TotalSeconds);
                                BuildQueue();
                                NavigateDatabase.DisposeAssistant();
                                categoryDisposed.DisposeToolbar();
                            }
                            else if (RestartOnUnresponsive && watchdogTime.TimestampGui > Settings.Default.PingTimeoutMS * 10000)
                            {
                                propStorePosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    categoryDisposed.Id, queryCount, NavigateDatabase.FileName, TimeSpan.FromTicks(watchdogTime.Timestamp).TotalSeconds, TimeSpan.FromTicks(watchdogTime.TimestampGui).TotalSeconds);
                                BuildQueue();
                                NavigateDatabase.DisposeAssistant();
                                categoryDisposed.DisposeToolbar();
                            }
                            else if (categoryDisposed.GarbageCollectionRequested)
                            {
                                propStorePosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}",
                                    categoryDisposed.Id, queryCount, NavigateDatabase.FileName, TimeSpan.FromTicks(watchdogTime.Timestamp).TotalSeconds, TimeSpan.FromTicks(watchdogTime.TimestampGui).TotalSeconds);
                                categoryDisposed.GarbageCollectionRequested = false;
                                // The flag is cleared whether or not the process is running, so a
                                // request made while it is down is dropped.
                                if (uriHeader != null && NavigateDatabase.ChangeTreeNode)
                                {
                                    uriHeader.ProcessDrive(ExtractServer);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        propStorePosition.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Output this object's info to the console
        /// </summary>
        /// <param name="tab"></param>
        public override void RemoveAspect(string tab)
        {
            // Detail lines get two extra spaces, and the base output is indented by the same
            // amount so it nests under the App ID line.
            Console.WriteLine("{0}App ID {1}", tab, ExtractServer);
            Console.WriteLine("  {0}Restart On Critical {1}", tab, RestartOnCritical);
            Console.WriteLine("  {0}Restart On Unresponsive {1}", tab, RestartOnUnresponsive);
            Console.WriteLine("  {0}Start Delay {1}", tab, IncreaseImage);
            Console.WriteLine("  {0}Allow Attach & Get Stack Dump {1}", tab, AllowAttchAndGetStackDump);
            base.RemoveAspect("  " + tab);
        }

        /// <summary>
        /// Load our memory with commands for this object.
        /// </summary>
        /// <param name="model"></param>
        public void LoadMemory(AssemblyInfo model)
        {
            // Commands are grouped under the app's id, so each monitored app gets its own command
            // set.
            AssemblyInfo monitor = new AssemblyInfo(ExtractServer,
                "Commands for application's process monitor");
            monitor.Edit(new EditorAttribute("Show",
                "Show all info on this app's Sequencer Process Monitor",
                FindMemory));
            monitor.Edit(new EditorAttribute("RestartOnCritical",
                "Toggle the state of the RestartOnCritial flag",
                ChangeSymbol));
            monitor.Edit(new EditorAttribute("RestartOnUnresponsive",
                "Toggle the state of the RestartOnUnresponsive flag",
                NavigateControl));
            monitor.Edit(new EditorAttribute("AllowAttach",
                "Toggle state of the Allow attach & get stack dump flag",
                CleanAddin));
            model.Edit(monitor);
        }
        /// <summary>
        /// This object's show command.
        /// </summary>
        public void FindMemory()
        {
            // Four spaces of indent for console output.
            RemoveAspect("    ");
        }
        /// <summary>
        /// This object's toggle for RestartOnCritical
        /// </summary>
        void ChangeSymbol()
        {
            RestartOnCritical = !RestartOnCritical;
            Console.WriteLine("Restart on crital set to {0} for {1}",
                RestartOnCritical, ExtractServer);
        }
        /// <summary>
        /// This object's toggle for RestartOnUnresponsive
        /// </summary>
        void NavigateControl()
        {
            RestartOnUnresponsive = !RestartOnUnresponsive;
            Console.WriteLine("Restart on unresponsive set to {0} to {1}",
                RestartOnUnresponsive, ExtractServer);
        }
        /// <summary>
        /// This object's toggle for AllowAttchAndGetStackDump
        /// </summary>
        void CleanAddin()
        {
            AllowAttchAndGetStackDump = !AllowAttchAndGetStackDump;
            Console.WriteLine("Allow attach & get stack dump set to {0} for {1}",
                AllowAttchAndGetStackDump, ExtractServer);
        }
    }
}
