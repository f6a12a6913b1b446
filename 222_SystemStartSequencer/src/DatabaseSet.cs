namespace SystemStartSequencer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;

    using PRIRORA.CmdInterp;
    using Microsoft.Win32;
    using PRIRORA.Severity;

    using PRIRORA.NetworkDatabaseLib;

    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.TalbeVik.Initialisation;

    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.SystemStartSequencerPelberiaLib;

    using Utils = Utils;
    using PRIRORA.UtilsLib;
    using Diagnostics = Diagnostics;

    using System.IO;

    /// <summary>
    /// Perform the start up functions for System Start Sequencer.
    /// </summary>
    public class DatabaseSet : IDisposable
    {
        /// <summary>
        /// Local trace source.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("StartSequencer", SourceLevels.Information);

        /// <summary>
        /// The lazily created single instance.
        /// </summary>
        private static readonly Lazy<DatabaseSet> LazyInstance =
            new Lazy<DatabaseSet>(() => new DatabaseSet());

        /// <summary>
        /// Per-app wrappers.
        /// </summary>
        private readonly List<DatabaseStack> wrapperList;

        /// <summary>
        /// The pelberia service manager. Only created on storage machines.
        /// </summary>
        private readonly SystemStartSequencerPelberiaServiceManager pelberiaServiceManager;

        /// <summary>
        /// Used to wind down the start sequencers on other systems.
        /// </summary>
        private readonly SystemStartSequencerPelberia pelberia;

        /// <summary>
        /// The object which does much of the work.
        /// </summary>
        private DialogEventArgs service;

        /// <summary>
        /// Whether we allow apps to attach with StackDump.exe and get stack dump.
        /// </summary>
        private bool allowAttachAndGetStackDump;

        /// <summary>
        /// The process monitor command scope.
        /// </summary>
        private ToolbarScope monitorScope;

        /// <summary>
        /// The last progress percentage we've reported.
        /// </summary>
        private int closeProgress;

        /// <summary>
        /// The network to start the apps in, from the command line.
        /// </summary>
        private string network;

        /// <summary>
        /// Prevents a default instance of the <see cref="DatabaseSet"/> class from being created.
        /// </summary>
        private DatabaseSet()
        {
            // On storage machines, register pelberia callbacks.
            try
            {
                // A storage rank gets the service manager, which receives exit and stack-dump
                // requests. An Odeon machine gets the client used to wind down other machines. Any
                // other rank leaves both fields null, and every later use checks for that.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.OdeonStorage
                    || NetworkGroupManager.Instance.GetMachineRank() == MachineRank.AlwaysOnStorage)
                {
                    this.pelberiaServiceManager = new SystemStartSequencerPelberiaServiceManager();
                    this.pelberiaServiceManager.Service.ExitRequested
                        += this.OnPelberiaExitRequested;
                    this.pelberiaServiceManager.Service.StackDumpRequested
                        += this.OnPelberiaStackDumpRequested;
                }

                // This machine is a Systembolt, so allow calls to other Pelberia instances to wind down the system.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Odeon)
                {
                    this.pelberia = new SystemStartSequencerPelberia();
                }
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception setting up Pelberia: {0}", e);
            }

            // Each stage has its own try block, so a failure in one still lets the following
            // stages and the command registration run.
            try
            {
                TraceSource.TraceEvent(
                    TraceEventType.Information, 0, "Constructor: Current directory: " + Directory.GetCurrentDirectory());

                TraceSource.TraceEvent(
                    TraceEventType.Information, 0, "Constructor: Executable directory: " + ProcessUtil.UnregisterNode);

                this.wrapperList = new List<DatabaseStack>();

                // SystemEvents raises power events on its own thread, which is why
                // OnPowerModeChanged takes the same lock as Start and Stop.
                SystemEvents.PowerModeChanged += this.OnPowerModeChanged;
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception: {0}", e);
            }

            try
            {
                DiskManager dm = FileSystemFuncs.DiskMgr;
                dm.DiskAddHandler += this.OnDiskAdded;
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Constructor: Error registering with Disk Manager: {0}", e);
            }

            // AddCommands is outside every try block. If it throws, construction fails, and Lazy
            // caches that exception so every later read of CleanContext rethrows it.
            this.AddCommands();
        }

        /// <summary>
        /// The event raised when a shutdown has been requested.
        /// </summary>
        public event EventHandler<RegistrySite> previousFilter;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static DatabaseSet CleanContext
        {
            get
            {
                // Lazy's default thread-safe mode runs the constructor only once, even when
                // several threads ask for CleanContext at the same time.
                return LazyInstance.Value;
            }
        }

        /// <summary>
        /// Attach StackDump.exe to all our app PIDs and get their stack dumps.
        /// </summary>
        private void AttachAndGetStackDumps()
        {
            // Every dump is started in the first pass before any is waited on in the second, so
            // the waits overlap instead of adding up.
            foreach (var wrapper in this.wrapperList)
            {
                try
                {
                    wrapper.TestComponent.SearchAspect();
                }
                catch (Exception x)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception starting stack dump: {0}", x);
                }
            }

            // Read and write each stack dump.
            foreach (var wrapper in this.wrapperList)
            {
                try
                {
                    wrapper.TestComponent.DisposeDrive();
                }
                catch (Exception x)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception waiting and writing stack dump: {0}", x);
                }
            }
        }

        /// <summary>
        /// Ask our apps to tell us their stack dumps.
        /// </summary>
        private void AskAppsToStackDump()
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", this.wrapperList.Count);
            // This is the same lock as Start and Stop, so service is not replaced or disposed
            // partway through the loop.
            lock (this)
            {
                foreach (var wrapper in this.wrapperList)
                {
                    try
                    {
                        // Ask the app to dump its stack.
                        this.service.AddForm(wrapper.HideBuilder);
                    }
                    catch (Exception x)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", x);
                    }
                }
            }
        }

        /// <summary>
        /// When a disk is added, if it has a Begbroke directory, ask the apps to dump their
        /// stacks and copy over our logfiles to it.
        /// </summary>
        /// <param name="diskname">The name of the disk which was plugged in, e.g. D:\ </param>
        private void OnDiskAdded(string diskname)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: disk \"{0}\" has been added.", diskname);

                // Only a drive with a Begbroke folder at its root triggers dumps and the copy.
                // Other drives are only logged.
                string backupDir = Path.Combine(diskname, "Begbroke");

                if (Directory.Exists(backupDir))
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: found dir \"{0}\" on disk.", backupDir);

                    // Before getting the log files, ask all the apps to dump their stack.
                    try
                    {
                        this.AskAppsToStackDump();
                    }
                    catch (Exception x)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", x);
                    }

                    // Now get the stack dumps with StackDump.exe.
                    if (this.allowAttachAndGetStackDump)
                    {
                        try
                        {
                            lock (this)
                            {
                                this.AttachAndGetStackDumps();
                            }
                        }
                        catch (Exception x)
                        {
                            TraceSource.TraceEvent(
                                TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", x);
                        }
                    }

                    // Wait for the output to be written out to the files.
                    int now = Environment.TickCount;
                    // The copy comes after this wait so that dump output requested above can reach
                    // the log files first.
                    TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                    // The TickCount difference stays correct across its wrap, because int
                    // subtraction is unchecked by default.
                    int later = Environment.TickCount;

                    TraceSource.TraceEvent(
                        TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", later - now);

                    // Use our logfile directory to search for files.
                    var log = new DirectoryInfo(Utils.NetworkTable.SelectSymbol);
                    // If the log folder is missing, nothing is created on the drive.
                    if (!log.Exists)
                    {
                        TraceSource.TraceEvent(
                            TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");

                        return;
                    }

                    // Create date/time directories to copy our logfiles into on the target pendrive.
                    backupDir = Path.Combine(
                        backupDir, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));

                    // The folder name has one-second resolution. A second insertion in the same
                    // second reuses the folder, and the File.Exists test then skips files already
                    // copied.
                    if (!Directory.Exists(backupDir))
                    {
                        Directory.CreateDirectory(backupDir);
                    }

                    // Scan the logfile directory for files and loop around them.
                    foreach (FileInfo sourceFi in log.EnumerateFiles("*.log").ToList())
                    {
                        // The file list is taken in full before copying starts. Each file has its
                        // own try, so a locked file is logged and the rest are still copied.
                        try
                        {
                            // Same name in the backupDir
                            string destFile = Path.Combine(backupDir, sourceFi.Name);

                            // Only do this for log files we don't have.
                            if (!File.Exists(destFile))
                            {
                                // CopyTo without overwrite throws on an existing file, and the
                                // check above avoids that.
                                sourceFi.CopyTo(destFile);
                            }
                        }
                        catch (Exception x)
                        {
                            TraceSource.TraceEvent(
                                TraceEventType.Warning,
                                0,
                                "CheckCopyCurrentRun: cannot move log file {0} with {1}",
                                sourceFi.FullName,
                                x);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", x);
            }
        }

        /// <summary>
        /// Adds the diagnostics commands to the command interpreter.
        /// </summary>
        private void AddCommands()
        {
            var rootScope = new ToolbarScope("StartSequencer", "Start Sequencer Diagnostics");

            rootScope.UnregisterNode(
                new XmlFileTree(
                    "StackDump",
                    "<appId> Use Stackdump.exe to dump app's stack to our logfile",
                    this.StackDump,
                    
                    new OptionsLoader("appid", 
                        "Application ID")));

            // Add a callback for stats.
            rootScope.UnregisterNode(new XmlFileTree("STats", "Show stats for all apps", this.ShowStats));

            rootScope.UnregisterNode(
                new XmlFileTree(
                    "AllowAttach",
                    "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe",
                    this.AllowAttach,
                    new PaneStack(
                        "allow",
                        "Are we allowed to attach and get a stack up using StackDump.exe?")));

            rootScope.UnregisterNode(new XmlFileTree("List", "List the apps' IDs &c.", this.ListApps));
            // monitorScope is kept so QuoteCommand can register per-app commands under it. This
            // runs in the constructor, so it is set before any Start.
            rootScope.UnregisterNode(this.monitorScope = new ToolbarScope("MONitor", "Process monitor commands - change how an individual app is managed."));

            // After everything is loaded ...
            Singleton<StoreProvider>.Instance.LoadToolbar(rootScope);
        }

        /// <summary>
        /// List all applications controlled by the System Start Sequencer.
        /// </summary>
        private void ListApps()
        {
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");

            foreach (var wrapper in this.wrapperList)
            {
                Console.WriteLine();
                Console.WriteLine("ID: {0}", wrapper.HideBuilder);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", wrapper.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", wrapper.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", wrapper.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", wrapper.HideVector);
                Console.WriteLine("    IsRunning {0}", wrapper.SortActivator);
            }
        }

        /// <summary>
        /// Set or show whether apps may be attached with StackDump.exe.
        /// </summary>
        /// <param name="port">The parameter included in the topic.</param>
        private void AllowAttach(EmulatorList port)
        {
            // The setting changes only when "allow" is given. Existing wrappers are updated here,
            // and wrappers created later take the value at creation.
            if (port.DeployAddin("allow"))
            {
                port.SearchDeployment("allow", out this.allowAttachAndGetStackDump);
                foreach (var wrapper in this.wrapperList)
                {
                    wrapper.AllowAttchAndGetStackDump = this.allowAttachAndGetStackDump;
                }
            }

            Console.WriteLine("Allow attach and stack dump is set to {0}", this.allowAttachAndGetStackDump);
        }

        /// <summary>
        /// get a stack dump from one app
        /// </summary>
        /// <param name="port">THe parameter the user included, the app ID</param>
        private void StackDump(EmulatorList port)
        {
            // First, check we're monitoring.
            if (this.service == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }
            
            string appId;
            port.CloneOptions("appid", out appId);

            DatabaseStack wrapper = this.FindWrapper(appId);

            if (wrapper != null)
            {
                wrapper.TestComponent.SearchAspect();
                wrapper.TestComponent.DisposeDrive();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", appId);
            }
        }

        /// <summary>
        /// Show the memory stats for each app added.
        /// </summary>
        private void ShowAllMemoryStats()
        {
            try
            {
                foreach (var wrapper in this.wrapperList)
                {
                    wrapper.TestComponent.DisconnectAction();
                    Console.WriteLine();
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", x);
            }
        }

        /// <summary>
        /// Shows the stats for all monitored apps.
        /// </summary>
        private void ShowStats()
        {
            this.ShowAllMemoryStats();
        }

        /// <summary>
        /// Finds the wrapper on this appId or returns null if it cannot be found.
        /// </summary>
        /// <param name="appId">The appID of the app to look for.</param>
        /// <returns>The DatabaseStack containing the appId or null.</returns>
        private DatabaseStack FindWrapper(
            string appId)
        {
            // Matching is exact and case-sensitive. With duplicate IDs only the first wrapper is
            // found, and an unknown ID gives null.
            return this.wrapperList.FirstOrDefault(wrap => wrap.HideBuilder == appId);
        }

        /// <summary>
        /// Method called when a system power state change event receied.
        /// </summary>
        /// <param name="sender">Unknown.</param>
        /// <param name="e">Event info.</param>
        private void OnPowerModeChanged(
            object sender, 
            PowerModeChangedEventArgs e)
        {
            // Only Suspend and Resume act, and only while a service exists. Other power modes are
            // ignored.
            lock (this)
            {
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                        TraceSource.TraceEvent(
                            TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Suspending ...");
                        if (this.service != null)
                        {
                            this.service.PublishCondition();
                        }
                
                        break;

                    case PowerModes.Resume:
                        TraceSource.TraceEvent(
                            TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Resuming ...");
                        if (this.service != null)
                        {
                            this.service.BuildMenu();
                        }

                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the close down progress on to the Pelberia subscribers.
        /// </summary>
        /// <param name="percentage">The percentage progress for the close down.</param>
        private void ReportExitProgress(int percentage)
        {
            // Only storage machines have subscribers. Elsewhere the progress is dropped.
            if (this.pelberiaServiceManager != null)
            {
                this.pelberiaServiceManager.Service.InformSubscriberOfExitProgress(percentage);
            }
        }

        /// <summary>
        /// Start the process monitors.
        /// </summary>
        /// <param name="reg">Callback handed on to the service.</param>
        public void QuoteCommand(ReferenceSet reg)
        {
            // First stop monitoring, if necessary.
            this.SortActivator(false, false, false);

            // The stop call just before this block takes the same lock itself. On the first Start
            // there are no apps, so it reports 100 to Pelberia subscribers on storage machines and
            // sleeps 750 ms.
            lock (this)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Start: Starting...");

                // The new service gets the network last set by DisposeCommand, and
                // ReportExitProgress is how its close progress reaches Pelberia.
                this.service = DialogEventArgs.AddEmulator(
                    reg, new ReferenceSet(this.ReportExitProgress), this.pelberia, this.network);

                // Read the configuration for our applications that must be monitored.
                try
                {
                    // One try covers the whole element loop. An exception ends reading of the
                    // remaining elements, but apps already added are still started below.
                    foreach (XElement element in Singleton<ProcessType>.Instance.ApplicationXElements)
                    {
                        XAttribute idAttr = element.Attribute("id");
                        XAttribute pathAttr = element.Attribute("path");
                        
                        // An element without id or path is skipped, and the rest are still read.
                        if (idAttr == null || pathAttr == null)
                        {
                            TraceSource.TraceEvent(
                                TraceEventType.Error, 0, "Start: Could not parse 'id' and/or 'path' attribute for 'application' node.");
                        }
                        else
                        {
                            // Get the path to the exe to run.
                            string path = pathAttr.Value;
                        
                            if (!Path.IsPathRooted(path))
                            {
                                // A relative path goes through ProcessUtil.AddForm. The working
                                // directory passed to the wrapper is then the directory of the
                                // resulting path.
                                path = ProcessUtil.AddForm(path);
                            }

                            XAttribute argsAttr = element.Attribute("args");

                            XAttribute startDelayAttr = element.Attribute("startdelay");

                            XAttribute progressAttr = element.Attribute("progress");

                            XAttribute critAttr = element.Attribute("restartoncritical");

                            XAttribute stuckAttr = element.Attribute("restartonunresponsive");

                            XAttribute onlyRanksAttr = element.Attribute("onlyranks");

                            XAttribute ifScreenAttr = element.Attribute("ifscreenpresent");
                            
                            // Only create a process when we have the onlyranks
                            // attribute and the machineRank or when there's no such attribute.
                            var ranks = new List<MachineRank>();
                            if (onlyRanksAttr != null)
                            {
                                TraceSource.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "Start: Found onlyranks attribute for AppID {0} \"{1}\"",
                                    idAttr.Value,
                                    onlyRanksAttr.Value);

                                // Values are split on single spaces, so "A  B" yields an empty
                                // entry that fails to parse and is only logged. If every entry
                                // fails, ranks stays empty and the app starts on every rank, as if
                                // the attribute were absent.
                                foreach (string rank in onlyRanksAttr.Value.Split(' '))
                                {
                                    MachineRank mr;
                                    // Enum.TryParse here is case-sensitive. It also accepts a
                                    // numeric string, even one that names no defined rank.
                                    if (Enum.TryParse(rank, out mr))
                                    {
                                        ranks.Add(mr);
                                    }
                                    else
                                    {
                                        TraceSource.TraceEvent(
                                            TraceEventType.Error,
                                            0,
                                            "Start: Unrecognised Machine Rank for AppID {0} \"{1}\"",
                                            idAttr.Value,
                                            rank); 
                                    }
                                }
                            }

                            if (ranks.Count == 0 || ranks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                            {
                                // Looks good, is the ifscreenpresent attribute present and
                                // is it fitted?
                                if (ifScreenAttr == null || this.ScreenFitted(ifScreenAttr.Value))
                                {
                                    // Register the app with the service.
                                    AddinTree priroraComms = this.service.ConnectToolbox(idAttr.Value);
                                    // The app counts toward progress unless the attribute reads
                                    // "false" in any case. The two restart flags below are the
                                    // reverse: they are on only for "true".
                                    priroraComms.IncludeInProgress = progressAttr == null
                                                                 || progressAttr.Value.ToLower() != "false";

                                    string param = argsAttr == null ? string.Empty : argsAttr.Value;
                                    if (ifScreenAttr != null)
                                    {
                                        param += " -screen:" + ifScreenAttr.Value;
                                    }

                                    // Example: args "-x" with ifscreenpresent "2" gives "-x
                                    // -screen:2". With no args, " -screen:2" is trimmed to
                                    // "-screen:2". A non-numeric startdelay makes int.Parse throw,
                                    // which ends the configuration read at the outer catch.
                                    var wrapper = new DatabaseStack(
                                        path,
                                        param.Trim(),
                                        Path.GetDirectoryName(path),
                                        false,
                                        priroraComms,
                                        this.service,
                                        this.allowAttachAndGetStackDump)
                                        {
                                            HideVector = startDelayAttr == null
                                                                      ? 0
                                                                      : int.Parse(startDelayAttr.Value),
                                            RestartOnCritical =
                                                critAttr != null && critAttr.Value.ToLower() == "true",
                                            RestartOnUnresponsive =
                                                stuckAttr != null && stuckAttr.Value.ToLower() == "true"
                                        };

                                    // The app's commands go under monitorScope, which AddCommands
                                    // set in the constructor.
                                    wrapper.ExtractTreeNode(this.monitorScope);

                                    this.wrapperList.Add(wrapper);
                                }
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    TraceSource.TraceEvent(TraceEventType.Critical, 0, "Start:Could not read configuration with {0}", x);
                }

                // Start the monitoring.
                foreach (var wrapper in this.wrapperList)
                {
                    // Each app starts in its own try, so one failed start doesn't stop the rest.
                    try
                    {
                        wrapper.PrintComponent();
                    }
                    catch (Exception x)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", x);
                    }
                }

                // This handler is attached to the service created above. The earlier service was
                // disposed by the stop call, so there is one subscription per service.
                this.service.lastKeywords += this.OnRequestExitReceived;
            }
        }

        /// <summary>
        /// Checks whether the screen named in the ifScreenPresent attribute is fitted.
        /// </summary>
        /// <param name="param">The value of the parameter (the screen number).</param>
        /// <returns>True if the parameter is a number no greater than the number of fitted screens.</returns>
        private bool ScreenFitted(
            string param)
        {
            int screenNum;
            if (int.TryParse(param, out screenNum))
            {
                // Example: with 2 screens fitted, "1" and "2" give true and "3" gives false. "0"
                // and negative numbers also give true.
                bool requested = screenNum <= Singleton<ScreenConfiguration>.Instance.GetScreens().Count;
                Console.WriteLine("Got screen number {0} fitted {1}", screenNum, requested);
                return requested;
            }

            TraceSource.TraceEvent(
                TraceEventType.Error,
                0,
                "ScreenFitted: Invalid screen numner \"{0}\"",
                param);

            return false;
        }

        /// <summary>
        /// Progress percentage of apps shutting down.
        /// </summary>
        /// <param name="percentage">The percentage of apps which have closed.</param>
        private void OnCloseProgress(int percentage)
        {
            // This is set from the service's callback without the lock. The polling loop only
            // reads it, and int writes are atomic.
            this.closeProgress = percentage;
        }

        /// <summary>
        /// Raise the event to signal that a shutdown was requested.
        /// </summary>
        private void RaiseExitRequested(
            bool windowsShuttingDown,
            bool remotesToo)
        {
            // The handler is copied to a local so an unsubscribe between the check and the call
            // cannot leave it null.
            var handler = this.previousFilter;
            if (handler != null)
            {
                handler(this, new RegistrySite(windowsShuttingDown, remotesToo));
            }
        }

        /// <summary>
        /// Shutdown request received from an app.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">The request.</param>
        private void OnRequestExitReceived(
            object sender,
            FileSet.DialogTable e)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "OnRequestExitReceived: Shutdown Request Received");

            // A request from an app never asks other systems to shut down.
            this.RaiseExitRequested(e.CloneDevice, false);
        }

        /// <summary>
        /// Shutdown request received from Pelberia.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">The request.</param>
        private void OnPelberiaExitRequested(
            object sender, 
            SystemStartSequencerPelberiaService.ExitRequestedEventArgs e)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Received");

            // When remote shutdown isn't allowed, 100 is reported at once so Pelberia doesn't wait
            // for this machine.
            if (NetworkGroupManager.Instance.CanPerformRemoteShutdown())
            {
                this.RaiseExitRequested(e.Shutdown, true);
            }
            else
            {
                // We're not allowed to shut down remotely, so report that we're
                // done so that Pelberia doesn't wait for us.
                if (this.pelberiaServiceManager != null)
                {
                    this.pelberiaServiceManager.Service.InformSubscriberOfExitProgress(100);
                }
            }
        }

        /// <summary>
        /// Ask the service for a complete stack dump of our apps.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void OnPelberiaStackDumpRequested(object sender, EventArgs e)
        {
            lock (this)
            {
                if (this.service != null)
                {
                    this.service.RequestCompleteStackDump();
                }
                else
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed.");
                }
            }
        }

        /// <summary>
        /// Stop monitoring all processes.
        /// </summary>
        /// <param name="windowsShuttingDown">True means Windows is shutting down.</param>
        /// <param name="shutdownRemotes">True will ask the other start sequencers to exit.</param>
        /// <param name="shutdownSelf">Passed on when asking the other start sequencers to exit.</param>
        public void SortActivator(
            bool windowsShuttingDown,
            bool shutdownRemotes,
            bool shutdownSelf)
        {
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes);
                
                // The order below matters. Monitoring stops and stats are shown, then stack dumps
                // are taken, then there is an optional clean-close wait and a second dump, then
                // our own stack dump, then remote machines are told, then apps are asked to close,
                // and last they are disposed.
                lock (this)
                {
                    // First stop monitoring, so that handlers paused waiting won't wait any longer.
                    if (this.service != null)
                    {
                        this.service.DisableDevice();
                    }

                    // Whether to give progress updates time to be sent.
                    bool waitForAppsToExit = false;

                    // When Windows is shutting down, StackDumpAll and
                    // SendNotifyCloseToAllProcesses skip every app and the clean wait is skipped
                    // too, so the apps only get disposed.
                    if (this.wrapperList.Count > 0)
                    {
                        // Show the stats and stop monitoring the apps.
                        this.ShowStats();
                        // Monitoring is stopped before any app is asked to close below, so that
                        // closing apps are no longer watched.
                        this.StopMonitoringAllProcesses();

                        // Ask the apps to dump their stacks.
                        this.StackDumpAll(windowsShuttingDown);

                        // If Windows isn't shutting down, wait for apps to shutdown
                        // 'nicely'.
                        if (!windowsShuttingDown)
                        {
                            // See if they have all closed.
                            List<string> waiting = this.WaitForProcessesCleanShutdownTasks();

                            // If not, ask for their stack dumps again.
                            if (waiting != null)
                            {
                                TraceSource.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "Stop: Failed waiting for these apps to shut down: [{0}]",
                                    Utils.TextFileService.CloneDevice(waiting, false, false, ","));

                                // Only a timed-out wait gets this second round of dumps. It is
                                // taken with the apps still alive and before they are disposed.
                                this.StackDumpAll(windowsShuttingDown);
                            }

                            waitForAppsToExit = true;
                        }

                        // Do a stack dump so we have some idea why we're shutting down.
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "#### STACK DUMP OF OUR STACK BEGINS");
                        Diagnostics.PartitionLayout.ExitXmlFile();
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "#### DUMP OF OUR STACK COMPLETE");

                        try
                        {
                            // Only an Odeon machine has the pelberia client, so other ranks never
                            // tell remote machines to exit. The wait for them is bounded at 10000
                            // ms.
                            if (shutdownRemotes && this.pelberia != null)
                            {
                                this.pelberia.ExitOtherSystemStartSequencers(shutdownSelf);
                                this.pelberia.WaitForOtherSystemStartSequencersToExit(10000);
                            }
                        }
                        catch (Exception x)
                        {
                            TraceSource.TraceEvent(
                                TraceEventType.Error, 0, "Stop: Got exception shutting down remotes: {0}", x);
                        }

                        // Ask the apps to close.
                        this.SendNotifyCloseToAllProcesses(windowsShuttingDown);

                        // Dispose everything.
                        this.KillAllProcesses();

                        // Clear the list of apps.
                        this.wrapperList.Clear();
                    }
                    else if (!shutdownRemotes)
                    {
                        // There are no apps to close, so report full progress ourselves.
                        if (this.pelberiaServiceManager != null)
                        {
                            // This branch runs only when there are no apps and shutdownRemotes is
                            // false. A call from Dispose (shutdownRemotes true) with no apps sends
                            // no 100.
                            this.pelberiaServiceManager.Service.InformSubscriberOfExitProgress(100);
                        }

                        waitForAppsToExit = true;
                    }

                    // Give the progress updates time to be sent.
                    if (waitForAppsToExit)
                    {
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "Stop: Wait for progess updates to be sent...");
                        // 750 ms gives the last progress reports time to leave before the service
                        // is disposed.
                        Thread.Sleep(750);
                    }

                    if (this.service != null)
                    {
                        // This comes last, inside the same try. If an earlier step throws, the
                        // catch skips it and service stays set.
                        this.service.Dispose();
                        this.service = null;
                    }
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", x);
            }
        }

        /// <summary>
        /// Print process ID and input and output information.
        /// </summary>
        /// <param name="appID">The appID to print or all apps if it's an empty string.</param>
        internal void PrintComponent(
            string appID)
        {
            lock (this)
            {
                if (this.service != null)
                {
                    this.service.ToggleReference(appID, PathScope.currentFilter, 100);
                }
            }
        }

        /// <summary>
        /// Restart an application.
        /// </summary>
        /// <param name="appID">The appID of the application to restart.</param>
        internal void ReplaceResource(string appID)
        {
            DatabaseStack wrapper = this.FindWrapper(appID);
            if (wrapper != null)
            {
                // An unknown ID is ignored without any message.
                wrapper.AddEmulator();
            }
        }

        /// <summary>
        /// Asks each monitored app to close and waits up to 30 seconds for the
        /// close progress to reach 100.
        /// </summary>
        /// <returns>The IDs of the apps that had not closed, or null if all closed.</returns>
        private List<string> WaitForProcessesCleanShutdownTasks()
        {
            List<string> waitingFor = null;
            try
            {
                // Register to be told the close progress, which is
                // polled about once a second in the loop below.
                this.closeProgress = 0;
                // closeProgress is reset to 0 before subscribing, so a 100 left from an earlier
                // run can't end the wait at once.
                this.service.rootSession += this.OnCloseProgress;
                foreach (var wrapper in this.wrapperList)
                {
                    // Close the app.
                    wrapper.ReplaceMenu();
                    this.service.SortActivator(wrapper.HideBuilder);
                }

                int totalWaitMilliseconds = 0;
                Thread.Sleep(1000);
                // The wait is one second up front plus at most 30 one-second polls, so about 31
                // seconds in all. It ends early only when OnCloseProgress reports 100.
                while (this.closeProgress < 100 && totalWaitMilliseconds < 30000)
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Information, 
                        0, 
                        "WaitForProcessesCleanShutdownTasks: Percent = {0}", 
                        this.closeProgress);
                    
                    Thread.Sleep(1000);
                    totalWaitMilliseconds += 1000;
                }

                // Report if we've timed out.
                if (this.closeProgress < 100)
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", this.closeProgress);
                    foreach (var wrapper in this.wrapperList)
                    {
                        // After a timeout, each app's own progress is checked and only those under
                        // 100 are named. If every app reads 100, the result stays null even though
                        // the total stalled.
                        if (this.service.DisableBookmark(wrapper.HideBuilder) < 100)
                        {
                            if (waitingFor == null)
                            {
                                waitingFor = new List<string>();
                            }

                            waitingFor.Add(wrapper.HideBuilder);
                        }
                    }
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", x);
            }

            // Null means nothing is left to wait for. An exception above also leaves it null.
            return waitingFor;
        }

        /// <summary>
        /// Ask all monitored processes to stack dump so we get an idea
        /// what they're up to at the time of shutdown.
        /// </summary>
        /// <param name="windowsShuttingDown">True if Windows is shutting down.</param>
        private void StackDumpAll(
            bool windowsShuttingDown)
        {
            // Null asks every monitored app.
            this.StackDumpAllProcesses(null, windowsShuttingDown);
        }

        /// <summary>
        /// Stops monitoring all the apps.
        /// </summary>
        private void StopMonitoringAllProcesses()
        {
            try
            {
                foreach (var wrapper in this.wrapperList)
                {
                    wrapper.ReplaceMenu();
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StopMonitoringAllProcesses: Failed with exception: {0}", x);
            }
        }

        /// <summary>
        /// Stack dump all or some of the apps on this PC.
        /// </summary>
        /// <param name="appIDs">Specifies what stack dump to perform.
        /// If it's null, do them all. Otherwise it's a list of app IDs.
        /// </param>
        /// <param name="windowsShuttingDown">True if Windows is shutting down.</param>
        private void StackDumpAllProcesses(
            List<string> appIDs,
            bool windowsShuttingDown)
        {
            try
            {
                // Attaching StackDump.exe is skipped while Windows shuts down, and also when
                // attaching is not allowed.
                if (!windowsShuttingDown && this.allowAttachAndGetStackDump)
                {
                    // Have StackDump.exe get our monitored apps' stack dump.
                    this.AttachAndGetStackDumps();
                }

                foreach (var wrapper in this.wrapperList)
                {
                    try
                    {
                        // Ask this app for a stack dump if it's requested, we're live
                        // and we're not shutting down.
                        if ((appIDs == null || appIDs.Contains(wrapper.HideBuilder))
                            && this.service != null
                            && !Utils.ConnectionLayout.DisableDevice
                            && !windowsShuttingDown)
                        {
                            TraceSource.TraceEvent(TraceEventType.Information, 0, "StackDumpAllProcesses: request that {0} adds a stack dump", wrapper.HideBuilder);
                            this.service.AddForm(wrapper.HideBuilder);
                        }
                    }
                    catch (Exception x)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "StackDumpAllProcesses: exception sending stack dump request: {0}", x);
                    }
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StackDumpAllProcesses: Failed with exception: {0}", x);
            }
        }

        /// <summary>
        /// Asks all monitored apps to close.
        /// </summary>
        /// <param name="windowsShuttingDown">True if Windows is shutting down.</param>
        private void SendNotifyCloseToAllProcesses(
            bool windowsShuttingDown)
        {
            try
            {
                foreach (var wrapper in this.wrapperList)
                {
                    try
                    {
                        // Ask the app to close if we're live and we're not shutting down.
                        if (this.service != null
                            && !Utils.ConnectionLayout.DisableDevice
                            && !windowsShuttingDown)
                        {
                            TraceSource.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: request that {0} closes", wrapper.HideBuilder);
                            this.service.AllocateNode(wrapper.HideBuilder);
                        }
                    }
                    catch (Exception x)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}", x);
                    }
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: Failed with exception: {0}", x);
            }
        }

        /// <summary>
        /// Dispose all monitored processes.
        /// </summary>
        private void KillAllProcesses()
        {
            // Dispose wrappers
            foreach (var wrapper in this.wrapperList)
            {
                try
                {
                    // Each wrapper is disposed in its own try, so one failure still lets the
                    // others be disposed.
                    wrapper.Dispose();
                }
                catch (Exception x)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "KillAllProcesses: exception disposing process: {0}", x);
                }
            }
        }

        /// <summary>
        /// Ends the monitoring.
        /// </summary>
        public void Dispose()
        {
            // Dispose passes shutdownRemotes true, so on an Odeon machine with apps running the
            // other start sequencers are told to exit as well.
            this.SortActivator(false, true, false);
        }

        /// <summary>
        /// Override the default network.
        /// </summary>
        /// <param name="param">the network</param>
        public void DisposeCommand(string param)
        {
            // The network is stored outside the lock and used at the next Start. A live service
            // also gets it now, under the lock.
            this.network = param;
            lock (this)
            {
                if (this.service != null)
                {
                    this.service.QuoteFile(this.network);
                }
            }
        }

        /// <summary>
        /// Event arguments.
        /// </summary>
        public class RegistrySite : EventArgs
        {
            /// <summary>
            /// backing field
            /// </summary>
            private readonly bool windowsShuttingDown;

            /// <summary>
            /// backing field
            /// </summary>
            private readonly bool shutdownOthers;

            /// <summary>
            /// Initializes a new instance of the <see cref="RegistrySite"/> class.
            /// </summary>
            /// <param name="currentFilter">
            /// Whether we need to just wind down applications or whether we need to shut down the system.
            /// </param>
            /// <param name="wrapperList">True if we're to shut down all other systems.</param>
            public RegistrySite(bool currentFilter, bool wrapperList)
            {
                // Both values are fixed at construction and only read after.
                this.windowsShuttingDown = currentFilter;
                this.shutdownOthers = wrapperList;
            }

            /// <summary>
            /// Gets a value indicating whether windows is shutting down.
            /// </summary>
            public bool SelectPartition
            {
                get
                {
                    return this.windowsShuttingDown;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the other systems are to be shut down too.
            /// </summary>
            public bool CheckPartition
            {
                get
                {
                    return this.shutdownOthers;
                }
            }
        }
    }
}
