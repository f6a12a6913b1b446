/*
 * Supervises the set of configured applications on this machine through one lazily created
 * instance. ToggleToolbar reads the application entries, filters them by machine rank and fitted
 * screens, and wraps each in a MemoryLoader kept in the monitors list. It then starts those marked
 * to autostart and listens for exit requests from the service. ExitView tears everything down in a
 * fixed order: stop monitoring, request stack dumps, wait for clean close, optionally stop remote
 * sequencers, send close notices, then dispose each loader and the service. The monitors list and
 * sequencerService are shared by start, stop, power events, disk insertion and console commands,
 * and most of those paths lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.UtilsLib;
using ControlLayout;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;

namespace SystemStartSequencer
{
    /// <summary>
    /// Only one instance can exist, because the constructor is private and ExtractLine hands out
    /// the single Lazy value. Dispose runs a full stop that also shuts down remote sequencers.
    /// </summary>
    public class FormConverter : IDisposable
    {
        /// <summary>
        /// Arguments of the nextLock event. Both flags are fixed at construction. RemoteShutdown is
        /// true only when the request came through Pelberia (OnPelberiaExitRequested), and false
        /// when it came from the local service.
        /// </summary>
        public class GroupInvoker : EventArgs
        {
            private readonly bool shutdownAfterExit;
            private readonly bool remoteShutdown;
            public GroupInvoker(bool shutdownAfterExit, bool remoteShutdown)
            {
                this.shutdownAfterExit = shutdownAfterExit;
                this.remoteShutdown = remoteShutdown;
            }
            public bool ShutdownAfterExit => shutdownAfterExit;
            public bool RemoteShutdown => remoteShutdown;
        }
        /// <summary>
        /// Seeds allowAttachAndStackDump, so attaching for stack dumps stays off until the
        /// AllowAttach console command turns it on.
        /// </summary>
        private const bool DefaultAllowAttach = false;

        /// <summary>
        /// Raised by RaiseExitRequested. With no subscriber the request is silently dropped,
        /// because the invoke is null-conditional.
        /// </summary>
        public event EventHandler<GroupInvoker> nextLock;
        /// <summary>
        /// The first access runs the private constructor. Lazy's default thread-safe mode means
        /// concurrent first callers all receive the same instance.
        /// </summary>
        public static FormConverter ExtractLine => instance.Value;
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("StartSequencer", SourceLevels.Information);
        /// <summary>
        /// Filled by ToggleToolbar and emptied at the end of ExitView. FindMonitor looks entries up
        /// by ClearDockingPane, and the first match wins if two entries share an ID.
        /// </summary>
        private readonly List<MemoryLoader> monitors;
        private readonly SystemStartSequencerPelberiaServiceManager pelberiaServiceManager;
        private readonly SystemStartSequencerPelberia pelberia;
        /// <summary>
        /// Created by ToggleToolbar, then disposed and set to null at the end of ExitView. Between
        /// a stop and the next start it is null, which is why callers use ?. or check it first.
        /// </summary>
        private PluginSerializer sequencerService;
        /// <summary>
        /// Sub-command group created in RegisterCommands. Each loader built in ToggleToolbar
        /// registers into it through ProcessMemory, so the constructor must create it before any
        /// start.
        /// </summary>
        private PRIRORA.CmdInterp.EmulatorProvider monitorCommands;
        private int closeProgress;//information coming in on how far shutting down: 0 = no progress and 100 = complete.
        /// <summary>
        /// Copied into every loader when it is created, and pushed into existing loaders by
        /// AllowAttach. It also gates AttachAndGetStackDumps on the disk-insert and stop paths.
        /// </summary>
        private bool allowAttachAndStackDump = DefaultAllowAttach;
        /// <summary>
        /// Set by CloseEmulator and handed to SearchEmulator on the next start. A value stored
        /// before ToggleToolbar therefore reaches the new service at creation.
        /// </summary>
        private string serviceArgument = null;
        private static readonly Lazy<FormConverter> instance = new Lazy<FormConverter>(() => new FormConverter());

        /// <summary>
        /// Runs three independent setup steps, each in its own try: Pelberia roles, power-event and
        /// list setup, and disk-manager registration. A failure in one step is logged and does not
        /// skip the next. RegisterCommands sits outside every try, so an exception there escapes
        /// the Lazy factory, and Lazy rethrows it on later accesses too.
        /// </summary>
        private FormConverter()
        {
            try
            {
                // Only one of the two roles is set up. MachineC, or a MachineD without either
                // ProcessUtil flag, hosts the Pelberia service and is controlled remotely.
                // MachineA, or a MachineD with either flag, controls the others. A failure here is
                // only logged, and pelberiaServiceManager and pelberia stay null, so every later use
                // is null-checked.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.MachineC ||
                    (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.MachineD && !ProcessUtil.ViewDialog && !ProcessUtil.SearchMethod))
                {
                    // The two subscriptions route remote exit and stack-dump requests to
                    // OnPelberiaExitRequested and OnPelberiaStackDumpRequested.
                    logger.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia Service So We Can Be Controlled.");
                    pelberiaServiceManager = new SystemStartSequencerPelberiaServiceManager();
                    pelberiaServiceManager.Service.ExitRequested += OnPelberiaExitRequested;
                    pelberiaServiceManager.Service.StackDumpRequested += OnPelberiaStackDumpRequested;
                }

                // The rank is tested again rather than with else. A machine of any rank other than
                // MachineA, MachineC or MachineD gets neither role.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.MachineA ||
                    (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.MachineD && (ProcessUtil.ViewDialog || ProcessUtil.SearchMethod)))
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia So We Can Control.");
                    pelberia = new SystemStartSequencerPelberia();
                }
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception setting up Pelberia: {0}", ex);
            }

            try
            {
                logger.TraceEvent(TraceEventType.Information, 0, $"Constructor: Current directory: {Directory.GetCurrentDirectory()}");
                logger.TraceEvent(TraceEventType.Information, 0, $"Constructor: Executable directory: {ProcessUtil.RebuildDialog}");
                monitors = new List<MemoryLoader>();
                // Suspend and resume are forwarded to whichever service exists when the event
                // arrives. The handler takes the instance lock so it cannot overlap a start or a
                // stop.
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception: {0}", ex);
            }

            // Every disk addition reported by the disk manager calls CheckCopyCurrentRun with that
            // drive's path.
            try
            {
                //1. Connect to disk manager.
                DiskManager diskManager = FileSystemFuncs.DiskMgr; diskManager.DiskAddHandler += CheckCopyCurrentRun;
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Constructor: Error registering with Disk Manager: {0}", ex);
            }
            // Must run before ToggleToolbar, because ToggleToolbar passes monitorCommands to every
            // new loader.
            RegisterCommands();
        }

        #region Private helper methods

        /// <summary>
        /// Works in two passes: FormatTeltanex is called on every monitor first, and only then
        /// LoadPane on each. All monitors are started before any one is waited on. A failure for
        /// one monitor is logged and the loop moves on. Callers invoke this only when
        /// allowAttachAndStackDump is true.
        /// </summary>
        private void AttachAndGetStackDumps()
        {
            foreach (var memoryLoader in monitors)
            {
                try
                {
                    memoryLoader.PrintSolution.FormatTeltanex();
                }
                catch (Exception ex)
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception starting stack dump: {0}", ex);
                }
            }
            foreach (var memoryLoader in monitors)
            {
                try
                {
                    memoryLoader.PrintSolution.LoadPane();
                }
                catch (Exception ex)
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception waiting and writing stack dump: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Sends RebuildEmulator through the service for each running app, then calls JoinWindow
        /// for each app in turn, all sharing one 30-second budget. Everything runs under the
        /// instance lock, so start and stop wait until it finishes.
        /// </summary>
        private void AskAppsToStackDump()
        {
            logger.TraceEvent(TraceEventType.Information, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", monitors.Count);
            lock (this)
            {
                foreach (var memoryLoader in monitors)
                {
                    try
                    {
                        if (memoryLoader.DisposeOutline)
                        {
                            sequencerService.RebuildEmulator(memoryLoader.ClearDockingPane);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", ex);
                    }
                }
                // timeStart measures the whole wait for the final log line. timeout is the budget
                // that shrinks with each join.
                int timeStart = Environment.TickCount;
                // Worked example with three apps: the first join takes 12000 ms, leaving 18000 for
                // the second. If the second uses all 18000, timeout reaches 0 and the third app is
                // skipped. A join that overruns can drive timeout negative, which also skips the
                // rest.
                var timeout = 30000;
                // Iterates every monitor, not only running ones. Each one is joined while budget
                // remains.
                foreach (MemoryLoader memoryLoader in monitors)
                {
                    if (timeout > 0)
                    {
                        try
                        {
                            var timeBegin = Environment.TickCount;
                            sequencerService.JoinWindow(memoryLoader.ClearDockingPane, timeout);
                            timeout -= (Environment.TickCount - timeBegin);
                        }
                        catch (Exception ex)
                        {
                            logger.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", ex);
                        }
                    }
                }
                logger.TraceEvent(TraceEventType.Information, 0,
                    string.Format("AskAppsToStackDump: waited {0}ms for apps to stack dump.",
                        Environment.TickCount - timeStart));
            }
        }

        /// <summary>
        /// Disk-add handler. It acts only when the new drive holds a Begbroke folder. It requests
        /// app stack dumps, optionally attaches, waits up to 30 s for pending output, then copies
        /// the .log and .zip files from RegistryResolver.RegisterPartition into a new subfolder.
        /// The outer catch stops any failure from reaching the disk manager.
        /// </summary>
        private void CheckCopyCurrentRun(string drive)
        {
            try
            {
                logger.TraceEvent(TraceEventType.Information, 0,
                    "CheckCopyCurrentRun: disk \"{0}\" has been added.", drive);
                // With drive "E:\" this gives "E:\Begbroke". Without that folder the method does
                // nothing beyond the first log line.
                var begbroke = Path.Combine(drive, "Begbroke");
                if (Directory.Exists(begbroke))
                {
                    logger.TraceEvent(TraceEventType.Information, 0,
                        "CheckCopyCurrentRun: found dir \"{0}\" on disk.", begbroke);

                    // tell apps to dump their stacks
                    try
                    {
                        // Done before the copy so the requested dumps can land in the log files
                        // about to be copied. A failure here is logged and the copy still goes
                        // ahead.
                        AskAppsToStackDump();
                    }
                    catch (Exception ex)
                    {
                        logger.TraceEvent(TraceEventType.Error, 0,
                            "CheckCopyCurrentRun: error asking apps to stack dump: {0}", ex);
                    }

                    if (allowAttachAndStackDump)
                    {
                        try
                        {
                            AttachAndGetStackDumps();
                        }
                        catch (Exception ex)
                        {
                            logger.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", ex);
                        }
                    }

                    var timeStart = Environment.TickCount;
                    int timeout = 30000;
                    // Gives the dumps requested above up to 30000 ms to be written before the
                    // files are copied.
                    TelnetAndSeverityInit.WaitForOutputToComplete(timeout);
                    var timeEnd = Environment.TickCount;
                    logger.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", timeEnd - timeStart);

                    // If the log directory is missing, the method returns before creating the
                    // timestamped subfolder.
                    var registryLogs = new DirectoryInfo(RegistryResolver.RegisterPartition);
                    if (!registryLogs.Exists)
                    {
                        logger.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        return;
                    }
                    // One subfolder per insertion, named after the local time to the second. Two
                    // insertions within the same second share a folder.
                    begbroke = Path.Combine(begbroke, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                    if (!Directory.Exists(begbroke))
                    {
                        Directory.CreateDirectory(begbroke);
                    }

                    // copy all log and zip files from the log directory
                    foreach (var file in registryLogs.EnumerateFiles().Where(logFile => logFile.Extension == ".log" || logFile.Extension == ".zip"))
                    {
                        try
                        {
                            // Files already present in the target are skipped, so a shared folder
                            // does not make CopyTo throw. The extension filter above is
                            // case-sensitive, so ".LOG" is not copied. A failure on one file is
                            // logged as a warning and the rest are still copied.
                            var newName = Path.Combine(begbroke, file.Name);
                            if (!File.Exists(newName))
                            {
                                file.CopyTo(newName);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", file.FullName, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", ex);
            }
        }

        /// <summary>
        /// Builds the "StartSequencer" console group with four commands and the nested MONitor
        /// group, then hands the group to the AddinEventArgs singleton.
        /// </summary>
        private void RegisterCommands()
        {
            // register commands
            EmulatorProvider commands = new EmulatorProvider("StartSequencer", "Start Sequencer Diagnostics");
            commands.RebuildDialog(new PartitionTree("StackDump", "<appId> Use Stackdump.exe to dump app's stack to our logfile",
                StackDump, 
                new Project("appid", "Application ID")));
            commands.RebuildDialog(new PartitionTree("STats", "Show stats for all apps", ShowStats));
            commands.RebuildDialog(new PartitionTree("AllowAttach", "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe", 
                AllowAttach, new DriveList("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));
            commands.RebuildDialog(new PartitionTree("List", "List the apps' IDs &c.", ListApps));
            // The assignment inside the call keeps a reference to the MONitor group for
            // ToggleToolbar to pass to each loader.
            commands.RebuildDialog(monitorCommands = new EmulatorProvider("MONitor", "Process monitor commands - change how an individual app is managed."));

            Singleton<AddinEventArgs>.Instance.ClearDockingPane(commands);
        }

        /// <summary>
        /// Prints one block per monitor in list order. With no monitors only the header is printed.
        /// </summary>
        private void ListApps()
        {
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");
            foreach (MemoryLoader loader in monitors)
            {
                Console.WriteLine();
                Console.WriteLine("ID: {0}", loader.ClearDockingPane);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", loader.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", loader.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", loader.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", loader.SelectBuilder);
                Console.WriteLine("    IsRunning {0}", loader.DisposeOutline);
            }
        }

        /// <summary>
        /// Without an "allow" argument it only prints the current setting. With one, it stores the
        /// value and copies it into every existing loader. Loaders created later receive it through
        /// their constructor.
        /// </summary>
        private void AllowAttach(StubLoader args)
        {
            if (args.ViewTeltanex("allow"))
            {
                args.HideSymbol("allow", out allowAttachAndStackDump);
                foreach (var loader in monitors)
                {
                    loader.AllowAttchAndGetStackDump = allowAttachAndStackDump;
                }
            }
            Console.WriteLine("Allow attach and stack dump is set to {0}", allowAttachAndStackDump);
        }

        /// <summary>
        /// Needs a running service but then drives the loader's PrintSolution directly, with
        /// FormatTeltanex followed by LoadPane. It does not check allowAttachAndStackDump. An
        /// unknown ID prints a message instead of throwing.
        /// </summary>
        private void StackDump(StubLoader args)
        {
            if (sequencerService == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }
            args.BuildQueue("appid", out var processName);
            var loader = FindMonitor(processName);
            if (loader != null)
            {
                loader.PrintSolution.FormatTeltanex();
                loader.PrintSolution.LoadPane();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", processName);
            }
        }

        /// <summary>
        /// One try surrounds the whole loop, so an exception from one loader also skips every
        /// loader after it, and is logged.
        /// </summary>
        private void ShowAllMemoryStats()
        {
            try
            {
                foreach (var memoryLoader in monitors)
                {
                    memoryLoader.PrintSolution.RegisterPage();
                    Console.WriteLine();
                }
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", ex);
            }
        }
        private void ShowStats()
        {
            ShowAllMemoryStats();
        }
        #endregion

        /// <summary>
        /// Exact, case-sensitive match on ClearDockingPane. Returns null when no monitor has that
        /// ID, which every caller below handles.
        /// </summary>
        private MemoryLoader FindMonitor(string appId)
        {
            return monitors.FirstOrDefault(monitor => monitor.ClearDockingPane == appId);
        }
        /// <summary>
        /// Only Suspend and Resume are handled. Other modes such as StatusChange fall through the
        /// switch unchanged. With no service both cases only log.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            lock (this)
            {
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                        logger.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Suspending ...");
                        sequencerService?.PrintSolution();
                        break;
                    case PowerModes.Resume:
                        logger.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Resuming ...");
                        sequencerService?.BuildAssistant();
                        break;
                }
            }
        }
        /// <summary>
        /// Passed to SearchEmulator as the exit-progress callback. The percent is relayed to
        /// Pelberia only where the service manager exists, that is on the controlled machines.
        /// </summary>
        private void OnExitProgress(int percent)
        {
            pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(percent);
        }
        /// <summary>
        /// Starts a fresh run. It first stops any previous run locally, without Windows shutdown,
        /// remote shutdown or shutdown after exit, and then creates the service under the lock.
        /// ExitView takes the lock itself, so it is called before this method's lock.
        /// </summary>
        public void ToggleToolbar(OutlineProvider progressCallback)
        {
            ExitView(false, false, false);   //just in case
            lock (this)
            {
                logger.TraceEvent(TraceEventType.Information, 0, "Start: Starting...");
                // pelberia may be null on machines that only host the service, and serviceArgument
                // may be null if CloseEmulator was never called.
                sequencerService = PluginSerializer.SearchEmulator(progressCallback, new OutlineProvider(OnExitProgress), pelberia, serviceArgument);

                try
                {
                    // Each application element needs both id and path. Elements missing either are
                    // logged and skipped, and the loop moves on to the next.
                    foreach (var application in Singleton<FunctionSet>.Instance.ApplicationXElements)
                    {
                        var idAttr = application.Attribute("id");
                        var pathAttr = application.Attribute("path");
                        if (idAttr == null || pathAttr == null)
                        {
                            logger.TraceEvent(TraceEventType.Error, 0, "Start: Could not parse 'id' and/or 'path' attribute for 'application' node.");
                            continue;
                        }

                        var processName = pathAttr.Value;
                        // Rooted paths are used as given. Relative ones are resolved through
                        // ProcessUtil.TestAddin.
                        if (!Path.IsPathRooted(processName))
                        {
                            processName = ProcessUtil.TestAddin(processName);
                        }

                        var argsAttr = application.Attribute("args");
                        var startDelayAttr = application.Attribute("startdelay");
                        var progressAttr = application.Attribute("progress");
                        var restartOnCriticalAttr = application.Attribute("restartoncritical");
                        var restartOnUnresponsiveAttr = application.Attribute("restartonunresponsive");
                        var onlyRanksAttr = application.Attribute("onlyranks");
                        var screenNofittedAttr = application.Attribute("ifscreenpresent");
                        var ifscreenpresentAttr = application.Attribute("ifhasscreenid");
                        var autostartAttr = application.Attribute("autostart");
                        // An empty list means the entry applies to every rank.
                        var ranks = new List<MachineRank>();

                        if (onlyRanksAttr != null)
                        {
                            logger.TraceEvent(TraceEventType.Information, 0, "Start: Found onlyranks attribute for AppID {0} \"{1}\"", idAttr.Value, onlyRanksAttr.Value);
                            // Splits on single spaces, so a double space yields an empty candidate
                            // that fails to parse and is logged. If every candidate fails, ranks
                            // stays empty and the entry then runs on every rank. Enum.TryParse
                            // here is case-sensitive and also accepts numeric strings.
                            foreach (var candidate in onlyRanksAttr.Value.Split(' '))
                            {
                                if (Enum.TryParse(candidate, out MachineRank rank))
                                {
                                    ranks.Add(rank);
                                }
                                else
                                {
                                    logger.TraceEvent(TraceEventType.Error, 0, "Start: Unrecognised Machine Rank for AppID {0} \"{1}\"", idAttr.Value, candidate);
                                }
                            }
                        }
                        // Example: onlyranks="MachineA MachineD" on a MachineC skips the entry
                        // without any log line.
                        if (ranks.Count == 0 || ranks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                        {
                            string addArgs = null;
                            // ifscreenpresent takes a minimum screen count and ifhasscreenid takes
                            // a ScreenID name. The count is checked first. Failing either check
                            // leaves the app out of monitors entirely, so it is never started,
                            // listed or stopped.
                            if (screenNofittedAttr != null && !HasAtLeastNumberOfScreensFitted(screenNofittedAttr.Value))
                            {
                                logger.TraceEvent(TraceEventType.Error, 0, $"ifscreenpresent {screenNofittedAttr.Value} didn't find valid screen");
                            }
                            else if (ifscreenpresentAttr != null && !HasScreenIdFitted(ifscreenpresentAttr.Value))
                            {
                                logger.TraceEvent(TraceEventType.Information, 0, $"ifhasscreenid {ifscreenpresentAttr.Value} did not find valid screen.");
                            }
                            else
                            {
                                // A missing autostart attribute means true. Otherwise any casing
                                // of "true" means true and anything else means false.
                                var autoStart = autostartAttr == null || (autostartAttr != null && autostartAttr.Value.ToLower() == "true");
                                var generator = sequencerService.SearchMethod(idAttr.Value);
                                // Defaults to the autostart value. An explicit progress value
                                // counts only if it is exactly lowercase "true".
                                generator.IncludeInProgress = progressAttr == null ? autoStart : progressAttr.Value == "true";
                                var arguments = argsAttr?.Value ?? "";
                                if (!string.IsNullOrEmpty(addArgs))
                                {
                                    arguments += addArgs;
                                }
                                // The process name is the file name without its extension, so
                                // "C:\Apps\Viewer.exe" is matched against running processes named
                                // "Viewer".
                                if (!autoStart && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)).Any())
                                {
                                    // Default is don't start if already running so good that we can enforce this
                                    autoStart = true;
                                }
                                // The working directory is the executable's own folder. A
                                // startdelay that is missing or not an integer becomes 0. Both
                                // restart flags accept "true" in any casing.
                                var loader = new MemoryLoader(processName, arguments, Path.GetDirectoryName(processName), false, generator, sequencerService, allowAttachAndStackDump)
                                {
                                    SelectBuilder = startDelayAttr != null && int.TryParse(startDelayAttr.Value, out var startDelay) ? startDelay : 0,
                                    RestartOnCritical = restartOnCriticalAttr != null && restartOnCriticalAttr.Value.ToLower() == "true",
                                    RestartOnUnresponsive = restartOnUnresponsiveAttr != null && restartOnUnresponsiveAttr.Value.ToLower() == "true",
                                    AutoStart = autoStart
                                };
                                // Registers the app's own commands under MONitor before the app
                                // joins the list. The handler subscribed next forwards the app's
                                // rootLock events to the service's BuildDisk.
                                loader.ProcessMemory(monitorCommands);
                                monitors.Add(loader);
                                loader.PrintSolution.rootLock += sequencerService.BuildDisk;//forward on shutdown event from app to System Start Sequencer
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while reading aborts the remaining entries, but loaders already
                    // added are still started below.
                    logger.TraceEvent(TraceEventType.Critical, 0, "Start:Could not read configuration with {0}", ex);
                }

                //3. start all process with AutoStart = true
                foreach (var memoryLoader in monitors)
                {
                    // Starting happens only after all entries are parsed. A failure starting one
                    // app is logged and the next is still tried.
                    try
                    {
                        if (memoryLoader.AutoStart)
                        {
                            memoryLoader.ExtractComponent();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", ex);
                    }
                }
                // Subscribed on each newly created service, so an exit request from it reaches
                // OnRequestExitReceived and then nextLock.
                sequencerService.font += OnRequestExitReceived;
            }
        }

        /// <summary>
        /// Parses the name case-insensitively. A name that is not a ScreenID value is logged and
        /// counts as not fitted.
        /// </summary>
        private bool HasScreenIdFitted(string screenId)
        {
            if (Enum.TryParse(screenId, true, out ScreenID screenType))
            {
                return ScreenConfiguration.Instance.HasScreenType(screenType);
            }
            logger.TraceEvent(TraceEventType.Error, 0, "HasScreenIdFitted: failed to enumerate \"" + screenId + "\" to ScreenID");
            return false;
        }

        /// <summary>
        /// Example: "2" with three screens gives 2 &lt;= 3, so true. "0" or any negative number
        /// always passes. A non-number is logged and returns false. The result is also echoed to
        /// the console.
        /// </summary>
        private bool HasAtLeastNumberOfScreensFitted(string screens)
        {
            if (int.TryParse(screens, out int atLeastScreens))
            {
                var fitted = atLeastScreens <= ScreenConfiguration.Instance.GetScreens().Count;
                Console.WriteLine($"Got screen number {atLeastScreens} fitted {fitted}");
                return fitted;
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "HasAtLeastNumberofScreensFitted: Invalid screen number \"{0}\"", screens);
            }
            return false;
        }

        /// <summary>
        /// Receives the close percentage from the service. WaitForProcessesCleanShutdownTasks polls
        /// the value, and it is not locked.
        /// </summary>
        private void OnCloseProgress(int percent)
        {
            closeProgress = percent;
        }
        private void RaiseExitRequested(bool shutdownAfterExit, bool remoteShutdown)
        {
            nextLock?.Invoke(this, new GroupInvoker(shutdownAfterExit, remoteShutdown));
        }
        /// <summary>
        /// The request arrived through the local service, so remoteShutdown is false and only the
        /// shutdown-after-exit flag is passed on.
        /// </summary>
        private void OnRequestExitReceived(object sender, ActionStream e)
        {
            logger.TraceEvent(TraceEventType.Information, 0, "OnRequestExitReceived: Shutdown Request Received");
            RaiseExitRequested(e.ShutdownAfterExit, false);
        }
        /// <summary>
        /// Passes the request on only if NetworkGroupManager allows remote shutdown. Otherwise it
        /// reports 100 percent at once so the remote side need not wait.
        /// </summary>
        private void OnPelberiaExitRequested(object sender, SystemStartSequencerPelberiaService.ExitRequestedEventArgs e)
        {
            logger.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Received");
            if (NetworkGroupManager.Instance.CanPerformRemoteShutdown())
            {
                RaiseExitRequested(e.Shutdown, true); //all systemstartsequencer instances are started at the same time => shutdown should be faster
            }
            else
            {
                //not allowed so just tell pelberia to kill the client/slaves
                pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
            }
        }

        /// <summary>
        /// The request is dropped with an error when no service exists, for example between a stop
        /// and the next start.
        /// </summary>
        private void OnPelberiaStackDumpRequested(object sender, EventArgs e)
        {
            if (sequencerService != null)
            {
                sequencerService.RequestCompleteStackDump();
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed.");
            }
        }

        /// <summary>
        /// Never throws, because everything is wrapped and logged. windowsShuttingDown skips the
        /// clean-close wait, and makes the dump requests and close notices send nothing. Remote
        /// sequencers are stopped only when this machine has apps, shutdownRemotes is set and the
        /// controller role exists. With no apps and shutdownRemotes false, it reports 100 to
        /// Pelberia instead.
        /// </summary>
        public void ExitView(bool windowsShuttingDown, bool shutdownRemotes, bool shutdownAfterExit)
        {
            try
            {
                logger.TraceEvent(TraceEventType.Information, 0, "Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes);

                lock (this)
                {
                    // The service's RemoveAspect is called before anything touches the monitors.
                    sequencerService?.RemoveAspect();

                    var timeToWait = false;
                    if (this.monitors.Count > 0)
                    {
                        // Stats are printed while the apps are still monitored and running, before
                        // any of them is asked to stop.
                        ShowStats();
                        StopMonitoringAllProcesses();
                        StackDumpRunningProcesses(windowsShuttingDown);
                        if (!windowsShuttingDown)
                        {
                            // if windows is shutting down then don't wait for UI sessions to close
                            List<string> apps = WaitForProcessesCleanShutdownTasks();
                            if (apps != null)
                            {
                                logger.TraceEvent(TraceEventType.Error, 0, "Stop: Failed waiting for these apps to shut down: [{0}]", AssemblyLayout.RemovePlugin(apps, false, false, ","));
                                StackDumpRunningProcesses(windowsShuttingDown);
                            }

                            timeToWait = true;
                        }

                        // The marker lines bracket DeploymentTable.SplitClient so its output can
                        // be found in the log.
                        logger.TraceEvent(TraceEventType.Information, 0, "#### STACK DUMP OF OUR STACK BEGINS");
                        DeploymentTable.SplitClient();
                        logger.TraceEvent(TraceEventType.Information, 0, "#### DUMP OF OUR STACK COMPLETE");

                        try
                        {
                            // Only a machine with the controller role has pelberia. It waits at
                            // most 10000 ms for the other sequencers to exit.
                            if (shutdownRemotes && pelberia != null)
                            {
                                pelberia.ExitOtherSystemStartSequencers(shutdownAfterExit); //if Windows is shutting down, then remote services will exit in any case
                                pelberia.WaitForOtherSystemStartSequencersToExit(10000);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.TraceEvent(TraceEventType.Error, 0, "Stop: Got exception shutting down remotes: {0}", ex);
                        }

                        // Close notices go out first, then every loader is disposed. Clearing the
                        // list makes a later start or stop see no apps.
                        SendNotifyCloseToAllProcesses(windowsShuttingDown);
                        KillAllProcesses();
                        this.monitors.Clear();
                    }
                    else if (!shutdownRemotes)
                    {
                        //no apps to shutdown but request is from one of the displays - make Pelberia kill the client as his remote shutdown command will never be sent
                        this.pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
                        timeToWait = true;
                    }

                    // The 750 ms pause runs only on the paths that set timeToWait, giving Pelberia
                    // time to read the last progress messages.
                    if (timeToWait)
                    {
                        logger.TraceEvent(TraceEventType.Information, 0, "Stop: Wait for progress updates to be sent...");
                        Thread.Sleep(750); //wait for Pelberia to read last progress update messages
                    }
                    // The service is disposed and set to null even when there were no apps, so a
                    // later start always creates a new one.
                    if (sequencerService != null)
                    {
                        sequencerService.Dispose();
                        sequencerService = null;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", ex);
            }
        }
        /// <summary>
        /// Forwards the app ID with ConnectionSite.currentData and 100 to the service under the
        /// lock. Without a service this is a no-op.
        /// </summary>
        internal void DisposeOutline(string appId)
        {
            lock (this)
            {
                sequencerService?.ProcessView(appId, ConnectionSite.currentData, 100);
            }
        }
        /// <summary>
        /// An unknown app ID does nothing.
        /// </summary>
        internal void ExtractComponent(string appId)
        {
            FindMonitor(appId)?.HideEmulator();
        }
        /// <summary>
        /// Applies each argument change through SearchMethod, then calls UpdateLine. A null list
        /// skips straight to UpdateLine. An unknown app is only logged, and no changes are applied.
        /// </summary>
        internal void ViewDialog(string appId, List<PRIRORA.SystemStartSequencerService.CommandLineArgAndActionPair> argActions)
        {
            var loader = FindMonitor(appId);
            if (loader != null)
            {
                argActions?.ForEach(CloneServer);
                // if we add command-line arguments then restart IF the application has exited
                loader.UpdateLine();
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "StartProcessMonitor: Cannot find process monitor for app " + appId);
            }

            void CloneServer(PRIRORA.SystemStartSequencerService.CommandLineArgAndActionPair pair)
            {
                logger.TraceEvent(TraceEventType.Information, 0,
                    $"{"StartProcessMonitor"}: Setting launch argument \"{pair.Arg}\" with action \"{pair.Action}\" for {appId}");
                SearchMethod(appId, pair.Arg, pair.Action);
            }
        }
        /// <summary>
        /// Looks up the loader and passes the argument and action to FormatDockingPane. An unknown
        /// app ID is logged and nothing else happens.
        /// </summary>
        internal void SearchMethod(string appId, string arg, PRIRORA.SystemStartSequencerService.CommandLineArgAction action)
        {
            logger.TraceEvent(TraceEventType.Information, 0, "ModifyAppCommandLineArg: called on " + appId + " to take the action " + action.ToString() + " on the flag " + arg);
            var loader = FindMonitor(appId);
            if (loader != null)
            {
                loader.FormatDockingPane(arg, action);
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: Cannot find process monitor for app " + appId);
            }
        }
        /// <summary>
        /// Calls DisposeProject on the matching loader. An unknown app ID is only logged.
        /// </summary>
        internal void DeployConnection(string appId)
        {
            var loader = FindMonitor(appId);
            if (loader != null)
            {
                loader.DisposeProject();
            }
            else
            {
                logger.TraceEvent(TraceEventType.Error, 0, "StopProcessMonitor: Cannot find process monitor for app " + appId);
            }
        }
        /// <summary>
        /// Both queries return false for an unknown app ID instead of throwing.
        /// </summary>
        internal bool PrintSolution(string appId) => FindMonitor(appId)?.Monitoring ?? false;
        internal bool BuildAssistant(string appId) => FindMonitor(appId)?.DisposeOutline ?? false;

        /// <summary>
        /// Returns null when close progress reached 100, or when an exception occurred. Otherwise
        /// it returns the IDs of apps whose individual progress from InsertDirectory is below 100.
        /// </summary>
        private List<string> WaitForProcessesCleanShutdownTasks()
        {
            List<string> stillRunningApps = null;
            try
            {
                // Resetting to 0 first keeps a 100 left over from an earlier run from ending the
                // wait at once.
                closeProgress = 0;
                sequencerService.lastWindow += OnCloseProgress;

                foreach (var memoryLoader in monitors)
                {
                    // Each loader's FindDevice is called for every app, and the service's
                    // HideEmulator only for running ones.
                    memoryLoader.FindDevice();
                    if (memoryLoader.DisposeOutline)
                    {
                        sequencerService.HideEmulator(memoryLoader.ClearDockingPane);
                    }
                }

                var milli = 0;
                // The total wait is bounded at about 31 s: one initial second, then at most 30
                // one-second polls. Example: if progress reaches 100 at 4.5 s, the check at about
                // 5 s ends the loop.
                Thread.Sleep(1000); // don't let the process exit too quickly so Pelberia sees the value
                while (closeProgress < 100 && milli < 30000)
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Percent = {0}", closeProgress);
                    Thread.Sleep(1000);
                    milli += 1000;
                }
                if (closeProgress < 100)
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", closeProgress);

                    foreach (var memoryLoader in monitors)
                    {
                        if (sequencerService.InsertDirectory(memoryLoader.ClearDockingPane) < 100)
                        {
                            if (stillRunningApps == null)
                            {
                                stillRunningApps = new List<string>();
                            }
                            stillRunningApps.Add(memoryLoader.ClearDockingPane);
                        }
                    }
                }
                else
                {
                    logger.TraceEvent(TraceEventType.Information, 0,
                        "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", ex);
            }
            return stillRunningApps;
        }
        /// <summary>
        /// Passes the IDs of currently running apps. An empty list means no app gets a request,
        /// unlike null, which would mean all apps.
        /// </summary>
        private void StackDumpRunningProcesses(bool windowsShuttingDown)
        {
            var list = monitors.Where(monitor => monitor.DisposeOutline).Select(monitor => monitor.ClearDockingPane).ToList();
            StackDumpTheseProcesses(list, windowsShuttingDown);
        }
        /// <summary>
        /// One try covers the loop, so an exception from one loader skips the loaders after it.
        /// </summary>
        private void StopMonitoringAllProcesses()
        {
            try
            {
                foreach (var memoryLoader in monitors)
                {
                    memoryLoader.FindDevice();
                }
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "StopMonitoringAllProcesses: Failed with exception: {0}", ex);
            }
        }
        /// <summary>
        /// Attaching happens only when Windows is not shutting down and attach is allowed. A dump
        /// request is sent to an app only when its ID is listed (null means all), a service exists,
        /// Windows is not shutting down and DeploymentProvider.GenerateActivator is false. A
        /// failure for one app is logged and the loop continues.
        /// </summary>
        private void StackDumpTheseProcesses(List<string> appIds, bool windowsShuttingDown)
        {
            try
            {
                if (!windowsShuttingDown && allowAttachAndStackDump)
                {
                    AttachAndGetStackDumps();
                }

                foreach (var memoryLoader in this.monitors)
                {
                    try
                    {
                        if (appIds == null || (appIds != null && appIds.Contains(memoryLoader.ClearDockingPane)))
                        {
                            if (sequencerService != null && !windowsShuttingDown && !DeploymentProvider.GenerateActivator)
                            {
                                logger.TraceEvent(TraceEventType.Information, 0,
                                    "StackDumpTheseProcesses: request that {0} adds a stack dump", memoryLoader.ClearDockingPane);
                                sequencerService.RebuildEmulator(memoryLoader.ClearDockingPane);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.TraceEvent(TraceEventType.Error, 0,
                            "StackDumpTheseProcesses: exception sending stack dump request: {0}", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: Failed with exception: {0}", ex);
            }
        }
        /// <summary>
        /// Uses the same three conditions as the dump requests: a service, no Windows shutdown and
        /// GenerateActivator false. Only running apps are sent FindDevice. Stopped apps are only
        /// logged.
        /// </summary>
        private void SendNotifyCloseToAllProcesses(bool windowsShuttingDown)
        {
            try
            {
                foreach (var memoryLoader in monitors)
                {
                    try
                    {
                        if (sequencerService != null && !windowsShuttingDown && !DeploymentProvider.GenerateActivator)
                        {
                            if (memoryLoader.DisposeOutline)
                            {
                                logger.TraceEvent(TraceEventType.Information, 0,
                                    "SendNotifyCloseToAllProcesses: request that {0} closes", memoryLoader.ClearDockingPane);
                                sequencerService.FindDevice(memoryLoader.ClearDockingPane);
                            }
                            else
                            {
                                logger.TraceEvent(TraceEventType.Information, 0,
                                    "SendNotifyCloseToAllProcesses: {0} is not running so not sending close", memoryLoader.ClearDockingPane);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.TraceEvent(TraceEventType.Error, 0,
                            "SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0,
                    "SendNotifyCloseToAllProcesses: Failed with exception: {0}", ex);
            }
        }
        /// <summary>
        /// Disposes every loader. A failure on one is logged and the others are still disposed.
        /// ExitView clears the list afterwards.
        /// </summary>
        private void KillAllProcesses()
        {
            foreach (var memoryLoader in monitors)
            {
                try
                {
                    memoryLoader.Dispose();
                }
                catch (Exception ex)
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "KillAllProcesses: exception disposing process: {0}", ex);
                }
            }
        }
        /// <summary>
        /// Full stop that also shuts down remote sequencers. It does not treat this as a Windows
        /// shutdown and does not request shutdown after exit.
        /// </summary>
        public void Dispose()
        {
            ExitView(false, true, false);
        }

        /// <summary>
        /// The value is stored outside the lock so that even without a service the next start
        /// receives it. A running service gets it at once through ExtractComponent.
        /// </summary>
        public void CloseEmulator(string value)
        {
            serviceArgument = value;
            lock (this)
            {
                sequencerService?.ExtractComponent(serviceArgument);
            }
        }
    }
}
