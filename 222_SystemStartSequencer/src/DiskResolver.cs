/*
 * Starts, watches and stops a configured set of applications, and copies the current log files to
 * an added disk that holds a "Begbroke" directory. A single lazily built instance is reached
 * through NavigatePane. Its constructor picks a Pelberia role from the machine rank, subscribes to
 * power and disk-added events and registers the console commands. DetachActivity first runs
 * ClosePath, then builds the _appIdIF interface and one ResourceCollection per accepted
 * "application" element, and starts the auto-start ones. ClosePath later asks the apps to stack
 * dump and close, then disposes and clears the monitors and the interface. _processMonitors and
 * _appIdIF are shared by these paths and guarded by lock (this).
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
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;

namespace SystemStartSequencer
{
    /// <summary>
    /// The constructor is private, so the only instance is the one built by the Lazy field on the
    /// first NavigatePane read.
    /// </summary>
    public class DiskResolver : IDisposable
    {
        #region Diagnostics

        /// <summary>
        /// One trace source shared by every instance member and by the nested event-argument
        /// class's owner, logging under the "StartSequencer" name at Information level and above.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("StartSequencer", SourceLevels.Information);

        #endregion

        #region Readonly Fields

        // Singleton instance
        private static readonly Lazy<DiskResolver> _instance = new Lazy<DiskResolver>(() => new DiskResolver());

        #endregion
        #region Private fields

        // Processes that we are monitoring, their ID and what we should do if they die.
        readonly List<ResourceCollection> _processMonitors = new List<ResourceCollection>();

        /// <summary>
        /// Set only when the machine takes the role of being controlled (Production, or Development
        /// off a console); otherwise null, so every use goes through a null check or a
        /// null-conditional call.
        /// </summary>
        private readonly SystemStartSequencerPelberiaServiceManager _ssPelberiaServiceManager;
        /// <summary>
        /// Set only for the controlling role (Debug, or Development on a console); ClosePath uses
        /// it to exit other sequencers only when it is non-null.
        /// </summary>
        private readonly SystemStartSequencerPelberia _systemStartSequencerPelberia;

        // Our interface to the outside world.
        private GroupStack _appIdIF;
        /// <summary>
        /// Built by DetachActivity and disposed and set back to null at the end of ClosePath;
        /// handlers that may run outside those two points test it for null first.
        /// </summary>
        private PRIRORA.CmdInterp.CmdLevel _monMenu;
        /// <summary>
        /// Written by OnShutdownPercentage and polled by WaitForProcessesCleanShutdownTasks, which
        /// resets it to 0 before each wait.
        /// </summary>
        private int _percentageShutDown;
        /// <summary>
        /// False until the AllowAttach command sets it; each monitor created later copies the
        /// value, and existing monitors are updated only by that command.
        /// </summary>
        private bool _allowAttachAndGetStackDump;

        /// <summary>
        /// Last screen checked with the ifscreenpresent attribute.
        /// </summary>
        private string _lastScreenChecked;

        #endregion

        #region Construction

        /// <summary>
        /// Private constructor to inforce Singleton
        /// </summary>
        private DiskResolver()
        {
            // Any exception while choosing or building a Pelberia role is logged and the
            // constructor carries on, leaving the fields that were not yet set as null.
            try
            {
                // A Production machine, or a Development machine not on a console, hosts the
                // service so that a peer can control it. The test at 82 is the exact opposite for
                // Development, so a Development machine takes only one of the two roles. Other
                // ranks get neither, which leaves both Pelberia fields null.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Production || 
                    (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Development && !PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole && !PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole))
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia Service So We Can Be Controlled.");
                    _ssPelberiaServiceManager = new SystemStartSequencerPelberiaServiceManager();
                    // Both Pelberia requests are routed into this class: an exit request may raise
                    // userDataID, a stack-dump request is forwarded to _appIdIF.
                    _ssPelberiaServiceManager.Service.ExitRequested += OnPelberiaExitRequested;
                    _ssPelberiaServiceManager.Service.StackDumpRequested += OnPelberiaStackDumpRequested;
                }

                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Debug ||
                    (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Development && (PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole || PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole)))
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia So We Can Control.");
                    _systemStartSequencerPelberia = new SystemStartSequencerPelberia();
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception setting up Pelberia: {0}", e);
            }

            // Kept in its own try so a failure here does not stop the disk handler and commands
            // below from being registered.
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Constructor: Current directory: " + Directory.GetCurrentDirectory());
                Trace.TraceEvent(TraceEventType.Information, 0, "Constructor: Executable directory: " + PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory);
                // Replaces the list already created by the field initialiser with a new empty one.
                _processMonitors = new List<ResourceCollection>();                

                // Catch power down in case this computer goes to sleep.
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception: {0}", e);
            }

            // Catch the disk being added.
            try
            {
                // Every disk addition reported by the disk manager calls CheckCopyCurrentRun with
                // the disk's root path.
                FileSystemFuncs.DiskMgr.DiskAddHandler += CheckCopyCurrentRun;
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Constructor: Error registering with Disk Manager: {0}", e);
            }

            // Runs outside any try, so an exception while registering commands escapes the
            // constructor and the Lazy value is not created.
            AddDiagnosticCommands();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Singleton instance accessor
        /// </summary>
        public static DiskResolver NavigatePane
        {
            // Lazy<T> with its default mode runs the constructor at most once even if several
            // threads read this property together.
            get { return _instance.Value; }
        }

        #endregion



        #region Events

        /// <summary>
        /// Event arguments for userDataID: ShutdownAfterExit says whether a shutdown follows the
        /// exit, RemoteShutdown is true only when the request came through the Pelberia service.
        /// </summary>
        public class RegistryCollection : EventArgs
        {
            #region Private Fields

            private readonly bool _shutdownAfterExit;
            private readonly bool _remoteShutdown;

            #endregion

            #region Constructors

            public RegistryCollection(bool shutdownAfterExit, bool remoteShutdown)
            {
                _shutdownAfterExit = shutdownAfterExit;
                _remoteShutdown = remoteShutdown;
            }
            #endregion

            #region Public Implementation

            public bool ShutdownAfterExit
            {
                get
                {
                    return _shutdownAfterExit;
                }
            }

            public bool RemoteShutdown
            {
                get
                {
                    return _remoteShutdown;
                }
            }
            #endregion
        }

        /// <summary>
        /// Raised through RaiseExitRequested, either from the _appIdIF exit request or from an
        /// accepted Pelberia exit request.
        /// </summary>
        public event EventHandler<RegistryCollection> userDataID;
        #endregion


        #region Private Implementation

        /// <summary>
        /// Attach to all processes and get their stack dumps.
        /// </summary>
        private void AttachAndGenerateDeployment()
        {
            // Two passes over the monitors: every monitor's ExtractDeployment is started before
            // any GenerateCommand runs, and a failure in one monitor is logged without skipping
            // the others.
            foreach (ResourceCollection monitor in _processMonitors)
            {
                try
                {
                    monitor.GenerateFile.ExtractDeployment();
                }
                catch (Exception e)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception starting stack dump: {0}", e);
                }
            }

            // Second pass; it runs even for monitors whose first step threw.
            foreach (ResourceCollection monitor in _processMonitors)
            {
                try
                {
                    monitor.GenerateFile.GenerateCommand();
                }
                catch (Exception e)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception waiting and writing stack dump: {0}", e);
                }
            }
        }

        /// <summary>
        /// Get stack dumps for all the processes we are monitoring.
        /// </summary>
        private void AskAppsToStackDump()
        {
            // Callers hold no lock on entry; the lock below makes this wait exclude ClosePath,
            // power events and DetachActivity for up to the whole time budget.
            Trace.TraceEvent(TraceEventType.Information, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", _processMonitors.Count);

            // Lock out any further exit actions.
            lock (this)
            {
                // Write stack dump to all running processes
                foreach (ResourceCollection monitor in _processMonitors)
                {
                    try
                    {
                        // Only monitors reporting HideStream get a PublishFile request, yet the
                        // wait loop below calls DisconnectSolution for every monitor.
                        if (monitor.HideStream)
                        {
                            _appIdIF.PublishFile(monitor.ExtractView);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
                    }
                }

                // The 30000 ms budget is shared by all monitors, not given to each one.
                var startTime = Environment.TickCount;
                var timeToWait = (int) (30.0f*1000.0f);

                // Wait for all processes to write stack dump.
                foreach (ResourceCollection monitor in _processMonitors)
                {
                    // Example: if the first DisconnectSolution takes 12000 ms, the next one gets
                    // 18000 ms; once the budget reaches 0 or below, the remaining monitors are
                    // skipped without a call.
                    if (timeToWait > 0)
                    {
                        try
                        {
                            var localStartTime = Environment.TickCount;

                            _appIdIF.DisconnectSolution(monitor.ExtractView, timeToWait);

                            // Only time spent in a call that returns normally is deducted; a call
                            // that throws leaves the budget unchanged.
                            timeToWait -= Environment.TickCount - localStartTime;
                        }
                        catch (Exception e)
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
                        }
                    }
                    			
                }
                // Logs the total elapsed time in milliseconds, which can be a little above 30000
                // since the last call gets whatever budget remained.
                Trace.TraceEvent(TraceEventType.Information, 0, string.Format("AskAppsToStackDump: waited {0}ms for apps to stack dump.", (Environment.TickCount - startTime)));
            }
        }

        /// <summary>
        /// Runs on the disk manager's callback; all failures are caught and logged so nothing
        /// escapes into the disk manager.
        /// </summary>
        private void CheckCopyCurrentRun(string disk)
        {
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, @"CheckCopyCurrentRun: disk ""{0}"" has been added.", disk);

                // Check if the disk has a directory called 'Begbroke'
                var testDir = Path.Combine(disk, "Begbroke");
                // Disks without a "Begbroke" directory at their root are ignored and nothing else
                // happens.
                if (Directory.Exists(testDir))
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, @"CheckCopyCurrentRun: found dir ""{0}"" on disk.", testDir);

                    // Get app stack dumps
                    try
                    {
                        // Stack dumps are requested before the logs are copied so that the copy
                        // holds their output.
                        AskAppsToStackDump();
                    }
                    catch (Exception e)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", e);
                    }

                    // The attach-based dump runs only when AllowAttach has turned it on; it takes
                    // the lock itself because AttachAndGenerateDeployment does not.
                    if (_allowAttachAndGetStackDump)
                    {
                        try
                        {
                            lock (this)
                            {
                                AttachAndGenerateDeployment();
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", e);
                        }
                    }

                    // Wait for output to be written
                    var waitStartTime = Environment.TickCount;
                    // Passes 30000 to the output wait and logs how long it really took, in
                    // milliseconds, before the log folder is read.
                    TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                    var waitEndTime = Environment.TickCount;
                    Trace.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", waitEndTime - waitStartTime);

                    // Check that we can see our current log file dir.
                    var logFileDir = new DirectoryInfo(SystemFilePaths.CurrentLogFileDir);
                    // If the log folder is missing nothing is copied and no timestamped folder is
                    // created.
                    if (!logFileDir.Exists)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        return;
                    }

                    // Make a timestamped dir to save current log files in.
                    testDir = Path.Combine(testDir, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                    // The name has one-second resolution, so two additions within the same second
                    // share a folder; the File.Exists test below then keeps the first copy of each
                    // file.
                    if (!Directory.Exists(testDir))
                    {
                        Directory.CreateDirectory(testDir);
                    }

                    // Copy log files and zip archives.
                    foreach (var info in logFileDir.EnumerateFiles().Where(f => f.Extension == ".log" || f.Extension==".zip"))
                    {
                        // Each file is copied in its own try, so a locked or unreadable file is
                        // logged as a warning and the rest are still copied.
                        try
                        {
                            var copyTo = Path.Combine(testDir, info.Name);
                            if (!File.Exists(copyTo))
                            {
                                info.CopyTo(copyTo);
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.TraceEvent(TraceEventType.Warning, 0, @"CheckCopyCurrentRun: cannot move log file {0} with {1}", info.FullName, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", e);
            }
        }

        #region Command Line Support

        /// <summary>
        /// Register the diagnostic commands with the command interpreter.
        /// </summary>
        private void AddDiagnosticCommands()
        {
            // Builds the "StartSequencer" command level once, from the constructor, and adds it to
            // the shared interpreter.
            var testLevel = new CmdLevel("StartSequencer", "Start Sequencer Diagnostics");

            testLevel.AddCmd(new Cmd("StackDump",
                                        "<appId> Use Stackdump.exe to dump app's stack to our logfile",
                                        StackDumpApp,
                                        new MandatoryArgument("appid","Application ID")));

            testLevel.AddCmd(new Cmd("STats",
                                        "Show stats for all apps",
                                        ShowStats));

            testLevel.AddCmd(new Cmd("AllowAttach",
                                        "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe",
                                        AllowAttach,
                                        new OptionalArgument("allow","Are we allowed to attach and get a stack up using StackDump.exe?")));

            testLevel.AddCmd(new Cmd("List",
                                        "List the apps' IDs &c.",
                                        ListApps));

            // The MONitor level starts empty; each monitor created by DetachActivity adds its own
            // commands to it through DetachNode, so it must exist before any monitor is built.
            testLevel.AddCmd(_monMenu = new CmdLevel("MONitor",
                                        "Process monitor commands - change how an individual app is managed."));			            

            Singleton<Interp>.Instance.AddCmd(testLevel);
        }
		
	
        /// <summary>
        /// Print out a config for a monitor.
        /// </summary>
        private void ListApps()
        {
            // Prints one block per monitor in list order; HideStream is shown under the IsRunning
            // label and FreeActivity under StartDelay.
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");

            foreach (var monitor in _processMonitors)
            {
                Console.WriteLine();
                Console.WriteLine("ID: {0}", monitor.ExtractView);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", monitor.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", monitor.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", monitor.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", monitor.FreeActivity);
                Console.WriteLine("    IsRunning {0}", monitor.HideStream);
            }
        }

        /// <summary>
        /// Allow processes to attach and stack dump.
        /// </summary>
        void AllowAttach(UserArgumentValues userArgVals)
        {
            // If value provided then set accordingly for all apps.
            if (userArgVals.ArgumentIsPresent("allow"))
            {
                // Only when "allow" is given is the flag changed; without it the command just
                // prints the current value.
                userArgVals.GetBoolValueForArgument("allow", out _allowAttachAndGetStackDump);

                // Pushes the new value into every existing monitor so they and later ones agree.
                foreach (var monitor in _processMonitors)
                {
                    monitor.AllowAttchAndGetStackDump = _allowAttachAndGetStackDump;
                }
            }

            Console.WriteLine("Allow attach and stack dump is set to {0}", _allowAttachAndGetStackDump);
        }

        /// <summary>
        /// Get a stack dump.
        /// </summary>
        void StackDumpApp(UserArgumentValues userArgVals)
        {
            // Refuses to run while no interface exists, that is before DetachActivity or after
            // ClosePath.
            if (_appIdIF == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }

            string appId;

            userArgVals.GetValueForArgument("appid", out appId);

            // Matches the first monitor whose ExtractView equals the given text, case-sensitively.
            var monitor = FindProcessMonitor(appId);

            if (monitor != null)
            {
                // Runs the same two steps as AttachAndGenerateDeployment for one monitor, without
                // checking _allowAttachAndGetStackDump and without taking the lock.
                monitor.GenerateFile.ExtractDeployment();
                monitor.GenerateFile.GenerateCommand();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", appId);
            }
        }

        #endregion

        /// <summary>
        /// Show everything
        /// </summary>
        private void ShowAllMemoryStats()
        {
            // One try covers the whole loop, so an exception from one monitor stops the output for
            // all monitors after it.
            try
            {
                foreach (var monitor in _processMonitors)
                {
                    monitor.GenerateFile.ShowTeltanex();
                    Console.WriteLine();
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", e);
            }
        }

        /// <summary>
        /// Backs the STats command and is also called by ClosePath to log the stats before apps are
        /// stopped.
        /// </summary>
        private void ShowStats()
        {
            ShowAllMemoryStats();
        }

        /// <summary>
        /// Find a process monitor with a given ID
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        private ResourceCollection FindProcessMonitor(string appId)
        {
            // Returns null when no monitor matches; with duplicate IDs only the first one added is
            // ever found.
            return _processMonitors.FirstOrDefault(monitor => monitor.ExtractView == appId);
        }

        /// <summary>
        /// System event handler to catch power changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Lock to protect everything else.
            lock (this)
            {
                // SystemEvents raises this on its own thread, so the lock keeps these calls from
                // overlapping with start and stop; modes other than Suspend and Resume are
                // ignored.
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                        Trace.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Suspending ...");
                        if (_appIdIF != null)
                        {
                            _appIdIF.GenerateFile();
                        }
                        break;

                    case PowerModes.Resume:
                        Trace.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Resuming ...");
                        if (_appIdIF != null)
                        {
                            _appIdIF.ResolveDeployment();
                        }
                        break;
                }
            }
        }

        #endregion


        #region Public Implementation

        #region Sync/Async Service interface

        /// <summary>
        /// Callback to synchronously recieve progress percentages from the shutdown interface.
        /// </summary>
        /// <param name="value"></param>
        private void OnExitProgress( int value )
        {
            // Handed to the SolutionStack in DetachActivity, so progress reported there is
            // forwarded to the Pelberia subscriber only when the controlled role exists.
            _ssPelberiaServiceManager?.Service.InformSubscriberOfExitProgress(value);
        }

        /// <summary>
        /// Tears down any previous run first; with no monitors, ClosePath takes its no-remotes
        /// branch and reports 100% progress and sleeps 750 ms before this start continues.
        /// </summary>
        public void DetachActivity( SolutionStack oob )
        {
            ClosePath(false, false, false);

            // The lock is taken after ClosePath returns, so the stop and the start are separate
            // critical sections.
            lock (this)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Start: Starting...");

                // Initialise release progress reporting interface.
                _appIdIF = GroupStack.SelectPlugin( oob, new SolutionStack( OnExitProgress ), _systemStartSequencerPelberia, _lastScreenChecked );

                try
                {
                    // A missing "id" or "path" skips that element; any exception escaping the loop
                    // ends the reading of later elements but keeps the monitors already added.
                    foreach (var app in Singleton<DialogService>.Instance.ApplicationXElements)
                    {
                        // get the app ID and path
                        var attApplicationId = app.Attribute("id");
                        var attApplicationPath = app.Attribute("path");

                        if (attApplicationId == null || attApplicationPath == null)
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, @"Start: Could not parse 'id' and/or 'path' attribute for 'application' node.");
                            continue;
                        }

                        // Convert to absolute path if not already absolute.
                        var absolutePath = attApplicationPath.Value;

                        // Relative paths are resolved from the executable's folder, not from the
                        // current directory.
                        if (!Path.IsPathRooted(absolutePath))
                        {
                            absolutePath = PRIRORA.UtilsLib.ProcessUtil.ExecutableRelativePathToAbsolute(absolutePath);
                        }

                        // Optional Arg
                        var attApplicationArgs = app.Attribute("args");

                        // Optional StartDelay
                        var attTimeAllowed = app.Attribute("startdelay");

                        // Optional include in progress
                        var attInclInProg = app.Attribute("progress");

                        // Optional Restart on critical
                        var attRestartOnCritical = app.Attribute("restartoncritical");

                        // Optional Restart on unresponsive
                        var attRestartOnUnresponsive = app.Attribute("restartonunresponsive");

                        // Optional only ranks
                        var attOnlyRanks = app.Attribute("onlyranks");
                        var onlyRanks = new List<MachineRank>();

                        // The value is split on single spaces; a double space gives an empty token
                        // that fails to parse and is logged as an error.
                        if (attOnlyRanks != null)
                        {
                            Trace.TraceEvent(TraceEventType.Information, 0, "Start: Found onlyranks attribute for AppID {0} \"{1}\"", attApplicationId.Value, attOnlyRanks.Value);

                            foreach (var rankStr in attOnlyRanks.Value.Split(' '))
                            {
                                MachineRank rank;

                                if (Enum.TryParse(rankStr, out rank))
                                {
                                    onlyRanks.Add(rank);
                                }
                                else
                                {
                                    Trace.TraceEvent(TraceEventType.Error, 0, "Start: Unrecognised Machine Rank for AppID {0} \"{1}\"", attApplicationId.Value, rankStr);
                                }
                            }
                        }

                        // If in list then add  this process else ignore it.
                        if (onlyRanks.Count == 0 || onlyRanks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                        {
                            // Optional if fitted; screen number fitted?
                            var attifscreenpresent = app.Attribute("ifscreenpresent");

                            // Screen number or screenID to run command line arg if fitted.
                            string ifscreenpresent = null;

                            // A non-number, or a number above the count of fitted screens, skips
                            // this app.
                            if (attifscreenpresent != null)
                            {
                                if (!HasAtLeastNumberOfScreensFitted(attifscreenpresent.Value))
                                {
                                    Trace.TraceEvent(TraceEventType.Error, 0, "ifscreenpresent " + attifscreenpresent.Value + " didn't find valid screen");
                                    continue;
                                }
                            }

                            // Optional if has type; ScreenID fitted?
                            var attifhasscreenid = app.Attribute( "ifhasscreenid" );
                            // An unknown ScreenID name, or one not fitted, skips this app with
                            // only an information trace.
                            if (attifhasscreenid != null)
                            {
                                if (!HasScreenIdFitted(attifhasscreenid.Value))
                                {
                                    Trace.TraceEvent(TraceEventType.Information, 0, "ifhasscreenid " + attifhasscreenid.Value + " did not find valid screen.");
                                    continue;
                                }
                            }

                            // Optional, start automatically, defaults to true.
                            var attAuto = app.Attribute("autostart");
                            // Missing attribute means true; otherwise any casing of "true" is true
                            // and every other value is false.
                            var autoStart = attAuto == null || (attAuto != null && attAuto.Value.ToLower() == "true");

                            var prog = _appIdIF.EnableFile(attApplicationId.Value);
                            // Without a "progress" attribute the app counts towards progress only
                            // when it auto-starts; with one, only the exact lowercase "true"
                            // includes it.
                            prog.IncludeInProgress = attInclInProg == null ? autoStart : attInclInProg.Value == "true";

                            var newAppCmdLine = "";

                            if (attApplicationArgs != null)
                            {
                                newAppCmdLine = attApplicationArgs.Value;
                            }
                            
                            // Do we need to add any extra cmd line args?
                            if (!string.IsNullOrEmpty(ifscreenpresent))
                            {
                                newAppCmdLine += ifscreenpresent;
                            }

                            // Match process names.
                            if (!autoStart && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(absolutePath)).Any())
                            {
                                // Don't start it automatically but if it's already running then we can monitor it!
                                autoStart = true;
                            }

                            int startDelay;
                            // A missing or non-integer "startdelay" gives 0.
                            if (attTimeAllowed == null || !int.TryParse(attTimeAllowed.Value, out startDelay))
                            {
                                startDelay = 0;
                            }

                            // Initialise process monitor.
                            var monitor = new ResourceCollection(absolutePath,
                                                  newAppCmdLine,
                                                  Path.GetDirectoryName(absolutePath),
                                                  false,
                                                  prog,
                                                  _appIdIF, 
                                                  _allowAttachAndGetStackDump)
                            {
                                FreeActivity = startDelay,
                                RestartOnCritical = attRestartOnCritical != null && attRestartOnCritical.Value.ToLower() == "true",
                                RestartOnUnresponsive = attRestartOnUnresponsive != null && attRestartOnUnresponsive.Value.ToLower() == "true",
                                AutoStart = autoStart
                            };

                            // Add the menus
                            monitor.DetachNode(_monMenu);

                            // Add to list of monitors.
                            _processMonitors.Add(monitor);

                            // Need to know if process terminates.
                            monitor.GenerateFile.firstId += _appIdIF.OrderDisk;
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceEvent(TraceEventType.Critical, 0, "Start:Could not read configuration with {0}", e);
                }

                // Starting happens only after all configuration has been read, so a config error
                // halts the reading of later apps but the apps already added still start; one app
                // failing to start does not stop the others.
                foreach (var m in _processMonitors)
                {
                    try
                    {
                        if (m.AutoStart)
                        {
                            m.DisableDeployment();
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", e);
                    }
                }

                // Subscribed last, so exit requests from the interface are handled only once all
                // apps have been started.
                _appIdIF.messageCache += OnRequestExitReceived;
            }
        }

        /// <summary>
        /// Check if screen is fitted to particular matrix location using ScreenID - needed for compatibility with other projects.
        /// </summary>
        /// <param name="screenIdStr"></param>
        /// <returns></returns>
        private bool HasScreenIdFitted(string screenIdStr)
        {
            ScreenID screenID;
            // Parsing ignores case, and as with any Enum.TryParse a numeric string also parses,
            // even one that names no defined ScreenID.
            if (Enum.TryParse(screenIdStr, true, out screenID))
            {
                return ScreenConfiguration.Instance.HasScreenType(screenID);
            }

            Trace.TraceEvent(TraceEventType.Error, 0, @"HasScreenIdFitted: failed to enumerate """ + screenIdStr + @""" to ScreenID");
            return false;
        }

        /// <summary>
        /// Check if the right number of screens are fitted for configuration.
        /// </summary>
        /// <param name="screenNumberStr"></param>
        /// <returns></returns>
        private bool HasAtLeastNumberOfScreensFitted(string screenNumberStr)
        {
            int screenNumber;

            if (int.TryParse(screenNumberStr, out screenNumber))
            {
                // Example: "2" with three screens fitted gives true, "4" gives false; 0 or a
                // negative number is always true.
                var fitted = screenNumber <= ScreenConfiguration.Instance.GetScreens().Count;

                Console.WriteLine("Got screen number {0} fitted {1}", screenNumber, fitted);

                return fitted;
            }
            Trace.TraceEvent(TraceEventType.Error, 0, "HasAtLeastNumberofScreensFitted: Invalid screen number \"{0}\"", screenNumberStr);
            return false;
        }

        /// <summary>
        /// Subscribed to _appIdIF.previousQuery by WaitForProcessesCleanShutdownTasks; it stores
        /// the last value as is, without any check.
        /// </summary>
        private void OnShutdownPercentage(int value)
        {
            _percentageShutDown = value;
        }

        private void RaiseExitRequested( bool flag, bool remoteshutdown )
        {
            // With no subscriber the request is dropped silently.
            if (userDataID != null)
            {
                userDataID(this, new RegistryCollection( flag, remoteshutdown ));
            }
        }
        private void OnRequestExitReceived(object context, ToolbarStack.ActionResolver e)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "OnRequestExitReceived: Shutdown Request Received");

            // Requests arriving through the interface are always treated as local, so
            // RemoteShutdown is false.
            RaiseExitRequested(e.ShutdownAfterExit, false);
        }

        private void OnPelberiaExitRequested(object context, SystemStartSequencerPelberiaService.ExitRequestedEventArgs e)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Received");

            // Only do this if the machine can perform a remote shutdown.
            if (NetworkGroupManager.Instance.CanPerformRemoteShutdown())
            {
                RaiseExitRequested(e.Shutdown, true);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Ignored (this machine can not perform a remote shutdown).");

                // Set progress to complete
                if ( _ssPelberiaServiceManager != null )
                {
                    _ssPelberiaServiceManager.Service.InformSubscriberOfExitProgress(100);
                }
            }
        }

        private void OnPelberiaStackDumpRequested(object context, EventArgs e)
        {
            // After ClosePath has nulled the interface the request can only be logged.
            if (_appIdIF != null)
            {
                _appIdIF.RequestCompleteStackDump();
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed.");
            }           
        }

        /// <summary>
        /// Shared by DetachActivity (all false) and Dispose (shutdownRemotes true);
        /// windowsShuttingDown skips the stack-dump and close requests and the wait, and
        /// remoteShutdown is passed on to the other sequencers.
        /// </summary>
        public void ClosePath(bool windowsShuttingDown, bool shutdownRemotes, bool remoteShutdown)
        {
            // Any exception inside the lock abandons the remaining steps, including the disposal
            // of _appIdIF, and is only logged.
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes);

                // Do not want to shut down twice!
                lock (this)
                {
                    _appIdIF?.CloneServer();
                    var sendShutdownProgressComplete = false;

                    // Carry on the shut-down
                    if (_processMonitors.Count > 0)
                    {
                        // Log the stats of all apps and stop monitoring them.
                        ShowStats();
                        StopMonitoringAllProcesses();

                        // Ask the running apps to stack dump (only if we are not shutting down locally).
                        StackDumpRunningProcesses(windowsShuttingDown);

                        // The clean-shutdown wait only runs when Windows itself is not ending,
                        // since then the apps are asked to close and report progress.
                        if (!windowsShuttingDown)
                        {
                            var apps = WaitForProcessesCleanShutdownTasks(); // Ask the apps to shut down and wait for them.

                            // A non-null list holds the IDs whose progress stayed under 100; those
                            // still running are asked again for a dump before being stopped.
                            if (apps != null)
                            {
                                Trace.TraceEvent(TraceEventType.Error, 0, "Stop: Failed waiting for these apps to shut down: [{0}]", apps.AsString(false, false, ","));
                                StackDumpRunningProcesses(windowsShuttingDown); // Stack dump those which are still running.
                            }

                            // We will need to send progress.
                            sendShutdownProgressComplete = true;
                        }

                        // Dump our stack.
                        Trace.TraceEvent(TraceEventType.Information, 0, "#### STACK DUMP OF OUR STACK BEGINS");
                        // Dumps this process's own stacks between two marker lines so they can be
                        // found in the log.
                        ListThreads.ShowStackdump();
                        Trace.TraceEvent(TraceEventType.Information, 0, "#### DUMP OF OUR STACK COMPLETE");

                        // If we're told to then shut down the other sequencers too.
                        try
                        {
                            // Remote sequencers are told to exit only with the flag set and the
                            // controlling role present; the wait passes 10000 to the wait call.
                            if (shutdownRemotes && _systemStartSequencerPelberia != null)
                            {
                                _systemStartSequencerPelberia.ExitOtherSystemStartSequencers(remoteShutdown);
                                _systemStartSequencerPelberia.WaitForOtherSystemStartSequencersToExit(10000);
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "Stop: Got exception shutting down remotes: {0}", e);
                        }

                        // Request all apps shut down
                        SendNotifyCloseToAllProcesses(windowsShuttingDown);

                        // Runs after the close requests; each monitor is disposed, then the list
                        // is cleared so nothing is stopped twice.
                        KillAllProcesses();

                        _processMonitors.Clear();
                    }
                    else if(!shutdownRemotes)
                    {
                        // This is a bit of a hack: we are getting told to exit by our link before we are running so
                        // that means no progress reporting will happen, so we need to report progress artificially.
                        _ssPelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
                        sendShutdownProgressComplete = true;
                    }

                    if (sendShutdownProgressComplete)
                    {
                        // Wait for progress to get out.
                        Trace.TraceEvent(TraceEventType.Information, 0, "Stop: Wait for progress updates to be sent...");
                        // A fixed 750 ms pause before the interface is disposed, so the progress
                        // already sent can leave.
                        Thread.Sleep(750);
                    }

                    // Close down our apps reporting interface.
                    if (_appIdIF != null)
                    {
                        // Nulled after disposal; later handlers use that null to tell that the
                        // service is closed.
                        _appIdIF.Dispose();
                        _appIdIF = null;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Set progress for an App ID
        /// </summary>
        /// <param name="appId"></param>
        internal void HideStream(string appId)
        {
            lock (this)
            {
                // Passes DatabaseSerializer.propStoreSet and 100 for the given ID under the lock;
                // does nothing while no interface exists.
                _appIdIF?.ListRegistry(appId, DatabaseSerializer.propStoreSet, 100);
            }
        }

        /// <summary>
        /// An unknown ID is ignored silently, unlike the start and stop calls that log it.
        /// </summary>
        internal void DisableDeployment(string empromDev)
        {
            FindProcessMonitor(empromDev)?.ReduceResource();
        }

        /// <summary>
        /// Start all processes for an appId
        /// </summary>
        /// <param name="empromDev"></param>
        /// <param name="commandLineArgAndActionArray"></param>
        internal void ConnectEditor(string empromDev,List<CommandLineArgAndActionPair> commandLineArgAndActionArray)
        {
            var monitor = FindProcessMonitor(empromDev);

            if (monitor != null)
            {
                // If we have been given extra ones to add then add this before launching.
                commandLineArgAndActionArray?.ForEach(a =>
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, $@"StartProcessMonitor: Setting launch argument ""{a.Arg}"" with action ""{a.Action}"" for {empromDev}");
                    EnableFile(empromDev, a.Arg, a.Action);
                });

                monitor.CopyProcess();
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "StartProcessMonitor: Cannot find process monitor for app " + empromDev);
            }
        }

        /// <summary>
        /// Passes the argument and action to the monitor's DetachStub; an unknown ID is logged as
        /// an error.
        /// </summary>
        internal void EnableFile(string empromDev, string cmdLineArg, CommandLineArgAction action)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "ModifyAppCommandLineArg: called on " + empromDev + " to take the action " + action.ToString() + " on the flag " + cmdLineArg);

            var monitor = FindProcessMonitor(empromDev);

            if (monitor != null)
            {
                monitor.DetachStub( cmdLineArg, action);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: Cannot find process monitor for app " + empromDev);
            }
        }

        #endregion

        /// <summary>
        /// Calls ChangeCommand on the matching monitor, logging an error if none has the ID.
        /// </summary>
        internal void SortMethod(string appId)
        {
            var monitor = FindProcessMonitor(appId);

            if (monitor != null)
            {
                monitor.ChangeCommand();
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "StopProcessMonitor: Cannot find process monitor for app " + appId);
            }
        }

        /// <summary>
        /// Returns the monitor's Monitoring flag, or false when the ID is unknown.
        /// </summary>
        internal bool GenerateFile(string empromDev)
        {
            return FindProcessMonitor(empromDev)?.Monitoring ?? false;
        }

        /// <summary>
        /// Returns the monitor's HideStream flag, or false when the ID is unknown.
        /// </summary>
        internal bool ResolveDeployment(string empromDev)
        {
            return FindProcessMonitor(empromDev)?.HideStream ?? false;
        }
        /// <summary>
        /// Returns a list of apps which didn't shut down.
        /// </summary>
        private List<string> WaitForProcessesCleanShutdownTasks()
        {
            // Stays null when every app reached 100%, or when an exception is thrown, so callers
            // treat null as no app left to report.
            List<string> waitingForApps = null;

            try
            {
                var timeToWait = (int) (30.0f*1000.0f);

                // Listed to percentages sent from applications.
                _percentageShutDown = 0;
                // The handler is added on every call; each reported percentage overwrites
                // _percentageShutDown.
                _appIdIF.previousQuery += OnShutdownPercentage;

                // Each monitor has AllocateStore called; only monitors reporting HideStream are
                // then passed to the interface's ReduceResource.
                foreach (var monitor in _processMonitors)
                {
                    monitor.AllocateStore();

                    if (monitor.HideStream)
                    {
                        _appIdIF.ReduceResource(monitor.ExtractView);
                    }
                }

                // Wait for each process monitor to quit.
                var state = 0;
                // One second before the first check, then checks once a second, for at most about
                // 31 s in all.
                Thread.Sleep(1000); // This magic number gives us a second to receive a percentage count.

                // Wait for each process to tell us they have stopped.
                while (_percentageShutDown < 100 && state < timeToWait)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Percent = {0}", _percentageShutDown);
                    Thread.Sleep(1000);
                    state += 1000;
                }

                if (_percentageShutDown < 100)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", _percentageShutDown);
                    
                    //Find out which apps did not stop within the time limit.
                    foreach(var monitor in _processMonitors)
                    {
                        // Each monitor's own progress is read from the interface to name the apps
                        // still under 100%.
                        if ( _appIdIF.SelectDatabase(monitor.ExtractView) < 100)
                        {
                            // Creat new list if this is the first app not to shut down.
                            if (waitingForApps == null)
                            {
                                waitingForApps = new List<string>();
                            }

                            waitingForApps.Add(monitor.ExtractView);
                        }
                    }
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", e);
            }

            return waitingForApps;
        }

        /// <summary>
        /// Ask all running processes to stack dump.
        /// </summary>
        private void StackDumpRunningProcesses(bool windowsShuttingDown)
        {
            // Dumps are asked for only from monitors whose HideStream is true at this moment; an
            // empty list asks none of them.
            var remainingApps = _processMonitors.Where(m => m.HideStream).Select(m => m.ExtractView).ToList();
            StackDumpTheseProcesses(remainingApps, windowsShuttingDown);
        }

        private void StopMonitoringAllProcesses()
        {
            try
            {
                // One try around the whole loop, so an exception from one monitor leaves the rest
                // without their AllocateStore call.
                foreach (var monitor in _processMonitors)
                {
                    monitor.AllocateStore();
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "StopMonitoringAllProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Ask the given processes to add a stack dump.
        /// </summary>
        private void StackDumpTheseProcesses(List<string> appIdList, bool shutdownLocallyAsWell)
        {
            try
            {
                // Only write stack dumps if we're going to shut ourselves down or we're told to - in which case we're hoping that the person
                // doing the shutdown is intersted in what state the machinewas in when they did the shutdown.
                if (!shutdownLocallyAsWell && _allowAttachAndGetStackDump)
                {
                    AttachAndGenerateDeployment();
                }

                foreach (var monitor in _processMonitors)
                {
                    try
                    {
                        // A null list means every monitor; a list, as always passed here, limits
                        // the requests to its IDs.
                        if (appIdList == null || appIdList.Contains(monitor.ExtractView))
                        {
                            // No request is sent when the interface is gone, the session is ending
                            // or Windows is shutting down.
                            if (_appIdIF != null && !LifetimeManagement.SessionIsEnding && !shutdownLocallyAsWell)
                            {
                                Trace.TraceEvent(TraceEventType.Information, 0, "StackDumpTheseProcesses: request that {0} adds a stack dump", monitor.ExtractView);
                                _appIdIF.PublishFile(monitor.ExtractView);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: exception sending stack dump request: {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Ask all processes to shut down
        /// </summary>
        private void SendNotifyCloseToAllProcesses(bool remoteOnlyToShutDown)
        {
            try
            {
                foreach (var monitor in _processMonitors)
                {
                    try
                    {
                        // The same three conditions as the stack-dump requests block every close
                        // request, so during a Windows shutdown no app is asked to close before
                        // disposal.
                        if (_appIdIF != null && !LifetimeManagement.SessionIsEnding && !remoteOnlyToShutDown)
                        {
                            // Only monitors reporting HideStream get a close request; the others
                            // are only logged.
                            if (monitor.HideStream)
                            {
                                Trace.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: request that {0} closes", monitor.ExtractView);
                                _appIdIF.AllocateStore(monitor.ExtractView);
                            }
                            else
                            {
                                Trace.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: {0} is not running so not sending close", monitor.ExtractView);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: Failed with exception: {0}", e);
            }
        }

        private void KillAllProcesses()
        {
            // Close them all down
            foreach (var monitor in _processMonitors)
            {
                try
                {
                    // A failure disposing one monitor is logged and the rest are still disposed.
                    monitor.Dispose();
                }
                catch (Exception e)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "KillAllProcesses: exception disposing process: {0}", e);
                }
            }

        }

        /// <summary>
        /// Stops with shutdownRemotes set, so the other sequencers are also asked to exit when this
        /// machine holds the controlling role.
        /// </summary>
        public void Dispose()
        {
            ClosePath(false, true, false);
        }
        /// <summary>
        /// Remember the last screen checked for useful log messages
        /// </summary>
        /// <param name="screenIdStr"></param>
        public void ToggleContext(string screenIdStr)
        {
            // Stored before the lock, so the value is kept even while no interface exists and is
            // then given to the next GroupStack built by DetachActivity.
            _lastScreenChecked = screenIdStr;

            // Lock out shutdown
            lock (this)
            {
                // Forwards the screen ID to the current interface under the lock; does nothing
                // between ClosePath and the next start.
                _appIdIF?.DisableDeployment(_lastScreenChecked);
            }
        }
        #endregion

    }
}
