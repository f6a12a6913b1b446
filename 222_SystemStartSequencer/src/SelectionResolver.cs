using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
    {
    /// <summary>
    /// Starts, monitors and stops the applications of the start sequence.
    /// </summary>
    public class SelectionResolver : IDisposable
        {
        /// <summary>
        /// Constant flag, always false.
        /// </summary>
        private const bool lastLine = false;

        /// <summary>
        /// The managed processes.
        /// </summary>
        private readonly List<ToolboxSerializer> userDataID;

        /// <summary>
        /// The start sequencer service.
        /// </summary>
        private TeltanexDesigner fontID;

        /// <summary>
        /// Raised when all the services have started.
        /// </summary>
        public event VectorConverter firstGenerator;

        /// <summary>
        /// Source for trace output.
        /// </summary>
        private static readonly SeverityTraceSource rootHandler = new SeverityTraceSource("StartSequencer", SourceLevels.Information, true, false);

        /// <summary>
        /// Lazily created singleton instance.
        /// </summary>
        private static readonly Lazy<SelectionResolver> timerInstance = new Lazy<SelectionResolver>(FindBuilder);

        /// <summary>
        /// Overall progress of the start sequence.
        /// </summary>
        private int lastData;

        /// <summary>
        /// If true request dump from stackDumpProc.
        /// </summary>
        private bool keywordsList;

        /// <summary>
        /// Initializes a new instance of the SelectionResolver class.
        /// </summary>
        private SelectionResolver()
            {
            // Failures while tracing or subscribing are only logged, so the instance still comes
            // up; if the list allocation itself throws, userDataID stays null and every later loop
            // over it will fail.
            try
                {
                rootHandler.TraceEvent(TraceEventType.Information, 0, "Current directory: " + Directory.GetCurrentDirectory());
                rootHandler.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Executable directory: " + ProcessUtil.DisposeActivator);

                // The list is created once and never replaced; ReduceMethod only clears it, so a
                // later BatchBuildProcess refills the same list.
                userDataID = new List<ToolboxSerializer>();

                // SystemEvents raises this on its own thread, which is why EditBitmap takes the
                // same lock as start and stop.
                Microsoft.Win32.SystemEvents.PowerModeChanged += EditBitmap;
                }
            catch (Exception e)
                {
                rootHandler.TraceEvent(TraceEventType.Warning, 0, "{0}", e);
                }

            // Detect addition of a usb disk, so we can find the FS drive and copy the last log.
            try
                {
                // This registration has its own try block, so a disk manager failure does not stop
                // the console commands from being registered below.
                DiskManager diskMgr = FileSystemFuncs.DiskMgr;
                diskMgr.DiskAddHandler += FindConfig;
                }
            catch (Exception e)
                {
                rootHandler.TraceEvent(TraceEventType.Warning, 0, "Error registering with Disk Manager: {0}", e);
                }

            // The command set is registered here, which the Lazy field limits to a single run per
            // process.
            NavigateActivator();
            }

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        public static SelectionResolver ViewTextFile
            {
            // Lazy's default mode is thread safe, so concurrent first callers share one instance
            // and the constructor runs once.
            get { return timerInstance.Value; }
            }

        /// <summary>
        /// This function asks each application to send a stack dump to its messages logfile.
        /// </summary>
        private void EditClient()
            {
            // Every dump is started before any is waited for, so the processes dump in parallel;
            // the total wait is roughly the slowest one rather than the sum of all.
            foreach (ToolboxSerializer myProcess in userDataID)
                {
                try
                    {
                    myProcess.HideBuilder.CloneNode();
                    }
                catch (Exception e)
                    {
                    rootHandler.TraceEvent(
                        TraceEventType.Warning, 0, "Stop: exception starting stack dump: {0}", e);
                    }
                }

            // This second pass waits for and writes each dump; a process whose start threw in the
            // first pass is still visited here and logs again.
            foreach (ToolboxSerializer myProcess in userDataID)
                {
                try
                    {
                    myProcess.HideBuilder.UncheckTemplate();
                    }
                catch (Exception e)
                    {
                    rootHandler.TraceEvent(
                        TraceEventType.Warning, 0, "Stop: exception waiting and writing stack dump: {0}", e);
                    }
                }
            }

        /// <summary>
        /// Ask each managed process to dump its stack to its log file.
        /// </summary>
        private void DisposeActivator()
            {
            foreach (ToolboxSerializer myProcess in userDataID)
                {
                try
                    {
                    // This goes through the service by ID, unlike EditClient, which works on each
                    // process's own object; it throws while fontID is null and each failure is
                    // caught per process.
                    fontID.DisposeActivator(myProcess.RegisterVector);
                    }
                catch (Exception e)
                    {
                    rootHandler.TraceEvent(
                        TraceEventType.Warning, 0, "Stop: exception waiting and writing stack dump: {0}", e);
                    }
                }
            }

        /// <summary>
        /// This routine is called if a disk drive is found, so we can look to see if it's the
        /// "FS" drive and if so copy the previous log file if not already copied.
        /// </summary>
        /// <param name="lastLine">
        /// Path name for drive.
        /// </param>
        private void FindConfig(string lastLine)
            {
            try
                {
                rootHandler.TraceEvent(TraceEventType.Verbose, 0, "CheckCopyCurrentRun: disk \"{0}\" has been added.", lastLine);
                // Only a disk that has this folder at its root is treated as the log stick; any
                // other disk is ignored after the trace line.
                string backupLogDir = Path.Combine(lastLine, "Quarinex");
                if (Directory.Exists(backupLogDir))
                    {
                    rootHandler.TraceEvent(TraceEventType.Verbose, 0, "CheckCopyCurrentRun: found dir \"{0}\" on disk.", backupLogDir);

                    // Ask our managed processes to dump their stack to the log file.
                    try
                        {
                        // Dumps are requested before the wait below so their output lands in the
                        // log files that are about to be copied.
                        DisposeActivator();
                        }
                    catch (Exception e)
                        {
                        rootHandler.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", e);
                        }

                    // Attach to managed processes and ask them to dump their stack to the log file.
                    if (this.keywordsList)
                        {
                        try
                            {
                            EditClient();
                            }
                        catch (Exception e)
                            {
                            rootHandler.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", e);
                            }
                        }

                    // Give the apps some time to write to their log file and actually send the messages to our logfile.
                    int waitStartTickCount = Environment.TickCount;
                    // Waits at most 30 seconds (30 * 1000 ms) for pending log output; the tick
                    // difference traced afterwards shows how long it really took.
                    TelnetAndSeverityInit
                        .WaitForOutputToComplete(30 * 1000);
                    int waitEndTickCount = Environment.TickCount;
                    rootHandler.TraceEvent(
                        TraceEventType.Verbose, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", waitEndTickCount - waitStartTickCount);

                    // Copy each log file into a separate folder: should then eventually be usb-stick safe.
                    DirectoryInfo logRoot = new DirectoryInfo(XmlFileLayout.ShowSymbol);
                    // Giving up here leaves the stick untouched, since the timestamped folder has
                    // not yet been created.
                    if (!logRoot.Exists)
                        {
                        rootHandler.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        return;
                        }

                    // Each insertion gets its own folder named to the second, e.g.
                    // 2024-03-05_14-07-09, so earlier copies are not overwritten.
                    backupLogDir = Path.Combine(backupLogDir, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                    if (!Directory.Exists(backupLogDir))
                        {
                        Directory.CreateDirectory(backupLogDir);
                        }

                    // ToList takes a snapshot of the names before copying, so files created during
                    // the copy are not picked up.
                    foreach (var fileInfo in logRoot.EnumerateFiles("*.log").ToList())
                        {
                        try
                            {
                            string newFilePath = Path.Combine(backupLogDir, fileInfo.Name);
                            // An existing file is skipped rather than overwritten, which also
                            // prevents CopyTo from throwing; a file that fails to copy is logged
                            // and the rest still go.
                            if (!File.Exists(newFilePath))
                                {
                                fileInfo.CopyTo(newFilePath);
                                }
                            }
                        catch (Exception e)
                            {
                            rootHandler.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", fileInfo.FullName, e);
                            }
                        }
                    }
                }
            catch (Exception e)
                {
                rootHandler.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", e);
                }
            }

        /// <summary>
        /// This function should only be called once by the singleton's constructor.
        /// </summary>
        private void NavigateActivator()
            {
            DeploymentList myCommands = new DeploymentList("StartSequencer", "Start Sequencer Diagnostics");
            myCommands.EditImage(
                new CommandService("Show", "Show metrics for each app.", SelectDrive));
            myCommands.EditImage(
                new CommandService(
                    "Dump",
                    "<appId> Ask app to dump its stack to its logfile",
                    EditImage,
                    new PackageInfo("appid", "Application ID")));
            myCommands.EditImage(
                new CommandService(
                    "StackDump",
                    "<appId> Use Stackdump.exe to dump app's stack to our logfile",
                    CheckView,
                    new PackageInfo("appid", "Application ID")));
            myCommands.EditImage(
                new CommandService("STats", "Show stats for all apps", EditTreeNode));
            myCommands.EditImage(
                new CommandService(
                    "AllowAttach",
                    "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe",
                    ClearPackage,
                    new ToolboxInfo(
                        "allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));
            myCommands.EditImage(new CommandService("List", "List the apps' IDs &c.", DeleteBuilder));

            Singleton<ProjectTree>.Instance.ToggleTemplate(myCommands);
            }

        /// <summary>
        /// This function dumps a list of the apps started, along with their IDs.
        /// </summary>
        private void DeleteBuilder()
            {
            foreach (ToolboxSerializer myProcess in userDataID)
                {
                Console.WriteLine("ID: {0}", myProcess.RegisterVector);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", myProcess.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", myProcess.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", myProcess.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", myProcess.PublishPage);
                Console.WriteLine("    IsRunning {0}", myProcess.FindBuilder);
                }
            }

        /// <summary>
        /// Gets and optionally sets whether we're allowed to attach and get a stack dump.
        /// </summary>
        /// <param name="lastLine">
        /// Command line parameters.
        /// </param>
        private void ClearPackage(PathManager lastLine)
            {
            // Without an "allow" argument this only reports the current value.
            if (lastLine.CheckFile("allow"))
                {
                // The new value is stored here as well as pushed to existing processes, because
                // processes created later in BatchBuildProcess take their initial setting from
                // this field.
                lastLine.DisposeActivator("allow", out this.keywordsList);
                foreach (ToolboxSerializer myProcess in userDataID)
                    {
                    myProcess.AllowAttchAndGetStackDump = this.keywordsList;
                    }
                }

            Console.WriteLine("Allow attach and stack dump is set to {0}", this.keywordsList);
            }

        /// <summary>
        /// Shows the memory size for each app.
        /// </summary>
        private void SelectDrive()
            {
            // fontID is null before BatchBuildProcess and after ReduceMethod, so console commands
            // can arrive when there is no service.
            if (fontID == null)
                {
                Console.WriteLine("No System Start Sequencer Service.");
                }
            else
                {
                fontID.EditClient();
                }
            }

        /// <summary>
        /// Dumps out the call stack for a specified app.
        /// </summary>
        /// <param name="lastLine">
        /// Command line parameters.
        /// </param>
        private void EditImage(PathManager lastLine)
            {
            if (fontID == null)
                {
                Console.WriteLine("No System Start Sequencer Service.");
                }
            else
                {
                string appId;
                lastLine.QuoteCondition("appid", out appId);
                fontID.DisposeActivator(appId);
                }
            }

        /// <summary>
        /// This function uses StackDump.exe to get a stackdump.
        /// </summary>
        /// <param name="lastLine">
        /// Command line parameters.
        /// </param>
        private void CheckView(PathManager lastLine)
            {
            if (fontID == null)
                {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
                }

            string appId;
            lastLine.QuoteCondition("appid", out appId);
            // An unknown ID gives null here; IDs are compared exactly, including case.
            ToolboxSerializer myProc = this.AllocateForm(appId);

            if (myProc == null)
                {
                Console.WriteLine("Cannot find monitor for app with ID {0}", appId);
                return;
                }

            // Starts the dump and then waits for it, for this single process.
            myProc.HideBuilder.CloneNode();
            myProc.HideBuilder.UncheckTemplate();
            }

        /// <summary>
        /// This function should dump memory stats for each managed process.
        /// </summary>
        private void ResolveMethod()
            {
            try
                {
                // One try covers the whole loop, so the first process that throws stops the stats
                // for all the processes after it.
                foreach (ToolboxSerializer myProcess in userDataID)
                    {
                    myProcess.HideBuilder.ExitClient();
                    Console.WriteLine();
                    }
                }
            catch (Exception e)
                {
                rootHandler.TraceEvent(TraceEventType.Warning, 0, "ShowAllMemeoryStats: Failed with exception {0}", e);
                }
            }

        /// <summary>
        /// Tells all the processes to show their memory stats.
        /// </summary>
        private void EditTreeNode()
            {
            ResolveMethod();
            }

        /// <summary>
        /// If a process with the specified ID exists then we return it, otherwise
        /// we return null.
        /// </summary>
        /// <param name="lastLine">
        /// The ID of the process that we want.
        /// </param>
        /// <returns>
        /// The desired process, or null if it doesn't exist.
        /// </returns>
        private ToolboxSerializer AllocateForm(string lastLine)
            {
            // If the configuration repeats an ID, only the first matching process is ever found.
            return userDataID.FirstOrDefault(e => e.RegisterVector == lastLine);
            }

        /// <summary>
        /// This gets called when the computer goes to sleep, or hibernates, or wakes back up.
        /// </summary>
        /// <param name="lastLine">
        /// Ignored.
        /// </param>
        /// <param name="userDataID">
        /// The power change event data.
        /// </param>
        private void EditBitmap(object lastLine, Microsoft.Win32.PowerModeChangedEventArgs userDataID)
            {
            // Guards fontID, which start and stop replace under the same lock; other power modes,
            // such as StatusChange, are ignored.
            lock (this)
                {
                switch (userDataID.Mode)
                    {
                    case Microsoft.Win32.PowerModes.Suspend:
                        {
                        rootHandler.TraceEvent(TraceEventType.Information, 0, "SSS: Suspending ...");
                        if (fontID != null)
                            {
                            fontID.CheckView();
                            }

                        break;
                        }

                    case Microsoft.Win32.PowerModes.Resume:
                        {
                        rootHandler.TraceEvent(TraceEventType.Information, 0, "SSS: Resuming ...");
                        if (fontID != null)
                            {
                            fontID.ResolveMethod();
                            }

                        break;
                        }
                    }
                }
            }

        /// <summary>
        /// This function programmatically starts each of the services and will wait until they are running.
        /// </summary>
        /// <param name="lastLine">
        /// The domain / computer on which the service resides.
        /// </param>
        public void BatchBuildProcess(Domain lastLine)
            {
            // Stops and clears anything from an earlier run first, so calling this twice does not
            // start duplicate processes.
            this.ReduceMethod(false);

            lock (this)
            {
                rootHandler.TraceEvent(TraceEventType.Information, 0, "Start...");

                fontID = TeltanexDesigner.NavigateTeltanex(lastLine);
                // Subscribed before any app starts, so progress reports from the first app are not
                // missed.
                fontID.firstGenerator += this.CopyStore;

                // Find the list of applications from our xml config.
                try
                    {
                    string[] myCommandLine = Environment.GetCommandLineArgs();
                    string config = null;

                    // When -config: is given more than once, the last occurrence wins.
                    foreach (string arg in myCommandLine)
                        {
                        if (arg.StartsWith("-config:"))
                            {
                            config = arg.Substring("-config:".Length);
                            }
                        }

                    bool isRelative;
                    if (config == null)
                        {
                        rootHandler.TraceEvent(TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
                        config = "SSSConfig.xml";
                        isRelative = true;
                        }
                    else
                        {
                        isRelative = !Path.IsPathRooted(config);
                        }

                    if (isRelative)
                        {
                        // Relative names are resolved by ProcessUtil rather than against the
                        // working directory, which the constructor traces because the two can
                        // differ.
                        config = ProcessUtil.DeleteBuilder(config);
                        }

                    rootHandler.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "Config file is: {0}",
                        config);

                    // A missing or malformed file throws into the catch below; any apps already
                    // added still start.
                    var xmlConfig = XElement.Load(config);

                    var appsNode = xmlConfig.Element("applications");
                    if (appsNode == null)
                        {
                        throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
                        }

                    foreach (var appNode in appsNode.Elements("application"))
                        {
                        var idAttribute = appNode.Attribute("id");
                        var pathAttribute = appNode.Attribute("path");

                        // An entry without an id or path is skipped on its own; the other entries
                        // are still loaded.
                        if (idAttribute == null || pathAttribute == null)
                            {
                            rootHandler.TraceEvent(TraceEventType.Error, 0, "Could not parse 'id' and/or 'path' attribute for 'application' node.");
                            continue;
                            }
                        string path = pathAttribute.Value;
                        if (!Path.IsPathRooted(path))
                            {
                            path = ProcessUtil.DeleteBuilder(path);
                            }

                        var argsAttribute = appNode.Attribute("args");
                        var startDelayAttribute = appNode.Attribute("startdelay");
                        var progressAttribute = appNode.Attribute("progress");
                        var restartOnCriticalAttribute = appNode.Attribute("restartoncritical");
                        var restartOnUnresponsiveAttribute = appNode.Attribute("restartonunresponsive");

                        ToolbarSettings keywords = fontID.SelectDrive(idAttribute.Value);
                        // Progress defaults to on and is turned off only by "false" in any case;
                        // the restart flags below are the opposite, turned on only by "true".
                        keywords.IncludeInProgress = progressAttribute == null || progressAttribute.Value.ToLower() != "false";

                        // All fine. Add a new process object.
                        ToolboxSerializer myProcess = new ToolboxSerializer(
                                                        path, 
                                                        argsAttribute == null ? "" : argsAttribute.Value, 
                                                        Path.GetDirectoryName(path),
                                                        false,
                                                        keywords,
                                                        fontID, 
                                                        this.keywordsList);
                        // A startdelay that is not a whole number reads as 0, as an absent one does.
                        myProcess.PublishPage = startDelayAttribute != null && int.TryParse(startDelayAttribute.Value, out int startDelay) ? startDelay : 0;
                        myProcess.RestartOnCritical = restartOnCriticalAttribute != null && restartOnCriticalAttribute.Value.ToLower() == "true";
                        myProcess.RestartOnUnresponsive = restartOnUnresponsiveAttribute != null && restartOnUnresponsiveAttribute.Value.ToLower() == "true";
                        userDataID.Add(myProcess);
                        }
                    }
                catch (Exception e)
                    {
                    rootHandler.TraceEvent(TraceEventType.Critical, 0, "Could not read configuration with {0}", e.Message);
                    }

                // Do the actual starting of the apps.
                foreach (ToolboxSerializer myProcess in userDataID)
                    {
                    try
                        {
                        myProcess.ChangeWindow();
                        }
                    catch (Exception e)
                        {
                        rootHandler.TraceEvent(TraceEventType.Warning, 0, "Start: exception: {0}", e);
                        }
                    }

                // Subscribed only after every start has been attempted.
                fontID.activeTimer += this.NavigateTeltanex;
            }
            }

        /// <summary>
        /// This is called by the TeltanexDesigner when a service reports progress
        /// and provides the overall progress for our start sequence.
        /// </summary>
        /// <param name="lastLine">
        /// Progress we're at.
        /// </param>
        private void CopyStore(int lastLine)
            {
            this.lastData = lastLine;
            }

        /// <summary>
        /// This function is called when all the services have started.
        /// </summary>
        /// <param name="lastLine">
        /// If true we then shutdown.
        /// </param>
        private void NavigateTeltanex(bool lastLine)
            {
            // The handler is copied first so an unsubscribe on another thread cannot null it
            // between the check and the call.
            VectorConverter copy = this.firstGenerator;
            if (copy != null)
                {
                copy(lastLine);
                }
            }

        /// <summary>
        /// Stops and disposes all the managed processes and the service.
        /// </summary>
        /// <param name="shutdownAfterExit">
        /// If true we will also shutdown after exiting.
        /// </param>
        public void ReduceMethod(bool shutdownAfterExit)
            {
            lock (this)
            {
                // With no processes the whole stop sequence is skipped, but the service is still
                // disposed below.
                if (userDataID.Count > 0)
                    {
                    // Stats are logged before stopping, while the processes are still alive.
                    EditTreeNode();

                    // When the machine is shutting down, the clean-exit wait of up to 20 seconds
                    // is skipped.
                    if (!shutdownAfterExit)
                        {
                        FormatQueue();
                        }

                    // Processes must be told to close before ViewTeltanex disposes them.
                    ListNetwork(shutdownAfterExit);
                    ViewTeltanex();
                    userDataID.Clear();
                    }

                if (fontID != null)
                    {
                    fontID.Dispose();
                    fontID = null;
                    }
            }
            }

        /// <summary>
        /// Notifies the service about the process with the specified ID.
        /// </summary>
        /// <param name="lastLine">
        /// The id of the process.
        /// </param>
        internal void RegisterTemplate(string lastLine)
            {
            if (fontID != null)
                {
                // Reports this process at 100 percent progress.
                fontID.ClearPackage(lastLine, IconInfo.lastLine, 100);
                }
            }

        /// <summary>
        /// For a process that has connected to its monitor we receive a message to say it is fully
        /// started. At this point we can publish it's service and then notify any owners for completion.
        /// </summary>
        /// <param name="lastLine">
        /// The process that has started.
        /// </param>
        internal void DisconnectStub(string lastLine)
            {
            ToolboxSerializer myProcess = this.AllocateForm(lastLine);
            if (myProcess != null)
                {
                myProcess.ReduceResource();
                }
            }

        /// <summary>
        /// Start to shutdown all the applications.
        /// </summary>
        private void FormatQueue()
            {
            this.lastData = 0;
            foreach (ToolboxSerializer myProcess in userDataID)
                {
                fontID.AllocateForm(myProcess.RegisterVector);
                }

            // Polls once a second and gives up after 20 passes (about 20 seconds), or leaves
            // sooner once progress reaches 100.
            for (int t = 0; this.lastData < 100 && t < 20 * 1000; t += 1000)
                {
                rootHandler.TraceEvent(TraceEventType.Warning, 0, "WaitForProcessesCleanShutdownTasks percent = {0}", this.lastData);

                // Reported progress is based upon exiting applications, so we need to wait a bit here.
                Thread.Sleep(1000);
                }
            }

        /// <summary>
        /// This function sends a network message to tell the processes to shutdown.
        /// </summary>
        /// <param name="lastLine">
        /// If true then don't ask the processes to dump stacks.
        /// </param>
        private void ListNetwork(bool lastLine)
            {
            // Ask our managed processes to dump their stack to the log file.
            if (!lastLine)
                {
                if (this.keywordsList)
                    {
                    EditClient();
                    }
                }
            
            foreach (ToolboxSerializer myProcess in userDataID)
                {
                try
                    {
                    myProcess.NavigateDevice();
                    // No dump or close requests are sent while the session is ending or a shutdown
                    // follows.
                    if (fontID != null && !ProcessUtil.SessionEnding && !lastLine)
                        {
                        rootHandler.TraceEvent(TraceEventType.Verbose, 0, "Stop: request that {0} adds a stack dump", myProcess.RegisterVector);
                        fontID.DisposeActivator(myProcess.RegisterVector);
                        rootHandler.TraceEvent(TraceEventType.Verbose, 0, "Stop: request that {0} closes", myProcess.RegisterVector);
                        fontID.EditTreeNode(myProcess.RegisterVector);
                        }
                    }
                catch (Exception e)
                    {
                    rootHandler.TraceEvent(TraceEventType.Warning, 0, "Stop: exception sending stack dump request and notify close: {0}", e);
                    }
                }
            }

        /// <summary>
        /// This function disposes each managed process.
        /// </summary>
        private void ViewTeltanex()
            {
            foreach (ToolboxSerializer myProcess in userDataID)
                {
                try
                    {
                    myProcess.Dispose();
                    }
                catch (Exception e)
                    {
                    rootHandler.TraceEvent(TraceEventType.Warning, 0, "Stop: exception disposing process: {0}", e);
                    }
                }
            }

        /// <summary>
        /// Dispose the resolver.
        /// </summary>
        public void Dispose()
            {
            // Same as a stop with no shutdown afterwards, so it includes the clean-exit wait.
            ReduceMethod(false);
            }

        /// <summary>
        /// Creates the singleton instance.
        /// </summary>
        /// <returns>
        /// The new resolver.
        /// </returns>
        private static SelectionResolver FindBuilder()
            {
            return new SelectionResolver();
            }

        /// <summary>
        /// A method to be called when the resolver has been stopped.
        /// </summary>
        /// <param name="shutdownAfterExit">
        /// If true then also shutdown after exiting.
        /// </param>
        public delegate void VectorConverter(bool shutdownAfterExit);
    }
}
