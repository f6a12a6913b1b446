/*
 * Starts the configured child applications on this machine and coordinates their startup,
 * diagnostics and shutdown through one lazily created DiskLoader instance. SearchOptions first
 * stops anything left over. It then creates a progress service, reads application elements from
 * configuration, filters them by machine rank and fitted screens, wraps each in a MemoryStack
 * monitor and starts the autostart ones. CloseAssistant reverses this: it stops monitoring,
 * gathers stack dumps, waits for a clean shutdown, may tell remote sequencers to exit, and then
 * sends close and disposes each monitor. Depending on machine rank, the constructor either hosts a
 * pelberia service through which a peer can stop this sequencer, or creates pelberia so this one
 * can stop others. Adding a disk with a Begbroke folder triggers stack dumps and a copy of the
 * current log files onto it. After construction, the monitor list and the service field are
 * filled, cleared or replaced only while holding a lock on the instance.
 */
using Microsoft.Win32;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace SystemStartSequencer
{
    /// <summary>
    /// Owns the monitors for the configured apps and the progress service they report to. Callers
    /// reach it through RemoveView, and the node event tells them when an exit has been requested,
    /// either locally or by a remote peer.
    /// </summary>
    public class DiskLoader : IDisposable
    {
        #region fields

        private const bool SubProcessesNameOwnLogFiles = false; // If true, sub-processes will do their own naming of log files by appending their own and their parent's name.

        /// <summary>
        /// Shared by all code in the class; Verbose messages are filtered out at the source because
        /// the level is Information.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("StartSequencer", SourceLevels.Information);
        /// <summary>
        /// Holds one monitor per configured app that passed the rank and screen filters.
        /// SearchOptions fills it and CloseAssistant empties it; the console commands and the disk
        /// and pelberia handlers read it.
        /// </summary>
        private readonly List<MemoryStack> processes;

        /// <summary>
        /// Set only on a sink machine, or on an Ntpserver machine that is neither Check nor
        /// TestServer. A peer uses it to ask this sequencer to exit or to stack dump, and exit
        /// progress is reported back through it. Given the same rank on each call, the
        /// constructor's conditions leave at most one of this and pelberia set.
        /// </summary>
        private readonly SystemStartSequencerPelberiaServiceManager pelberiaServiceManager;
        /// <summary>
        /// Set only on a source machine, or on an Ntpserver machine that is Check or TestServer.
        /// CloseAssistant uses it to tell other sequencers to exit, and it is handed to the
        /// progress service on each start.
        /// </summary>
        private readonly SystemStartSequencerPelberia pelberia;

        /// <summary>
        /// Progress service for the current run, created in SearchOptions and disposed and set to
        /// null at the end of CloseAssistant. It is therefore null before the first start and after
        /// every stop, which is why most uses go through a null check.
        /// </summary>
        private NetworkInfo service;

        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode runs the private constructor once, on
        /// the first read of RemoveView.
        /// </summary>
        private static readonly Lazy<DiskLoader> LazyInstance = new Lazy<DiskLoader>(() => new DiskLoader());
        /// <summary>
        /// The MONitor command group built in RegisterSpewCommands. Each new monitor adds its own
        /// menu to it in SearchOptions, so it must exist before the first start; the constructor
        /// ensures this.
        /// </summary>
        private ConnectionStream monitorCommands;
        /// <summary>
        /// Latest overall close percentage reported by the progress service;
        /// WaitForProcessesCleanShutdownTasks resets it to 0 and polls it.
        /// </summary>
        private int closeProgress;
        /// <summary>
        /// Starts false and is changed only by the AllowAttach command. Its value is copied into
        /// each monitor created afterwards and gates the attach-and-dump steps.
        /// </summary>
        private bool allowAttachAndStackDump;
        /// <summary>
        /// Stored by UnregisterActivator and passed to the progress service each time SearchOptions
        /// creates one, so a value set while stopped still applies to the next start.
        /// </summary>
        private string serviceArgument;

        #endregion

        #region constructors and initialiser

        /// <summary>
        /// Each setup stage has its own try block, so a failure in pelberia setup, power events or
        /// disk registration is logged and the later stages still run. The console commands are
        /// registered last, outside any try.
        /// </summary>
        private DiskLoader()
        {
            // Create pelberia and get notifications.
            try
            {
                // Ntpserver machines split on the Check and TestServer flags: with neither set
                // they act as a sink here, with either set they act as a source below. For
                // example, an Ntpserver with TestServer set skips this block and creates pelberia
                // instead.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Sink || (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Ntpserver && !ProcessUtil.Check && !ProcessUtil.TestServer))
                {
                    // If we're a sink machine we need to give pelberia a service host so we can be stopped.
                    Log.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia Service So We Can Be Controlled.");
                    pelberiaServiceManager = new SystemStartSequencerPelberiaServiceManager();
                    // These handlers are driven by pelberia rather than by this class, which is
                    // why OnPelberiaStackDumpRequested takes the instance lock before touching
                    // service.
                    pelberiaServiceManager.Service.ExitRequested += OnPelberiaExitRequested;
                    pelberiaServiceManager.Service.StackDumpRequested += OnPelberiaStackDumpRequested;
                }

                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Source || (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Ntpserver && (ProcessUtil.Check || ProcessUtil.TestServer)))
                {
                    // If we're a source machine, this pelberia service will tell sinks to exit.
                    Log.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia So We Can Control.");
                    pelberia = new SystemStartSequencerPelberia();
                }
            }
            catch (Exception e)
            {
                // A failure here is only logged, so construction continues without pelberia, either
                // as sink or source.
                Log.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception setting up Pelberia: {0}", e);
            }

            try
            {
                Log.TraceEvent(TraceEventType.Information, 0, "Constructor: Current directory: " + Directory.GetCurrentDirectory()); // Go go working directory hell!
                Log.TraceEvent(TraceEventType.Information, 0, "Constructor: Executable directory: " + ProcessUtil.BatchBuildNetwork); // Go go working directory hell!

                processes = new List<MemoryStack>();
                // Register to hear about power events
                SystemEvents.PowerModeChanged += OnSystemPowerModeChanged;
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception: {0}", e);
            }

            // Register with DiskMgr
            try
            {
                // CheckCopyCurrentRun is called with the root of each added drive; from then on,
                // any disk with a Begbroke folder receives the current logs.
                DiskManager diskManager = FileSystemFuncs.DiskMgr;
                diskManager.DiskAddHandler += CheckCopyCurrentRun;
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Constructor: Error registering with Disk Manager: {0}", e);
            }

            RegisterSpewCommands();
        }

        /// <summary>
        /// The only way to get the instance, because the constructor is private; the first read
        /// triggers all of the constructor's registrations.
        /// </summary>
        public static DiskLoader RemoveView => LazyInstance.Value;

        /// <summary>
        /// Event data for the node event: whether the machine should shut down after exit, and
        /// whether the request came from a remote peer through pelberia.
        /// </summary>
        public class SymbolFactory : EventArgs
        {
            private readonly bool shutdownAfterExit;
            private readonly bool remoteShutdown;

            public SymbolFactory(bool shutdownAfterExit, bool remoteShutdown)
            {
                this.shutdownAfterExit = shutdownAfterExit;
                this.remoteShutdown = remoteShutdown;
            }

            public bool ShutdownAfterExit => shutdownAfterExit;

            /// <summary>
            /// True only when raised from OnPelberiaExitRequested; exits requested through the
            /// progress service carry false.
            /// </summary>
            public bool RemoteShutdown => remoteShutdown;
        }

        #endregion

        #region child monitoring

        /// <summary>
        /// Makes two passes over all monitors: CopyDomain on each one first, then ResolvePage on
        /// each one, so every app's start step comes before any wait. The log text calls these the
        /// start and the wait-and-write steps. Each call has its own try, so one failing app does
        /// not stop the others.
        /// </summary>
        private void AttachAndGetStackDumps()
        {
            foreach (MemoryStack process in processes)
            {
                try
                {
                    process.SearchPartition.CopyDomain();
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception starting stack dump: {0}", e);
                }
            }

            foreach (MemoryStack process in processes)
            {
                try
                {
                    process.SearchPartition.ResolvePage();
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception waiting and writing stack dump: {0}", e);
                }
            }
        }

        /// <summary>
        /// Asks each running app, through the progress service, to write its stack, then waits for
        /// each in turn within one shared 30 second budget. Holding the instance lock keeps
        /// SearchOptions and CloseAssistant from replacing the list or the service during the wait.
        /// </summary>
        private void AskAppsToStackDump()
        {
            Log.TraceEvent(TraceEventType.Information, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", processes.Count);
            lock (this)
            {
                // Requests are sent to every running app before any of the waits below begins.
                foreach (MemoryStack process in processes)
                {
                    try
                    {
                        if (process.FreeActivity)
                        {
                            service.SplitWindow(process.SplitQueue);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
                    }
                }

                int startTicks = Environment.TickCount;
                int remainingTimeOut = 30000;
                // The waits cover every monitor, including those whose app was not running when
                // the requests went out.
                foreach (MemoryStack process in processes)
                {
                    // Once the budget is used up, the remaining apps are skipped without waiting.
                    // For example, if the first wait takes 12000 ms, the second gets 18000 ms; if
                    // the first two use all 30000 ms, every later app is skipped.
                    if (remainingTimeOut > 0)
                    {
                        try
                        {
                            int fromTicks = Environment.TickCount;
                            service.ExtractProcess(process.SplitQueue, remainingTimeOut);
                            // The measured time, not the timeout, is subtracted, so an app that
                            // answers quickly leaves the rest of the budget to the next one. Tick
                            // differences stay correct across a TickCount wrap because int
                            // subtraction wraps the same way.
                            remainingTimeOut -= Environment.TickCount - fromTicks;
                        }
                        catch (Exception e)
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
                        }
                    }
                }

                Log.TraceEvent(TraceEventType.Information, 0, string.Format("AskAppsToStackDump: waited {0}ms for apps to stack dump.", Environment.TickCount - startTicks));
            }
        }

        /// <summary>
        /// Handler for DiskAddHandler; drive is the new disk's root. Nothing happens unless that
        /// root holds a Begbroke folder. If it does, stack dumps are gathered, pending log output
        /// is flushed, and .log and .zip files are copied into a new time-stamped folder. The outer
        /// try logs any error instead of throwing it back to the disk manager.
        /// </summary>
        private void CheckCopyCurrentRun([NotNull] string drive)
        {
            try
            {
                Log.TraceEvent(TraceEventType.Information, 0, @"CheckCopyCurrentRun: disk ""{0}"" has been added.", drive);

                string destParent = Path.Combine(drive, @"Begbroke");
                if (Directory.Exists(destParent))
                {
                    Log.TraceEvent(TraceEventType.Information, 0, @"CheckCopyCurrentRun: found dir ""{0}"" on disk.", destParent);

                    // Dump stack traces if we can, and wait for a maximum amount of time.
                    try
                    {
                        // Stack dumps come first so that their output lands in the log files
                        // copied below.
                        AskAppsToStackDump();
                    }
                    catch (Exception e)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", e);
                    }

                    // Attaching to processes happens only when enabled through the AllowAttach
                    // command.
                    if (allowAttachAndStackDump)
                    {
                        try
                        {
                            AttachAndGetStackDumps();
                        }
                        catch (Exception e)
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", e);
                        }
                    }

                    // Ensure all logfile output is done before copying logfile
                    int startTicks = Environment.TickCount;
                    // Waits up to 30000 ms for pending trace output, so the copied files include
                    // the dumps just requested.
                    TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                    int stopTicks = Environment.TickCount;
                    Log.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", stopTicks - startTicks);

                    // The copy source is the folder named by BookmarkDictionary.CheckMemory; if it
                    // is missing, the method returns without creating anything on the disk.
                    DirectoryInfo currentLogDir = new DirectoryInfo(BookmarkDictionary.CheckMemory);

                    if (currentLogDir.Exists == false)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        return;
                    }

                    // One folder per second: two disk adds within the same second reuse the
                    // folder, and the existence check below then skips files already copied.
                    destParent = Path.Combine(destParent, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));

                    if (Directory.Exists(destParent) == false)
                    {
                        Directory.CreateDirectory(destParent);
                    }

                    // The extension comparison is an exact, case-sensitive match, so a file ending
                    // in ".LOG" is not copied; subfolders are not searched.
                    foreach (FileInfo logfile in currentLogDir.EnumerateFiles().Where(x => x.Extension == ".log" || x.Extension == ".zip"))
                    {
                        try
                        {
                            string destPath = Path.Combine(destParent, logfile.Name);
                            // Files are copied, not moved, and an existing file is never
                            // overwritten; a failure on one file is logged as a warning and the
                            // loop continues.
                            if (File.Exists(destPath) == false)
                            {
                                logfile.CopyTo(destPath);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", logfile.FullName, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", e);
            }
        }

        #endregion

        #region spew commands

        /// <summary>
        /// Builds the StartSequencer console component with four commands and the MONitor
        /// sub-group, then registers the whole component with the PageLoader singleton.
        /// </summary>
        private void RegisterSpewCommands()
        {
            ConnectionStream appComponent = new ConnectionStream("StartSequencer", "Start Sequencer Diagnostics");

            appComponent.BatchBuildNetwork(new DeploymentSerializer("StackDump", "<appId> Use Stackdump.exe to dump app's stack to our logfile", StackDump, new DockingPaneHelper("appid", "Application ID")));
            appComponent.BatchBuildNetwork(new DeploymentSerializer("STats", "Show stats for all apps", ShowStats));
            appComponent.BatchBuildNetwork(new DeploymentSerializer("AllowAttach", "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe", AllowAttach, new DomainSerializer("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));
            appComponent.BatchBuildNetwork(new DeploymentSerializer("List", "List the apps' IDs &c.", ListApps));
            // The assignment keeps the same group both registered here and available to
            // SearchOptions for the per-app menus.
            appComponent.BatchBuildNetwork((monitorCommands = new ConnectionStream("MONitor", "Process monitor commands - change how an individual app is managed.")));

            Singleton<PageLoader>.Instance.SplitQueue(appComponent);
        }

        /// <summary>
        /// Prints one block per monitor; the StartDelay line shows FreeDatabase and the IsRunning
        /// line shows FreeActivity. With no monitors, only the header line is printed.
        /// </summary>
        private void ListApps()
        {
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");
            foreach (MemoryStack process in processes)
            {
                Console.WriteLine();
                Console.WriteLine("ID: {0}", process.SplitQueue);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", process.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", process.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", process.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", process.FreeDatabase);
                Console.WriteLine("    IsRunning {0}", process.FreeActivity);
            }
        }

        /// <summary>
        /// The flag, and every existing monitor, is updated only when "allow" was given; without it
        /// the command just reports the current value. Monitors created later receive the value
        /// through their constructor in SearchOptions.
        /// </summary>
        private void AllowAttach([NotNull] ProjectConverter args)
        {
            // Parse flag
            if (args.ClearComponent("allow"))
            {
                args.ViewFunction("allow", out allowAttachAndStackDump);
                foreach (MemoryStack process in processes)
                {
                    process.AllowAttchAndGetStackDump = allowAttachAndStackDump;
                }
            }

            // happily loop through our list, building a nice output as we go
            Console.WriteLine("Allow attach and stack dump is set to {0}", allowAttachAndStackDump);
        }

        /// <summary>
        /// Dumps one app's stack by ID, using the same two calls as AttachAndGetStackDumps but for
        /// a single monitor and without checking the allow flag.
        /// </summary>
        private void StackDump([NotNull] ProjectConverter args)
        {
            // Refused when no start has run since the last stop.
            if (service == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }

            // The ID is matched exactly and case-sensitively against each monitor's SplitQueue.
            args.CloseDirectory("appid", out string processID);

            MemoryStack processMonitor = FindProcessMonitor(processID);
            if (processMonitor != null)
            {
                processMonitor.SearchPartition.CopyDomain();
                processMonitor.SearchPartition.ResolvePage();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", processID);
            }
        }

        /// <summary>
        /// One try covers the whole loop, so an exception from one monitor ends the output for the
        /// remaining ones.
        /// </summary>
        private void ShowAllMemoryStats()
        {
            // Loop through ,spew'ing
            try
            {
                foreach (MemoryStack process in processes)
                {
                    process.SearchPartition.UpdateMenuItem();
                    Console.WriteLine();
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", e);
            }
        }

        /// <summary>
        /// Used both by the STats command and at the start of CloseAssistant, so each app's stats
        /// are printed before the apps are stopped.
        /// </summary>
        private void ShowStats()
        {
            ShowAllMemoryStats();
        }

        /// <summary>
        /// Returns the first monitor whose SplitQueue equals appId under ordinal, case-sensitive
        /// comparison, or null if none does. Each per-app method below handles the null by logging,
        /// doing nothing or returning false.
        /// </summary>
        private MemoryStack FindProcessMonitor([NotNull] string appId)
        {
            return processes.FirstOrDefault(x => x.SplitQueue == appId);
        }

        #endregion

        #region event handlers


        /// <summary>
        /// Hooked in the constructor; it takes the instance lock so it cannot interleave with a
        /// start or a stop. Modes other than Suspend and Resume are ignored.
        /// </summary>
        private void OnSystemPowerModeChanged([NotNull] object sender, [NotNull] PowerModeChangedEventArgs e)
        {
            lock (this)
            {
                switch (e.Mode)
                {
                    // On suspend, the service's SearchPartition is called; with no run active,
                    // nothing happens.
                    case PowerModes.Suspend:
                        Log.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Suspending ...");

                        // appliances shut down for suspend
                        service?.SearchPartition();
                        break;
                    // On resume, ConnectTreeNode is called on whatever service exists at that
                    // moment.
                    case PowerModes.Resume:
                        Log.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Resuming ...");

                        // appliances start up for resume
                        service?.ConnectTreeNode();
                        break;
                }
            }
        }

        /// <summary>
        /// Progress goes out only on a machine hosting the pelberia service as a sink. On other
        /// machines it is dropped.
        /// </summary>
        private void ReportExitProgress(int percent)
        {
            pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(percent);
        }

        /// <summary>
        /// Starts a run. It stops anything left from a previous run, then, under the lock, creates
        /// the progress service, builds monitors from configuration, starts the autostart ones and
        /// subscribes OnRequestExitReceived to the service. A second call therefore replaces the
        /// previous run instead of adding to it.
        /// </summary>
        public void SearchOptions([NotNull] EmulatorLoader progressHandler)
        {
            // Ensure this is called first - there are no currently running apps
            CloseAssistant(false, false, false);

            // The progress handler, ReportExitProgress, pelberia and serviceArgument are fixed
            // into the new service here; later changes to serviceArgument reach it only through
            // UnregisterActivator.
            lock (this) // You can only start one loader at a time!
            {
                Log.TraceEvent(TraceEventType.Information, 0, "Start: Starting...");

                // Create the progress monitor.
                service = NetworkInfo.SaveOutline(progressHandler, ReportExitProgress, pelberia, serviceArgument);

                // Deserialize and set up each of the processes
                try
                {
                    // An exception anywhere in this loop, such as a non-numeric startdelay, ends
                    // configuration for the remaining elements; apps already added are still
                    // started below.
                    foreach (XElement application in Singleton<AspectResolver>.Instance.ApplicationXElements)
                    {
                        XAttribute xAppId = application.Attribute("id");
                        XAttribute xPath = application.Attribute("path");

                        // Elements missing id or path are skipped with an error; every other
                        // attribute is optional.
                        if ((xAppId == null) || (xPath == null))
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "Start: Could not parse 'id' and/or 'path' attribute for 'application' node."); // Celebration!!
                            continue;
                        }

                        string path = xPath.Value;
                        // Rooted paths are used as given; relative ones go through
                        // ProcessUtil.CleanCommand.
                        if (!Path.IsPathRooted(path))
                        {
                            path = ProcessUtil.CleanCommand(path);
                        }

                        XAttribute xArgs = application.Attribute("args");
                        XAttribute xStartDelay = application.Attribute("startdelay");
                        XAttribute xProgress = application.Attribute("progress");
                        XAttribute xRestartOnCritical = application.Attribute("restartoncritical");
                        XAttribute xRestartOnUnresponsive = application.Attribute("restartonunresponsive");
                        XAttribute xOnlyRanks = application.Attribute("onlyranks");
                        XAttribute xIfScreenPresent = application.Attribute("ifscreenpresent");
                        XAttribute xIfHasScreenId = application.Attribute("ifhasscreenid");
                        XAttribute xAutoStart = application.Attribute("autostart");

                        List<MachineRank> onlyRanks = new List<MachineRank>();
                        if (xOnlyRanks != null)
                        {
                            Log.TraceEvent(TraceEventType.Information, 0, @"Start: Found onlyranks attribute for AppID {0} ""{1}""", xAppId.Value, xOnlyRanks.Value);
                            // Ranks are separated by single spaces and parsed case-sensitively; a
                            // doubled space gives an empty token that fails to parse and is only
                            // logged. For example, onlyranks="Sink Source" allows both ranks,
                            // while "sink" is rejected.
                            foreach (string rank in xOnlyRanks.Value.Split(' '))
                            {
                                MachineRank runOnRank;
                                if (Enum.TryParse(rank, out runOnRank))
                                {
                                    onlyRanks.Add(runOnRank);
                                }
                                else
                                {
                                    Log.TraceEvent(TraceEventType.Error, 0, @"Start: Unrecognised Machine Rank for AppID {0} ""{1}""", xAppId.Value, rank); // Shock!
                                }
                            }
                        }

                        // An empty list means no restriction. This also applies when every listed
                        // rank failed to parse, so such an app runs on any rank.
                        if ((onlyRanks.Count != 0) && !onlyRanks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                        {
                            continue;
                        }

                        // The value is a minimum screen count; a non-numeric value also causes the
                        // app to be skipped.
                        if (xIfScreenPresent != null)
                        {
                            if (HasAtLeastNumberOfScreensFitted(xIfScreenPresent.Value) == false)
                            {
                                Log.TraceEvent(TraceEventType.Error, 0, "ifscreenpresent " + xIfScreenPresent.Value + " didn't find valid screen");
                                continue;
                            }
                        }

                        // When both screen attributes are present, both checks must pass.
                        if ((xIfHasScreenId != null) && (HasScreenIdFitted(xIfHasScreenId.Value) == false))
                        {
                            Log.TraceEvent(TraceEventType.Information, 0, "ifhasscreenid " + xIfHasScreenId.Value + " did not find valid screen.");
                            continue;
                        }

                        // A missing autostart means true; otherwise only "true" in any case
                        // counts. For example, autostart="TRUE" gives true and autostart="yes"
                        // gives false.
                        bool autostart = xAutoStart == null || (xAutoStart != null && xAutoStart.Value.ToLower() == "true");
                        // Registers the app ID with the progress service and gets the layout that
                        // tracks this app's progress.
                        ProcessLayout processLoader = service.TestServer(xAppId.Value);
                        // When progress is absent, it takes the autostart value from before the
                        // running-process override below. When present, it is compared
                        // case-sensitively, so progress="True" gives false, unlike autostart.
                        processLoader.IncludeInProgress = xProgress == null ? autostart : xProgress.Value == "true";
                        string args = xArgs?.Value ?? "";

                        // If the app is running, make sure that autostart is true or the app won't be monitored
                        if (!autostart)
                        {
                            // The process name is the file name without extension, so a path
                            // ending in app.exe matches any running process named app, whatever
                            // folder it came from. Such an app is then treated as autostart so
                            // that it gets monitored.
                            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)).Any())
                            {
                                autostart = true;
                            }
                        }

                        // The working directory is the executable's folder. FreeDatabase holds
                        // startdelay, 0 when absent, and int.Parse throws on a non-numeric value.
                        // The restart flags accept "true" in any case.
                        MemoryStack prog = new MemoryStack(path, args, Path.GetDirectoryName(path), false, processLoader, service, allowAttachAndStackDump)
                        {
                            FreeDatabase = xStartDelay == null ? 0 : int.Parse(xStartDelay.Value),
                            RestartOnCritical = xRestartOnCritical != null && xRestartOnCritical.Value.ToLower() == "true",
                            RestartOnUnresponsive = xRestartOnUnresponsive != null && xRestartOnUnresponsive.Value.ToLower() == "true",
                            AutoStart = autostart
                        };

                        // Adds this app's own entries under the MONitor group built in
                        // RegisterSpewCommands.
                        prog.DisposeActivity(monitorCommands); // Add custom menu
                        // Added before anything starts, so commands and handlers can find the app
                        // by ID as soon as it runs.
                        processes.Add(prog);

                        // resend the progress update if it's being reattached
                        prog.SearchPartition.containerInitialized += service.ProcessDirectory;
                    }
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Critical, 0, "Start:Could not read configuration with {0}", e);
                }

                // Now do the actual start
                foreach (MemoryStack process in processes)
                {
                    try
                    {
                        // Only autostart apps are started here; the others stay in the list and
                        // remain reachable by ID. The per-app try keeps one failed start from
                        // blocking the rest.
                        if (process.AutoStart)
                        {
                            process.SortPage();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", e);
                    }
                }

                // Register to progress updates from the progress monitors
                service.previousPropStore += OnRequestExitReceived;
            }
        }

        /// <summary>
        /// Parses the name case-insensitively into ScreenID; Enum.TryParse also accepts a numeric
        /// string, even one with no named member. Unparsable names return false, so the app is
        /// skipped.
        /// </summary>
        private bool HasScreenIdFitted(string screenName)
        {
            if (Enum.TryParse(screenName, true, out ScreenID screenId))
            {
                return ScreenConfiguration.Instance.HasScreenType(screenId);
            }

            Log.TraceEvent(TraceEventType.Error, 0, @"HasScreenIdFitted: failed to enumerate """ + screenName + @""" to ScreenID");
            return false;
        }

        /// <summary>
        /// True when the fitted screen count is at least the given number. For example, with three
        /// screens fitted, "2" gives true and "4" gives false; "0" or any negative number always
        /// gives true.
        /// </summary>
        private bool HasAtLeastNumberOfScreensFitted(string screenCount)
        {
            if (int.TryParse(screenCount, out int count))
            {
                // The result is also written to the console, not only to the log.
                bool hasEnough = count <= ScreenConfiguration.Instance.GetScreens().Count;
                Console.WriteLine("Got screen number {0} fitted {1}", count, hasEnough);
                return hasEnough;
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "HasAtLeastNumberofScreensFitted: Invalid screen number \"{0}\"", screenCount);
            }

            return false;
        }

        /// <summary>
        /// Called by the progress service with the overall close percentage; only the polling loop
        /// in WaitForProcessesCleanShutdownTasks reads the stored value.
        /// </summary>
        private void OnCloseProgressChanged(int percent)
        {
            closeProgress = percent;
        }

        /// <summary>
        /// Raises node with a new SymbolFactory; with no subscribers, nothing happens.
        /// </summary>
        private void RaiseExitRequested(bool shutdownAfterExit, bool remoteShutdown)
        {
            node?.Invoke(this, new SymbolFactory(shutdownAfterExit, remoteShutdown));
        }

        /// <summary>
        /// An exit requested through the local progress service, so the event is raised as
        /// non-remote; this handler is subscribed at the end of each SearchOptions.
        /// </summary>
        private void OnRequestExitReceived([NotNull] object sender, [NotNull] ContextEventArgs.DialogQueue e)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "OnRequestExitReceived: Shutdown Request Received");
            RaiseExitRequested(e.ShutdownAfterExit, false);
        }

        /// <summary>
        /// Raises node as a remote request only if this machine may perform a remote shutdown;
        /// otherwise the exit is refused, but 100% progress is still reported to the requester.
        /// </summary>
        private void OnPelberiaExitRequested([NotNull] object sender, [NotNull] SystemStartSequencerPelberiaService.ExitRequestedEventArgs e)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Received");

            if (NetworkGroupManager.Instance.CanPerformRemoteShutdown())
            {
                RaiseExitRequested(e.Shutdown, true);
            }
            else
            {
                pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100); // pretend we were able to shut down
            }
        }

        /// <summary>
        /// Forwards the request to the progress service's RequestCompleteStackDump under the lock;
        /// with no run in progress, the request is only logged.
        /// </summary>
        private void OnPelberiaStackDumpRequested([NotNull] object sender, [NotNull] EventArgs e)
        {
            lock (this)
            {
                if (service != null)
                {
                    service.RequestCompleteStackDump();
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed.");
                }
            }
        }

        #endregion

        #region start and stop methods

        /// <summary>
        /// Stops the current run and can be called when nothing is running. The order matters:
        /// monitoring stops first, stack dumps are requested, the code waits for a clean shutdown
        /// and dumps again if apps are stuck, then dumps its own stack, asks remote sequencers to
        /// exit, sends close, disposes each monitor and finally disposes the service. When Windows
        /// is shutting down, the clean-shutdown wait and the per-app dump and close requests are
        /// skipped. Exceptions are logged, not thrown.
        /// </summary>
        public void CloseAssistant(bool windowsShuttingDown, bool shutdownRemotes, bool shutdownAfterExit)
        {
            try
            {
                // We now don't want to get any more progress updates through,
                // because we want to act on our original progress information
                Log.TraceEvent(TraceEventType.Information, 0, "Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes);

                lock (this)
                {
                    service?.CleanStub();

                    // pause is set only when apps were stopped without Windows shutting down, or
                    // when there were no apps and no remote shutdown was asked for; it adds the
                    // 750 ms delay below.
                    bool pause = false;

                    // With no apps, remote sequencers are not asked to exit, because that step
                    // sits inside this branch.
                    if (processes.Count > 0)
                    {
                        ShowStats();

                        // Stop monitoring as we don't want new apps to start while we're shutting them down.
                        StopMonitoringAllProcesses();

                        StackDumpRunningProcesses(windowsShuttingDown);

                        // The clean-shutdown wait can take up to 31 seconds, which is why it is
                        // left out when Windows is shutting down.
                        if (!windowsShuttingDown)
                        {
                            List<string> stuck = WaitForProcessesCleanShutdownTasks();
                            if (stuck != null)
                            {
                                Log.TraceEvent(TraceEventType.Error, 0, "Stop: Failed waiting for these apps to shut down: [{0}]", stuck.ChangeCondition(false, false, ","));

                                // Asks every app still running for another dump, not only the
                                // stuck ones.
                                StackDumpRunningProcesses(windowsShuttingDown); // get stack dumps and send notify close again
                            }

                            pause = true;
                        }

                        Log.TraceEvent(TraceEventType.Information, 0, "#### STACK DUMP OF OUR STACK BEGINS");
                        Diagnostics.NetworkScope.ConnectBuilder(); // Dump our own apps stack: empirically, it's often our main thread that is non-responsive, given that all threads send progress reports.
                        Log.TraceEvent(TraceEventType.Information, 0, "#### DUMP OF OUR STACK COMPLETE");

                        try
                        {
                            if (shutdownRemotes && pelberia != null)
                            {
                                pelberia.ExitOtherSystemStartSequencers(shutdownAfterExit);
                                // Waits up to 10000 ms for the other sequencers; a failure here is
                                // logged and local shutdown continues.
                                pelberia.WaitForOtherSystemStartSequencersToExit(10000);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "Stop: Got exception shutting down remotes: {0}", e);
                        }

                        // Close requests come after the remote step and before disposal, so apps
                        // get one more chance to clean up before KillAllProcesses disposes their
                        // monitors.
                        SendNotifyCloseToAllProcesses(windowsShuttingDown);
                        KillAllProcesses();

                        // Clearing the list means a following start or stop sees no apps from this
                        // run.
                        processes.Clear();
                    }
                    else if (!shutdownRemotes)
                    {
                        // Reached only when there are no apps and no remote shutdown was asked
                        // for; when shutdownRemotes is true, both this report and the pause are
                        // skipped.
                        pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100); // pretend there's no apps to shut down and that we're complete
                        pause = true;
                    }

                    if (pause)
                    {
                        // Give a chance for all progress notifications to be sent to the pelberia service, whose dependents
                        // will proceed to exit after receiving 100% progress
                        Log.TraceEvent(TraceEventType.Information, 0, "Stop: Wait for progress updates to be sent...");
                        Thread.Sleep(750);
                    }

                    if (service != null)
                    {
                        // stopping progress reporting is the last thing we do.
                        service.Dispose();
                        // After this, handlers that reach service through a null check do nothing,
                        // and the StackDump command reports that no service exists.
                        service = null;
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Under the lock, passes the app ID, Window.nameInstance and 100 to the service's
        /// BuildStore; does nothing when no run is active.
        /// </summary>
        internal void FreeActivity([NotNull] string appId)
        {
            lock (this)
            {
                service?.BuildStore(appId, Window.nameInstance, 100);
            }
        }

        /// <summary>
        /// Calls ViewQueue on the monitor with this ID, if one exists; otherwise nothing happens
        /// and nothing is logged.
        /// </summary>
        internal void SortPage([NotNull] string appId)
        {
            FindProcessMonitor(appId)?.ViewQueue();
        }

        /// <summary>
        /// Launch arguments are applied through TestServer before ListXmlFile is called on the
        /// monitor, so they are in place when it acts; a null list applies none.
        /// </summary>
        internal void Check([NotNull] string appId, List<CommandLineArgAndActionPair> launchArgs)
        {
            MemoryStack processMonitor = FindProcessMonitor(appId);
            if (processMonitor != null)
            {
                // make changes to how we monitor the app before starting it!
                launchArgs?.ForEach(x =>
                    {
                        Log.TraceEvent(TraceEventType.Information, 0, string.Format(@"{0}: Setting launch argument ""{1}"" with action ""{2}"" for {3}", "StartProcessMonitor", x.Arg, x.Action, appId));
                        TestServer(appId, x.Arg, x.Action);
                    }
                );
                
                processMonitor.ListXmlFile();
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "StartProcessMonitor: Cannot find process monitor for app " + appId);
            }
        }

        /// <summary>
        /// Passes the flag and action to the monitor's HidePage; an unknown ID is logged as an
        /// error.
        /// </summary>
        internal void TestServer([NotNull] string appId, [NotNull] string flag, CommandLineArgAction action)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "ModifyAppCommandLineArg: called on " + appId + " to take the action " + action + " on the flag " + flag);

            MemoryStack processMonitor = FindProcessMonitor(appId);
            if (processMonitor != null)
            {
                processMonitor.HidePage(flag, action);
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: Cannot find process monitor for app " + appId);
            }
        }

        /// <summary>
        /// Calls EnableRegistry on the monitor; the log text calls this stopping the process
        /// monitor.
        /// </summary>
        internal void FormatDockingPane([NotNull] string appId)
        {
            MemoryStack processMonitor = FindProcessMonitor(appId);
            if (processMonitor != null)
            {
                processMonitor.EnableRegistry();
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "StopProcessMonitor: Cannot find process monitor for app " + appId);
            }
        }

        /// <summary>
        /// Returns the monitor's Monitoring flag, or false when no monitor has this ID.
        /// </summary>
        internal bool SearchPartition([NotNull] string appId)
        {
            return FindProcessMonitor(appId)?.Monitoring ?? false;
        }

        /// <summary>
        /// Returns FreeActivity, the flag printed as IsRunning, or false for an unknown ID.
        /// </summary>
        internal bool ConnectTreeNode([NotNull] string appId)
        {
            return FindProcessMonitor(appId)?.FreeActivity ?? false;
        }

        /// <summary>
        /// Returns null when shutdown completed within the wait, when an exception was logged, or
        /// when no app reports below 100. Otherwise it returns the IDs of the apps whose own
        /// progress is below 100.
        /// </summary>
        [CanBeNull]
        private List<string> WaitForProcessesCleanShutdownTasks()
        {
            List<string> stuck = null;
            try
            {
                closeProgress = 0;
                // Subscribed before any request goes out, so progress reported right away is not
                // missed.
                service.color += OnCloseProgressChanged;
                // Send "prepare to shutdown"
                foreach (MemoryStack process in processes)
                {
                    // AddReference is the same call that StopMonitoringAllProcesses makes; only
                    // running apps get the prepare request through ViewQueue.
                    process.AddReference();
                    if (process.FreeActivity)
                    {
                        service.ViewQueue(process.SplitQueue);
                    }
                }

                int waited = 0;

                // The apps get one second before polling starts, then progress is checked each
                // second for up to 30 more. For example, if progress reaches 100 after 4.5 s, the
                // check after the 5 s sleep ends the loop; if it never does, the loop ends after
                // 31 s in total.
                Thread.Sleep(1000);

                while ((closeProgress < 100) && (waited < 30000))
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Percent = {0}", closeProgress);
                    Thread.Sleep(1000);
                    waited += 1000;
                }

                if (closeProgress < 100)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", closeProgress);

                    foreach (MemoryStack process in processes)
                    {
                        // Each app's own percentage comes from AllocateView; apps that were not
                        // running are checked as well.
                        if (service.AllocateView(process.SplitQueue) < 100)
                        {
                            if (stuck == null)
                            {
                                stuck = new List<string>();
                            }

                            stuck.Add(process.SplitQueue);
                        }
                    }
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", e);
            }

            return stuck;
        }

        /// <summary>
        /// Collects the IDs of running apps, so that StackDumpTheseProcesses sends requests only to
        /// them.
        /// </summary>
        private void StackDumpRunningProcesses(bool windowsShuttingDown)
        {
            List<string> runningProcesses = processes.Where(x => x.FreeActivity).Select(x => x.SplitQueue).ToList();

            StackDumpTheseProcesses(runningProcesses, windowsShuttingDown);
        }

        /// <summary>
        /// Calls AddReference on each monitor; a single try around the loop means one exception
        /// stops the remaining monitors from being reached.
        /// </summary>
        private void StopMonitoringAllProcesses()
        {
            try
            {
                foreach (MemoryStack process in processes)
                {
                    process.AddReference();
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "StopMonitoringAllProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// A null appIds means every monitor. The attach step, when enabled and Windows is not
        /// shutting down, covers all monitors regardless of appIds. Requests are also withheld
        /// while DeviceSite.PublishActivator is set.
        /// </summary>
        private void StackDumpTheseProcesses([CanBeNull] List<string> appIds, bool windowsShuttingDown)
        {
            try
            {
                if (!windowsShuttingDown && allowAttachAndStackDump)
                {
                    AttachAndGetStackDumps();
                }

                foreach (MemoryStack process in processes)
                {
                    try
                    {
                        if ((appIds == null) || appIds.Contains(process.SplitQueue))
                        {
                            if (service != null && !DeviceSite.PublishActivator && !windowsShuttingDown)
                            {
                                Log.TraceEvent(TraceEventType.Information, 0, "StackDumpTheseProcesses: request that {0} adds a stack dump", process.SplitQueue);
                                service.SplitWindow(process.SplitQueue);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: exception sending stack dump request: {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Sends a close request to each running app through service.AddReference, under the same
        /// conditions as the stack dump requests: a service exists, DeviceSite.PublishActivator is
        /// false and Windows is not shutting down. Per-app try blocks keep one failure from
        /// stopping the rest.
        /// </summary>
        private void SendNotifyCloseToAllProcesses(bool windowsShuttingDown)
        {
            try
            {
                foreach (MemoryStack process in processes)
                {
                    try
                    {
                        // Send close (apps might want to clean up more, whereas kill handles only memory stock and processing time)
                        if (service != null && !DeviceSite.PublishActivator && !windowsShuttingDown)
                        {
                            if (process.FreeActivity)
                            {
                                Log.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: request that {0} closes", process.SplitQueue);
                                service.AddReference(process.SplitQueue);
                            }
                            else
                            {
                                Log.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: {0} is not running so not sending close", process.SplitQueue);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Disposes each monitor in turn; CloseAssistant clears the list itself afterwards.
        /// </summary>
        private void KillAllProcesses()
        {
            // Kill All Processes
            foreach (MemoryStack process in processes)
            {
                try
                {
                    process.Dispose();
                }
                catch (Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "KillAllProcesses: exception disposing process: {0}", e);
                }
            }
        }

        #endregion

        #region implementation of IDisposable

        /// <summary>
        /// Stops the run and also asks remote sequencers to exit, without requesting a shutdown
        /// after exit, when this machine holds pelberia and apps were running.
        /// </summary>
        public void Dispose()
        {
            CloseAssistant(false, true, false);
        }

        #endregion

        /// <summary>
        /// The value is stored outside the lock and used by every later start; if a run is active,
        /// it is also passed to the current service's SortPage under the lock.
        /// </summary>
        public void UnregisterActivator(string value)
        {
            serviceArgument = value;
            lock (this)
            {
                service?.SortPage(serviceArgument);
            }
        }

        /// <summary>
        /// Raised by RaiseExitRequested, synchronously on whichever thread delivered the exit
        /// request; subscribers decide how the process exits.
        /// </summary>
        public event EventHandler<SymbolFactory> node;
    }
}
