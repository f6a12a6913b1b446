/*
 * Lazily created singleton that starts, watches and stops a set of monitored applications read
 * from configuration, talking to them through a ProjectSerializer service object. ConnectOutline
 * first stops any earlier run, then creates the service, builds one LineResolver per configured
 * application allowed on this machine's rank, and calls ShowMethod on each. TestServer, and
 * Dispose through it, reverse this: they stop the monitors, optionally wait for a clean shutdown,
 * dispose the monitors and release the service. Power suspend and resume events, a newly added
 * disk holding a Begbroke folder, and the diagnostic console commands all act on the same monitor
 * list and service. The list, the service reference and the allow-attach flag are shared state,
 * and the start, stop and power handlers serialise on a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.Severity;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.TalbeVik.FileSystem;

namespace SystemStartSequencer
{
    public class ConditionScope : IDisposable
    {
        /// <summary>
        /// Signature of the public queryAvailable event; UncheckActivity forwards the service's two
        /// boolean flags to it unchanged.
        /// </summary>
        public delegate void ComponentInvoker(bool shutdownAfterExit, bool isRemoteShutdown);

        private const bool previousCaption = false;

        ///***** Variables *****
        private readonly List<LineResolver> url;
        /// <summary>
        /// Service object, null until ConnectOutline runs and set back to null at the end of
        /// TestServer, which is why the console command handlers test it before use.
        /// </summary>
        private ProjectSerializer wrapperMap;
        /// <summary>
        /// Shared trace source named StartSequencer at Information level, used by every log line in
        /// this class.
        /// </summary>
        private static readonly SeverityTraceSource firstOutput = new SeverityTraceSource("StartSequencer", SourceLevels.Information, true, false);
        /// <summary>
        /// Backing delegate for queryAvailable; it is raised only from UncheckActivity.
        /// </summary>
        private event ComponentInvoker queryAvailableHandler;
        /// <summary>
        /// Holder behind FreeSelection, built in the static constructor from the currentValues
        /// factory; Lazy's default thread-safety mode runs the factory once even when first
        /// accesses happen concurrently.
        /// </summary>
        private static readonly Lazy<ConditionScope> activeData;
        /// <summary>
        /// Last close-progress percentage reported by the service through UnregisterReference;
        /// PublishDisk resets it to 0 and polls until it reaches 100.
        /// </summary>
        private int lineDisposed;
        /// <summary>
        /// Allow-attach flag: when true, attach-style stack dumps are taken on stop and when a
        /// Begbroke disk appears. The AllowAttach command sets it, and it is passed into each new
        /// LineResolver.
        /// </summary>
        private bool keywordsDisposed;
        /// <summary>
        /// Value handed to the service's UnregisterReference; it is kept here so it can be
        /// reapplied whenever ConnectOutline creates a new service.
        /// </summary>
        private string parentData;
        ///***** Variables *****


        public event ComponentInvoker queryAvailable { add { queryAvailableHandler += value; } remove { queryAvailableHandler -= value; } }

        /// <summary>
        /// The first access runs the private constructor, which registers the power, disk and
        /// console command handlers.
        /// </summary>
        public static ConditionScope FreeSelection => activeData.Value;

        /// <summary>
        /// Each registration step has its own try, so a failure is logged and the next step still
        /// runs; AddProcess sits outside any try, so an exception from command registration leaves
        /// the constructor.
        /// </summary>
        private ConditionScope()
        {
            // register with PowerModeChanged event
            try
            {
                firstOutput.TraceEvent(TraceEventType.Information, 0, "Current directory: " + Directory.GetCurrentDirectory());
                firstOutput.TraceEvent(TraceEventType.Information, 0, "Executable directory: " + ProcessUtil.DisconnectEmulator);

                url = new List<LineResolver>();
                // PowerModeChanged is a static SystemEvents event; ViewSolution receives it.
                SystemEvents.PowerModeChanged += ViewSolution;
            }
            catch (Exception ex)
            {
                firstOutput.TraceEvent(TraceEventType.Error, 0, "{0}", ex);
            }

            // Register with disk manager
            try
            {
                // DisconnectEmulator receives the root path of each disk the disk manager reports
                // as added.
                FileSystemFuncs.DiskMgr.DiskAddHandler += DisconnectEmulator;
            }
            catch (Exception ex)
            {
                firstOutput.TraceEvent(TraceEventType.Error, 0, "Error registering with Disk Manager: {0}", ex);
            }

            // Add process
            AddProcess();
        }

        /// <summary>
        /// currentValues has no initializer, so it is null here; the static constructor installs
        /// UnregisterPartition as the factory before building the Lazy.
        /// </summary>
        static ConditionScope()
        {
            if (currentValues == null)
            {
                currentValues = UnregisterPartition;
            }
            activeData = new Lazy<ConditionScope>(currentValues);
        }

        /// <summary>
        /// Runs in two passes. TestLine is called on every monitor before CloseVector is called on
        /// any, so the dumps started in the first pass can run together while the second pass waits
        /// for each. An exception from one monitor is logged and does not stop the others.
        /// </summary>
        private void RebuildForm()
        {
            foreach (LineResolver aspect in url)
            {
                try
                {
                    aspect.EditView.TestLine();
                }
                catch (Exception ex)
                {
                    firstOutput.TraceEvent(TraceEventType.Error, 0, "Stop: exception starting stack dump: {0}", ex);
                }

            }

            // Wait for stack dump to finish
            foreach (LineResolver pane in url)
            {
                try
                {
                    pane.EditView.CloseVector();
                }
                catch (Exception ex)
                {
                    firstOutput.TraceEvent(TraceEventType.Error, 0, "Stop: exception waiting and writing stack dump: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Sends a stack-dump request through the service for each monitor's FormatSelection id.
        /// Each request has its own try, so one failure does not skip the rest.
        /// </summary>
        private void OrderSymbol()
        {
            firstOutput.TraceEvent(TraceEventType.Verbose, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", url.Count);
            // Send stack dump message
            foreach (LineResolver assistantIndex in url)
            {
                try
                {
                    wrapperMap.SortOptions(assistantIndex.FormatSelection);
                }
                catch (Exception ex)
                {
                    firstOutput.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", ex);
                }
            }
        }



        /// <summary>
        /// Disk-added handler; only a disk with a Begbroke folder at its root causes any action. It
        /// asks the apps for stack dumps, also attaches when allow-attach is set, waits for telnet
        /// output, then copies the current log files into a timestamped subfolder of Begbroke. The
        /// outer try logs anything unhandled so no exception leaves the handler.
        /// </summary>
        void DisconnectEmulator(string previousCaption)
        {
            try
            {
                firstOutput.TraceEvent(TraceEventType.Verbose, 0,
                   "CheckCopyCurrentRun: disk \"{0}\" has been added.", previousCaption);

                var str = Path.Combine(previousCaption, "Begbroke");
                if (Directory.Exists(str))
                {
                    firstOutput.TraceEvent(TraceEventType.Verbose, 0,
                       "CheckCopyCurrentRun: found dir \"{0}\" on disk.", str);

                    // Ask apps to dump their stack, then get out
                    try
                    {
                        OrderSymbol();
                    }
                    catch (Exception ex)
                    {
                        firstOutput.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", ex);
                    }

                    // This will start lots of attach and stack dump processes
                    if (keywordsDisposed)
                    {
                        try
                        {
                            RebuildForm();
                        }
                        catch (Exception ex)
                        {
                            firstOutput.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", ex);
                        }
                    }

                    // The TickCount difference gives the elapsed milliseconds of the wait, used
                    // only in the trace below.
                    var start = Environment.TickCount;
                    // This waits for all the telnet output to complete
                    TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                    var end = Environment.TickCount;

                    firstOutput.TraceEvent(TraceEventType.Verbose, 0,
                        "CheckCopyCurrentRun: Waited {0} for output to be output", end - start);

                    // Copy logs to disk
                    var di = new DirectoryInfo(EditorTable.BatchBuildStream);
                    // When the log directory is missing, the dump requests have still been sent,
                    // but nothing is copied and no folder is created.
                    if (!di.Exists)
                    {
                        firstOutput.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        return;
                    }

                    // The format gives names of the form year-month-day_hour-minute-second on a
                    // 24-hour clock, so each run gets its own folder; two disk events in the same
                    // second share one folder.
                    str = Path.Combine(str,
                       DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));

                    if (!Directory.Exists(str))
                        Directory.CreateDirectory(str);

                    // ToList materialises the file list before any copy starts. Files already
                    // present at the destination are skipped rather than overwritten, and each
                    // copy failure is logged as a warning before the next file is tried.
                    foreach (FileInfo file in di.EnumerateFiles("*.log").ToList())
                    {
                        // Copy logfile, if it doesn't already esists...
                        try
                        {
                            var path2 = Path.Combine(str, file.Name);
                            if (!File.Exists(path2))
                                file.CopyTo(path2);
                        }
                        catch (Exception ex)
                        {
                            firstOutput.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", file.FullName, ex);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                firstOutput.TraceEvent(TraceEventType.Error, 0,
                   "CheckCopyCurrentRun: error backing up current log files: {0}", ex);
            }

        }

        /// <summary>
        /// Registers a StartSequencer command group of six commands. Dump and StackDump take an
        /// appid argument, AllowAttach takes an optional allow argument, and the group is handed to
        /// ResourceEditor.Instance.PrintNode.
        /// </summary>
        void AddProcess()
        {
            var cmds = new ToolboxOptions("StartSequencer", "Start Sequencer Diagnostics");
            cmds.ProcessMenuItem(new BitmapToken("Show", "Show metrics for each app.", ProcessMenuItem));
            cmds.ProcessMenuItem(new BitmapToken("Dump", "<appId> Ask app to dump its stack to its logfile",
                        ProcessOptions, new EmulatorSet("appid", "Application ID")));
            cmds.ProcessMenuItem(new BitmapToken("StackDump", "<appId> Use Stackdump.exe to dump app's stack to our logfile",
                       ListReference, new EmulatorSet("appid", "Application ID")));
            cmds.ProcessMenuItem(new BitmapToken("STats", "Show stats for all apps", CopySolution));
            cmds.ProcessMenuItem(new BitmapToken("AllowAttach", "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe",
                               SortOptions, new StreamManager("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));
            cmds.ProcessMenuItem(new BitmapToken("List", "List the apps' IDs &c.", BuildAddin));

            ResourceEditor.Instance.PrintNode(cmds);
        }

        /// <summary>
        /// List command: prints each monitor's settings; the StartDelay line shows ShowAssistant
        /// and the IsRunning line shows IncreaseDisk.
        /// </summary>
        void BuildAddin()
        {
            foreach (var monitorProcess in url)
            {
                Console.WriteLine("ID: {0}", monitorProcess.FormatSelection);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", monitorProcess.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", monitorProcess.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", monitorProcess.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", monitorProcess.ShowAssistant);
                Console.WriteLine("    IsRunning {0}", monitorProcess.IncreaseDisk);

            }
        }

        /// <summary>
        /// AllowAttach command: when an allow argument is given, it is parsed into the flag and
        /// pushed to every existing monitor; without one, only the current value is printed.
        /// </summary>
        void SortOptions(PageDesigner previousCaption)
        {
            if (previousCaption.CleanComponent("allow"))
            {
                previousCaption.RebuildForm("allow", out keywordsDisposed);
                foreach (LineResolver monitorProcess in url)
                {
                    monitorProcess.AllowAttchAndGetStackDump = keywordsDisposed;
                }
            }

            Console.WriteLine("Allow attach and stack dump is set to {0}", keywordsDisposed);
        }

        /// <summary>
        /// Show command: forwards to the service's BuildAddin when a service exists.
        /// </summary>
        void ProcessMenuItem()
        {
            if (wrapperMap == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }
            wrapperMap.BuildAddin();
        }

        /// <summary>
        /// Dump command: passes appid straight to the service's SortOptions, the same request
        /// OrderSymbol sends; the id is not checked against the monitor list here.
        /// </summary>
        void ProcessOptions(PageDesigner previousCaption)
        {
            if (wrapperMap == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }
            previousCaption.DisconnectXmlFile("appid", out string apps_id);
            wrapperMap.SortOptions(apps_id);
        }

        /// <summary>
        /// StackDump command: runs the same TestLine then CloseVector sequence that RebuildForm
        /// uses, but for one monitor, and without consulting the allow-attach flag.
        /// </summary>
        void ListReference(PageDesigner previousCaption)
        {
            if (wrapperMap == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }
            previousCaption.DisconnectXmlFile("appid", out string apps_id);
            var mon_proc = OrderActivator(apps_id);
            if (mon_proc != null)
            {
                mon_proc.EditView.TestLine();
                mon_proc.EditView.CloseVector();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", apps_id);
            }
        }

        /// <summary>
        /// STats command body: one try surrounds the whole loop, so an exception from one monitor
        /// ends output for the remaining ones. A blank line separates the monitors.
        /// </summary>
        void EnableIcon()
        {
            try
            {
                foreach (LineResolver monitor_process in url)
                {
                    monitor_process.EditView.DisableProcess();
                    Console.WriteLine();
                }
            }
            catch (Exception ex)
            {
                firstOutput.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", ex);
            }
        }

        void CopySolution()
        {
            EnableIcon();
        }

        /// <summary>
        /// Linear search by FormatSelection using ordinal string equality; it returns the first
        /// match or null, so with duplicate ids only the first monitor is ever found.
        /// </summary>
        private LineResolver OrderActivator(string previousCaption)
        {
            return url.FirstOrDefault(aspect => aspect.FormatSelection == previousCaption);
        }

        /// <summary>
        /// This is triggered when the Power mode changes - since we're only interested 
        /// in
        /// </summary>
        private void ViewSolution(object previousCaption, PowerModeChangedEventArgs url)
        {
            // This lock is shared with ConnectOutline and TestServer, so a power transition cannot
            // interleave with start or stop while the service is being replaced or disposed.
            // Inside this method the url parameter is the event args and hides the monitor list
            // field.
            lock (this)
            {
                // We only handle the suspend and resume events
                switch (url.Mode)
                {
                    // Suspend calls ToggleQueue and Resume calls BatchBuildControl on the service;
                    // other modes such as StatusChange are ignored, and nothing happens without a
                    // service.
                    case PowerModes.Suspend:
                        firstOutput.TraceEvent(TraceEventType.Information, 0, "SSS: Suspending ...");
                        if (wrapperMap != null)
                            wrapperMap.ToggleQueue();

                        break;
                    case PowerModes.Resume:
                        firstOutput.TraceEvent(TraceEventType.Information, 0, "SSS: Resuming ...");
                        if (wrapperMap != null)
                            wrapperMap.BatchBuildControl();
                        break;
                }
            }
        }

        /// <summary>
        /// Start. It calls TestServer(false, false, false) first, so a previous run's monitors are
        /// stopped and its service is disposed. Then, under the lock, it creates the service,
        /// subscribes to its progress, reapplies parentData and reads the application elements.
        /// </summary>
        public void ConnectOutline(AssistantTree previousCaption)
        {
            TestServer(false, false, false);

            lock (this)
            {
                firstOutput.TraceEvent(TraceEventType.Information, 0, "Start...");

                wrapperMap = ProjectSerializer.CheckControl(previousCaption);
                wrapperMap.queryAvailable += UnregisterReference;
                wrapperMap.UnregisterReference(parentData);

                // Read configuration
                try
                {
                    // The id and path attributes are required; a relative path is resolved by
                    // ProcessUtil.SortOptions; args default to empty; the working directory is the
                    // program's directory. An exception ends reading, but apps added before it are
                    // kept and still get ShowMethod.
                    foreach (
					   XElement application in
					   Singleton<ServerSite>.Instance.ApplicationXElements)
                    {
                        var att_id = application.Attribute("id");
                        var att_path = application.Attribute("path");

                        if (att_id == null || att_path == null)
                        {
                            firstOutput.TraceEvent(TraceEventType.Error, 0, "Could not parse 'id' and/or 'path' attribute for 'application' node.");
                            continue;
                        }

                        var program_path = att_path.Value;
                        if (!Path.IsPathRooted(program_path))
                            program_path = ProcessUtil.SortOptions(program_path);

                        var att_args = application.Attribute("args");
                        var att_delay = application.Attribute("startdelay");
                        var att_progress = application.Attribute("progress");
                        var att_restart_on_critical = application.Attribute("restartoncritical");
                        var att_restart_on_unresponsive = application.Attribute("restartonunresponsive");

                        var att_run_on_machineranks = application.Attribute("onlyranks");
                        var run_on_machineranks = new List<MachineRank>();
                        if (att_run_on_machineranks != null)
                        {
                            // onlyranks is split on single spaces, and words that Enum.TryParse
                            // rejects are dropped silently, including empty words from doubled
                            // spaces. If the attribute is missing or no word parses, the app runs
                            // on every machine; otherwise it runs only when the local rank is in
                            // the list.
                            var parts = att_run_on_machineranks.Value.Split(' ');
                            foreach (string part in parts)
                            {
                                var enum_val = default(MachineRank);
                                if (Enum.TryParse(part, out enum_val))
                                    run_on_machineranks.Add(enum_val);
                            }
                        }

                        if (run_on_machineranks.Count == 0 || run_on_machineranks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                        {
                            var activity = wrapperMap.UncheckActivity(att_id.Value);
                            // Progress inclusion defaults to true, and only "false" in any letter
                            // case excludes it. The restart flags work the other way: only "true"
                            // enables them. A startdelay that is missing or not an integer gives
                            // 0, for example "abc" gives 0 and "1500" gives 1500.
                            activity.IncludeInProgress = att_progress == null || att_progress.Value.ToLower() != "false";
                            url.Add(new LineResolver(program_path,
                                att_args == null ? "" : att_args.Value,
                                Path.GetDirectoryName(program_path),
                                false, activity, wrapperMap, keywordsDisposed)
                            {
                                ShowAssistant = att_delay == null || !int.TryParse(att_delay.Value, out int start_delay) ? 0 : start_delay,
                                RestartOnCritical = att_restart_on_critical != null && att_restart_on_critical.Value.ToLower() == "true",
                                RestartOnUnresponsive = att_restart_on_unresponsive != null && att_restart_on_unresponsive.Value.ToLower() == "true"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    firstOutput.TraceEvent(TraceEventType.Critical, 0, "Could not read configuration with {0}", ex);
                }

                // ShowMethod is called on each monitor; a failure is logged and the loop moves to
                // the next one.
                foreach (LineResolver assistantIndex in url)
                {
                    try
                    {
                        assistantIndex.ShowMethod();
                    }
                    catch (Exception ex)
                    {
                        firstOutput.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", ex);
                        continue;
                    }
                }

                // Subscribed last, so colorToken events reach queryAvailable handlers only after
                // every monitor has had ShowMethod called.
                wrapperMap.colorToken += UncheckActivity;
            }
        }

        /// <summary>
        /// Receives the progress value from the service's queryAvailable event; the polling loop in
        /// PublishDisk reads it.
        /// </summary>
        void UnregisterReference(int prog)
        {
            lineDisposed = prog;
        }

        /// <summary>
        /// Forwards colorToken events; with no subscribers the null-conditional call does nothing.
        /// </summary>
        void UncheckActivity(bool isRestart, bool isGapDetected)
        {
            queryAvailableHandler?.Invoke(isRestart, isGapDetected);
        }

        /// <summary>
        /// Stop. The third parameter hides the service field, so the field is written as
        /// this.wrapperMap, and the parameter is only passed to ExitOtherSystemStartSequencers.
        /// Steps run in order: notify remote peers, print memory stats, optionally wait for clean
        /// shutdown, send stop requests, dispose the monitors and clear the list.
        /// </summary>
        public void TestServer(bool shutdownAfterExit, bool isRemoteShutdown, bool wrapperMap)
        {
            firstOutput.TraceEvent(TraceEventType.Verbose, 0, "Stop Called: WindowsShuttingDown {0}, ShutdownRemotes {1}", shutdownAfterExit, isRemoteShutdown);

            lock (this)
            {
                var progressChanged = false;

                if (isRemoteShutdown)
                {
                    // Tell any other SystemStartSequencers on the network to exit
                    Singleton<SystemStartSequencerPelberia>.Instance.ExitOtherSystemStartSequencers(wrapperMap);

                    // Give them chance to tell their monitored apps to exit
                    Singleton<SystemStartSequencerPelberia>.Instance.WaitForOtherSystemStartSequencers(10000);
                }

                if (url.Count > 0)
                {
                    CopySolution();

                    // If we're only stopping via a manual action, also wait for processes to shutdown.
                    if (!shutdownAfterExit)
                    {
                        PublishDisk();
                        progressChanged = true;
                    }

                    // Take back control of the processes and attempt to stop them.
                    IncreaseDisk(shutdownAfterExit);

                    ShowMethod();

                    // Dispose of the monitoring processes
                    url.Clear();
                }
                else if (!isRemoteShutdown && Singleton<SystemStartSequencerPelberia>.Instance.Delegate != null)
                {
                    // No progress has been made - this means a release has been requested, but we're not monitoring any processes.
                    Singleton<SystemStartSequencerPelberia>.Instance.Delegate.UpdateExitProgress(100);
                    // With no monitors and no remote shutdown, 100% exit progress is reported at
                    // once whenever a delegate is set.
                    progressChanged = true;
                }

                // If we've reported progress, we must wait enough seconds for it to get onto the network
                if (progressChanged)
                    Thread.Sleep(750);

                // The service is disposed even when the list was empty, and it is nulled so the
                // command handlers report that there is no service until the next ConnectOutline.
                if (this.wrapperMap != null)
                {
                    this.wrapperMap.Dispose();
                    this.wrapperMap = null;
                }
            }
        }

        /// <summary>
        /// Forwards a release request for the given path to the service with
        /// GroupInvoker.previousCaption and 100; without a service it does nothing.
        /// </summary>
        internal void ToggleQueue(string exeFilePathToRelease)
        {
            if (wrapperMap != null)
                wrapperMap.CopySolution(exeFilePathToRelease, GroupInvoker.previousCaption, 100);
        }

        internal void BatchBuildControl(string exeFilePathToRelease)
        {
            // Looks up the monitor whose FormatSelection equals the given string; IncreaseDatabase
            // is called only when one is found.
            var mon_proc = OrderActivator(exeFilePathToRelease);
            mon_proc?.IncreaseDatabase();
        }

        /// <summary>
        /// Sends a close request for each monitor, then waits for the reported progress to reach
        /// 100.
        /// </summary>
        private void PublishDisk()
        {
            lineDisposed = 0;
            foreach (LineResolver aspect in url)
            {
                wrapperMap.IncreaseDisk(aspect.FormatSelection);
            }
            var waited = 0;
            // The first second is always slept. lineDisposed is reset before the close requests
            // are sent, so progress from an earlier run does not end the wait.
            Thread.Sleep(1000);

            // The check runs before each sleep, so waited goes 0, 1000, ... 19000 and the loop
            // ends at 20000. With the first sleep that is at most 21 seconds before a timeout is
            // logged with the last percentage.
            while (lineDisposed < 100 && waited < 20000)
            {
                firstOutput.TraceEvent(TraceEventType.Verbose, 0, "WaitForProcessesCleanShutdownTasks percent = {0}", lineDisposed);
                Thread.Sleep(1000);
                waited += 1000;
            }

            if (lineDisposed < 100)
            {
                firstOutput.TraceEvent(TraceEventType.Error, 0,
                    "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", lineDisposed);
            }
            else
            {
                firstOutput.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
            }
        }

        /// <summary>
        /// Stop processes (under supervision) or allow supervision to stop
        /// </summary>
        private void IncreaseDisk(bool isRemoteShutdown)
        {
            // Get stack dump on runnning processes...
            if (!isRemoteShutdown && keywordsDisposed)
            {
                // Attach-style dumps are taken before any monitor is released, and only when
                // allow-attach is set and the after-exit mode is off.
                RebuildForm();
            }

            // CheckControl is called on each monitor first. Then, only when a service exists,
            // ProcessUtil.SortTemplate is false and the mode is not after-exit, a stack-dump
            // request is sent, followed by a close request. Each monitor has its own try.
            foreach (LineResolver monitorProcess in url)
            {
                try
                {
                    // setting this stops the process from attempting to restart or notify shutdown
                    monitorProcess.CheckControl();

                    if (wrapperMap != null && !ProcessUtil.SortTemplate && !isRemoteShutdown)
                    {
                        firstOutput.TraceEvent(TraceEventType.Verbose, 0, "Stop: request that {0} adds a stack dump", monitorProcess.FormatSelection);
                        wrapperMap.SortOptions(monitorProcess.FormatSelection);

                        firstOutput.TraceEvent(TraceEventType.Verbose, 0, "Stop: request that {0} closes", monitorProcess.FormatSelection);
                        wrapperMap.PublishDisk(monitorProcess.FormatSelection);
                    }
                }
                catch (Exception ex)
                {
                    firstOutput.TraceEvent(TraceEventType.Error, 0, "Stop: exception sending stack dump request and notify close: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Disposes each monitor, logging a failure and continuing; the caller clears the list
        /// afterwards.
        /// </summary>
        void ShowMethod()
        {
            foreach (LineResolver aspect in url)
            {
                try
                {
                    aspect.Dispose();
                }
                catch (Exception ex)
                {
                    firstOutput.TraceEvent(TraceEventType.Error, 0, "Stop: exception disposing process: {0}", ex);
                    continue;
                }
            }
        }

        /// <summary>
        /// IDisposable methd
        /// </summary>
        public void Dispose()
        {
            // Passes isRemoteShutdown true, so disposing also tells other sequencers on the
            // network to exit and waits for them. shutdownAfterExit is false, so the
            // clean-shutdown wait also runs when monitors exist.
            TestServer(false, true, false);
        }


        /// <summary>
        /// Stores the value and forwards it to the current service; with no service, ConnectOutline
        /// applies it to the next service it creates.
        /// </summary>
        public void QuoteDockingPane(string unregisterColor)
        {
            parentData = unregisterColor;
            if (wrapperMap != null)
                wrapperMap.UnregisterReference(parentData);
        }

        /// <summary>
        /// Factory used by the Lazy; the static constructor fills it with UnregisterPartition.
        /// </summary>
        private static Func<ConditionScope> currentValues;
        /// <summary>
        /// Creates the instance through the private constructor; the Lazy in activeData is its only
        /// caller.
        /// </summary>
        private static ConditionScope UnregisterPartition()
        {
            return new ConditionScope();
        }
    }
}
