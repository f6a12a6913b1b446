using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using PRIRORA.CmdInterp;
using Microsoft.Win32;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// Start Sequencer application main class.
    /// </summary>
    public class ReferenceSet : IDisposable
    {
        // Constants for use with the Diagnostics stuff.
        private static readonly TraceSource traceSource = new SeverityTraceSource("StartSequencer", SourceLevels.Information);
        private const bool DebugOutput = false;

        /// <summary>
        /// A list of monitors that allow us to check on our apps, restart them or close them.
        /// </summary>
        private readonly List<NodeInvoker> monitors;

        // == Pelberia ==

        /// <summary>
        /// Pelberia service, if one exists.
        /// </summary>
        private readonly SystemStartSequencerPelberiaServiceManager pelberiaServiceManager;

        /// <summary>
        /// Pelberia client for telling other System Start Sequencers what to do.
        /// </summary>
        private readonly SystemStartSequencerPelberia pelberiaClient;

        /// <summary>
        /// User interface manager... i.e. silent or with form.
        /// </summary>
        private DeviceDesigner userInterface;

        //Singleton instance of the Instance.
        private static readonly Lazy<ReferenceSet> instance = new Lazy<ReferenceSet>(() => new ReferenceSet());

        private DatabaseDictionary monitorCommands;

        // The close-progress of apps during shut-down.
        private int closeProgress;
        private bool allowAttachAndStackDump;

        private string displayText;


        /// <summary>
        /// Hide constructor so this becomes a Singleton class.
        /// </summary>
        private ReferenceSet()
        {
            // Set up Pelberia service or client.
            try
            {
                //Set up the Pelberia Service if we are a compatible MachineRole or are being run at login.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.BACKSERVER ||
                    (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.SINGLEAPPMACHINE && !ProcessUtil.SaveIcon && !ProcessUtil.AddDeployment))
                {
                    // Machines of this rank host the Pelberia service so peer sequencers can ask
                    // them to exit or stack dump. For SINGLEAPPMACHINE the two ProcessUtil flags
                    // pick service or client, so such a machine gets exactly one of them.
                    traceSource.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia Service So We Can Be Controlled.");
                    pelberiaServiceManager = new SystemStartSequencerPelberiaServiceManager();

                    //Subscribe for Pelberia Events
                    pelberiaServiceManager.Service.ExitRequested += OnPelberiaExitRequested;
                    pelberiaServiceManager.Service.StackDumpRequested += OnPelberiaStackDumpRequested;
                }

                //Set up the Pelberia Client if we are a compatible MachineRole or are being run at login.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.CLIENT ||
                    (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.SINGLEAPPMACHINE && (ProcessUtil.SaveIcon || ProcessUtil.AddDeployment)))
                {
                    // A CLIENT, or a SINGLEAPPMACHINE with either flag set, drives the others. It
                    // is passed to the user interface at start and used in SaveIcon to shut
                    // remotes down.
                    traceSource.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia So We Can Control.");
                    pelberiaClient = new SystemStartSequencerPelberia();
                }
            }
            catch (Exception e)
            {
                // A failure here leaves pelberiaServiceManager and/or pelberiaClient null. Every
                // later use checks for null, so the sequencer still runs without peer
                // coordination.
                traceSource.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception setting up Pelberia: {0}", e);
            }

            // Constructor is hidden.
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Constructor: Current directory: " + Directory.GetCurrentDirectory());
                traceSource.TraceEvent(TraceEventType.Information, 0, "Constructor: Executable directory: "+ProcessUtil.CopyStore);
                // The monitor list is created inside a try. If an exception is thrown before this
                // line, the list stays null and later loops over it would fail.
                this.monitors = new List<NodeInvoker>();

                // Subscribe for restore events from low power modes
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception: {0}", e);
            }

            // Each setup step has its own try, so a disk manager failure does not stop the power
            // event subscription or command registration.
            try
            {
                // Register for disk add events, i.e. USB add.
                DiskManager diskMgr = FileSystemFuncs.DiskMgr;
                diskMgr.DiskAddHandler += CheckCopyCurrentRun;
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Constructor: Error registering with Disk Manager: {0}", e);
            }

            // Commands are registered last. Their handlers read monitors and userInterface, which
            // may still be empty or null; the handlers cope with that.
            RegisterCommands();
        }

        /// <summary>
        /// Singleton instance of Instance. Normally lazy evaluated on first use.
        /// </summary>
        public static ReferenceSet HideRegistry
        {
            // The Lazy wrapper builds the instance once on first access. Its default thread-safety
            // mode means concurrent first callers all get the same object.
            get { return instance.Value; }
        }


        //Event raised when an exit has been requested.
        public event EventHandler<MenuItemSite> lastId;
        public void ProcessAssistant(string text)
        {
            // The text is kept in a field so that a user interface created later in
            // IncreaseCommand starts with it. The lock keeps it in step with userInterface being
            // replaced or disposed.
            displayText = text;
            lock(this)
            {
                userInterface?.ToggleEmulator(displayText);
            }
        }

        /// <summary>
        /// Attach to our apps and get their stack dumps.
        /// </summary>
        private void AttachAndGetStackDumps()
        {
            //Start all stack dumps.
            foreach (NodeInvoker invoker in monitors)
            {
                // The two loops are separate so that every app's stack dump is started before any
                // wait begins, and the dumps run side by side. One failing app is logged and does
                // not stop the others.
                try
                {
                    invoker.ViewControl.ChangeDomain();
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception starting stack dump: {0}", e);
                }
            }

            //Wait for the stack dumps and write them.
            foreach (NodeInvoker invoker in monitors)
            {
                try
                {
                    invoker.ViewControl.InsertRegistry();
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception waiting and writing stack dump: {0}", e);
                }
            }
        }


        /// <summary>
        /// Ask our controlled apps to dump their stacks.
        /// </summary>
        private void AskAppsToStackDump()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", monitors.Count);
            lock (this)
            {
                //Ask all running apps to stack dump.
                foreach (NodeInvoker invoker in monitors)
                {
                    try
                    {
                        // Only running apps are asked; asking a stopped one would only add wait
                        // time.
                        if (invoker.AddDeployment)
                        {
                            userInterface.HideStore(invoker.ClearMenuItem);
                        }
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
                    }
                }

                // All apps share one 30000 ms budget rather than 30 s each. For example, if the
                // first app takes 12000 ms, the second may wait only 18000 ms. Once the budget is
                // used up, the remaining apps are skipped.
                int start = Environment.TickCount;
                int leftToWait = 30000;

                //Wait for apps to finish.
                foreach (NodeInvoker invoker in monitors)
                {
                    if (leftToWait > 0)
                    {
                        try
                        {
                            //The wait takes time off the given timeout so subtract it from the amount we had.
                            int thisStart = Environment.TickCount;
                            userInterface.ShowOutline(invoker.ClearMenuItem, leftToWait);
                            // TickCount differences are taken in int, so the subtraction stays
                            // correct when TickCount wraps past int.MaxValue.
                            leftToWait -= Environment.TickCount - thisStart;
                        }
                        catch (Exception e)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
                        }
                    }
                }

                traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("AskAppsToStackDump: waited {0}ms for apps to stack dump.",Environment.TickCount-start));
            }
        }

        /// <summary>
        /// Copy current run logs to disk if we find the magic directory on it.
        /// </summary>
        /// <param name="diskName">The newly added disk's fully qualified root directory name e.g. G:\</param>
        private void CheckCopyCurrentRun(string diskName)
        {
            // This runs on a disk add event. Any failure is logged and swallowed so it cannot take
            // down the disk manager callback.
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: disk \"{0}\" has been added.", diskName);

                // see if our magic directory is present
                string file = Path.Combine(diskName, "Begbroke");
                // Copying happens only when a "Begbroke" folder is at the root of the new disk;
                // any other disk is ignored.
                if (Directory.Exists(file))
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: found dir \"{0}\" on disk.", file);

                    //Ask our controlled apps to stack dump.
                    try
                    {
                        // Stack dumps are requested before copying, and output is flushed at line
                        // 277, so the copied logs include the dumps.
                        AskAppsToStackDump();
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", e);
                    }

                    // if we're allowed to attach and stack dump...
                    if (allowAttachAndStackDump)
                    {
                        try
                        {
                            //Attach to apps and get stack dumps to disk.
                            lock (this)
                            {
                                AttachAndGetStackDumps();
                            }
                        }
                        catch (Exception e)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", e);
                        }
                    }

                    //Wait for output to finish writing.
                    int start = Environment.TickCount;
                    // This waits up to 30000 ms for buffered trace output to reach the log files
                    // before they are copied.
                    TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                    int end = Environment.TickCount;
                    traceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", end - start);

                    //Find the Log dir containing files needing backup.
                    DirectoryInfo sourceDir = new DirectoryInfo(ImageQueue.SplitProject);
                    // With no log directory nothing is copied; the timestamped target folder is
                    // not created either.
                    if (!sourceDir.Exists)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        return;
                    }

                    // make target directory e.g. G:\Begbroke\yyyy-MM-dd_HH-mm-ss
                    file = Path.Combine(file, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                    if (!Directory.Exists(file))
                    {
                        Directory.CreateDirectory(file);
                    }

                    //Copy all log files to target directory
                    foreach (FileInfo fi in sourceDir.EnumerateFiles().Where( obj => obj.Extension == ".log" || obj.Extension == ".zip"))
                    {
                        // Each file has its own try, so one locked file does not stop the rest
                        // from being copied.
                        try
                        {
                            string newPath = Path.Combine(file, fi.Name);
                            if (!File.Exists(newPath))
                            {
                                fi.CopyTo(newPath);
                            }
                        }
                        catch (Exception e)
                        {
                            traceSource.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}",fi.FullName,e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", e);
            }
        }


        /// <summary>
        /// Register our diagnostic console commands.
        /// </summary>
        private void RegisterCommands()
        {
            // Commands are grouped under "StartSequencer". The MONitor sub-dictionary is kept in
            // monitorCommands so each NodeInvoker can add its own commands at line 603.
            DatabaseDictionary registry = new DatabaseDictionary("StartSequencer", "Start Sequencer Diagnostics");
            // Commands will respond correctly even if there is no controlling form.
            registry.ResolvePackage(new AspectResolver(
                                                    "StackDump",
                                                    "<appId> Use Stackdump.exe to dump app's stack to our logfile",
                                                    StackDumpCommand,
                                                    new PackageInvoker("appid", "Application ID")));
            registry.ResolvePackage(new AspectResolver("STats", "Show stats for all apps",
                                                    StatsCommand));
            registry.ResolvePackage(new AspectResolver(
                                                    "AllowAttach",
                                                    "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe",
                                                    AllowAttachCommand,
                                                    new Activity("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));
            registry.ResolvePackage(new AspectResolver("List", "List the apps' IDs &c.",
                                                    ListApps));
            // The assignment inside the call stores the sub-dictionary before monitors are built
            // in IncreaseCommand. BuildReference depends on it being non-null.
            registry.ResolvePackage(monitorCommands = new DatabaseDictionary("MONitor", "Process monitor commands - change how an individual app is managed."));
            // Register the commands with the command interpreter.
            Singleton<CommandStream>.Instance.RebuildDialog(registry);
        }


        /// <summary>
        /// List control apps information.
        /// </summary>
        private void ListApps()
        {
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");
            foreach (NodeInvoker invoker in monitors)
            {
                Console.WriteLine("");
                Console.WriteLine("ID: {0}", invoker.ClearMenuItem);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", invoker.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", invoker.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", invoker.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", invoker.SearchActivator);
                Console.WriteLine("    IsRunning {0}", invoker.AddDeployment);
            }
        }


        /// <summary>
        /// Command to show or change whether we're allowed to attach to app processes to get stack dumps.
        /// </summary>
        /// <param name="context">Context from the console.</param>
        private void AllowAttachCommand(ActivityContext context)
        {
            // Are we are changing the value, or just displaying it?
            if (context.CloneLine("allow"))
            {
                // Set all apps to this value.
                context.OrderOutline("allow", out allowAttachAndStackDump);
                // This updates monitors that already exist. Monitors created later pick up the
                // current field value through their constructor at line 595.
                foreach (NodeInvoker monitor in monitors)
                {
                    monitor.AllowAttchAndGetStackDump = allowAttachAndStackDump;
                }
            }

            // Display the current value.
            Console.WriteLine("Allow attach and stack dump is set to {0}", allowAttachAndStackDump);
        }


        /// <summary>
        /// Emulate an app asking us to stack dump and only stack dump it.
        /// </summary>
        /// <param name="context">Context.</param>
        private void StackDumpCommand(ActivityContext context)
        {
            // This command needs a running user interface, i.e. after IncreaseCommand and before
            // SaveIcon disposes it.
            if (userInterface == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }

            string appid;
            context.PublishTreeNode("appid", out appid);

            NodeInvoker invoker = FindMonitor(appid);
            //Set this app to use the stack dump monitor/stack dump.
            if (invoker != null)
            {
                // Same start-then-wait pair as AttachAndGetStackDumps, but for one app and without
                // a try, so exceptions reach the command interpreter.
                invoker.ViewControl.ChangeDomain();
                invoker.ViewControl.InsertRegistry();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", appid);
            }
        }

        /// <summary>
        /// Show memory stats for all our processes.
        /// </summary>
        private void ShowAllMemoryStats()
        {
            try
            {
                foreach (NodeInvoker invoker in monitors)
                {
                    invoker.ViewControl.RegisterDialog();
                    Console.WriteLine("");
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", e);
            }
        }



        /// <summary>
        /// Memory stats command line event handler.
        /// </summary>
        private void StatsCommand()
        {
            ShowAllMemoryStats();
        }

        /// <summary>
        /// Find control program for this application.
        /// </summary>
        /// <param name="appID">ID of control program.</param>
        /// <returns>Control program.</returns>
        private NodeInvoker FindMonitor(string appID)
        {
            // On duplicate ids the first configured app wins, and the others cannot be reached by
            // id.
            return monitors.FirstOrDefault(invoker => invoker.ClearMenuItem == appID);
        }

        #region Event Handlers
        /// <summary>
        /// Begin re-monitoring processes after wake, and also before suspend.
        /// </summary>
        /// <param name="sender">System. Ignored.</param>
        /// <param name="e">Suspend or resume.</param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // The lock keeps power transitions from interleaving with start and stop, which
            // replace userInterface.
            lock (this)
            {
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                        // Stop monitoring. Sometimes the app monitor has problems when this app and others resume.
                        // For some reason they can report processes responding again have been lost i.e. same process but can't attach.
                        traceSource.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Suspending ...");
                        // A null user interface, before start or after stop, makes both cases do
                        // nothing.
                        userInterface?.ViewControl();
                        break;
                    // Restart monitoring.
                    case PowerModes.Resume:
                        traceSource.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Resuming ...");
                        userInterface?.ReplaceContext();
                        break;
                }
            }
        }

        /// <summary>
        /// Forwards exit progress to the controlling peer. Without a service, e.g. on a CLIENT,
        /// nothing is sent.
        /// </summary>
        private void OnExitProgress(int percent)
        {
            // send our current pelberia task progress to the client machine, if we have one
            pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(percent);
        }
        #endregion Event Handlers

        /// <summary>
        /// Start window logic and process monitoring.
        /// </summary>
        public void IncreaseCommand(AssistantEventArgs progressCallback)
        {
            // Stop anything left from a previous run.
            SaveIcon(false, false, false);

            // Now do the normal start...
            lock (this)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Start: Starting...");

                // Create the user interface.
                userInterface = DeviceDesigner.CloneMenu(progressCallback, new AssistantEventArgs(OnExitProgress), pelberiaClient, displayText);

                // Start all processes that are used to run apps and control them.
                try
                {
                    // One bad application element, such as a non-numeric startdelay, throws into
                    // the outer catch at line 612. That skips all later elements, but apps already
                    // added are still started below.
                    foreach (XElement element in Singleton<AssemblyEventArgs>.Instance.ApplicationXElements)
                    {
                        XAttribute idAttribute = element.Attribute("id");
                        XAttribute pathAttribute = element.Attribute("path");

                        // Elements missing id or path are logged and skipped; the rest continue.
                        if ((idAttribute == null) || (pathAttribute == null))
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "Start: Could not parse 'id' and/or 'path' attribute for 'application' node.");
                        }
                        else
                        {
                            // Save this app's id.
                            string id = idAttribute.Value;

                            // Make sure the app path is fully qualified.
                            string appPath = pathAttribute.Value;
                            if (!Path.IsPathRooted(appPath))
                            {
                                // Relative paths are resolved by ProcessUtil.AllocateXmlFile. The
                                // working directory may differ from the executable directory
                                // logged above.
                                appPath = ProcessUtil.AllocateXmlFile(appPath);
                            }

                            // If the attributes do not exist, defaults apply.
                            XAttribute argsAttribute = element.Attribute("args");
                            XAttribute startDelayAttribute = element.Attribute("startdelay");
                            XAttribute progressAttribute = element.Attribute("progress");
                            XAttribute restartOnCriticalAttribute = element.Attribute("restartoncritical");
                            XAttribute restartOnUnresponsiveAttribute = element.Attribute("restartonunresponsive");
                            XAttribute onlyRanksAttribute = element.Attribute("onlyranks");
                            XAttribute hasScreenAttribute = element.Attribute("ifscreenpresent");
                            XAttribute ifHasScreenIdAttribute = element.Attribute("ifhasscreenid");
                            XAttribute autoStartAttribute = element.Attribute("autostart");

                            //Find out which machine ranks this app runs on.
                            List<MachineRank> ranks = new List<MachineRank>();
                            if (onlyRanksAttribute != null)
                            {
                                traceSource.TraceEvent(TraceEventType.Information, 0, "Start: Found onlyranks attribute for AppID {0} \"{1}\"", id, onlyRanksAttribute.Value);
                                // The list is separated by single spaces. Doubled spaces give
                                // empty tokens, which fail TryParse and are logged as
                                // unrecognised.
                                string[] ranksToParse = onlyRanksAttribute.Value.Split(' ');
                                foreach (string ra in ranksToParse)
                                {
                                    MachineRank rank;
                                    if (Enum.TryParse(ra, out rank))
                                    {
                                        ranks.Add(rank);
                                    }
                                    else
                                    {
                                        traceSource.TraceEvent(TraceEventType.Error, 0, "Start: Unrecognised Machine Rank for AppID {0} \"{1}\"", id, ra);
                                    }
                                } // end foreach
                            }

                            // Find launch parameters and add if necessary
                            if (ranks.Count == 0 || ranks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                            {
                                // This is always null here, so the append at line 585 never runs.
                                string postfixLaunchParameters = null;
                                // Find out if we have a screen present attribute
                                if (hasScreenAttribute != null && !HasAtLeastNumberOfScreensFitted(hasScreenAttribute.Value))
                                {
                                    traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("ifscreenpresent {0} didn't find valid screen", hasScreenAttribute.Value));
                                }
                                else if (ifHasScreenIdAttribute != null && !HasScreenIdFitted(ifHasScreenIdAttribute.Value))
                                {
                                    traceSource.TraceEvent(TraceEventType.Information, 0, String.Format("ifhasscreenid {0} did not find valid screen.", ifHasScreenIdAttribute.Value));
                                }
                                else //Post this app's commandline args.
                                {
                                    //Default to true if the attribute is not there, or it contains "true"
                                    bool autoStart = (autoStartAttribute == null || (autoStartAttribute != null && autoStartAttribute.Value.ToLower() == "true"));

                                    // Build UI &c.
                                    ConnectionScope appUi = userInterface.RemoveFunction(idAttribute.Value);
                                    // When there is no progress attribute, the app counts toward
                                    // start progress only if it autostarts. The comparison here is
                                    // case-sensitive, unlike autostart.
                                    appUi.IncludeInProgress = progressAttribute == null ? autoStart : progressAttribute.Value == "true";
                                    string commandArgs = argsAttribute?.Value ?? "";
                                    if (!string.IsNullOrEmpty(postfixLaunchParameters))
                                    {
                                        commandArgs += postfixLaunchParameters;
                                    }

                                    //Override autostart attribute if process is detected running already
                                    if (!autoStart && System.Diagnostics.Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appPath)).Any())
                                    {
                                        autoStart = true;
                                    }

                                    // Create the process monitor for this app.
                                    NodeInvoker invoker = new NodeInvoker(appPath, commandArgs, Path.GetDirectoryName(appPath), false, appUi, userInterface, allowAttachAndStackDump)
                                        {
                                            SearchActivator = startDelayAttribute == null ? 0 : int.Parse(startDelayAttribute.Value),
                                            RestartOnCritical = (restartOnCriticalAttribute != null) && (restartOnCriticalAttribute.Value.ToLower() == "true"),
                                            RestartOnUnresponsive = (restartOnUnresponsiveAttribute != null) && (restartOnUnresponsiveAttribute.Value.ToLower() == "true"),
                                            AutoStart = autoStart
                                        };

                                    invoker.BuildReference(monitorCommands);
                                    // The monitor is added only after its commands are registered,
                                    // so every listed monitor has its commands.
                                    monitors.Add(invoker);

                                    // This forwards monitor events to the user interface. The
                                    // subscription ends when SaveIcon disposes the user interface.
                                    invoker.ViewControl.lockAvailable += userInterface.PrintActivity;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Critical, 0, "Start:Could not read configuration with {0}", e);
                }

                //Start apps that are set to auto start.
                foreach (NodeInvoker invoker in monitors)
                {
                    // Each start has its own try, so one app failing to launch does not stop the
                    // others.
                    try
                    {
                        if (invoker.AutoStart)
                        {
                            invoker.ToggleEmulator();
                        }
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", ex);
                    }
                }                

                // Handle exit requests from the user interface.
                userInterface.parentLine += OnRequestExitReceived;
            }
        }

        private bool HasScreenIdFitted(string screenId)
        {
            ScreenID output;
            // The match is case-insensitive. An unknown name is logged and treated as not fitted.
            if (Enum.TryParse(screenId, true, out output))
            {
                return Singleton<ScreenConfiguration>.Instance.HasScreenType(output);
            }
            traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("HasScreenIdFitted: failed to enumerate \"{0}\" to ScreenID", screenId));
            return false;
        }

        private bool HasAtLeastNumberOfScreensFitted(string screenCount)
        {
            int content;
            if (int.TryParse(screenCount, out content))
            {
                // This is an at-least test, e.g. "2" with 3 screens fitted is true and "4" is
                // false. Zero or a negative number is always true.
                bool value = content <= Singleton<ScreenConfiguration>.Instance.GetScreens().Count;
                Console.WriteLine("Got screen number {0} fitted {1}", content, value);
                return value;
            }
            traceSource.TraceEvent(TraceEventType.Error, 0, "HasAtLeastNumberofScreensFitted: Invalid screen number \"{0}\"", screenCount); 
            return false;
        }

        private void OnCloseProgressChanged(int percent)
        {
            // Set from the user interface event subscribed at line 909. It is read by the wait
            // loop while that loop sleeps.
            closeProgress = percent;
        }

        private void RaiseExitRequested(bool shutdownAfterExit, bool remoteShutdown)
        {
            // Subscribers decide how to exit. This class only reports the request and whether it
            // came from a peer.
            lastId?.Invoke(this, new MenuItemSite(shutdownAfterExit, remoteShutdown));
        }


        /// <summary>
        /// Handle window closed, i.e. exit event.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e"> Options for shutting down.</param>
        private void OnRequestExitReceived(object sender, FunctionFactory.IconList e)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "OnRequestExitReceived: Shutdown Request Received");
            // A local close request is marked non-remote.
            RaiseExitRequested(e.ShutdownAfterExit, false);
        }

        /// <summary>
        /// Pelberia event handler - shut down event.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Shutdown.</param>
        private void OnPelberiaExitRequested(object sender, SystemStartSequencerPelberiaService.ExitRequestedEventArgs e)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Received");

            //Respond to the shutdown request unless we don't have permission to do so.
            if (NetworkGroupManager.Instance.CanPerformRemoteShutdown())
            {
                // Only machines the network group allows are shut down remotely.
                RaiseExitRequested(e.Shutdown, true);
            }
            else
            {
                // Reporting 100% tells the requesting peer right away that nothing will happen, so
                // it does not wait out its timeout.
                pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
            }
        }

        /// <summary>
        /// Pelberia event handler - stack dump event.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Ignored.</param>
        private void OnPelberiaStackDumpRequested(object sender, EventArgs e)
        {
            lock (this)
            {
                if (userInterface != null)
                {
                    // This goes through the user interface, which may be null before start or after
                    // stop.
                    userInterface.RequestCompleteStackDump();
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed.");
                }
            }
        }

        /// <summary>
        /// Stop monitoring, kill all controlled apps.
        /// </summary>
        /// <param name="windowsShuttingDown">Whether Windows is shutting down.</param>
        /// <param name="shutdownRemotes">Whether or not the instance should notify remote instances to exit.</param>
        /// <param name="shutdownAfterExit">Passed on to other System Start Sequencers when asking them to exit.</param>
        public void SaveIcon(bool windowsShuttingDown, bool shutdownRemotes, bool shutdownAfterExit)
        {
            // Everything is inside one try so this can be called from Dispose without throwing.
            try {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                           "Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}",
                           windowsShuttingDown, shutdownRemotes);
                // The lock keeps stop from running alongside start or the power handler.
                lock (this) {
                    // Stop monitoring processes when we cause them to close.
                    userInterface?.DetachMenuItem();
                    // Whether to give Pelberia time to send the last progress update.
                    bool delayTreeNode = false;
                    // Are we closing down having actually run anything?
                    if (monitors.Count > 0) {
                        // Show stats for all apps.
                        StatsCommand();
                        // Stop monitoring all processes.
                        StopMonitoringAllProcesses();
                        // Ask running apps to stack dump.
                        StackDumpRunningProcesses(windowsShuttingDown);
                        // Ask apps to close and wait for them.
                        if (!windowsShuttingDown) {
                            // A clean close is skipped when Windows is shutting down; the apps are
                            // ended directly below.
                            List<string> hideDeployment = WaitForProcessesCleanShutdownTasks();
                            if (hideDeployment != null) {
                                traceSource.TraceEvent(TraceEventType.Error, 0,
                                                        "Stop: Failed waiting for these apps to shut down: [{0}]",
                                                        ConditionFactory.RemoveToolbox(hideDeployment, false, false, ","));
                                // Ask those apps to stack dump again.
                                StackDumpRunningProcesses(windowsShuttingDown);
                            }
                            // Progress was reported during the close, so time is allowed for the
                            // last update to be sent.
                            delayTreeNode = true;
                        }
                        // Dump own stack.
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                                                "#### STACK DUMP OF OUR STACK BEGINS");
                        // The sequencer's own stack is written between the marker lines so it can
                        // be found in the log.
                        Diagnostics.Aspect.DisconnectClient();
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                                                "#### DUMP OF OUR STACK COMPLETE");
                        // Shut down other System Start Sequencers if requested.
                        try {
                            if (shutdownRemotes && pelberiaClient != null) {
                                // The wait for peers is capped at 10000 ms. Exceptions are logged
                                // so local apps are still killed.
                                pelberiaClient.ExitOtherSystemStartSequencers(shutdownAfterExit);
                                pelberiaClient.WaitForOtherSystemStartSequencersToExit(10000);
                            }
                        }
                        catch (Exception ex) {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                                    "Stop: Got exception shutting down remotes: {0}", ex);
                        }
                        // Notify shutdown for all still-running apps.
                        SendNotifyCloseToAllProcesses(windowsShuttingDown);
                        // Kill the apps.
                        KillAllProcesses();
                        // This is a new run.
                        this.monitors.Clear();
                    }
                        // Apps were not run: if we're asked to shutdown for example by Pelberia, give immediate feedback.
                    else if (!shutdownRemotes)
                    {
                        // With nothing to stop, a peer that asked for exit is told 100% at once.
                        // The call is skipped when this machine is itself shutting remotes down.
                        this.pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
                        delayTreeNode = true;
                    }

                    if (delayTreeNode) {
                        //Give Pelberia a moment to send the last progress update
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Stop: Wait for progress updates to be sent...");
                        // This is a fixed 750 ms pause while the lock is held.
                        System.Threading.Thread.Sleep(750);
                    }

                    // Close the user interface.
                    if (userInterface != null) {
                        // The user interface is disposed last, after all calls that go through it.
                        userInterface.Dispose();
                        userInterface = null;
                    }
                }
            }
            catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", e);
            }
        }


        /// <summary>
        /// Update the user interface state of a particular app.
        /// </summary>
        /// <param name="appID">Application Identifier.</param>
        internal void AddDeployment(string appID)
        {
            lock(this)
            {
                // Does nothing when there is no user interface.
                userInterface?.QuoteDrive(appID, FileSettings.handlerCount, 100);
            }
        }

        internal void ToggleEmulator(string appID)
        {
            FindMonitor(appID)?.UnregisterTextFile();
        }

        /// <summary>
        /// Set the commandline args for a particular controlled app and start its monitor.
        /// </summary>
        /// <param name="appID">Which app's commandline args?</param>
        /// <param name="commandLineArgs">Which commandline args to edit and how.</param>
        internal void RegisterQueue(string appID, List<CommandLineArgAndActionPair> commandLineArgs)
        {
            NodeInvoker invoker = FindMonitor(appID);
            if (invoker != null)
            {
                // A null argument list is allowed: the monitor is still started with its current
                // arguments.
                commandLineArgs?.ForEach(item =>
                 {
                     traceSource.TraceEvent(TraceEventType.Information, 0, String.Format("{0}: Setting launch argument \"{1}\" with action \"{2}\" for {3}", "StartProcessMonitor", item.Arg, item.Action, appID));
                     // Preset wins.
                     RemoveFunction(appID, item.Arg, item.Action);
                 });
                invoker.CloseFunction();
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("StartProcessMonitor: Cannot find process monitor for app {0}", appID));
            }
        }

        // Set an individual app's commandline.
        internal void RemoveFunction(string appID, string arg, CommandLineArgAction action)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, String.Format("{0}: called on {1} to take the action {2} on the flag {3}", "ModifyAppCommandLineArg", appID, action.ToString(), arg));
            NodeInvoker invoker = FindMonitor(appID);
            if (invoker != null)
            {
                invoker.InsertActivity(arg, action);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("{0}: Cannot find process monitor for app {1}", "ModifyAppCommandLineArg", appID));
            }
        }


        /// <summary>
        /// Stop a particular controlled app from continuing to run.
        /// </summary>
        /// <param name="appID">The app to kill.</param>
        internal void NavigateGroup(string appID)
        {
            NodeInvoker invoker = FindMonitor(appID);
            if (invoker != null)
            {
                // Stop the whole lot.
                invoker.RebuildDialog();
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("StopProcessMonitor: Cannot find process monitor for app {0}", appID));
            }
        }

        internal bool ViewControl(string appID)
        {
            // An unknown id reports false rather than failing.
            return FindMonitor(appID)?.Monitoring ?? false;
        }

        /// <summary>
        /// Tell us whether or not a controlled app is running.
        /// </summary>
        /// <param name="appID">The app to tell us about.</param>
        /// <returns>Whether or not the app is running.</returns>
        internal bool ReplaceContext(string appID)
        {
            // Unknown id reports not running.
            return FindMonitor(appID)?.AddDeployment ?? false;
        }

        /// <summary>
        /// Ask apps to close: wait for them to close: give feedback.
        /// </summary>
        /// <returns>App IDs of all apps that we failed to close.</returns>
        private List<string> WaitForProcessesCleanShutdownTasks()
        {
            // Null means every app closed, or an exception stopped the check. Callers treat both
            // as no failures.
            List<string> notShutDown = null;
            try
            {
                // Register for shut down progress indications.
                closeProgress = 0;
                // Progress is reset before subscribing so an earlier value cannot end the wait
                // early.
                userInterface.lastColor += OnCloseProgressChanged;

                //Stop monitoring and ask running apps to close.
                foreach (NodeInvoker invoker in monitors)
                {
                    //Monitors ignore this if their process is not running.
                    invoker.SelectOutline();
                    // Monitoring stops for every app, but only running apps are asked to close.
                    if (invoker.AddDeployment)
                    {
                        userInterface.UnregisterTextFile(invoker.ClearMenuItem);
                    }
                }

                // Wait for app shutdown progress (or 30 seconds).
                int start = 0;
                // The first sleep is not counted, so the total wait is up to about 31 s: 1 s plus
                // 30 loops of 1 s.
                Thread.Sleep(1000);
                while ((closeProgress < 100) && (start < 30000))
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Percent = {0}", closeProgress);
                    Thread.Sleep(1000);
                    start += 1000;
                }

                // See which of our controlled processes have not finished closing.
                if (closeProgress < 100)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", closeProgress);
                    foreach (NodeInvoker invoker in monitors)
                    {
                        // Per-app close progress below 100 marks that app as not shut down.
                        if (userInterface.ExtractComponent(invoker.ClearMenuItem) < 100)
                        {
                            notShutDown = notShutDown ?? new List<string>();
                            notShutDown.Add(invoker.ClearMenuItem);
                        }
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", e);
            }

            return notShutDown;
        }


        /// <summary>
        /// Stack dump the running controlled apps to our logfile.
        /// </summary>
        private void StackDumpRunningProcesses(bool windowsShuttingDown)
        {
            //Get the IDs of the apps that are running.
            List<string> appIds = monitors.Where(monitor => monitor.AddDeployment).Select(monitor => monitor.ClearMenuItem).ToList();
            // Only currently running apps are listed, so stopped ones get no request.
            StackDumpTheseProcesses(appIds, windowsShuttingDown);
        }

        /// <summary>
        /// Stop monitoring all apps.
        /// </summary>
        private void StopMonitoringAllProcesses()
        {
            // One try wraps the whole loop, so an exception stops the remaining monitors.
            try
            {
                foreach (NodeInvoker monitor in monitors)
                {
                    //If already stopped, there it stays...
                    monitor.SelectOutline();
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "StopMonitoringAllProcesses: Failed with exception: {0}", e);
            }
        }


        /// <summary>
        /// Ask controlled apps to stack dump.
        /// </summary>
        private void StackDumpTheseProcesses(List<string> appIds, bool windowsShuttingDown)
        {
            // Attempt to do it ourselves i.e. dump all our stacks.
            try
            {
                // Attach to apps and get a stack dump as needed...
                if (!windowsShuttingDown && allowAttachAndStackDump)
                {
                    // Attaching is skipped during Windows shutdown because it would slow the
                    // shutdown.
                    AttachAndGetStackDumps();
                }

                //Now request that apps dump their stack...
                foreach (NodeInvoker monitor in monitors)
                {
                    try
                    {
                        //Only contact apps in the given list, or all apps if there is no list.
                        if (appIds == null || appIds.Contains(monitor.ClearMenuItem))
                        {
                            //Don't bother if there is no user interface or we are shutting down.
                            if (userInterface != null && !PathScope.ReduceGroup && !windowsShuttingDown)
                            {
                                traceSource.TraceEvent(TraceEventType.Information, 0, "StackDumpTheseProcesses: request that {0} adds a stack dump", monitor.ClearMenuItem);
                                userInterface.HideStore(monitor.ClearMenuItem);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: exception sending stack dump request: {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: Failed with exception: {0}", e);
            }
        }


        /// <summary>
        /// Tell all processes to close.
        /// </summary>
        /// <param name="windowsShuttingDown">Whether Windows is shutting down.</param>
        private void SendNotifyCloseToAllProcesses(bool windowsShuttingDown)
        {
            // Send each notify close.
            try
            {
                // The same conditions as the stack dump requests apply here.
                foreach (NodeInvoker monitor in monitors)
                {
                    try
                    {
                        //Only contact apps when we have a user interface and Windows is not shutting down.
                        if (userInterface != null && !PathScope.ReduceGroup && !windowsShuttingDown)
                        {
                            //Only bother to send close notification to apps that are actually running/present.
                            if (monitor.AddDeployment)
                            {
                                traceSource.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: request that {0} closes", monitor.ClearMenuItem);
                                userInterface.SelectOutline(monitor.ClearMenuItem);
                            }
                            else
                            {
                                traceSource.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: {0} is not running so not sending close", monitor.ClearMenuItem);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Clear out the controlled apps.
        /// </summary>
        private void KillAllProcesses()
        {
            foreach (NodeInvoker invoker in monitors)
            {
                try
                {
                    // Disposing each monitor ends its app. One failure is logged and the rest
                    // continue.
                    invoker.Dispose();
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "KillAllProcesses: exception disposing process: {0}", e);
                }
            }
        }

        #region Public methods.
        /// <summary>
        /// Stop controlling apps and kill them.
        /// </summary>
        public void Dispose()
        {
            // Disposal also asks peer sequencers to exit, unlike the stop at the start of
            // IncreaseCommand.
            SaveIcon(false, true, false);
        }
        #endregion Public methods.

        /// <summary>
        /// Arguments for the exit requested event.
        /// </summary>
        public class MenuItemSite : EventArgs
        {
            private readonly bool shutdownAfterExit;
            private readonly bool remoteShutdown;

            /// <summary>
            /// Immutable arguments: whether to shut down after exit, and whether the request came
            /// from a Pelberia peer.
            /// </summary>
            public MenuItemSite(bool shutdownAfterExit, bool remoteShutdown)
            {
                this.shutdownAfterExit = shutdownAfterExit;
                this.remoteShutdown = remoteShutdown;
            }

            public bool ShutdownAfterExit
            {
                get { return shutdownAfterExit; }
            }

            public bool RemoteShutdown
            {
                get { return remoteShutdown; }
            }
        }
    }
}
