/*
 * Runs one lazily created instance that owns a TreeNodeInvoker service and one PluginService per
 * configured application, keyed by the application's id attribute. BuildDrive first runs the
 * teardown in OpenSymbol, then creates the service, builds monitors from the application elements
 * in ProcessXml and calls TestMemory on those marked AutoStart; ListOptions later rereads the
 * configuration and repeats this for monitors not already running. OpenSymbol tears down in a
 * fixed order: stats, EditView on every monitor, stack dumps, a wait for clean close, its own
 * stack dump, remote sequencers, close requests, monitor disposal and finally service disposal.
 * The monitors dictionary is guarded by monitorsLock, while service and the start and stop
 * sequences are serialised by locking the instance. The constructor also registers console
 * diagnostics commands and a disk-added handler that copies current log files onto a removable
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.Platform;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;

namespace SystemStartSequencer
{
    /// <summary>
    /// Single instance reached only through BuildTextFile, because the constructor is private;
    /// Dispose runs the full OpenSymbol teardown with remote shutdown requested.
    /// </summary>
    public class MethodProvider : IDisposable
    {
        /// <summary>
        /// Holds at most one monitor per id: ProcessXml skips ids already present, and only
        /// OpenSymbol clears the dictionary, so an id can be added again only after a stop. Read it
        /// through GetMonitors or FindMonitor, which take monitorsLock.
        /// </summary>
        private readonly Dictionary<string, PluginService> monitors = new Dictionary<string, PluginService>();

        /// <summary>
        /// Set only on machines that accept control, and null everywhere else, which is why every
        /// use goes through the null-conditional operator.
        /// </summary>
        private readonly SystemStartSequencerPelberiaServiceManager pelberiaServiceManager;

        private readonly SystemStartSequencerPelberia pelberia;
        private static readonly System.Diagnostics.TraceSource trace = new SeverityTraceSource("StartSequencer", SourceLevels.Information);
        /// <summary>
        /// Null before BuildDrive and after OpenSymbol, and assigned or cleared only while the
        /// instance is locked. Most readers check for null, but ProcessXml dereferences it
        /// directly, so ProcessXml must only run after BuildDrive has created it.
        /// </summary>
        private TreeNodeInvoker service;

        /// <summary>
        /// The MONitor level created in RegisterCommands; each monitor adds its own commands under
        /// it in ProcessXml.
        /// </summary>
        private CmdLevel monitorCmdLevel;
        /// <summary>
        /// Written by OnCloseProgress from the service's previousKeywords event and polled by
        /// WaitForProcessesCleanShutdownTasks until it reaches 100.
        /// </summary>
        private int closeProgress;

        /// <summary>
        /// False until the AllowAttach command sets it; it gates the attach-style stack dumps in
        /// CheckCopyCurrentRun and StackDumpTheseProcesses and is copied into every monitor
        /// ProcessXml creates.
        /// </summary>
        private bool allowAttach;
        /// <summary>
        /// Stored by DeleteProject and passed to TreeNodeInvoker.Navigate on the next BuildDrive.
        /// </summary>
        private string serviceArgument;
        /// <summary>
        /// Guards only the monitors dictionary. OpenSymbol and BuildDrive take it while already
        /// holding the instance lock, so new code that needs both locks should take them in that
        /// same order.
        /// </summary>
        private object monitorsLock = new object();

        /// <summary>
        /// The Lazy default is thread-safe, so the constructor runs once on the first BuildTextFile
        /// access; if it throws, the Lazy caches that exception and rethrows it on every later
        /// access.
        /// </summary>
        private static readonly Lazy<MethodProvider> instance = new Lazy<MethodProvider>(() => new MethodProvider());

        /// <summary>
        /// Each setup step has its own try, so a failure in one is logged and the rest still run;
        /// RegisterCommands is outside any try, so its exceptions leave the constructor.
        /// </summary>
        private MethodProvider()
        {
            try
            {
                // Satellites, and SatelliteIfConsole machines that are neither on a console nor
                // pretending to be, host the pelberia service so that another machine can tell them
                // to exit or stack dump. The two rank tests are exact opposites for
                // SatelliteIfConsole, so such a machine sets up exactly one of the two roles.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Satellite
                    || (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.SatelliteIfConsole
                        && !PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole
                        && !PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole))
                {
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "Constructor: Start Pelberia Service So We Can Be Controlled.");
                    pelberiaServiceManager = new SystemStartSequencerPelberiaServiceManager();
                    // An exit request arriving through the service reaches
                    // OnPelberiaExitRequested, which raises previousKeywords only if remote
                    // shutdown is allowed on this machine.
                    pelberiaServiceManager.Service.ExitRequested += OnPelberiaExitRequested;
                    // A stack dump request arriving through the service is passed on to the
                    // service in OnPelberiaStackDumpRequested, and is only logged while no service
                    // exists.
                    pelberiaServiceManager.Service.StackDumpRequested += OnPelberiaStackDumpRequested;
                }

                // Masters, and SatelliteIfConsole machines on a console, create the pelberia client
                // that drives the other sequencers; this is the only place pelberia is assigned, so
                // it stays null on pure satellites and the remote-shutdown step in OpenSymbol is
                // then skipped.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Master
                    || (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.SatelliteIfConsole
                        && (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole || PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole)))
                {
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "Constructor: Start Pelberia So We Can Control.");
                    pelberia = new SystemStartSequencerPelberia();
                }
            }
            catch (Exception e)
            {
                // One catch covers both role blocks, so an exception while setting up the
                // accepting role also skips creating the pelberia client.
                trace.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception setting up Pelberia: {0}", e);
            }

            try
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "Constructor: Current directory: " + Directory.GetCurrentDirectory());
                trace.TraceEvent(TraceEventType.Information, 0,
                    "Constructor: Executable directory: " + ProcessUtil.ExecutableDirectory);
                // The handler runs on the system events thread and locks the instance before it
                // touches service.
                SystemEvents.PowerModeChanged += OnPowerModeChanged;
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception: {0}", e);
            }


            try
            {
                // The disk manager calls CheckCopyCurrentRun with the root of each disk that is
                // added, for the lifetime of the instance.
                FileSystemFuncs.DiskMgr.DiskAddHandler += CheckCopyCurrentRun;
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Constructor: Error registering with Disk Manager: {0}", e);
            }

            // Builds and registers the diagnostics commands; being outside any try, an exception
            // here propagates out of the constructor and therefore out of the Lazy.
            RegisterCommands();
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can loop over it, and call into
        /// monitors, without holding monitorsLock while ProcessXml adds entries or OpenSymbol
        /// clears them.
        /// </summary>
        private PluginService[] GetMonitors() { lock (monitorsLock) { return monitors.Values.ToArray(); } }
        
        /// <summary>
        /// The only way to reach the instance; the first access runs the constructor.
        /// </summary>
        public static MethodProvider BuildTextFile => instance.Value;
        
        /// <summary>
        /// Raised through RaiseExitRequested, with RemoteShutdown false for a request from the
        /// local service and true for one from a controlling machine.
        /// </summary>
        public event EventHandler<BookmarkSettings> previousKeywords;

        /// <summary>
        /// Works in two passes over the same snapshot: DisposeDomain is called on every monitor's
        /// QuoteTemplate before AllocateMenuItem is called on any of them, so all dumps are begun
        /// before any is waited for. A failure for one monitor is logged and the loop moves on to
        /// the next.
        /// </summary>
        private void AttachAndGetStackDumps()
        {
            foreach (PluginService p in GetMonitors())
            {
                try
                {
                    p.QuoteTemplate.DisposeDomain();
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception starting stack dump: {0}", e);
                }
            }

            foreach (PluginService p in GetMonitors())
            {
                try
                {
                    p.QuoteTemplate.AllocateMenuItem();
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception waiting and writing stack dump: {0}", e);
                }
            }
        }

        /// <summary>
        /// First asks the service, through Hide, to act for every running monitor, then waits for
        /// each in turn with LoadCondition, all within one shared 30-second budget.
        /// </summary>
        private void AskAppsToStackDump()
        {
            lock (this)
            {
                var apps = GetMonitors();
                trace.TraceEvent(TraceEventType.Information, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", apps.Length);
                foreach (PluginService app in GetMonitors())
                {
                    try
                    {
                        if (app.HidePath)
                        {
                            service.Hide(app.DisableToolbox);
                        }
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
                    }
                }

                var startTime = Environment.TickCount;
                // Budget in milliseconds shared by all apps: if the first wait takes 12000 ms, the
                // second may wait at most 18000 ms, and once the budget reaches zero or below, the
                // remaining apps are not waited for at all.
                var timeRemaining = 30000;
                foreach (PluginService app in apps)
                {
                    if (timeRemaining > 0)
                    {
                        try
                        {
                            var now = Environment.TickCount;
                            service.LoadCondition(app.DisableToolbox, timeRemaining);
                            // Subtracts the measured time of this wait only, so exceptions, which
                            // skip this line, cost no budget.
                            timeRemaining -= Environment.TickCount - now;
                        }
                        catch (Exception e)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
                        }
                    }
                }

                trace.TraceEvent(TraceEventType.Information, 0, $"AskAppsToStackDump: waited {Environment.TickCount - startTime}ms for apps to stack dump.");
            }
        }

        /// <summary>
        /// Acts only when the added disk has a Begbroke folder at its root. It gathers stack dumps
        /// first, waits for trace output to be written so the logs contain them, then copies the
        /// current .log and .zip files into a new folder under Begbroke. Every failure is logged,
        /// and nothing is thrown back to the disk manager.
        /// </summary>
        private void CheckCopyCurrentRun(string diskRoot)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: disk \"{0}\" has been added.", diskRoot);
                var backupParent = Path.Combine(diskRoot, "Begbroke");
                if (Directory.Exists(backupParent))
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: found dir \"{0}\" on disk.", backupParent);

                    try
                    {
                        AskAppsToStackDump();
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", e);
                    }

                    // The attach-style dump is an extra step on top of the service requests above,
                    // and runs only after the AllowAttach command has enabled it.
                    if (allowAttach)
                    {
                        try
                        {
                            AttachAndGetStackDumps();
                        }
                        catch (Exception e)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", e);
                        }
                    }

                    var before = Environment.TickCount;
                    // Waits up to 30000 ms so the dump output just requested is in the log files
                    // before they are copied.
                    TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                    var after = Environment.TickCount;
                    trace.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", after - before);

                    var currentLogDir = new DirectoryInfo(SystemFilePaths.CurrentLogFileDir);
                    if (!currentLogDir.Exists)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        // Returns before creating any folder, although the stack dumps above have
                        // already been requested.
                        return;
                    }

                    // The folder name is the local time to the second, with hyphens and an
                    // underscore and no colons, so it is valid as a path; two disk insertions
                    // within the same second share one folder.
                    backupParent = Path.Combine(backupParent, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                    if (!Directory.Exists(backupParent))
                    {
                        Directory.CreateDirectory(backupParent);
                    }
                    // The extension test is exact and case-sensitive, so a file ending in ".LOG"
                    // is not copied.
                    foreach (var file in currentLogDir.EnumerateFiles().Where(f=>f.Extension == ".log" || f.Extension == ".zip"))
                    {
                        try
                        {
                            var write_path = Path.Combine(backupParent, file.Name);
                            // A file already present in the target folder is kept and not
                            // overwritten; a failure to copy one file is logged and the rest are
                            // still copied.
                            if (!File.Exists(write_path))
                            {
                                file.CopyTo(write_path);
                            }
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", file.FullName, ex);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", e);
            }
        }

        /// <summary>
        /// Builds the StartSequencer level with StackDump, STats, AllowAttach and List commands
        /// plus the nested MONitor level, then adds it to the shared interpreter; monitorCmdLevel
        /// is assigned here, before ProcessXml can use it.
        /// </summary>
        private void RegisterCommands()
        {
            var diagnostics = new CmdLevel("StartSequencer", "Start Sequencer Diagnostics");
            diagnostics.AddCmd(new Cmd("StackDump", "<appId> Use Stackdump.exe to dump app's stack to our logfile", StackDump,
                new MandatoryArgument("appid", "Application ID")));
            diagnostics.AddCmd(new Cmd("STats", "Show stats for all apps", ShowStats));
            diagnostics.AddCmd(new Cmd("AllowAttach", "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe", AllowAttach,
                new OptionalArgument("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));
            diagnostics.AddCmd(new Cmd("List", "List the apps' IDs &c.", ListApps));
            diagnostics.AddCmd(monitorCmdLevel = new CmdLevel("MONitor", "Process monitor commands - change how an individual app is managed."));

            Singleton<Interp>.Instance.AddCmd(diagnostics);
        }

        /// <summary>
        /// The StartDelay line prints CloseTemplate, which ProcessXml fills from the startdelay
        /// attribute, and IsRunning prints HidePath.
        /// </summary>
        private void ListApps()
        {
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");
            foreach (PluginService app in GetMonitors())
            {
                Console.WriteLine();
                Console.WriteLine("ID: {0}", app.DisableToolbox);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", app.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", app.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", app.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", app.CloseTemplate);
                Console.WriteLine("    IsRunning {0}", app.HidePath);
            }
        }

        /// <summary>
        /// With the argument present, the parsed value is stored and pushed to every existing
        /// monitor; without it, the command only prints the current value. Monitors created later
        /// pick up the stored value in ProcessXml.
        /// </summary>
        private void AllowAttach(UserArgumentValues args)
        {
            if (args.ArgumentIsPresent("allow"))
            {
                args.GetBoolValueForArgument("allow", out allowAttach);
                foreach (PluginService app in GetMonitors())
                {
                    app.AllowAttchAndGetStackDump = allowAttach;
                }
            }

            Console.WriteLine("Allow attach and stack dump is set to {0}", allowAttach);
        }
        
        /// <summary>
        /// Refuses to run while no service exists, even though it then works on the monitor alone;
        /// it makes the same two calls AttachAndGetStackDumps makes, for one app, and does not
        /// check allowAttach.
        /// </summary>
        private void StackDump(UserArgumentValues args)
        {
            if (service == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }
            args.GetValueForArgument("appid", out string id);
            // The lookup is an exact dictionary key match, so the id must be typed as it appears
            // in the id attribute.
            var app = FindMonitor(id);
            if (app != null)
            {
                app.QuoteTemplate.DisposeDomain();
                app.QuoteTemplate.AllocateMenuItem();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", id);
            }
        }

        /// <summary>
        /// Calls DeleteQueue on each monitor with a blank line between them; because the try
        /// encloses the whole loop, an exception from one monitor ends the listing for the rest.
        /// </summary>
        private void ShowAllMemoryStats()
        {
            try
            {
                foreach (var app in GetMonitors())
                {
                    app.QuoteTemplate.DeleteQueue();
                    Console.WriteLine();
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", e);
            }
        }

        private void ShowStats()
        {
            ShowAllMemoryStats();
        }

        /// <summary>
        /// Callers treat a null result as an unknown id.
        /// </summary>
        private PluginService FindMonitor(string appId) { lock (monitorsLock) { return monitors.TryGetValueOrDefault(appId, null); } }

        /// <summary>
        /// Only Suspend and Resume are acted on, and other power modes are ignored; while no
        /// service exists, both cases only log.
        /// </summary>
        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            lock (this)
            {
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                        trace.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Suspending ...");
                        service?.QuoteTemplate();
                        break;
                    case PowerModes.Resume:
                        trace.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Resuming ...");
                        service?.CloseXmlFile();
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the service's exit percentage to the pelberia subscriber; it does nothing on
        /// machines without the accepting role.
        /// </summary>
        private void OnExitProgress(int percent) { pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(percent); }
        
        /// <summary>
        /// Creates a monitor for each application element that has id and path, has not been added
        /// already, and passes the onlyranks, ifscreenpresent and ifhasscreenid filters. Elements
        /// that are filtered out are not remembered, so every later call tests them again; this
        /// lets ListOptions pick up an element after, say, a screen is fitted.
        /// </summary>
        private void ProcessXml()
        {
            lock (monitorsLock)
            {
                foreach (var appElement in Singleton<OptionsFactory>.Instance.ApplicationXElements)
                {
                    var idAttr = appElement.Attribute("id");
                    var pathAttr = appElement.Attribute("path");
                    if (idAttr == null || pathAttr == null)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ProcessXml: Could not parse 'id' and/or 'path' attribute for 'application' node.");
                        continue;
                    }
                    if (monitors.ContainsKey(idAttr.Value))
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "ProcessXml: Application {0} has already been processed.", idAttr.Value);
                        continue;
                    }
                    var commandLine = pathAttr.Value;
                    // A relative path is resolved against the executable's directory, not the
                    // current directory.
                    if (!Path.IsPathRooted(commandLine))
                    {
                        commandLine = ProcessUtil.ExecutableRelativePathToAbsolute(commandLine);
                    }
                    var argsAttr = appElement.Attribute("args");
                    var delayAttr = appElement.Attribute("startdelay");
                    var customIncludeProgress = appElement.Attribute("progress");
                    var restartOnCriticalAttr = appElement.Attribute("restartoncritical");
                    var restartOnUnresponsiveAttr = appElement.Attribute("restartonunresponsive");
                    var onlyRanksAttr = appElement.Attribute("onlyranks");
                    var ifScreenPresentAttr = appElement.Attribute("ifscreenpresent");
                    var ifHasScreenIdAttr = appElement.Attribute("ifhasscreenid");
                    var autoStartAttr = appElement.Attribute("autostart");

                    var onlyRanks = new List<MachineRank>();
                    if (onlyRanksAttr != null)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "ProcessXml: Found onlyranks attribute for AppID {0} \"{1}\"", idAttr.Value, onlyRanksAttr.Value);
                        // Rank names are split on single spaces and parsed case-sensitively; a
                        // doubled space yields an empty name that fails to parse and is logged.
                        foreach (var rankString in onlyRanksAttr.Value.Split(' '))
                        {
                            if (Enum.TryParse(rankString, out MachineRank rank))
                            {
                                onlyRanks.Add(rank);
                            }
                            else
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, "ProcessXml: Unrecognised Machine Rank for AppID {0} \"{1}\"", idAttr.Value, rankString);
                            }
                        }
                    }

                    // An empty list means no filter at all: "Master Bogus" keeps only Master, but
                    // "Bogus" alone logs an error and lets the element through on every rank.
                    if (onlyRanks.Count != 0 && !onlyRanks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                    {
                        continue;
                    }

                    if (ifScreenPresentAttr != null && !HasAtLeastNumberOfScreensFitted(ifScreenPresentAttr.Value))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ifscreenpresent " + ifScreenPresentAttr.Value + " didn't find valid screen");
                        continue;
                    }
                    if (ifHasScreenIdAttr != null && !HasScreenIdFitted(ifHasScreenIdAttr.Value))
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "ifhasscreenid " + ifHasScreenIdAttr.Value + " did not find valid screen.");
                        continue;
                    }
                    // A missing autostart means true; otherwise only a value that lowercases to
                    // "true" enables it.
                    var autoStart = autoStartAttr == null || (autoStartAttr != null && autoStartAttr.Value.ToLower() == "true");

                    var app = service.OpenSymbol(idAttr.Value);
                    // A missing progress attribute follows autoStart; when present, only the
                    // exact, case-sensitive "true" sets it, unlike the other flags, which are
                    // lowercased first.
                    app.IncludeInProgress = customIncludeProgress == null ? autoStart : customIncludeProgress.Value == "true";

                    var commandLineArgs = argsAttr?.Value ?? "";

                    // Matches running processes by the executable's file name without extension,
                    // so a path ending in Viewer.exe matches any process named Viewer; finding one
                    // marks the app as AutoStart.
                    if (!autoStart && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(commandLine)).Any())
                    {
                        autoStart = true;
                    }

                    // The executable's directory is used as the monitor's working directory; an
                    // unparsable startdelay gives 0, and each restart flag is true only when its
                    // attribute lowercases to "true".
                    var monitor = new PluginService(
                        commandLine,
                        commandLineArgs,
                        Path.GetDirectoryName(commandLine),
                        false,
                        app,
                        service,
                        allowAttach)
                    {
                        CloseTemplate = delayAttr != null && int.TryParse(delayAttr.Value, out var delay) ? delay : 0,
                        RestartOnCritical = restartOnCriticalAttr != null && restartOnCriticalAttr.Value.ToLower() == "true",
                        RestartOnUnresponsive = restartOnUnresponsiveAttr != null && restartOnUnresponsiveAttr.Value.ToLower() == "true",
                        AutoStart = autoStart
                    };
                    // Adds this monitor's commands under the MONitor level.
                    monitor.DisconnectOutline(monitorCmdLevel);
                    monitors.Add(idAttr.Value, monitor);
                    // Subscribed after the monitor is stored, so the service's ListOptions handler
                    // is attached once per monitor created.
                    monitor.QuoteTemplate.managerHandle += service.ListOptions;
                }
            }
        }

        /// <summary>
        /// Calls OpenSymbol outside the lock first, tearing down any previous service and monitors,
        /// so calling this again restarts everything. On a first start with no monitors, that
        /// teardown still reports 100% exit progress to any pelberia subscriber and sleeps 750 ms.
        /// The service must exist before ProcessXml, which uses it to create each monitor.
        /// </summary>
        public void BuildDrive(DatabaseCollection progressCallback)
        {
            OpenSymbol(false, false, false);
            lock (this)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Start: Starting...");
                // Exit progress from the service is forwarded to the pelberia subscriber through
                // OnExitProgress, so a controlling machine sees this machine's shutdown
                // percentage; pelberia may be null here when this machine only accepts control.
                service = TreeNodeInvoker.Navigate(
                    progressCallback, new DatabaseCollection(OnExitProgress), pelberia, serviceArgument);
                try
                {
                    ProcessXml();
                }
                catch (Exception e)
                {
                    // A configuration failure is logged and the start continues with whatever
                    // monitors were added before it.
                    trace.TraceEvent(TraceEventType.Critical, 0, "Start: Could not read configuration with {0}", e);
                }

                foreach (var c in GetMonitors())
                {
                    try
                    {
                        if (c.AutoStart)
                        {
                            c.TestMemory();
                        }
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", e);
                    }
                }
                // Exit requests from the service are subscribed last, once every monitor has been
                // started.
                service.lockInstance += OnRequestExitReceived;
            }
        }
        /// <summary>
        /// Unlike BuildDrive, it reuses the existing service and monitors, and only adds
        /// configuration entries that now pass their filters; running monitors are skipped so they
        /// are not started a second time.
        /// </summary>
        public void ListOptions(DatabaseCollection progressCallback)
        {
            lock (this)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RecheckingAppStartRequirements: Checking if applications need to be started...");
                try
                {
                    ProcessXml();
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Critical, 0, "RecheckingAppStartRequirements: Could not read configuration with {0}", e);
                }

                foreach (var c in GetMonitors())
                {
                    try
                    {
                        if (c.HidePath)
                        {
                            trace.TraceEvent(TraceEventType.Information, 0, "RecheckingAppStartRequirements: Item {0} is already running", c.DisableToolbox);
                            continue;
                        }
                        if (c.AutoStart)
                        {
                            trace.TraceEvent(TraceEventType.Information, 0, "RecheckingAppStartRequirements: Starting item {0}", c.DisableToolbox);
                            c.TestMemory();
                        }
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "RecheckingAppStartRequirements: exception: {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Screen names are parsed case-insensitively; a name that is not a ScreenID value is
        /// logged and counts as not fitted.
        /// </summary>
        private bool HasScreenIdFitted(string screenId)
        {
            if (Enum.TryParse(screenId, true, out ScreenID id))
            {
                return ScreenConfiguration.Instance.HasScreenType(id);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "HasScreenIdFitted: failed to enumerate \"" + screenId + "\" to ScreenID");
            }
            return false;
        }

        /// <summary>
        /// The value is a minimum count: "2" with three screens fitted is true, "0" is always true,
        /// and text that is not a number is false.
        /// </summary>
        private bool HasAtLeastNumberOfScreensFitted(string screenNumber)
        {
            if (int.TryParse(screenNumber, out int x))
            {
                var fitted = x <= ScreenConfiguration.Instance.GetScreens().Count;
                Console.WriteLine("Got screen number {0} fitted {1}", x, fitted);
                return fitted;
            }
            trace.TraceEvent(TraceEventType.Error, 0,
                "HasAtLeastNumberofScreensFitted: Invalid screen number \"{0}\"", screenNumber);
            return false;
        }

        /// <summary>
        /// Only the latest value is kept; WaitForProcessesCleanShutdownTasks polls it once per
        /// second.
        /// </summary>
        private void OnCloseProgress(int percent) { closeProgress = percent; }

        private void RaiseExitRequested(bool shutdownAfterExit, bool remoteShutdown) { previousKeywords?.Invoke(this, new BookmarkSettings(shutdownAfterExit, remoteShutdown)); }

        /// <summary>
        /// A request from the local service is never marked as remote, and passes on the requested
        /// shutdown-after-exit choice.
        /// </summary>
        private void OnRequestExitReceived(object sender, LineFactory.BookmarkFactory e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "OnRequestExitReceived: Shutdown Request Received");
            RaiseExitRequested(e.ShutdownAfterExit, false);
        }
        /// <summary>
        /// When remote shutdown is not allowed here, nothing is stopped, but 100% exit progress is
        /// reported at once to the requesting side.
        /// </summary>
        private void OnPelberiaExitRequested(object sender, SystemStartSequencerPelberiaService.ExitRequestedEventArgs e)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Received");
            if (NetworkGroupManager.Instance.CanPerformRemoteShutdown())
            {
                RaiseExitRequested(e.Shutdown, true);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Ignored (this machine can not perform a remote shutdown).");
                pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
            }
        }

        /// <summary>
        /// Locks the instance so the service cannot be disposed by OpenSymbol between the null
        /// check and the call.
        /// </summary>
        private void OnPelberiaStackDumpRequested(object sender, EventArgs e)
        {
            lock (this)
            {
                if (service != null)
                {
                    service.RequestCompleteStackDump();
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed.");
                }
            }
        }

        /// <summary>
        /// Teardown used by BuildDrive, Dispose and outside callers; windowsShuttingDown skips the
        /// clean-close wait and every request sent through the service, and shutdownRemotes asks
        /// other sequencers to exit. Every exception is logged and swallowed, so callers never see
        /// a failure.
        /// </summary>
        public void OpenSymbol(bool windowsShuttingDown, bool shutdownRemotes, bool shutdownRemoteMachines)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes);
                lock (this)
                {
                    // ReduceCommand is the first call made to the service, before any monitor is
                    // touched.
                    service?.ReduceCommand();
                    bool includeProgressAlways = false;
                    int count;
                    // Only the count is read under monitorsLock; the steps that follow each work
                    // on their own snapshot.
                    lock (monitorsLock)
                    {
                        count = monitors.Count;
                    }

                    if (count > 0)
                    {
                        ShowStats();
                        StopMonitoringAllProcesses();
                        // First round of stack dumps, taken while every app may still be running.
                        StackDumpRunningProcesses(windowsShuttingDown);

                        if (!windowsShuttingDown)
                        {
                            // Waits up to about 31 seconds for a clean close; a non-null list
                            // names the apps whose reported progress stayed below 100.
                            var outstanding = WaitForProcessesCleanShutdownTasks();
                            if (outstanding != null)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, "Stop: Failed waiting for these apps to shut down: [{0}]", outstanding.AsString(false, false, ","));
                                // The second round again covers every monitor still running, not
                                // only the ones listed as outstanding.
                                StackDumpRunningProcesses(windowsShuttingDown);
                            }
                            includeProgressAlways = true;
                        }

                        trace.TraceEvent(TraceEventType.Information, 0, "#### STACK DUMP OF OUR STACK BEGINS");
                        // Dumps this process's own threads to the log between the app dumps and
                        // the remote shutdown.
                        ListThreads.ShowStackdump();
                        trace.TraceEvent(TraceEventType.Information, 0, "#### DUMP OF OUR STACK COMPLETE");


                        try
                        {
                            // Runs only on machines holding the pelberia client; an exception here
                            // is logged so the local teardown still goes on.
                            if (shutdownRemotes && pelberia != null)
                            {
                                pelberia.ExitOtherSystemStartSequencers(shutdownRemoteMachines);
                                pelberia.WaitForOtherSystemStartSequencersToExit(10000);
                            }
                        }
                        catch (Exception e)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "Stop: Got exception shutting down remotes: {0}", e);
                        }

                        // Close requests are sent before the monitors are disposed, and the
                        // dictionary is cleared last, so a later ProcessXml can add the same ids
                        // again.
                        SendNotifyCloseToAllProcesses(windowsShuttingDown);
                        KillAllProcesses();
                        lock (monitorsLock)
                        {
                            monitors.Clear();
                        }
                    }
                    else if (!shutdownRemotes)
                    {
                        // With no monitors and no remote shutdown requested, 100% is reported at
                        // once; with shutdownRemotes true and no monitors, nothing is reported and
                        // no remote sequencer is asked to exit, since that step sits in the branch
                        // above.
                        pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
                        includeProgressAlways = true;
                    }

                    if (includeProgressAlways)
                    {
                        // Wait for Pelberia progress updates to be sent...
                        trace.TraceEvent(TraceEventType.Information, 0, "Stop: Wait for progress updates to be sent...");
                        // Gives the 100% progress message time to reach the pelberia subscriber
                        // before the service is disposed.
                        Thread.Sleep(750);
                    }

                    // Nulling the field lets the null checks elsewhere treat the service as closed
                    // until BuildDrive creates a new one.
                    if (service != null)
                    {
                        service.Dispose();
                        service = null;
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Does nothing while no service exists; otherwise it forwards the id with
        /// QueueSite.nextOutput and 100 to LoadContext.
        /// </summary>
        internal void GenerateDockingPane(string appId)
        {
            lock (this)
            {
                service?.LoadContext(appId, QueueSite.nextOutput, 100);
            }
        }

        /// <summary>
        /// An unknown id is ignored without logging.
        /// </summary>
        internal void QuoteTemplate(string appId) { FindMonitor(appId)?.ExtractBookmark(); }

        /// <summary>
        /// Applies each argument and action in list order through EditView, which looks the monitor
        /// up again, and only then calls InsertClient; a null list skips straight to InsertClient.
        /// </summary>
        internal void CloseXmlFile(string appId, List<CommandLineArgAndActionPair> argActions)
        {
            var app = FindMonitor(appId);
            if (app != null)
            {
                argActions?.ForEach(p =>
                {
                    trace.TraceEvent(TraceEventType.Information, 0,
                        $"{"StartProcessMonitor"}: Setting launch argument " +
                        $"\"{p.Arg}\" with action \"{p.Action}\" for {appId}");
                    EditView(appId, p.Arg, p.Action);
                });
                app.InsertClient();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "StartProcessMonitor: Cannot find process monitor for app " + appId);
            }
        }

        /// <summary>
        /// An unknown id is logged as an error and otherwise ignored.
        /// </summary>
        internal void EditView(string appId, string flag, CommandLineArgAction action)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "ModifyAppCommandLineArg: called on " + appId + " to take the action " + action.ToString() + " on the flag " + flag);
            var app = FindMonitor(appId);
            if (app != null)
            {
                app.PrintToolbox(flag, action);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: Cannot find process monitor for app " + appId);
            }
        }

        /// <summary>
        /// Calls ReplaceTextFile on the monitor; an unknown id is logged as an error.
        /// </summary>
        internal void ExtractBookmark(string appId)
        {
            var app = FindMonitor(appId);
            if (app != null)
            {
                app.ReplaceTextFile();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "StopProcessMonitor: Cannot find process monitor for app " + appId);
            }
        }

        /// <summary>
        /// Returns false for an unknown id as well as for a monitor whose Monitoring is false.
        /// </summary>
        internal bool SelectAssistant(string appId) { return FindMonitor(appId)?.Monitoring ?? false; }

        /// <summary>
        /// Returns HidePath, the value ListApps prints as IsRunning, and false for an unknown id.
        /// </summary>
        internal bool ReplaceContext(string appId) { return FindMonitor(appId)?.HidePath ?? false; }

        /// <summary>
        /// Returns null both on a clean close and when an exception is thrown, so the caller treats
        /// an exception as success.
        /// </summary>
        private List<string> WaitForProcessesCleanShutdownTasks()
        {
            List<string> stillActive = null;
            try
            {
                // Reset before subscribing, so a 100 left over from an earlier stop cannot end the
                // wait at once.
                closeProgress = 0;
                service.previousKeywords += OnCloseProgress;

                foreach (PluginService c in GetMonitors())
                {
                    c.EditView();
                    if (c.HidePath)
                    {
                        // Only monitors running at this point are sent the request through the
                        // service.
                        service.ExtractBookmark(c.DisableToolbox);
                    }
                }

                var tickCount = 0;

                Thread.Sleep(1000);
                // tickCount counts sleeps, not elapsed time: one initial second plus up to 30
                // more, so about 31 seconds in all; if progress reaches 100 after 4.5 seconds, the
                // loop ends after the fifth.
                while (closeProgress < 100 && tickCount < 30000)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Percent = {0}", closeProgress);
                    Thread.Sleep(1000);
                    tickCount += 1000;
                }

                if (closeProgress < 100)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", closeProgress);
                    // See which ones are outstanding...
                    foreach (PluginService p in GetMonitors())
                    {
                        // Asks the service for each app's own progress, and collects every app
                        // below 100 into the returned list.
                        if (service.RemoveNetwork(p.DisableToolbox) < 100)
                        {
                            if (stillActive == null)
                            {
                                stillActive = new List<string>();
                            }
                            stillActive.Add(p.DisableToolbox);
                        }
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", e);
            }
            return stillActive;
        }

        /// <summary>
        /// Collects the ids of running monitors and hands them to StackDumpTheseProcesses.
        /// </summary>
        private void StackDumpRunningProcesses(bool windowsShuttingDown)
        {
            var outstanding = GetMonitors()
                .Where(p => p.HidePath)
                .Select(p => p.DisableToolbox).ToList();
            StackDumpTheseProcesses(outstanding, windowsShuttingDown);
        }

        /// <summary>
        /// The try encloses the whole loop, so an exception from one monitor skips EditView for the
        /// rest.
        /// </summary>
        private void StopMonitoringAllProcesses()
        {
            try
            {
                foreach (PluginService c in GetMonitors())
                {
                    c.EditView();
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "StopMonitoringAllProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// A null list means every monitor. The attach-style dumps, when enabled, cover all
        /// monitors whatever the list says, while service requests go only to listed ids and are
        /// skipped while no service exists, the session is ending or Windows is shutting down.
        /// </summary>
        private void StackDumpTheseProcesses(List<string> appIds, bool windowsShuttingDown)
        {
            try
            {
                if (!windowsShuttingDown && allowAttach)
                {
                    AttachAndGetStackDumps();
                }

                foreach (PluginService c in GetMonitors())
                {
                    try
                    {
                        if (appIds == null || appIds.Contains(c.DisableToolbox))
                        {
                            if (service != null && !LifetimeManagement.SessionIsEnding && !windowsShuttingDown)
                            {
                                trace.TraceEvent(TraceEventType.Information, 0, "StackDumpTheseProcesses: request that {0} adds a stack dump", c.DisableToolbox);
                                service.Hide(c.DisableToolbox);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: exception sending stack dump request: {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Asks the service, through EditView, to close each running monitor's app, under the same
        /// skip conditions as the stack dump requests; monitors not running are only logged.
        /// </summary>
        private void SendNotifyCloseToAllProcesses(bool windowsShuttingDown)
        {
            try
            {
                foreach (PluginService c in GetMonitors())
                {
                    try
                    {
                        if (service != null && !LifetimeManagement.SessionIsEnding && !windowsShuttingDown)
                        {
                            if (c.HidePath)
                            {
                                trace.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: request that {0} closes", c.DisableToolbox);
                                service.EditView(c.DisableToolbox);
                            }
                            else
                            {
                                trace.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: {0} is not running so not sending close", c.DisableToolbox);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: "
                            + "exception sending stack dump request: {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Each monitor is disposed in its own try, so one failure does not stop the rest from
        /// being disposed.
        /// </summary>
        private void KillAllProcesses()
        {
            foreach (PluginService c in GetMonitors())
            {
                try
                {
                    c.Dispose();
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "KillAllProcesses: exception disposing process: {0}", e);
                }
            }
        }

        /// <summary>
        /// Requests remote shutdown, so disposing the instance also asks other sequencers to exit
        /// when monitors exist and this machine holds the pelberia client.
        /// </summary>
        public void Dispose()
        {
            OpenSymbol(false, true, false);
        }

        /// <summary>
        /// The field is set before taking the lock, so the next BuildDrive uses the argument even
        /// when no service exists now; a live service also receives it at once through TestMemory.
        /// </summary>
        public void DeleteProject(string argument)
        {
            serviceArgument = argument;
            lock (this)
            {
                service?.TestMemory(this.serviceArgument);
            }
        }

        /// <summary>
        /// Immutable arguments for previousKeywords: whether to shut down after exiting, and
        /// whether the request came from another machine.
        /// </summary>
        public class BookmarkSettings : EventArgs
        {
            private readonly bool shutdownAfterExit;
            private readonly bool remoteShutdown;
            public BookmarkSettings(bool shutdownAfterExit, bool remoteShutdown)
            {
                this.shutdownAfterExit = shutdownAfterExit;
                this.remoteShutdown = remoteShutdown;
            }
            public bool ShutdownAfterExit => shutdownAfterExit;
            public bool RemoteShutdown => remoteShutdown;
        }
    }
}
