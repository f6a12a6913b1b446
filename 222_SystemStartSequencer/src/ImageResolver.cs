/*
 * Lazily creates one instance that reads application entries, wraps each accepted one in a
 * DriveToken, starts those marked AutoStart and later tears them down. The constructor picks a
 * controlled or a controlling Pelberia role from the machine rank, hooks power-mode and disk-added
 * events, and registers a diagnostic command level. BatchBuildDialog first calls AddDisk to clear
 * any earlier run, then builds the ConditionDictionary held in service, which most per-app calls
 * go through. AddDisk disposes that service and sets it to null again. The processes list and the
 * service field are shared by event handlers, console commands and the start and stop paths, and
 * several of these take lock(this). Exit requests from apps or from Pelberia become the
 * activeUserData event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using PRIRORA.Diagnostics.Platform;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.SystemStartSequencerPelberiaLib.Platform;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.ExtensionMethods;
using PRIRORA.UtilsLib.Platform;
using CmdInterp = PRIRORA.CmdInterp;

namespace SystemStartSequencer
{
    /// <summary>
    /// Starts, monitors and stops the child applications of this machine.
    /// </summary>
    public class ImageResolver : IDisposable
    {
        #region Private members
        private const bool defaultFlag = false;

        /// <summary>
        /// One DriveToken per application that BatchBuildDialog accepted. It is filled there,
        /// emptied at the end of AddDisk, and walked by the diagnostic, stack-dump and shutdown
        /// steps.
        /// </summary>
        private readonly List<DriveToken> processes;
        /// <summary>
        /// Set only when the constructor picks the controlled role and null otherwise, so uses
        /// outside the constructor go through ?.
        /// </summary>
        private readonly SystemStartSequencerPelberiaServiceManager pelberiaServiceManager;
        /// <summary>
        /// Set only for the controlling role. BatchBuildDialog passes it to RemoveControl, and
        /// AddDisk checks it for null before asking other sequencers to exit.
        /// </summary>
        private readonly SystemStartSequencerPelberia pelberia;

        /// <summary>
        /// Created in BatchBuildDialog, then disposed and set to null at the end of AddDisk. It is
        /// null before the first start and after each stop, and many members test it with ?. or !=
        /// null.
        /// </summary>
        private ConditionDictionary service;
        /// <summary>
        /// Kept from AllocateOptions so that BatchBuildDialog can hand the MONitor level to each
        /// DriveToken after construction.
        /// </summary>
        private CmdInterp.CmdLevel monitorCmdLevel;
        /// <summary>
        /// Latest percentage reported through the service's colorInstance event. It is read by the
        /// polling loop in WaitForProcessesCleanShutdownTasks and reset to 0 at the start of each
        /// wait.
        /// </summary>
        private int closeProgress;
        /// <summary>
        /// Starts false and is changed only by the AllowAttach command. It is copied into each
        /// DriveToken when the token is built and again on each change, and it gates
        /// AttachAndGetStackDumps in CheckCopyCurrentRun and StackDumpTheseProcesses.
        /// </summary>
        private bool allowAttachAndGetStackDump;
        /// <summary>
        /// Kept by SaveNetwork so that a later BatchBuildDialog passes it to RemoveControl, even
        /// when SaveNetwork ran before any service existed.
        /// </summary>
        private string serviceParameter;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "StartSequencer",
            SourceLevels.Information);

        /// <summary>
        /// The constructor is private, so this Lazy is the only way an instance is made, on the
        /// first read of ShowDeployment. Lazy&lt;T&gt; built from a factory alone is thread-safe by
        /// default, so concurrent first reads still produce one instance.
        /// </summary>
        private static readonly Lazy<ImageResolver> instance = new Lazy<ImageResolver>(() => new ImageResolver());

        /// <summary>
        /// ImageResolver constructor. Sets up Pelberia according to the machine rank and adds handlers
        /// for power mode changes and disk changes (so it can monitor for the presence of a USB drive
        /// to copy the logs to).
        /// </summary>
        private ImageResolver()
        {
            // An exception while choosing a role is logged and not rethrown, so construction
            // continues and either Pelberia field may still be null.
            try
            {
                // The rank decides the role. Headless, or a Pelberia rank not on a console, runs
                // the service so that others can control this machine. Master, or a Pelberia rank
                // on a console or pretending to be, creates pelberia to control others. The two
                // conditions never both hold. Other ranks get neither, leaving both fields null,
                // and members check them before use.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Headless ||
                    (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Pelberia &&
                    !PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole &&
                    !PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Constructor: Start Pelberia Service So We Can Be Controlled.");

                    // Subscribing here means remote exit and stack-dump requests reach
                    // OnPelberiaExitRequested and OnPelberiaStackDumpRequested even before
                    // BatchBuildDialog has created service.
                    pelberiaServiceManager = new SystemStartSequencerPelberiaServiceManager();
                    pelberiaServiceManager.Service.ExitRequested += OnPelberiaExitRequested;
                    pelberiaServiceManager.Service.StackDumpRequested += OnPelberiaStackDumpRequested;
                }

                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Master ||
                    (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Pelberia &&
                     (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole || PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole)))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Constructor: Start Pelberia So We Can Control.");

                    pelberia = new SystemStartSequencerPelberia();
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Constructor: Got exception setting up Pelberia: {0}", e);
            }

            try
            {
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Constructor: Current directory: " + Directory.GetCurrentDirectory());

                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Constructor: Executable directory: " + ProcessUtil.ExecutableDirectory);

                processes = new List<DriveToken>();

                // Add a system power event handler so we can suspend/resume our apps along with the system power mode.
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Constructor: Got exception: {0}", e);
            }

            try
            {
                // Every disk arrival calls CheckCopyCurrentRun with that drive's path. If
                // registration fails, it is logged and only the log copy to removable drives is
                // lost.
                FileSystemFuncs.DiskMgr.DiskAddHandler += CheckCopyCurrentRun;
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Constructor: Error registering with Disk Manager: {0}", e);
            }

            // Allocate command line options.
            AllocateOptions();
        }
        #endregion

        #region Public members
        public static ImageResolver ShowDeployment => instance.Value;

        /// <summary>
        /// Raised through RaiseExitRequested. The IconInvoker says whether to shut down after the
        /// exit and whether the request came through Pelberia.
        /// </summary>
        public event EventHandler<IconInvoker> activeUserData;
        #endregion

        #region Private parts
        /// <summary>
        /// Works in two passes: PrintWindow on each app's LoadActivator, then ReplaceSymbol on
        /// each, so every first call is made before any second call. Each call has its own try, so
        /// one app that throws does not stop the others. It takes no lock itself, and its callers
        /// hold lock(this).
        /// </summary>
        private void AttachAndGetStackDumps()
        {
            foreach (var process in processes)
            {
                try
                {
                    process.LoadActivator.PrintWindow();
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "AttachAndGetStackDumps: exception starting stack dump: {0}",
                        e);
                }
            }

            foreach (var process in processes)
            {
                try
                {
                    process.LoadActivator.ReplaceSymbol();
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "AttachAndGetStackDumps: exception waiting and writing stack dump: {0}",
                        e);
                }
            }
        }

        /// <summary>
        /// Sends QuoteEmulator to each running app, then calls FreeAction for each app in list
        /// order, with all the apps sharing one 30 second budget. Each call gets whatever is left
        /// of that budget.
        /// </summary>
        private void AskAppsToStackDump()
        {
            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", processes.Count);

            // Holding the lock through both loops makes BatchBuildDialog and AddDisk wait until
            // this finishes, which can take about 30 seconds.
            lock (this)
            {
                foreach (var process in processes)
                {
                    try
                    {
                        // Only apps reporting OpenDirectory get QuoteEmulator; the FreeAction loop
                        // below does not filter on it.
                        if (process.OpenDirectory)
                        {
                            service.QuoteEmulator(process.LoadStore);
                        }
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "AskAppsToStackDump: exception waiting and writing stack dump: {0}",
                            e);
                    }
                }

                // Start of the whole wait, used only for the total that is logged after the loop.
                var initialStartTime = Environment.TickCount;
                var maxTimetoWait = 30000;

                int waitedMs;
                foreach (var process in processes)
                {
                    if (maxTimetoWait > 0)
                    {
                        try
                        {
                            var appStartTime = Environment.TickCount;
                            service.FreeAction(process.LoadStore, maxTimetoWait);
                            waitedMs = Environment.TickCount - appStartTime;
                            // Deducts the measured time. For example, if the first app takes 12000
                            // ms the next gets 18000. A remainder of zero or less makes the check
                            // above skip every later app.
                            maxTimetoWait -= waitedMs;
                        }
                        catch (Exception e)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "AskAppsToStackDump: exception waiting and writing stack dump: {0}",
                                e);
                        }
                    }
                }

                waitedMs = Environment.TickCount - initialStartTime;
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    $"AskAppsToStackDump: waited {waitedMs}ms for apps to stack dump.");
            }
        }

        /// <summary>
        /// Disk-added handler that acts only when the new drive has a Begbroke folder at its root.
        /// It asks apps to dump their stacks, attaches for dumps if allowed, waits up to 30 seconds
        /// for log output, then copies the .log and .zip files from the current log directory into
        /// a subfolder named by the time. Any exception is logged instead of escaping into the disk
        /// manager's event.
        /// </summary>
        private void CheckCopyCurrentRun(string drivePath)
        {
            try
            {
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "CheckCopyCurrentRun: disk \"{0}\" has been added.", drivePath);

                // Despite its name, startTime holds a folder path: first the Begbroke folder on
                // the drive, later its time-named subfolder.
                var startTime = Path.Combine(drivePath, "Begbroke");
                if (Directory.Exists(startTime))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "CheckCopyCurrentRun: found dir \"{0}\" on disk.", startTime);

                    // A failed dump request is logged, and the attach step and the log copy still
                    // go ahead.
                    try
                    {
                        AskAppsToStackDump();
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "CheckCopyCurrentRun: error asking apps to stack dump: {0}", e);
                    }

                    if (allowAttachAndGetStackDump)
                    {
                        try
                        {
                            // AttachAndGetStackDumps has no lock of its own, so this caller takes
                            // it, as AddDisk does through StackDumpTheseProcesses.
                            lock (this)
                            {
                                AttachAndGetStackDumps();
                            }
                        }
                        catch (Exception e)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "CheckCopyCurrentRun: error attaching and stack dumping: {0}", e);
                        }
                    }

                    // Waiting here gives the dump output a chance to reach the log files before
                    // they are copied. The time actually waited is logged below.
                    var maxWaitForOutput = 30000;
                    var beforeOutputComplete = Environment.TickCount;
                    TelnetAndSeverityInit.WaitForOutputToComplete(maxWaitForOutput);
                    var afterOutputComplete = Environment.TickCount;

                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "CheckCopyCurrentRun: Waited {0} for output to be output",
                        afterOutputComplete - beforeOutputComplete);

                    // If the log directory is missing, the method logs and returns before any
                    // subfolder is made, so the Begbroke folder is left unchanged.
                    var directoryInfo = new DirectoryInfo(SystemFilePaths.CurrentLogFileDir);
                    if (!directoryInfo.Exists)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "CheckCopyCurrentRun: cannot find log files.");
                        return;
                    }

                    // Create directory on the USB drive
                    startTime = Path.Combine(startTime, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                    // The name comes from local time to the second, so two drive insertions within
                    // the same second share one subfolder.
                    if (!Directory.Exists(startTime))
                    {
                        Directory.CreateDirectory(startTime);
                    }

                    // Copy requested files.
                    foreach (var fileInfo in directoryInfo.EnumerateFiles().Where(file => file.Extension == ".log" || file.Extension == ".zip"))
                    {
                        try
                        {
                            var fileNameOnDestination = Path.Combine(startTime, fileInfo.Name);
                            // A file whose name already exists in the subfolder is skipped, not
                            // overwritten. A file that fails to copy is logged as a warning and
                            // the loop moves on.
                            if (!File.Exists(fileNameOnDestination))
                            {
                                fileInfo.CopyTo(fileNameOnDestination);
                            }
                        }
                        catch (Exception e)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Warning,
                                0,
                                "CheckCopyCurrentRun: cannot move log file {0} with {1}",
                                fileInfo.FullName, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "CheckCopyCurrentRun: error backing up current log files: {0}",
                    e);
            }
        }

        /// <summary>
        /// Builds the StartSequencer level with StackDump, STats, AllowAttach, List and a nested,
        /// empty MONitor level, then adds it to the shared interpreter. The constructor calls it,
        /// so monitorCmdLevel exists before BatchBuildDialog needs it.
        /// </summary>
        private void AllocateOptions()
        {
            var cliTopLevel = new CmdInterp.CmdLevel(
                "StartSequencer",
                "Start Sequencer Diagnostics");

            cliTopLevel.AddCmd(new CmdInterp.Cmd(
                "StackDump",
                "<appId> Use Stackdump.exe to dump app's stack to our logfile",
                StackDumpApp,
                new CmdInterp.MandatoryArgument(
                    "appid",
                    "Application ID")));

            cliTopLevel.AddCmd(new CmdInterp.Cmd(
                "STats",
                "Show stats for all apps",
                ShowStats));

            cliTopLevel.AddCmd(new CmdInterp.Cmd(
                "AllowAttach",
                "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe",
                AllowAttach,
                new CmdInterp.OptionalArgument(
                    "allow",
                    "Are we allowed to attach and get a stack up using StackDump.exe?")));

            cliTopLevel.AddCmd(new CmdInterp.Cmd(
                "List",
                "List the apps' IDs &c.",
                ListApps));

            monitorCmdLevel = new CmdInterp.CmdLevel("MONitor", "Process monitor commands - change how an individual app is managed.");
            cliTopLevel.AddCmd(monitorCmdLevel);

            Singleton<CmdInterp.Interp>.Instance.AddCmd(cliTopLevel);
        }

        /// <summary>
        /// Console command that prints each app's flags. The StartDelay line shows CloseImage,
        /// which BatchBuildDialog fills from the startdelay attribute, and IsRunning shows
        /// OpenDirectory.
        /// </summary>
        private void ListApps()
        {
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");

            foreach (var process in processes)
            {
                Console.WriteLine();
                Console.WriteLine("ID: {0}", process.LoadStore);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", process.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", process.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", process.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", process.CloseImage);
                Console.WriteLine("    IsRunning {0}", process.OpenDirectory);
            }
        }

        /// <summary>
        /// With the allow argument, the parsed value is written straight into the field and copied
        /// to every current DriveToken; apps added later get it through the DriveToken constructor.
        /// Without the argument, the method only prints the current value.
        /// </summary>
        private void AllowAttach(CmdInterp.UserArgumentValues args)
        {
            if (args.ArgumentIsPresent("allow"))
            {
                args.GetBoolValueForArgument("allow", out allowAttachAndGetStackDump);
                foreach (DriveToken process in processes) { process.AllowAttchAndGetStackDump = allowAttachAndGetStackDump; }
            }
            Console.WriteLine(@"Allow attach and stack dump is set to {0}", allowAttachAndGetStackDump);
        }

        /// <summary>
        /// Prints a message and does nothing when there is no service, which is the case before the
        /// first start and after each stop. For the one matching app, it then makes the same
        /// PrintWindow and ReplaceSymbol pair of calls that AttachAndGetStackDumps makes for all
        /// apps.
        /// </summary>
        private void StackDumpApp(CmdInterp.UserArgumentValues args)
        {
            if (service == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }

            string appid;
            args.GetValueForArgument("appid", out appid);

            var emu = FindProcessMonitor(appid);

            if (emu != null)
            {
                emu.LoadActivator.PrintWindow();
                emu.LoadActivator.ReplaceSymbol();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", appid);
            }
        }

        /// <summary>
        /// Calls OrderTeltanex for each app and prints a blank console line after each. A single
        /// try surrounds the whole loop, so the first exception skips the remaining apps.
        /// </summary>
        private void ShowAllMemoryStats()
        {
            try
            {
                foreach (var process in processes)
                {
                    process.LoadActivator.OrderTeltanex();
                    Console.WriteLine();
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "ShowAllMemeoryStats: Failed with exception {0}",
                    e);
            }
        }

        /// <summary>
        /// Target of the STats command, and also the first teardown step in AddDisk.
        /// </summary>
        private void ShowStats()
        {
            ShowAllMemoryStats();
        }

        /// <summary>
        /// Linear search comparing LoadStore with appId using case-sensitive ordinal string
        /// equality. It returns the first match, or null when none matches, and callers check for
        /// that.
        /// </summary>
        private DriveToken FindProcessMonitor(string appId)
        {
            return processes.FirstOrDefault(process => process.LoadStore == appId);
        }

        /// <summary>
        /// On Suspend it calls service.LoadActivator and on Resume service.AddProcess; other modes
        /// such as StatusChange do nothing. With no service, both cases only log. The lock keeps
        /// this from overlapping AddDisk while it disposes the service.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            lock (this)
            {
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                        traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "SystemEvents_PowerModeChanged: Suspending ...");
                        service?.LoadActivator();
                        break;

                    case PowerModes.Resume:
                        traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "SystemEvents_PowerModeChanged: Resuming ...");
                        service?.AddProcess();
                        break;
                }
            }
        }

        /// <summary>
        /// Wrapped in the XmlFile that BatchBuildDialog gives to RemoveControl, so each percentage
        /// it receives is forwarded to Pelberia subscribers. On a machine without the service
        /// manager it does nothing.
        /// </summary>
        private void ReportExitProgress(int percent)
        {
            pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(percent);
        }

        /// <summary>
        /// Start sequence. It first runs a stop without remote shutdown, so a second call replaces
        /// the earlier apps instead of adding to them. On a first start, with no apps yet, that
        /// stop still reports 100 percent exit progress and sleeps 750 ms. Under the lock, it then
        /// builds service, turns each application element into a DriveToken, calls TestCommand on
        /// those with AutoStart, and subscribes to exit requests. If reading the configuration
        /// throws, parsing ends, but the apps already added are still started.
        /// </summary>
        public void BatchBuildDialog(XmlFile config)
        {
            AddDisk(false, false, false);

            lock (this)
            {
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Start: Starting...");

                // The config argument is used only here. serviceParameter may already hold a value
                // from SaveNetwork, and ReportExitProgress goes in wrapped in an XmlFile.
                service = ConditionDictionary.RemoveControl(
                    config,
                    new XmlFile(ReportExitProgress),
                    pelberia,
                    serviceParameter);

                try
                {
                    // The application list comes from the shared AssistantTree, not from config.
                    foreach (var xe in Singleton<AssistantTree>.Instance.ApplicationXElements)
                    {
                        var idAttr = xe.Attribute("id");
                        var pathAttr = xe.Attribute("path");

                        // An element without id or without path is logged and skipped, and the
                        // rest of the list still loads.
                        if (idAttr == null || pathAttr == null)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Start: Could not parse 'id' and/or 'path' attribute for 'application' node.");
                            continue;
                        }

                        var path = pathAttr.Value;
                        // A relative path is resolved against the executable's directory, not
                        // against the current directory logged in the constructor.
                        if (!Path.IsPathRooted(path))
                        {
                            path = ProcessUtil.ExecutableRelativePathToAbsolute(path);
                        }

                        var argsAttr = xe.Attribute("args");
                        var startdelayAttr = xe.Attribute("startdelay");
                        var progressAttr = xe.Attribute("progress");
                        var restartonCriticalAttr = xe.Attribute("restartoncritical");
                        var restartonUnresponsiveAttr = xe.Attribute("restartonunresponsive");
                        var onlyRanksAttr = xe.Attribute("onlyranks");
                        var ifscreenpresentAttr = xe.Attribute("ifscreenpresent");
                        var ifhasscreenidAttr = xe.Attribute("ifhasscreenid");
                        var autostartAttr = xe.Attribute("autostart");

                        // onlyranks is a list of MachineRank names separated by single spaces,
                        // matched case-sensitively. For example, "Master  Headless" with two
                        // spaces yields an empty entry, which fails to parse and is logged and
                        // dropped.
                        var onlyForTheseRanks = new List<MachineRank>();
                        if (onlyRanksAttr != null)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Information,
                                0,
                                "Start: Found onlyranks attribute for AppID {0} \"{1}\"", idAttr.Value, onlyRanksAttr.Value);

                            foreach (var rank in onlyRanksAttr.Value.Split(' '))
                            {
                                if (Enum.TryParse(rank, out MachineRank machineRank))
                                {
                                    onlyForTheseRanks.Add(machineRank);
                                }
                                else
                                {
                                    traceSource.TraceEvent(
                                        TraceEventType.Error,
                                        0,
                                        "Start: Unrecognised Machine Rank for AppID {0} \"{1}\"", idAttr.Value, rank);
                                }
                            }
                        }

                        // An empty list means no restriction, including when every name failed to
                        // parse. For example, onlyranks="Foo" lets the app load on every rank.
                        if (onlyForTheseRanks.Count != 0 &&
                            !onlyForTheseRanks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                        {
                            continue;
                        }

                        var screenSubstitution = string.Empty;
                        if (ifscreenpresentAttr != null)
                        {
                            // ifscreenpresent is a minimum screen count: "2" passes with three
                            // screens fitted and skips the app with one. Text that is not a number
                            // also skips the app.
                            if (!HasAtLeastNumberofScreensFitted(ifscreenpresentAttr.Value))
                            {
                                traceSource.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "ifscreenpresent " + ifscreenpresentAttr.Value + " didn't find valid screen");
                                continue;
                            }
                        }

                        if (ifhasscreenidAttr != null)
                        {
                            // ifhasscreenid names a ScreenID, matched ignoring case. An unknown
                            // name, or a type that is not fitted, skips the app.
                            if (!HasScreenIdFitted(ifhasscreenidAttr.Value))
                            {
                                traceSource.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "ifhasscreenid " + ifhasscreenidAttr.Value + " did not find valid screen.");
                                continue;
                            }
                        }

                        // A missing autostart means true. Otherwise only "true" in any letter case
                        // enables it, so "yes" or "1" disable it.
                        bool autostart = autostartAttr == null || autostartAttr != null && autostartAttr.Value.ToLower() == "true";

                        // The progress attribute is compared without lower-casing, so "True"
                        // counts as false here. Without the attribute, progress inclusion follows
                        // autostart.
                        var monitorInfo = service.DisableEditor(idAttr.Value);
                        monitorInfo.IncludeInProgress = progressAttr == null
                            ? autostart
                            : progressAttr.Value == "true";

                        var argsString = argsAttr?.Value ?? "";
                        if (!string.IsNullOrEmpty(screenSubstitution))
                        {
                            argsString += screenSubstitution;
                        }

                        // If the process we are launching is already running presumably it has been launched
                        // by another method, do not change auto start to false because this will make it hard
                        // to stop it.
                        if (!autostart &&
                            Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)).Any())
                        {
                            // Matches by executable name without extension, so any process of that
                            // name counts, whatever path it was started from.
                            autostart = true;
                        }

                        // The attach flag passed in is the value current at this moment. A
                        // startdelay that is missing or not an integer gives 0, and both restart
                        // flags need "true" in any letter case.
                        var drive = new DriveToken(
                            path,
                            argsString,
                            Path.GetDirectoryName(path),
                            false,
                            monitorInfo,
                            service,
                            allowAttachAndGetStackDump)
                        {
                            CloseImage = startdelayAttr != null && int.TryParse(startdelayAttr.Value, out var startDelay) ? startDelay : 0,
                            RestartOnCritical = restartonCriticalAttr != null && restartonCriticalAttr.Value.ToLower() == "true",
                            RestartOnUnresponsive = restartonUnresponsiveAttr != null && restartonUnresponsiveAttr.Value.ToLower() == "true",
                            AutoStart = autostart
                        };

                        drive.NavigateDatabase(monitorCmdLevel);

                        processes.Add(drive);
                        // Routes this app's LoadActivator.lineLength event to ClearVector on the
                        // service created above for this run.
                        drive.LoadActivator.lineLength += service.ClearVector;
                    }
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Critical,
                        0,
                        "Start:Could not read configuration with {0}", e);
                }

                // TestCommand runs in a second pass, after every DriveToken has been built, in
                // configuration order. An exception for one app is logged and the next app is
                // still tried.
                foreach (var process in processes)
                {
                    try
                    {
                        if (process.AutoStart)
                        {
                            process.TestCommand();
                        }
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Start: exception: {0}", e);
                    }
                }

                // Publish progress changes.
                service.nextLine += OnRequestExitReceived;
            }
        }

        /// <summary>
        /// Parses the text as a ScreenID ignoring case (a numeric string also parses) and asks
        /// ScreenConfiguration whether that type is fitted. Text that does not parse is logged and
        /// counts as not fitted.
        /// </summary>
        private static bool HasScreenIdFitted(string screenIdText)
        {
            if (Enum.TryParse(screenIdText, true, out ScreenID screenId))
            {
                return ScreenConfiguration.Instance.HasScreenType(screenId);
            }

            traceSource.TraceEvent(
                TraceEventType.Error,
                0,
                "HasScreenIdFitted: failed to enumerate \"" + screenIdText + "\" to ScreenID");

            return false;
        }

        /// <summary>
        /// True when the number is at most the count of screens, so 0 or any negative value always
        /// passes and 3 fails with two screens. The result is also written to the console.
        /// </summary>
        private static bool HasAtLeastNumberofScreensFitted(string screenNumberText)
        {
            if (int.TryParse(screenNumberText, out int number))
            {
                var anyNumberOfScreensFitted = number <= ScreenConfiguration.Instance.GetScreens().Count;
                Console.WriteLine("Got screen number {0} fitted {1}", number, anyNumberOfScreensFitted);
                return anyNumberOfScreensFitted;
            }

            traceSource.TraceEvent(
                TraceEventType.Error,
                0,
                "HasAtLeastNumberofScreensFitted: Invalid screen number \"{0}\"", screenNumberText);

            return false;
        }

        /// <summary>
        /// Handler for the service's colorInstance event during the clean-shutdown wait. It only
        /// records the latest value.
        /// </summary>
        private void OnCloseProgress(int percent)
        {
            closeProgress = percent;
        }

        /// <summary>
        /// Uses a null-conditional invoke, so with no subscriber the exit request is dropped
        /// without any trace.
        /// </summary>
        private void RaiseExitRequested(bool shutdownAfterExit, bool remoteShutdown)
        {
            activeUserData?.Invoke(this, new IconInvoker(shutdownAfterExit, remoteShutdown));
        }

        /// <summary>
        /// Invoked if one of our apps requests an exit.
        /// </summary>
        private void OnRequestExitReceived(object sender, ProcessStream.DriveInfo e)
        {
            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "OnRequestExitReceived: Shutdown Request Received");

            // false marks a request from one of our own apps. Only OnPelberiaExitRequested passes
            // true.
            RaiseExitRequested(e.ShutdownAfterExit, false);
        }

        /// <summary>
        /// Invoked if the service sees a request to exit
        /// </summary>
        private void OnPelberiaExitRequested(object sender, SystemStartSequencerPelberiaService.ExitRequestedEventArgs e)
        {
            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "OnPelberiaExitRequested: Shutdown Request Received");

            // If remote shutdown is not allowed, no event is raised, and subscribers are still
            // told the exit progress is 100.
            if (NetworkGroupManager.Instance.CanPerformRemoteShutdown())
            {
                RaiseExitRequested(e.Shutdown, true);
                return;
            }

            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "OnPelberiaExitRequested: Shutdown Request Ignored (this machine can not perform a remote shutdown).");

            pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
        }

        /// <summary>
        /// Ask our applications to dump their stacks
        /// </summary>
        private void OnPelberiaStackDumpRequested(object sender, EventArgs e)
        {
            // The lock keeps AddDisk from disposing service between the null check and the call. A
            // null service falls through to the error log after the lock is released.
            lock (this)
            {
                if (service != null)
                {
                    service.RequestCompleteStackDump();
                    return;
                }
            }

            traceSource.TraceEvent(
                TraceEventType.Error,
                0,
                "OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed.");
        }

        /// <summary>
        /// Stop sequence. With apps present, it shows stats, stops monitoring, and requests stack
        /// dumps. Unless Windows is shutting down, it then waits for a clean close and requests
        /// dumps again if that wait times out. It then dumps its own stack, may tell other
        /// sequencers to exit, sends close requests, disposes every DriveToken and empties the
        /// list. With no apps and no remote shutdown, it only reports 100 percent exit progress.
        /// Either way the service ends up disposed and null, and any exception is logged, not
        /// thrown.
        /// </summary>
        public void AddDisk(bool windowsShuttingDown, bool shutdownRemotes, bool shutdown)
        {
            try
            {
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes);

                lock (this)
                {
                    // Called on the service even when there are no apps.
                    service?.PrintTeltanex();

                    var needToWaitForProgressUpdates = false;
                    // No apps means the whole teardown block is skipped, including this process's
                    // own stack dump and the request for remote sequencers to exit.
                    if (processes.Count > 0)
                    {
                        // tell all apps to show memory stats on console
                        ShowStats();

                        // Stop monitoring all apps.
                        StopMonitoringAllProcesses();

                        // Ask the running apps to dump their stacks.
                        StackDumpRunningProcesses(windowsShuttingDown);

                        // When Windows is shutting down, both the clean-close wait and the 750 ms
                        // pause are skipped.
                        if (!windowsShuttingDown)
                        {
                            // Blocks for at least 1 second and up to about 31 seconds, checking
                            // closeProgress once a second.
                            var timedOutApps = WaitForProcessesCleanShutdownTasks();
                            if (timedOutApps != null)
                            {
                                traceSource.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "Stop: Failed waiting for these apps to shut down: [{0}]",
                                    timedOutApps.AsString(false, false, ","));

                                // This second round goes to every app that still reports
                                // OpenDirectory, not only to the IDs in the timeout list.
                                StackDumpRunningProcesses(windowsShuttingDown);
                            }

                            // Pause so that updates are sent to our subscribers. Also give log services
                            // time to write out log messages.
                            needToWaitForProgressUpdates = true;
                        }

                        // Print our own stack dump.
                        traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "#### STACK DUMP OF OUR STACK BEGINS");

                        ListThreads.ShowStackdump();

                        traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "#### DUMP OF OUR STACK COMPLETE");

                        try
                        {
                            if (shutdownRemotes &&
                                // If we're running as Pelberia we may also need to shut down other remote instances of Pelberia so test for that.
                                pelberia != null)
                            {
                                // Only the controlling role has pelberia, so a controlled machine
                                // skips this. The shutdown flag is passed through unchanged.
                                pelberia.ExitOtherSystemStartSequencers(shutdown);
                                // Waits up to 10000 ms for the other sequencers. An exception here
                                // is logged, and the local close continues.
                                pelberia.WaitForOtherSystemStartSequencersToExit(10000);
                            }
                        }
                        catch (Exception e)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Stop: Got exception shutting down remotes: {0}", e);
                        }

                        // Close requests go out while the DriveTokens still exist; only then are
                        // they disposed and the list emptied. Until the next start,
                        // FindProcessMonitor returns null for every ID.
                        SendNotifyCloseToAllProcesses(windowsShuttingDown);
                        KillAllProcesses();
                        processes.Clear();
                    }
                    else if (!shutdownRemotes)
                    {
                        // We haven't (or should have) shut down any processes but if our service is up make sure our subscribers know we are closed.
                        pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
                        // This also turns on the 750 ms pause below, which is what delays a
                        // BatchBuildDialog that starts with an empty list.
                        needToWaitForProgressUpdates = true;
                    }

                    if (needToWaitForProgressUpdates)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "Stop: Wait for progress updates to be sent...");

                        System.Threading.Thread.Sleep(750);
                    }

                    // Done last, inside the lock, so handlers that take the lock and check service
                    // see null once a stop has finished.
                    service?.Dispose();
                    service = null;
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Stop: Failed with exception: {0}",
                    e);
            }
        }

        /// <param name="appId">App ID to start</param>
        internal void OpenResource(string appId)
        {
            // Passes the app ID, AddinResolver.captionAvailable and 100 to BuildPath. With no
            // service, nothing is done.
            lock (this)
            {
                service?.BuildPath(appId, AddinResolver.captionAvailable, 100);
            }
        }

        
        /// <summary>
        /// Ignores an unknown ID without logging; otherwise it calls ViewBookmark on the matching
        /// DriveToken. It takes no lock.
        /// </summary>
        internal void OpenDirectory(string appId)
        {
            var monitor = FindProcessMonitor(appId);
            if (monitor == null)
            {
                return;
            }
            monitor.ViewBookmark();
        }

        /// <summary>
        /// An unknown ID logs an error and changes nothing. Each argument change goes through
        /// DisconnectPane, which repeats the lookup, and all of them run before FormatDirectory. A
        /// null list skips the changes, and FormatDirectory is still called.
        /// </summary>
        internal void TestCommand(string appId, List<CommandLineArgAndActionPair> commandLineArgs)
        {
            var process = FindProcessMonitor(appId);
            if (process == null)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "StartProcessMonitor: Cannot find process monitor for app " + appId);
                return;
            }

            commandLineArgs?.ForEach(commandLineArg =>
            {
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    string.Format("{0}: Setting launch argument \"{1}\" with action \"{2}\" for {3}",
                    "StartProcessMonitor",
                    commandLineArg.Arg,
                    commandLineArg.Action,
                    appId));

                DisconnectPane(appId, commandLineArg.Arg, commandLineArg.Action);
            });
            
            process.FormatDirectory();
        }

        /// <summary>
        /// Hands the flag and the action to BatchBuildTeltanex on the matching DriveToken. An
        /// unknown ID is logged as an error under the name ModifyAppCommandLineArg.
        /// </summary>
        internal void DisconnectPane(string appId, string flag, CommandLineArgAction action)
        {
            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "ModifyAppCommandLineArg: called on " + appId + " to take the action " + action + " on the flag " + flag);

            var process = FindProcessMonitor(appId);
            if (process != null)
            {
                process.BatchBuildTeltanex(flag, action);
                return;
            }

            traceSource.TraceEvent(
                TraceEventType.Error,
                0,
                "ModifyAppCommandLineArg: Cannot find process monitor for app " + appId);
        }

        /// <summary>
        /// Calls TestView on the matching DriveToken. An unknown ID is logged as an error under the
        /// name StopProcessMonitor.
        /// </summary>
        internal void DisableEditor(string appId)
        {
            var process = FindProcessMonitor(appId);
            if (process != null)
            {
                process.TestView();
                return;
            }

            traceSource.TraceEvent(
                TraceEventType.Error,
                0,
                "StopProcessMonitor: Cannot find process monitor for app " + appId);
        }

        /// <summary>
        /// Reports the app's Monitoring flag. Comparing with == true turns an unknown ID, where the
        /// lookup gives null, into false.
        /// </summary>
        internal bool RemoveSelection(string appId)
        {
            var process = FindProcessMonitor(appId);
            return process?.Monitoring == true;
        }

        /// <summary>
        /// Same pattern for OpenDirectory: false for an unknown ID or for an app that does not
        /// report it.
        /// </summary>
        internal bool LoadActivator(string appId)
        {
            var process = FindProcessMonitor(appId);
            return process?.OpenDirectory == true;
        }

        /// <summary>
        /// Wait for our applications to report close complete.
        /// </summary>
        /// <returns>List of still running application IDs or null if none.</returns>
        private List<string> WaitForProcessesCleanShutdownTasks()
        {
            // Stays null unless the wait times out and at least one app reports less than 100, so
            // a timeout where every app reports 100 also returns null.
            List<string> stillRunningProcesses = null;
            try
            {
                closeProgress = 0;
                // closeProgress is reset before subscribing, so a value left from an earlier stop
                // cannot end this wait at once.
                service.colorInstance += OnCloseProgress;

                foreach (var process in processes)
                {
                    // IncreasePath runs on every DriveToken, as in StopMonitoringAllProcesses,
                    // which AddDisk has already called. ViewBookmark on the service goes only to
                    // apps reporting OpenDirectory.
                    process.IncreasePath();
                    if (process.OpenDirectory)
                    {
                        service.ViewBookmark(process.LoadStore);
                    }
                }

                var waitedMilliseconds = 0;
                var maxWaitMilliseconds = 30000;

                Thread.Sleep(1000);

                // Example: if progress reaches 100 at 4.5 s, the check at about 5 s ends the loop.
                // If it never does, the loop stops when waitedMilliseconds reaches 30000, about 31
                // s after the start.
                while (closeProgress < 100 && waitedMilliseconds < maxWaitMilliseconds)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "WaitForProcessesCleanShutdownTasks: Percent = {0}", closeProgress);

                    Thread.Sleep(1000);
                    waitedMilliseconds += 1000;
                }

                if (closeProgress < 100)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%",
                        closeProgress);

                    // Make list of ids still running - so they can be logged.
                    foreach (var process in processes)
                    {
                        // Each app's own progress comes from service.AddDisk with its ID. Any
                        // value under 100 adds the ID to the list, which AddDisk logs separated by
                        // commas.
                        if (service.AddDisk(process.LoadStore) < 100)
                        {
                            if (stillRunningProcesses == null)
                            {
                                stillRunningProcesses = new List<string>();
                            }

                            stillRunningProcesses.Add(process.LoadStore);
                        }
                    }
                }
                else
                {
                    traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}",
                    e);
            }

            return stillRunningProcesses;
        }


        private void StackDumpRunningProcesses(bool windowsShuttingDown)
        {
            // Takes the IDs of apps reporting OpenDirectory at this moment, so apps not running
            // now get no dump request.
            var stopMonitoringOnlyTheseIds = processes.Where(process => process.OpenDirectory).Select(process => process.LoadStore).ToList();

            StackDumpTheseProcesses(stopMonitoringOnlyTheseIds, windowsShuttingDown);
        }

        /// <summary>
        /// Stop monitoring all our apps - can be used when no longer running in a mode where we want the apps to be kept running.
        /// </summary>
        private void StopMonitoringAllProcesses()
        {
            // One try surrounds the loop, so an exception from one IncreasePath leaves the later
            // apps untouched.
            try
            {
                foreach (var process in processes)
                {
                    process.IncreasePath();
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "StopMonitoringAllProcesses: Failed with exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// A null onlyTheseIds means every app. The attach step runs first when it is allowed and
        /// Windows is not shutting down, and it covers all apps whatever the filter. After that,
        /// each listed app gets QuoteEmulator only while service exists and neither the session nor
        /// Windows is ending.
        /// </summary>
        private void StackDumpTheseProcesses(List<string> onlyTheseIds, bool windowsShuttingDown)
        {
            try
            {
                if (!windowsShuttingDown && allowAttachAndGetStackDump)
                {
                    AttachAndGetStackDumps();
                }

                foreach (var process in processes)
                {
                    try
                    {
                        if ((onlyTheseIds == null || onlyTheseIds.Contains(process.LoadStore)) &&
                            service != null &&
                            !LifetimeManagement.SessionIsEnding &&
                            !windowsShuttingDown)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Information,
                                0,
                                "StackDumpTheseProcesses: request that {0} adds a stack dump", process.LoadStore);

                            service.QuoteEmulator(process.LoadStore);
                        }
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "StackDumpTheseProcesses: exception sending stack dump request: {0}",
                            e);
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "StackDumpTheseProcesses: Failed with exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Tell all app processes to close - if they are running.
        /// </summary>
        /// <param name="windowsShuttingDown">If true, no close requests are sent.</param>
        private void SendNotifyCloseToAllProcesses(bool windowsShuttingDown)
        {
            // With no service, an ending session, or Windows shutting down, nothing is sent and
            // nothing is logged per app. Otherwise running apps get IncreasePath on the service,
            // and the others only get a log line.
            try
            {
                foreach (var process in processes)
                {
                    try
                    {
                        if (service != null &&
                            !LifetimeManagement.SessionIsEnding &&
                            !windowsShuttingDown)
                        {
                            if (process.OpenDirectory)
                            {
                                traceSource.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "SendNotifyCloseToAllProcesses: request that {0} closes", process.LoadStore);

                                service.IncreasePath(process.LoadStore);
                            }
                            else
                            {
                                traceSource.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "SendNotifyCloseToAllProcesses: {0} is not running so not sending close", process.LoadStore);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}",
                            e);
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "SendNotifyCloseToAllProcesses: Failed with exception: {0}",
                    e);
            }
        }

        /// <summary>
        /// Tear down our monitoring of processes for output etc.
        /// </summary>
        private void KillAllProcesses()
        {
            // Each DriveToken is disposed in its own try, so one failure does not stop the rest.
            // The list itself is emptied by AddDisk after this returns.
            foreach (var process in processes)
            {
                try
                {
                    process.Dispose();
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "KillAllProcesses: exception disposing process: {0}", e);
                }
            }
        }

        /// <summary>
        /// A second call, or one after a stop, finds no apps and a null service. Because
        /// shutdownRemotes is true, it then returns without reporting progress or sleeping.
        /// </summary>
        public void Dispose()
        {
            // Passes shutdown as false and asks for remote sequencers to exit. That only happens
            // when this machine has pelberia and at least one app.
            AddDisk(false, true, false);
        }

        public void SaveNetwork(string parameter)
        {
            // Stored before taking the lock, so a later BatchBuildDialog passes it to
            // RemoveControl. A running service also gets it at once through TestCommand.
            serviceParameter = parameter;

            lock (this)
            {
                service?.TestCommand(serviceParameter);
            }
        }
        #endregion

        /// <summary>
        /// Read-only arguments for activeUserData. RemoteShutdown is true only when
        /// OnPelberiaExitRequested raised the event and false when one of the apps asked to exit.
        /// </summary>
        public class IconInvoker : EventArgs
        {
            private readonly bool shutdownAfterExit;
            private readonly bool remoteShutdown;

            public IconInvoker(bool shutdownAfterExit, bool remoteShutdown)
            {
                this.shutdownAfterExit = shutdownAfterExit;
                this.remoteShutdown = remoteShutdown;
            }

            public bool ShutdownAfterExit => shutdownAfterExit;

            public bool RemoteShutdown => remoteShutdown;
        }
    }
}
