/*
 * Supervises a set of external applications described by XML configuration, through a single
 * lazily created instance. AddEditor builds a controller and one QueueLayout monitor per
 * configured app that passes the machine-rank and screen filters, then starts those marked to
 * auto-start. JoinGroup reverses this: it stops monitoring, requests stack dumps, waits for
 * clean-shutdown progress, can tell remote sequencers to exit, sends close requests, then disposes
 * the monitors and the controller. The monitor list and m_Controller are shared by start, stop,
 * power handling and several helpers, which serialize on a lock of the instance. Disk additions,
 * Pelberia requests, power-mode changes and console diagnostic commands feed in from outside, and
 * exit requests are passed on to the host through the fontEnabled event rather than acted on here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.SystemStartSequencerPelberiaLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// Only one instance exists, reached through CopyMemory, and the constructor is private.
    /// Per-app internal methods assume AddEditor has run: before that, and after JoinGroup, the
    /// monitor list is empty, so their lookups find nothing.
    /// </summary>
    public class FormQueue
        : IDisposable
    {
        /// <summary>
        /// Trace source shared by every message in this class, filtered at Information level and
        /// above.
        /// </summary>
        private static readonly SeverityTraceSource s_Trace = new SeverityTraceSource("StartSequencer", System.Diagnostics.SourceLevels.Information);
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the private constructor once, on the
        /// first read of CopyMemory, even if several threads read it at the same time.
        /// </summary>
        private static readonly Lazy<FormQueue> s_staticInstance = new Lazy<FormQueue>(() => new FormQueue());
        private const bool m_CheckIfDiskAlreadyPresent = false;
        /// <summary>
        /// Holds one monitor per configured app that AddEditor accepted. NavigateTemplate searches
        /// it by CloseAspect, and JoinGroup disposes the entries and empties it.
        /// </summary>
        private readonly List<QueueLayout> m_OutstandingProcessMonitors;
        /// <summary>
        /// Pushes exit progress to Pelberia subscribers in SplitPlugin, AddProcess and JoinGroup;
        /// its service's events are routed to AddProcess and IncreaseBookmark.
        /// </summary>
        private readonly SystemStartSequencerPelberiaServiceManager m_PelberiaServiceMgr;
        /// <summary>
        /// Given to the controller in AddEditor and used by JoinGroup to ask the other sequencers
        /// to exit and to wait for them.
        /// </summary>
        private readonly SystemStartSequencerPelberia m_PelberiaClient;
        /// <summary>
        /// Created by AddEditor and disposed and set to null at the end of JoinGroup. Handlers
        /// treat null as no running session and do nothing or log.
        /// </summary>
        private FunctionToken m_Controller;
        /// <summary>
        /// Created empty in RegisterProcess during construction, so it exists before AddEditor,
        /// where each new monitor adds its own commands to it.
        /// </summary>
        private MenuSite m_processMonitorMenu;
        /// <summary>
        /// Last percentage reported through AddPartition. WaitForProcessesCleanShutdownTasks resets
        /// it to 0 and polls it, and a value of 100 or more ends that wait early.
        /// </summary>
        private int m_closeProgress;
        /// <summary>
        /// Starts false and is changed only by the AllowAttach console command. It gates the
        /// attach-and-stack-dump passes and is passed to every monitor created afterwards.
        /// </summary>
        private bool m_VerboseProcessKillerLogging;
        /// <summary>
        /// Latest value from UpdateTeltanex. It is given to each new controller in AddEditor and
        /// forwarded to a live controller on each update.
        /// </summary>
        private string m_dotnetProcessAssistantForceDisableProcesses;

        /// <summary>
        /// Raised by DetachTreeNode when an exit request arrives, locally from the controller or
        /// remotely from Pelberia. The handlers here only raise it, so stopping is up to the
        /// subscribers.
        /// </summary>
        public event EventHandler<WindowQueue> fontEnabled;

        public static FormQueue CopyMemory
        {
            // Reading this property is what creates the instance the first time.
            get { return s_staticInstance.Value; }
        }

        /// <summary>
        /// Each setup step has its own try so one failure does not stop the rest. A Pelberia server
        /// exists only on TransmissionSuite and RedundancyServer, and a client only on CDF;
        /// otherwise both stay null, which is why later uses are null-checked.
        /// </summary>
        private FormQueue()
        {
            try
            {
                // The rank is read for each comparison. Both tests are independent, so on a CDF
                // machine only the client branch runs and the server fields stay null.
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.TransmissionSuite ||
                    NetworkGroupManager.Instance.GetMachineRank() == MachineRank.RedundancyServer)
                {
                    m_PelberiaServiceMgr = new SystemStartSequencerPelberiaServiceManager();
                    // Remote exit and stack-dump requests from the service arrive in AddProcess
                    // and IncreaseBookmark respectively.
                    m_PelberiaServiceMgr.Service.ExitRequested += AddProcess;
                    m_PelberiaServiceMgr.Service.StackDumpRequested += IncreaseBookmark;
                }
                if (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.CDF)
                {
                    m_PelberiaClient = new SystemStartSequencerPelberia();
                }
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Constructor: Got exception setting up Pelberia: {0}", e);
            }

            try
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Constructor: Current directory: " + System.IO.Directory.GetCurrentDirectory());
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Constructor: Executable directory: " + ProcessUtil.UnregisterActivator);
                // The list is assigned inside this try, after the two trace calls.
                m_OutstandingProcessMonitors = new List<QueueLayout>();
                // Power-mode changes go to ReduceCommand, which suspends or resumes the controller
                // if one exists.
                SystemEvents.PowerModeChanged += ReduceCommand;
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Constructor: Got exception: {0}", e);
            }

            try
            {
                DiskManager diskManager = FileSystemFuncs.DiskMgr;
                // Delegate.Combine appends this handler to whatever DiskAddHandler already holds
                // instead of replacing it, so handlers registered earlier keep being called.
                diskManager.DiskAddHandler = (DiskManager.DiskChangeHandler)Delegate.Combine(diskManager.DiskAddHandler, new DiskManager.DiskChangeHandler(this.CheckCopyCurrentRun));
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Constructor: Error registering with Disk Manager: {0}", e);
            }

            // Unlike the steps above, this call is not wrapped in a try, so an exception here
            // leaves the constructor and surfaces through the first CopyMemory read.
            RegisterProcess();
        }

        /// <summary>
        /// Works in two passes: the first calls UnregisterImage on every monitor's ClearPage, and
        /// only then does the second call CleanProcess on each. All dumps are therefore started
        /// before any is waited on. Each call has its own try so one failing app does not skip the
        /// others. No lock is taken here; CheckCopyCurrentRun takes one around the call, and
        /// JoinGroup's call through StackDumpTheseProcesses already holds it.
        /// </summary>
        private void AttachAndGetStackDumps()
        {
            foreach (QueueLayout qf in m_OutstandingProcessMonitors)
            {
                try
                {
                    qf.ClearPage.UnregisterImage();
                }
                catch (Exception e)
                {
                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AttachAndGetStackDumps: exception starting stack dump: {0}", e);
                }
            }
            foreach (QueueLayout qf in m_OutstandingProcessMonitors)
            {
                try
                {
                    qf.ClearPage.CleanProcess();
                }
                catch (Exception e)
                {
                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AttachAndGetStackDumps: exception waiting and writing stack dump: {0}", e);
                }
            }
        }

        /// <summary>
        /// Also in two passes: first it sends a request to each monitor whose JoinGroup is true,
        /// then it waits on each monitor in turn out of one shared 30 second budget, so the total
        /// wait stays near 30 s however many apps there are.
        /// </summary>
        private void AskAppsToStackDump()
        {
            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", m_OutstandingProcessMonitors.Count);

            lock (this)
            {
                foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
                {
                    try
                    {
                        if (monitor.JoinGroup)
                        {
                            m_Controller.PublishResource(monitor.CloseAspect);
                        }
                    }
                    catch (Exception e)
                    {
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
                    }
                }

                // Start of the whole wait phase, used only for the closing trace message.
                int dumpsStartedTick = Environment.TickCount;
                // Shared budget in milliseconds. Each wait receives whatever is left, not a fresh
                // 30000.
                int timeLeft = 30000;
                foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
                {
                    // Once the budget is spent, later monitors are not waited on at all. For
                    // example, waits of 12000 ms and 20000 ms leave timeLeft at -2000, and any
                    // third monitor is skipped.
                    if (timeLeft > 0)
                    {
                        try
                        {
                            int startTick = Environment.TickCount;
                            m_Controller.ReduceXmlFile(monitor.CloseAspect, timeLeft);
                            // Elapsed time is measured as a difference of TickCount values; int
                            // subtraction wraps, so the difference stays correct even if TickCount
                            // rolls over between the two reads.
                            timeLeft -= Environment.TickCount - startTick;
                        }
                        catch (Exception e)
                        {
                            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", e);
                        }
                    }
                }
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("AskAppsToStackDump: waited {0}ms for apps to stack dump.", Environment.TickCount - dumpsStartedTick));
            }
        }


        /// <summary>
        /// Called by the disk manager for each added drive. A drive is acted on only when it holds
        /// the named top-level directory. The order is: request stack dumps, optionally attach and
        /// dump, wait for trace output, then copy the log files, so the copies can include the dump
        /// output. Each step catches its own exceptions, and an outer catch logs anything else.
        /// </summary>
        private void CheckCopyCurrentRun(string newDrive)
        {
            // Copy all our current log files to the "tapes"... this is so we can potentially analyse
            // how the current session went later.
            try
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CheckCopyCurrentRun: disk \"{0}\" has been added.", newDrive);

                // Check if newDrive is a tape
                string destinationDirectory = System.IO.Path.Combine(newDrive, "Quarinex");
                // A drive without the directory is ignored entirely, and no app is asked to dump.
                if (System.IO.Directory.Exists(destinationDirectory))
                {
                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CheckCopyCurrentRun: found dir \"{0}\" on disk.", destinationDirectory);

                    try
                    {
                        AskAppsToStackDump();
                    }
                    catch (Exception e)
                    {
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", e);
                    }

                    // The attach pass runs only when AllowAttach has been enabled. The lock is
                    // taken here because AttachAndGetStackDumps does not take one itself.
                    if (m_VerboseProcessKillerLogging)
                    {
                        try
                        {
                            lock (this)
                            {
                                AttachAndGetStackDumps();
                            }
                        }
                        catch (Exception e)
                        {
                            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", e);
                        }
                    }

                    int beforeWaitForOutputTick = Environment.TickCount;
                    // Waits up to 30000 ms for pending trace output, so the output from the dumps
                    // requested above has a chance to reach the log files before they are copied.
                    TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                    int afterWaitForOutputTick = Environment.TickCount;
                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", afterWaitForOutputTick - beforeWaitForOutputTick);

                    // Make a directory on the tape to copy the files.  
                    System.IO.DirectoryInfo logDirectory = new System.IO.DirectoryInfo(ConditionInvoker.UncheckPath);
                    // With no log directory the dumps have still been requested, but nothing is
                    // copied and no folder is created on the drive.
                    if (!logDirectory.Exists)
                    {
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        return;
                    }

                    // The subfolder is named from local time to the second, using dashes and an
                    // underscore so the name holds no characters Windows forbids in paths. Two
                    // drives added within the same second share a folder.
                    destinationDirectory = System.IO.Path.Combine(destinationDirectory, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                    if (!System.IO.Directory.Exists(destinationDirectory))
                    {
                        System.IO.Directory.CreateDirectory(destinationDirectory);
                    }

                    // Only top-level files are enumerated. Extension comparison is ordinal and
                    // case-sensitive, so a file ending in .LOG is not copied.
                    foreach (System.IO.FileInfo logFile in logDirectory.EnumerateFiles().Where(p => { return p.Extension == ".log" || p.Extension == ".zip"; }))
                    {
                        try
                        {
                            string currentFileOnTapeName = System.IO.Path.Combine(destinationDirectory, logFile.Name);

                            // If the file already exists on the tape don't bother trying to copy over it.
                            if (!System.IO.File.Exists(currentFileOnTapeName))
                            {
                                // CopyTo without overwrite; the File.Exists check above already
                                // skips names present in the folder.
                                logFile.CopyTo(currentFileOnTapeName);
                            }
                        }
                        catch (Exception e)
                        {
                            // This is fine, just means we've not been able to log all the files - nothing to be worried about.
                            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", logFile.FullName, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", e);
            }
        }

        /// <summary>
        /// Builds the Start Sequencer console menu from four commands plus the MONitor submenu and
        /// registers it with AspectService. StackDump is handled by PublishResource, STats by
        /// IncreaseActivity, AllowAttach by CloneComponent and List by FreeIcon.
        /// </summary>
        private void RegisterProcess()
        {
            MenuSite menu = new MenuSite("StartSequencer", "Start Sequencer Diagnostics");

            menu.UnregisterActivator(
                new StoreEditor("StackDump", "<appId> Use Stackdump.exe to dump app's stack to our logfile",
                                                new ReferenceEventArgs(PublishResource),
                                                new PartitionSerializer("appid", "Application ID")));

            menu.UnregisterActivator(
                new StoreEditor("STats", "Show stats for all apps",
                                                new ViewScope(IncreaseActivity)));

            menu.UnregisterActivator(
                new StoreEditor("AllowAttach", "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe",
                                                new ReferenceEventArgs(CloneComponent),
                                                new OutlineCollection("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));

            menu.UnregisterActivator(
                new StoreEditor("List", "List the apps' IDs &c.",
                                                new ViewScope(FreeIcon)));

            // Kept in a field because AddEditor later lets every new monitor add its commands to
            // this submenu.
            m_processMonitorMenu = new MenuSite("MONitor", "Process monitor commands - change how an individual app is managed.");

            menu.UnregisterActivator(m_processMonitorMenu);

            AspectService.Instance.CleanAssembly(menu);
        }

        /// <summary>
        /// Prints one block per monitor. The labels use different names from the members they show:
        /// StartDelay is SortAddin and IsRunning is JoinGroup. With no monitors only the heading is
        /// printed.
        /// </summary>
        private void FreeIcon()
        {
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");
            foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
            {
                Console.WriteLine();
                Console.WriteLine("ID: {0}", monitor.CloseAspect);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", monitor.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", monitor.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", monitor.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", monitor.SortAddin);
                Console.WriteLine("    IsRunning {0}", monitor.JoinGroup);
            }
        }

        /// <summary>
        /// When the allow argument is given, it is read into the field and copied to every existing
        /// monitor; monitors created later get it through their constructor in AddEditor. The
        /// current value is printed either way, so calling it without the argument just reports the
        /// setting.
        /// </summary>
        private void CloneComponent(ImageType newCommands)
        {
            if (newCommands.AddDrive("allow"))
            {
                newCommands.AddDisk("allow", out m_VerboseProcessKillerLogging);
                foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
                {
                    monitor.AllowAttchAndGetStackDump = m_VerboseProcessKillerLogging;
                }
            }
            Console.WriteLine("Allow attach and stack dump is set to {0}", m_VerboseProcessKillerLogging);
        }

        /// <summary>
        /// Runs the same two calls as AttachAndGetStackDumps, but for one app and without a lock.
        /// It needs a live controller, so before AddEditor or after JoinGroup it only prints a
        /// message.
        /// </summary>
        private void PublishResource(ImageType newCommands)
        {
            if (m_Controller == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }

            string appId;
            newCommands.FreeClient("appid", out appId);

            // An unknown id gives null, and only a console message results.
            QueueLayout foundMonitor = NavigateTemplate(appId);
            if (foundMonitor != null)
            {
                foundMonitor.ClearPage.UnregisterImage();
                foundMonitor.ClearPage.CleanProcess();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", appId);
            }
        }

        /// <summary>
        /// One try surrounds the whole loop, so an exception from one monitor's FormatMemory stops
        /// the stats for the monitors after it.
        /// </summary>
        private void ReduceXmlFile()
        {
            try
            {
                foreach (QueueLayout proc in m_OutstandingProcessMonitors)
                {
                    proc.ClearPage.FormatMemory();
                    Console.WriteLine();
                }
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", e);
            }
        }

        /// <summary>
        /// Shared by the STats console command and by JoinGroup, which prints the stats before it
        /// stops the monitors.
        /// </summary>
        private void IncreaseActivity()
        {
            ReduceXmlFile();
        }

        /// <summary>
        /// Uses string equality, which is exact and case-sensitive. If two monitors share an id,
        /// the first one added wins. Every per-app internal method below finds its monitor here,
        /// and gets null for an unknown id.
        /// </summary>
        private QueueLayout NavigateTemplate(string className)
        {
            return m_OutstandingProcessMonitors.FirstOrDefault(proc => proc.CloseAspect == className);
        }

        /// <summary>
        /// Suspend calls ClearPage and Resume calls UncheckPage on the controller. Other modes are
        /// ignored, and without a controller nothing happens. The lock keeps this from running
        /// while AddEditor or JoinGroup is replacing or disposing m_Controller.
        /// </summary>
        private void ReduceCommand(object sender, PowerModeChangedEventArgs e)
        {
            lock (this)
            {
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Suspending ...");
                        m_Controller?.ClearPage();
                        break;
                    case PowerModes.Resume:
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Resuming ...");
                        m_Controller?.UncheckPage();
                        break;
                }
            }
        }

        private void SplitPlugin(int newClip)
        {
            // Forwards controller progress to Pelberia subscribers only on ranks that host the
            // service.
            m_PelberiaServiceMgr?.Service.InformSubscriberOfExitProgress(newClip);
        }

        /// <summary>
        /// Starts a session. It first calls JoinGroup with every flag false, which disposes any
        /// earlier controller and monitors so a restart does not duplicate them. With no monitors,
        /// that call still reports 100% to Pelberia subscribers and sleeps 750 ms, even on the
        /// first start.
        /// </summary>
        public void AddEditor(IconTable newPackage)
        {
            // Make sure any existing monitors are stopped.
            JoinGroup(false, false, false);

            lock (this)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Start: Starting...");
                // Uses whatever value UpdateTeltanex last stored. Later changes reach the
                // controller through UpdateTeltanex.
                m_Controller = FunctionToken.BuildReference(newPackage, new IconTable(SplitPlugin), m_PelberiaClient, m_dotnetProcessAssistantForceDisableProcesses);


                try
                {
                    // One try covers parsing of every application element. An exception, for
                    // example from Int32.Parse on a non-numeric startdelay, abandons the rest of
                    // the configuration, but monitors already added are still started by the loop
                    // below.
                    foreach (XElement app in CommandSet.Instance.ApplicationXElements)
                    {
                        XAttribute id = app.Attribute("id");
                        XAttribute path = app.Attribute("path");

                        // An element missing id or path is logged and skipped; the other
                        // attributes are all optional.
                        if (null == id || null == path)
                        {
                            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Start: Could not parse 'id' and/or 'path' attribute for 'application' node.");
                            continue;
                        }
                        string absoluteOrRootedPath = path.Value;
                        // Rooted paths are used as given. Other paths are resolved through
                        // ProcessUtil.RegisterProcess, and the working directory below is taken
                        // from the result.
                        if (!System.IO.Path.IsPathRooted(absoluteOrRootedPath))
                        {
                            absoluteOrRootedPath = ProcessUtil.RegisterProcess(absoluteOrRootedPath);
                        }
                        XAttribute arguments = app.Attribute("args");
                        XAttribute startDelay = app.Attribute("startdelay");
                        XAttribute progress = app.Attribute("progress");
                        XAttribute restartOnCritical = app.Attribute("restartoncritical");
                        XAttribute restartOnUnresponsive = app.Attribute("restartonunresponsive");
                        XAttribute onlyRanks = app.Attribute("onlyranks");
                        XAttribute ifScreenPresent = app.Attribute("ifscreenpresent");
                        XAttribute hasScreenID = app.Attribute("hasscreenid");
                        XAttribute autoStart = app.Attribute("autostart");

                        // An empty list means the app runs on every rank. For example,
                        // onlyranks="CDF RedundancyServer" gives two ranks. Tokens are split on
                        // single spaces and parsed case-sensitively; a token that fails to parse
                        // is logged and dropped, so a value with only unrecognised tokens also
                        // leaves the list empty.
                        List<MachineRank> ranks = new List<MachineRank>();
                        if (onlyRanks != null)
                        {
                            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Start: Found onlyranks attribute for AppID {0} \"{1}\"", id.Value, onlyRanks.Value);
                            foreach (string rank in onlyRanks.Value.Split(' '))
                            {
                                MachineRank parsedRank;
                                if (Enum.TryParse(rank, out parsedRank))
                                {
                                    ranks.Add(parsedRank);
                                }
                                else
                                {
                                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Start: Unrecognised Machine Rank for AppID {0} \"{1}\"", id.Value, rank);
                                }
                            }
                        }

                        if (ranks.Count == 0 || ranks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                        {
                            // The two screen attributes are mutually exclusive: the condition
                            // passed here is true when at most one of them is present.
                            ConnectionFactory.ResolveCommand(ifScreenPresent == null || hasScreenID == null, "ifscreenpresent and hasscreenid attributes provided. Expected only one.");
                            string extraArgs = null;
                            // ifscreenpresent is a screen count. For example, "2" on a machine
                            // with one screen skips the app; with two screens, " -screen:2" is
                            // appended to its arguments.
                            if (ifScreenPresent != null)
                            {
                                if (!TestComponent(ifScreenPresent.Value))
                                {
                                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("ifscreenpresent {0} didn't find valid screen", ifScreenPresent.Value));
                                    continue;
                                }
                                extraArgs = " -screen:" + ifScreenPresent.Value;
                            }
                            else if (hasScreenID != null)
                            {
                                // hasscreenid names a ScreenID that must be fitted. It is then
                                // mapped to a screen number by AttachTeltanex and appended the
                                // same way.
                                if (!ViewPath(hasScreenID.Value))
                                {
                                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("hasscreenid {0} did not find valid screen.", hasScreenID.Value));
                                    continue;
                                }
                                int screenNumber = AttachTeltanex(hasScreenID.Value);
                                extraArgs = " -screen:" + screenNumber;
                            }

                            // A missing autostart means true. Otherwise only "true" in any letter
                            // case turns it on.
                            bool autoStartVal = autoStart == null || (autoStart != null && autoStart.Value.ToLower() == "true");
                            AssemblyScope controller = m_Controller.ReplacePage(id.Value);
                            // Without a progress attribute, the app counts toward progress exactly
                            // when it auto-starts. An explicit progress value is compared
                            // case-sensitively, so "True" counts as false, unlike the other
                            // boolean attributes.
                            controller.IncludeInProgress = progress == null ? autoStartVal : progress.Value == "true";
                            string args = arguments?.Value ?? "";
                            if (!string.IsNullOrEmpty(extraArgs)) args = args + extraArgs;

                            // The monitor starts in the directory holding the executable and
                            // receives the current AllowAttach setting. The restart flags accept
                            // "true" in any case and default to false, and the start delay
                            // defaults to 0.
                            QueueLayout monitor = new QueueLayout(absoluteOrRootedPath, args, System.IO.Path.GetDirectoryName(absoluteOrRootedPath), false, controller, m_Controller, m_VerboseProcessKillerLogging)
                            {
                                SortAddin = startDelay == null ? 0 : Int32.Parse(startDelay.Value),
                                RestartOnCritical = restartOnCritical != null && restartOnCritical.Value.ToLower() == "true",
                                RestartOnUnresponsive = restartOnUnresponsive != null && restartOnUnresponsive.Value.ToLower() == "true",
                                AutoStart = autoStartVal
                            };

                            // Adds this monitor's commands to the MONitor submenu.
                            monitor.DeleteProject(m_processMonitorMenu);
                            // Added before the start loop, so monitors whose app is not
                            // auto-started are still listed and reachable by id.
                            m_OutstandingProcessMonitors.Add(monitor);
                            // The monitor's optionsToken event is routed to the controller's own
                            // AddPartition.
                            monitor.ClearPage.optionsToken += m_Controller.AddPartition;
                        }
                    }
                }
                catch (Exception e)
                {
                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Start:Could not read configuration with {0}", e);
                }

                // Now start all the processes that have requested it.
                foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
                {
                    try
                    {
                        if (monitor.AutoStart)
                        {
                            monitor.CloseNetwork();
                        }
                    }
                    catch (Exception e)
                    {
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Start: exception: {0}", e);
                    }
                }

                // Controller exit requests reach ExtractIcon. The handler is attached to the new
                // controller, so sessions do not stack up subscriptions.
                m_Controller.currentVersion += new EventHandler<TemplateInvoker.FormAttribute>(ExtractIcon);
            }
        }

        /// <summary>
        /// Parses case-insensitively and maps MainScreen to 1 and DualScreen to 2. Any other
        /// ScreenID, or text that does not parse, is logged and falls back to 1.
        /// </summary>
        private int AttachTeltanex(string screenID)
        {
            ScreenID parsedScreenID;
            if (Enum.TryParse(screenID, true, out parsedScreenID))
            {
                switch (parsedScreenID)
                {
                    case ScreenID.MainScreen: return 1;
                    case ScreenID.DualScreen: return 2;
                    default:
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("ConvertScreenIdToScreenNumber: Unable to convert\"{0}\" to channel view screen number", parsedScreenID));
                        break;
                }
            }
            else
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("ConvertScreenIdToScreenNumber: failed to enumerate \"{0}\" to ScreenID", screenID));
            }

            return 1;
        }

        /// <summary>
        /// Case-insensitive parse, then asks ScreenConfiguration whether that screen type is
        /// fitted. Unparsable text is logged and counts as not fitted.
        /// </summary>
        private bool ViewPath(string screenID)
        {
            ScreenID parsedScreenID;
            if (Enum.TryParse(screenID, true, out parsedScreenID))
            {
                return ScreenConfiguration.Instance.HasScreenType(parsedScreenID);
            }

            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("HasScreenIdFitted: failed to enumerate \"{0}\" to ScreenID", screenID));
            return false;
        }

        /// <summary>
        /// A number passes when it does not exceed the count of fitted screens. For example, "3"
        /// with two screens fails, and "0" passes. Non-numeric text fails.
        /// </summary>
        private bool TestComponent(string screenNumber)
        {
            int screenNum;
            if (Int32.TryParse(screenNumber, out screenNum))
            {
                bool hasScreen = screenNum <= ScreenConfiguration.Instance.GetScreens().Count;
                Console.WriteLine("Got screen number {0} fitted {1}", screenNum, hasScreen);
                return hasScreen;
            }
            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "HasNumberofScreensFitted: Invalid screen number \"{0}\"", screenNumber);
            return false;
        }

        /// <summary>
        /// Stores the latest value as reported, even if it is lower than an earlier one. Attached
        /// to the controller's categoryEnabled event in WaitForProcessesCleanShutdownTasks.
        /// </summary>
        private void AddPartition(int percentageComplete)
        {
            m_closeProgress = percentageComplete;
        }

        /// <summary>
        /// With no subscribers the null-conditional call does nothing, and the request is dropped.
        /// </summary>
        private void DetachTreeNode(bool shutdownAfterExit, bool remoteShutdown)
        {
            fontEnabled?.Invoke(this, new WindowQueue(shutdownAfterExit, remoteShutdown));
        }

        #region Shutdown handlers

        /// <summary>
        /// This is for if we've been told to shut down by the shut down process.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExtractIcon(object sender, TemplateInvoker.FormAttribute e)
        {
            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnRequestExitReceived: Shutdown Request Received");
            // A controller request is reported as local, with remoteShutdown false.
            DetachTreeNode(e.ShutdownAfterExit, false);
        }

        /// <summary>
        /// This is for if we being controlled remotely and we get told to shut down.
        /// When Pelberia tells us to shut down we should shut down as a response to that shut down.
        /// So we cannot shut Pelberia down when we shut down.  So just set the flag to say the
        /// Pelberia handler should shut down and exit the monitor callback.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddProcess(object sender, SystemStartSequencerPelberiaService.ExitRequestedEventArgs e)
        {
            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Received");
            // When remote shutdown is not permitted, fontEnabled is not raised, and subscribers
            // are told the exit is 100% complete.
            if (NetworkGroupManager.Instance.CanPerformRemoteShutdown())
            {
                DetachTreeNode(e.Shutdown, true);
            }
            else
            {
                m_PelberiaServiceMgr?.Service.InformSubscriberOfExitProgress(100);
            }
        }

        private void IncreaseBookmark(object sender, EventArgs e)
        {
            // Forwards the request to the controller's complete stack dump. Without a session it
            // only logs an error.
            if (m_Controller != null)
            {
                m_Controller.RequestCompleteStackDump();
            }
            else
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed.");
            }
        }
        #endregion


        /// <summary>
        /// Stops the session; errors are logged and never thrown. With monitors present the order
        /// is: stats, stop monitoring, stack-dump requests, clean-shutdown wait (skipped when
        /// Windows is shutting down), own stack dump, remote exit, close requests, dispose, clear.
        /// The controller is disposed last. A second call finds no monitors and no controller.
        /// </summary>
        public void JoinGroup(bool windowsShuttingDown, bool shutdownRemote, bool isError)
        {
            try
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemote);

                lock (this)
                {
                    // Called on the controller before anything else, while it still exists.
                    m_Controller?.CloneComponent();

                    bool delayBeforeExit = false;

                    // Only attempt to close apps if we have some controlled applications
                    if (m_OutstandingProcessMonitors.Count > 0)
                    {
                        // Stats are printed while the apps are still being monitored.
                        IncreaseActivity();
                        StopMonitoringAllProcesses();

                        // With windowsShuttingDown true, StackDumpTheseProcesses skips both the
                        // attach pass and the requests, so this only gathers the ids of running
                        // apps.
                        SendNotifyCloseToAllProcesses(windowsShuttingDown);

                        // Make sure we've got any outstanding progress events in
                        // case Windows is shutting down.
                        if (!windowsShuttingDown)
                        {
                            // A null result means every app reached 100%, or the wait itself
                            // failed and logged.
                            List<string> notShutDown = WaitForProcessesCleanShutdownTasks();
                            if (notShutDown != null)
                            {
                                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Stop: Failed waiting for these apps to shut down: [{0}]", StubManager.ConnectStream(notShutDown, false, false, ","));
                                // Write this out again so its most current
                                SendNotifyCloseToAllProcesses(windowsShuttingDown);
                            }
                            delayBeforeExit = true;
                        }
                        
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "#### STACK DUMP OF OUR STACK BEGINS");
                        // Stack dump of this process, written between the two marker lines.
                        PageManager.TestComponent();
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "#### DUMP OF OUR STACK COMPLETE");

                        try
                        {
                            // Remote sequencers are told to exit only when monitors exist and a
                            // Pelberia client was created. The wait for them is capped at 10 s.
                            if (shutdownRemote && m_PelberiaClient != null)
                            {
                                m_PelberiaClient.ExitOtherSystemStartSequencers(isError);
                                m_PelberiaClient.WaitForOtherSystemStartSequencersToExit(10000);
                            }
                        }
                        catch (Exception e)
                        {
                            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Stop: Got exception shutting down remotes: {0}", e);
                        }

                        // Sends close requests to the apps still running, unless Windows is
                        // shutting down or ProjectToken.OpenWindow is set.
                        RegisterSolution(windowsShuttingDown);

                        // Each monitor is disposed before the list is cleared, so lookups by id
                        // afterwards find nothing.
                        KillAllProcesses();
                        m_OutstandingProcessMonitors.Clear();
                    }
                    else if (!shutdownRemote)
                    {
                        m_PelberiaServiceMgr?.Service.InformSubscriberOfExitProgress(100);
                        delayBeforeExit = true;
                    }

                    if (delayBeforeExit)
                    {
                        // Give Pelberia some time to tell other rooms to stop...
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Stop: Wait for progress updates to be sent...");
                        // The 750 ms sleep happens while the lock is held, so power handling and
                        // other locked calls wait for it.
                        System.Threading.Thread.Sleep(750);
                    }

                    if (m_Controller != null)
                    {
                        // Once this is null, power handling, UpdateTeltanex and CloseNetwork do
                        // nothing until AddEditor runs again.
                        m_Controller.Dispose();
                        m_Controller = null;
                    }

                }
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Stop: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Passes the app id, AddinEditor.currentCategory and the fixed value 100 to the
        /// controller. Nothing happens without a session.
        /// </summary>
        internal void CloseNetwork(string appId)
        {
            lock (this)
            {
                m_Controller?.ViewPath(appId, AddinEditor.currentCategory, 100);
            }
        }

        internal void EnableSymbol(string appId)
        {
            // An unknown id is ignored silently, whereas the methods below log an error.
            NavigateTemplate(appId)?.LoadAssistant();
        }

        internal void ReplacePage(string appId)
        {
            QueueLayout found = NavigateTemplate(appId);
            if (found != null)
            {
                // Calls CleanAssembly on the monitor; like the other per-app methods here, it
                // takes no lock.
                found.CleanAssembly();
            }
            else
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("StartProcessMonitor: Cannot find process monitor for app {0}", appId));
            }
        }

        internal void AddResource(string appId, string commandLineFlag, CommandLineArgAction action)
        {
            s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("{0}: called on {1} to take the action {2} on the flag {3}", "ModifyAppCommandLineArg", appId, action.ToString(), commandLineFlag));

            QueueLayout found = NavigateTemplate(appId);
            if (found != null)
            {
                // The flag and action are handed to the monitor's DisableServer.
                found.DisableServer(commandLineFlag, action);
            }
            else
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("{0}: Cannot find process monitor for app {1}", "ModifyAppCommandLineArg", appId));
            }
        }

        internal void ClearPage(string appId)
        {
            var found = NavigateTemplate(appId);
            if (found != null)
            {
                // An unknown id leaves every monitor untouched and only logs an error.
                found.DisconnectPackage();
            }
            else
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("StopProcessMonitor: Cannot find process monitor for app {0}", appId));
            }
        }

        internal bool UncheckPage(string appId)
        {
            // Comparing the nullable result with true turns an unknown id into false.
            return NavigateTemplate(appId)?.Monitoring == true;
        }

        internal bool CloneDockingPane(string appId)
        {
            // Reads the same running state that the stack-dump and close paths check; false for an
            // unknown id.
            return NavigateTemplate(appId)?.JoinGroup == true;
        }

        /// <summary>
        /// Performs a tasks needed before shutdown time to let processes clean up after themselves.
        /// </summary>
        private List<string> WaitForProcessesCleanShutdownTasks()
        {
            // Stays null unless the wait times out; the list is created only when the first
            // unfinished app is found.
            List<string> outstandingSystemStartSequencersCleanShutdown = null;
            try
            {
                // We can't rely on Application Exits since they may be asked to reboot at the same time
                 m_closeProgress = 0;

                // Request each application perform clean shutdown tasks.  We will get notified back of progress
                m_Controller.categoryEnabled += AddPartition;
                // Each monitor gets CloneDockingPane first, and only those still running
                // afterwards are asked through the controller to run their shutdown tasks.
                foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
                {
                    monitor.CloneDockingPane();
                    if (monitor.JoinGroup)
                    {
                        m_Controller.LoadAssistant(monitor.CloseAspect);
                    }
                }

                // Counts only the polling sleeps; the first 1000 ms sleep is not counted, so the
                // total wait can reach about 31 s.
                int timeoutMs = 0;

                // Wait until apps have completed their shutdown progress ticks or app has exited and been removed from list, then exit
                System.Threading.Thread.Sleep(1000);

                // Polls once a second until progress reaches 100 or 30 polls have passed. For
                // example, if 100% arrives 4.5 s after the requests, the loop sees it on its
                // fourth poll, about 5 s in.
                while (m_closeProgress < 100 && timeoutMs < 30 * 1000)
                {
                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Percent = {0}", m_closeProgress);
                    System.Threading.Thread.Sleep(1000);
                    timeoutMs += 1000;
                }

                if (m_closeProgress < 100)
                {
                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", m_closeProgress);

                    // Add anyone who hadn't finished
                    foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
                    {
                        // After a timeout, completion is asked of the controller per app, and
                        // every app below 100 is returned by id for the caller to log.
                        if (m_Controller.AddProcess(monitor.CloseAspect) < 100)
                        {
                            if (outstandingSystemStartSequencersCleanShutdown == null)
                            {
                                outstandingSystemStartSequencersCleanShutdown = new List<string>();
                            }

                            outstandingSystemStartSequencersCleanShutdown.Add(monitor.CloseAspect);
                        }
                    }
                }
                else
                {
                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", e);
            }

            return outstandingSystemStartSequencersCleanShutdown;
        }

        /// <summary>
        /// Tells all manage processes to attach and get a stack dump - the attach and stack dump may
        /// be set to stop depending on configuration.
        /// </summary>
        private void SendNotifyCloseToAllProcesses(bool isShutdown)
        {
            // Takes a snapshot of the ids of running monitors, so apps that are not running are
            // left out of the requests.
            List<string> appsToClose = (from monitor in m_OutstandingProcessMonitors where monitor.JoinGroup select monitor.CloseAspect).ToList();
            StackDumpTheseProcesses(appsToClose, isShutdown);
        }

        /// <summary>
        /// One try surrounds the loop, so an exception from one monitor stops the calls for the
        /// monitors after it.
        /// </summary>
        private void StopMonitoringAllProcesses()
        {
            try
            {
                foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
                {
                    monitor.CloneDockingPane();
                }
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "StopMonitoringAllProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// A null id list means every monitor. The attach pass runs only outside a Windows shutdown
        /// and when AllowAttach is enabled. Requests go out only when a controller exists,
        /// ProjectToken.OpenWindow is false and isShutdown is false.
        /// </summary>
        private void StackDumpTheseProcesses(List<string> appIDsToNotify, bool isShutdown)
        {
            try
            {
                if (!isShutdown && m_VerboseProcessKillerLogging)
                {
                    AttachAndGetStackDumps();
                }

                foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
                {
                    try
                    {
                        // Each monitor has its own try, so one failed request does not stop the
                        // rest.
                        if (appIDsToNotify == null || appIDsToNotify.Contains(monitor.CloseAspect))
                        {
                            if (m_Controller != null && !ProjectToken.OpenWindow && !isShutdown)
                            {
                                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StackDumpTheseProcesses: request that {0} adds a stack dump", monitor.CloseAspect);
                                m_Controller.PublishResource(monitor.CloseAspect);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "StackDumpTheseProcesses: exception sending stack dump request: {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "StackDumpTheseProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Sends close requests only to monitors that are running and logs the others. The gate
        /// matches StackDumpTheseProcesses, so nothing is sent during a Windows shutdown.
        /// </summary>
        private void RegisterSolution(bool isShutdown)
        {
            try
            {
                foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
                {
                    try
                    {
                        if (m_Controller != null && !ProjectToken.OpenWindow && !isShutdown)
                        {
                            if (monitor.JoinGroup)
                            {
                                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: request that {0} closes", monitor.CloseAspect);
                                m_Controller.CloneDockingPane(monitor.CloseAspect);
                            }
                            else
                            {
                                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: {0} is not running so not sending close", monitor.CloseAspect);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}", e);
                    }
                }
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: Failed with exception: {0}", e);
            }
        }

        /// <summary>
        /// Each Dispose has its own try, so every monitor is attempted. The list itself is cleared
        /// by JoinGroup.
        /// </summary>
        private void KillAllProcesses()
        {
            foreach (QueueLayout monitor in m_OutstandingProcessMonitors)
            {
                try
                {
                    monitor.Dispose();
                }
                catch (Exception e)
                {
                    s_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "KillAllProcesses: exception disposing process: {0}", e);
                }
            }
        }

        public void Dispose()
        {
            // Stops with shutdownRemote set, so if monitors exist and a Pelberia client was
            // created, the other sequencers are also told to exit.
            JoinGroup(false, true, false);
        }

        /// <summary>
        /// Before AddEditor the value is only stored for the next BuildReference. With a session,
        /// it is also forwarded to the controller under the lock.
        /// </summary>
        public void UpdateTeltanex(string progressMessage)
        {
            m_dotnetProcessAssistantForceDisableProcesses = progressMessage;
            lock (this)
            {
                m_Controller?.CloseNetwork(m_dotnetProcessAssistantForceDisableProcesses);
            }
        }

        /// <summary>
        /// Immutable event data for fontEnabled: whether to shut down after exit, and whether the
        /// request came through Pelberia rather than from the controller.
        /// </summary>
        public class WindowQueue
            : EventArgs
        {
            private readonly bool m_shutdownAfterExit;
            private readonly bool m_remoteShutdown;

            public WindowQueue(bool shutdownAfterExit, bool remoteShutdown)
            {
                m_shutdownAfterExit = shutdownAfterExit;
                m_remoteShutdown = remoteShutdown;
            }

            public bool ShutdownAfterExit
            {
                get { return m_shutdownAfterExit; }
            }

            public bool RemoteShutdown
            {
                get { return m_remoteShutdown; }
            }
        }
    }
}
