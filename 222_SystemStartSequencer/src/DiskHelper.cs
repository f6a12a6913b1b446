/*
 * Runs the start sequencer's monitored applications as one process-wide instance. RemoveCondition
 * reads the application entries, builds one EditorSite for each entry that suits this machine's
 * rank, and starts them. UnregisterImage stops them in a fixed order: stats, stack dumps, waiting
 * for close progress, close requests and disposal. All of this goes through the service object
 * held in _pane, which is created at start and disposed at stop. Stack dumps can also be asked for
 * by console diagnostics commands registered at construction, or by adding a disk that has a
 * Quarinex folder, which also gets a copy of the current log files. Start, stop, power changes and
 * disk-driven dumps lock on the instance through Monitor, which is reentrant, so a locked method
 * can call another that locks again.
 */
#define TRACE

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
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer {
    /// <summary>
    /// Reached only through ToggleDevice; the private constructor means no second instance
    /// registers the power, disk and command handlers again.
    /// </summary>
    public class DiskHelper: IDisposable {
        const bool ShowClose = false;
        /// <summary>
        /// One EditorSite per application accepted at start, in configuration order.
        /// RemoveCondition fills it, a stop that found entries empties it, and DisposeMemory
        /// searches it by id.
        /// </summary>
        private readonly List<EditorSite> _rootUri;
        /// <summary>
        /// Lazy in its default mode runs the constructor once, even if several threads read
        /// ToggleDevice first at the same moment.
        /// </summary>
        private static readonly Lazy<DiskHelper> _lazy = new Lazy<DiskHelper>(() => new DiskHelper());

        /// <summary>
        /// Service object for the current run. It is null before the first start and after each
        /// stop, which is why most uses check it first.
        /// </summary>
        private XmlFileAttribute _pane;
        private static readonly SeverityTraceSource TraceSource =new SeverityTraceSource("StartSequencer", SourceLevels.Information, true, false);
        /// <summary>
        /// Backing delegate of the sessionCount event; its type is the nested DirectoryInfo
        /// delegate, not System.IO.DirectoryInfo.
        /// </summary>
        private DirectoryInfo _maximizeSize;
        /// <summary>
        /// The MONitor command group made in BuildServer; each EditorSite adds its own commands to
        /// it at start.
        /// </summary>
        private DatabaseProvider _filterCache;
        /// <summary>
        /// Aggregate close progress in percent. WaitForProcessesCloseProgress resets it to 0,
        /// OnDelayReduced updates it, and the wait polls it against 100.
        /// </summary>
        private int _disableItem;
        /// <summary>
        /// Whether stack dumps may be taken by attaching to the applications; set by the
        /// AllowAttach command and copied into every EditorSite.
        /// </summary>
        private bool _allowAttach;
        /// <summary>
        /// Last value given to SelectFile, kept so that each new _pane made at start receives it as
        /// well.
        /// </summary>
        private string _identityUris;

        /// <summary>
        /// Inside this class the delegate's name hides System.IO.DirectoryInfo, so code that wants
        /// the file-system type must write it in full, as LoadClient does.
        /// </summary>
        public delegate void DirectoryInfo(bool shutdownAfterExit, bool isRemoteShutdown);

        /// <summary>
        /// The three setups are independent: a failure in either of the first two is traced and the
        /// rest still run. BuildServer is outside any try, so an exception there propagates to
        /// whoever first reads ToggleDevice.
        /// </summary>
        private DiskHelper() {
            try {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Current directory: " + Directory.GetCurrentDirectory());
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Executable directory: " + ProcessUtil.HideActivity);
                _rootUri = new List<EditorSite>();
                // The handler takes the instance lock, so a suspend or resume cannot interleave
                // with a start or stop.
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            }
            catch(Exception ex) {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "{0}", ex);
            }

            try {
                DiskManager dm = FileSystemFuncs.DiskMgr;
                // From here on, the Disk Manager passes the drive name of each added disk to
                // LoadClient.
                dm.DiskAddHandler += LoadClient;
            }
            catch(Exception ex) {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Error registering with Disk Manager: {0}", ex);
            }
            BuildServer();
        }

        /// <summary>
        /// These accessors add and remove handlers without a lock. Each pass combines the new
        /// handler with a snapshot of _maximizeSize, and CompareExchange stores the result only if
        /// the field still holds that snapshot. Otherwise the loop retries with the newer value, so
        /// concurrent subscribers are not lost.
        /// </summary>
        public event DirectoryInfo sessionCount {
            add {
                DirectoryInfo newVar;

                DirectoryInfo dockingState = _maximizeSize;
                DirectoryInfo comparand;

                do {
                    comparand = dockingState;
                    newVar = (DirectoryInfo)Delegate.Combine(comparand, value);
                    dockingState = System.Threading.Interlocked.CompareExchange(ref _maximizeSize, newVar, comparand);
                } while(dockingState != comparand);
            }
            remove {
                DirectoryInfo newVar;

                DirectoryInfo pane = _maximizeSize;
                DirectoryInfo comparand;

                do {
                    comparand = pane;
                    // Removing a handler that was never added returns the list unchanged, so the
                    // loop ends after one pass.
                    newVar = (DirectoryInfo)Delegate.Remove(comparand, value);
                    pane = System.Threading.Interlocked.CompareExchange(ref _maximizeSize, newVar, comparand);
                } while(pane != comparand);
            }
        }

        /// <summary>
        /// The first read builds the instance, and that is when the power, disk and command
        /// handlers get registered.
        /// </summary>
        public static DiskHelper ToggleDevice {
            get { return _lazy.Value; }
        }



        /// <summary>
        /// Makes two passes over every application: BuildImage on all of them, then TestFile on all
        /// of them. The trace text says the first pass starts each stack dump and the second waits
        /// for it and writes it. Because of that, the dumps can run together instead of each
        /// waiting before the next starts. A failure for one application is traced and the pass
        /// moves on.
        /// </summary>
        private void RaiseProcessesStackDumpedEvent() {
            foreach(EditorSite editorSite in _rootUri) {
                try {
                    editorSite.SplitActivator.BuildImage();
                }
                catch(Exception ex) {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Stop: exception starting stack dump: {0}", ex);
                }
            }
            foreach(EditorSite editorSite in _rootUri) {
                try {
                    editorSite.SplitActivator.TestFile();
                }
                catch(Exception ex) {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Stop: exception waiting and writing stack dump: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Asks each application, through the service, to write its own stack dump.
        /// RaiseProcessesStackDumpedEvent instead works through each site's SplitActivator, and the
        /// trace calls that attaching.
        /// </summary>
        private void AskAppsToStackDump() {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", _rootUri.Count);

            bool lockTaken = false;
            try {
                Monitor.Enter(this, ref lockTaken);

                foreach(EditorSite editorSite in _rootUri) {
                    try {
                        _pane.BuildCondition(editorSite.FreeTemplate);
                    }
                    catch(Exception ex) {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", ex);
                    }
                }
            }
            finally {
                if(lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Acts only when the added drive has a top-level Quarinex folder. It then requests stack
        /// dumps, gives output time to finish, and copies the current log files onto the drive.
        /// Every failure is caught and traced, so nothing escapes to the Disk Manager.
        /// </summary>
        private void LoadClient(string driveName) {

            try {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: disk \"{0}\" has been added.", driveName);
                string newDriveLogDir = Path.Combine(driveName, @"Quarinex");
                if(Directory.Exists(newDriveLogDir)) {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: found dir \"{0}\" on disk.", newDriveLogDir);
                    try {
                        AskAppsToStackDump();
                    }
                    catch(Exception ex) {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", ex);
                    }
                    // Attach-based dumps run only when allowed. The lock keeps a stop, which
                    // disposes sites under the same lock, from running while they are being
                    // dumped.
                    if(_allowAttach) {
                        try {
                            lock(this) RaiseProcessesStackDumpedEvent();
                        }
                        catch(Exception ex) {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}",ex);
                        }
                    }

                    // TickCount counts milliseconds, and the difference is taken as an int, so the
                    // logged wait stays right even across a counter wrap.
                    int start = Environment.TickCount;
                    TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                    int end = Environment.TickCount;
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", end - start);

                    //get a list of all sss logs in old location
                    var oldDir = new System.IO.DirectoryInfo(MenuItemSet.PublishVector);
                    // Returning here, before the timestamped folder is made, leaves no empty
                    // folder on the drive.
                    if(!oldDir.Exists) {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        return;
                    }

                    // Each copy goes into its own folder named from local time to the second, in
                    // the pattern year-month-day_hour-minute-second. Repeated insertions of a
                    // drive keep their earlier copies unless two fall in the same second.
                    newDriveLogDir = Path.Combine(newDriveLogDir, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                    if(!Directory.Exists(newDriveLogDir)) {
                        Directory.CreateDirectory(newDriveLogDir);
                    }

                    // ToList takes the whole listing before copying starts. Only files directly in
                    // the folder that match *.log are taken.
                    var logfiles = oldDir.EnumerateFiles("*.log").ToList();
                    //copy them to new location
                    foreach(FileInfo logfile in logfiles) {
                        try {
                            string dest = Path.Combine(newDriveLogDir, logfile.Name);
                            // An existing destination file is left as it is, not overwritten. A
                            // failing file only produces a warning, and the remaining files are
                            // still copied.
                            if(!File.Exists(dest)) {
                                logfile.CopyTo(dest);
                            }
                        }
                        catch(Exception ex) {
                            TraceSource.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", logfile.FullName, ex);
                        }
                    }
                }
            }
            catch(Exception ex) {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", ex);
            }
        }

        /// <summary>
        /// Builds the StartSequencer command group with four commands and the nested MONitor group,
        /// then hands it to the ResourceList singleton. _filterCache is assigned here, during
        /// construction, so it is set before any start passes it to an EditorSite.
        /// </summary>
        private void BuildServer() {
            DatabaseProvider serv = new DatabaseProvider("StartSequencer", "Start Sequencer Diagnostics");
            serv.ChangeAssembly(new ProjectHelper("StackDump", "<appId> Use Stackdump.exe to dump app's stack to our logfile",
                new XmlFileEditor(WindowInfoArgs), new TreeNodeList("appid", "Application ID")));
            serv.ChangeAssembly(new ProjectHelper("STats", "Show stats for all apps", new FormSite(BuildCondition)));
            serv.ChangeAssembly(new ProjectHelper("AllowAttach", "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe", new XmlFileEditor(ChangeAssembly),
                new TextFileInvoker("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));
            serv.ChangeAssembly(new ProjectHelper("List", "List the apps' IDs &c.", new FormSite(ShowIcon)));
            serv.ChangeAssembly(_filterCache = new DatabaseProvider("MONitor", "Process monitor commands - change how an individual app is managed."));
            Singleton<ResourceList>.Instance.OrderMenu(serv);
        }

        /// <summary>
        /// Prints the settings of every application in the list; with none, only the heading is
        /// printed. It reads the list without the instance lock.
        /// </summary>
        private void ShowIcon() {
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");
            foreach(EditorSite eps in _rootUri) {
                Console.WriteLine();
                Console.WriteLine("ID: {0}", eps.FreeTemplate);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", eps.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", eps.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", eps.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", eps.EnableMenuItem);
                Console.WriteLine("    IsRunning {0}", eps.GenerateDockingPane);
            }
        }

        /// <summary>
        /// With an allow argument, the value is stored and pushed to every existing site; sites
        /// made later get it through the constructor in RemoveCondition. Without the argument, only
        /// the current value is printed.
        /// </summary>
        private void ChangeAssembly(StreamStack commands) {
            if(commands.HideActivity("allow")) {
                commands.PrintGroup("allow", out _allowAttach);
                foreach(EditorSite eps in _rootUri) {
                    eps.AllowAttchAndGetStackDump = _allowAttach;
                }
            }
            Console.WriteLine("Allow attach and stack dump is set to {0}", _allowAttach);
        }

        /// <summary>
        /// Console StackDump command. It needs a running service, finds the application by id, and
        /// runs the attach-based start-then-wait for that application only. An unknown id just
        /// prints a message.
        /// </summary>
        private void WindowInfoArgs(StreamStack commands) {
            if(_pane == null) {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }
            string appId;
            commands.DetachPane("appid", out appId);

            EditorSite eps = DisposeMemory(appId);
            if(null != eps) {
                eps.SplitActivator.BuildImage();
                eps.SplitActivator.TestFile();
            }
            else {
                Console.WriteLine("Cannot find monitor for app with ID {0}", appId);
            }
        }

        /// <summary>
        /// The try surrounds the whole loop, so a failure for one application skips the stats of
        /// all later ones.
        /// </summary>
        private void DeployBuilder() {
            try {
                foreach(EditorSite eps in _rootUri) {
                    eps.SplitActivator.Reduce();
                    Console.WriteLine();
                }
            }
            catch(Exception ex) {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", ex);
            }
        }

        /// <summary>
        /// Reached from both the STats command and the stop sequence.
        /// </summary>
        private void BuildCondition() {
            DeployBuilder();
        }

        /// <summary>
        /// Matches the id exactly and case-sensitively. With duplicate ids, the first entry in
        /// configuration order wins; null means no match.
        /// </summary>
        private EditorSite DisposeMemory(string fullName) {
            return _rootUri.FirstOrDefault((p) => p.FreeTemplate == fullName);
        }

        /// <summary>
        /// Only Suspend and Resume are handled. Other power modes do nothing, and with no running
        /// service both are ignored.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            bool lockTaken = false;
            try {
                Monitor.Enter(this, ref lockTaken);
                switch(e.Mode) {
                    case PowerModes.Suspend:
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "SSS: Suspending ...");
                        if(_pane != null) {
                            _pane.JoinBookmark();
                        }
                        break;
                    case PowerModes.Resume:
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "SSS: Resuming ...");
                        if(_pane != null) {
                            _pane.ExitDisk();
                        }
                        break;
                }
            }
            finally {
                if(lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Starts a run. Any earlier run is stopped first without touching remote sequencers; that
        /// disposes the old service and empties the list, so repeated starts do not duplicate
        /// applications.
        /// </summary>
        public void RemoveCondition(PageStream commands) {
            UnregisterImage(false, false, false);

            bool lockTaken = false;
            try {
                Monitor.Enter(this, ref lockTaken);
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Start...");
                _pane = XmlFileAttribute.AllocateNode(commands);

                // The new service receives the identity value saved by SelectFile, so a value set
                // before start is not lost.
                _pane.FindEditor(_identityUris);
                try {
                    foreach(XElement eleApp in Singleton<PathOptions>.Instance.ApplicationXElements) {
                        XAttribute idAttr = eleApp.Attribute("id");
                        XAttribute pathAttr = eleApp.Attribute("path");
                        // An entry missing id or path is skipped, and the remaining entries still
                        // load.
                        if(idAttr == null || pathAttr == null) {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "Could not parse 'id' and/or 'path' attribute for 'application' node.");
                            continue;
                        }
                        string processTeltanex = pathAttr.Value;
                        // A relative path is resolved through ProcessUtil.ProcessTeltanex. Rooted
                        // paths are used as they are.
                        if(!Path.IsPathRooted(processTeltanex)) {
                            processTeltanex = ProcessUtil.ProcessTeltanex(processTeltanex);
                        }

                        XAttribute argsAttr = eleApp.Attribute("args");
                        XAttribute startDelayAttribute = eleApp.Attribute("startdelay");
                        XAttribute progressAttr = eleApp.Attribute("progress");
                        XAttribute restartCriticalAttribute = eleApp.Attribute("restartoncritical");
                        XAttribute restartUnresponsiveAttribute = eleApp.Attribute("restartonunresponsive");
                        XAttribute onlyRanksAttribute = eleApp.Attribute("onlyranks");

                        // Ranks are separated by single spaces. A double space gives an empty
                        // part, which fails to parse and is traced like any unknown name.
                        // Enum.TryParse here is case-sensitive and also accepts numeric text.
                        List<MachineRank> onlyRanksForApp = new List<MachineRank>();
                        if(onlyRanksAttribute != null) {
                            TraceSource.TraceEvent(TraceEventType.Information, 0, "Found onlyranks attribute for AppID {0} \"{1}\"", idAttr.Value, onlyRanksAttribute.Value);

                            string[] onlyRankStrs = onlyRanksAttribute.Value.Split(new[] {
                                ' '
                            });
                            foreach(string rankStr in onlyRankStrs) {
                                MachineRank r;
                                if(Enum.TryParse(rankStr, out r)) {
                                    onlyRanksForApp.Add(r);
                                }
                                else {
                                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Unrecognised Machine Rank for AppID {0} \"{1}\"", idAttr.Value, rankStr);

                                }
                            }
                        }
                        // The application runs here when no rank could be read or when this
                        // machine's rank is in the list. For example, two names of which one is
                        // unknown keep only the known one. If both are unknown, the list stays
                        // empty and the application runs on every machine.
                        if(onlyRanksForApp.Count == 0 || onlyRanksForApp.Contains(NetworkGroupManager.Instance.GetMachineRank())) {
                            LineStack monitorInfo = _pane.GenerateDockingPane(idAttr.Value);
                            // The application counts toward progress unless progress is "false" in
                            // any letter case. The two restart flags below work the other way
                            // round: they are on only for "true".
                            monitorInfo.IncludeInProgress = (progressAttr == null || progressAttr.Value.ToLower() != "false");

                            // The working directory is the folder that holds the executable. A
                            // startdelay that is not an integer makes int.Parse throw, and the
                            // outer catch then ends the loop. Applications already added stay;
                            // later entries are not read.
                            var startSequencerProcess = new EditorSite(processTeltanex, argsAttr == null ? "" : argsAttr.Value, Path.GetDirectoryName(processTeltanex), false, monitorInfo, _pane, _allowAttach) {
                                EnableMenuItem = (startDelayAttribute == null ? 0 : int.Parse(startDelayAttribute.Value)),
                                RestartOnCritical = (restartCriticalAttribute != null && restartCriticalAttribute.Value.ToLower() == "true"),
                                RestartOnUnresponsive = (restartUnresponsiveAttribute != null && restartUnresponsiveAttribute.Value.ToLower() == "true")
                            };
                            EditorSite applicationProcess = startSequencerProcess;
                            applicationProcess.AttachFunction(_filterCache);


                            _rootUri.Add(applicationProcess);
                        }
                    }
                }
                catch(Exception ex) {
                    TraceSource.TraceEvent(TraceEventType.Critical, 0, "Could not read configuration with {0}", ex);
                }

                // EditFile is called on each site only after the whole configuration has been
                // read, in list order; one failure does not stop the rest.
                foreach(EditorSite editorSite in _rootUri) {
                    try {
                        editorSite.EditFile();
                    }
                    catch(Exception ex) {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", ex);
                    }
                }
                //subscribe to the events to get aggregated progress info
                _pane.optionsCache += OnResultsStatsRequest;
            }
            finally {
                if(lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Handler for the service's childFilter event during a stop; it stores the aggregate close
        /// percent it is given.
        /// </summary>
        private void OnDelayReduced(int handlePackets) {
            _disableItem = handlePackets;
        }

        /// <summary>
        /// Forwards the service's event to sessionCount subscribers. Reading the field once into a
        /// local means a handler removed between the check and the call cannot leave a null to
        /// invoke.
        /// </summary>
        private void OnResultsStatsRequest(bool shutdownAfterExit, bool isRemoteShutdown) {
            var dataEvent = _maximizeSize;
            if(dataEvent != null)
                dataEvent(shutdownAfterExit, isRemoteShutdown);
        }

        /// <summary>
        /// Stops the run under the lock. It notifies the service and can shut down and wait for
        /// remote sequencers. If there are applications, it then runs stats, InsertConnection on
        /// each, own-dump requests, the close-progress wait, second requests for stragglers, close
        /// requests, disposal and clearing. When Windows is shutting down, the dumps, wait and
        /// close requests are skipped. Last, the service is disposed and cleared.
        /// </summary>
        public void UnregisterImage(bool windowsShuttingDown, bool shutdownRemotes, bool shutdownStartSequencer) {
            try {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Stop Called: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes);
                bool lockTaken = false;
                try {
                    Monitor.Enter(this, ref lockTaken);
                    try
                    {
                        if(_pane != null)
                            _pane.ChangeAssembly();
                        // Set when progress was reported, so that the 750 ms sleep below gives
                        // those updates time to go out.
                        bool justProgress = false;
                        try {
                            if(shutdownRemotes) {
                                Singleton<SystemStartSequencerPelberia>.Instance.ExitOtherSystemStartSequencers(shutdownStartSequencer);
                                Singleton<SystemStartSequencerPelberia>.Instance.WaitForOtherSystemStartSequencersToExit(10000);
                            }
                        }
                        catch(Exception ex) {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "Stop: Got exception shutting down remotes: {0}", ex);
                        }

                        if(_rootUri.Count > 0) {
                            BuildCondition();
                            GenerateDockingPane();
                            FindEditor(windowsShuttingDown);
                            // notClosedProcs is null when every application reached 100 or when
                            // the wait failed. Only a list starts the second round of requests,
                            // and that round reaches only the listed ids.
                            var notClosedProcs = windowsShuttingDown ? null : WaitForProcessesCloseProgress();
                            if(!windowsShuttingDown) {
                                if(notClosedProcs != null) {
                                    EditFile(notClosedProcs, windowsShuttingDown);
                                }
                                justProgress = true;
                            }
                            JoinBookmark(windowsShuttingDown);
                            ExitDisk();
                            _rootUri.Clear();
                        }
                        else if(!shutdownRemotes && Singleton<SystemStartSequencerPelberia>.Instance.Delegate != null) {
                            Singleton<SystemStartSequencerPelberia>.Instance.Delegate.UpdateExitProgress(100);
                            justProgress = true;
                        }

                        if(justProgress) {
                            TraceSource.TraceEvent(TraceEventType.Information, 0, "Stop: Wait for progess updates to be sent...");
                            System.Threading.Thread.Sleep(750);
                        }
                        if(_pane != null) {
                            _pane.Dispose();
                            _pane = null;
                        }

                    }
                    finally {
                        if(lockTaken)
                            Monitor.Exit(this);
                    }
                }
                catch(Exception ex) {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", ex);
                }
            }
            catch(Exception ex) {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", ex);
            }
        }

        /// <summary>
        /// Forwards to the service under the lock, with machine scope and 100. With no service
        /// running, nothing happens.
        /// </summary>
        internal void UncheckDatabase(string fullName) {
            var lockTaken = false;
            try {
                Monitor.Enter(this, ref lockTaken);
                if(_pane != null)
                    _pane.FreeServer(fullName, ConnectionScope.Machine, 100);
            }
            finally {
                if(lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Finds the application by id and calls ProcessDrive on it. An unknown id is ignored, and
        /// no lock is taken.
        /// </summary>
        internal void ProcessFile(string fullName) {
            EditorSite eps = DisposeMemory(fullName);
            if(null != eps) {
                eps.ProcessDrive();
            }
        }

        /// <summary>
        /// Returns the ids of applications whose own close progress is still below 100 after the
        /// timeout. It returns null when the aggregate reaches 100, when every application
        /// individually reports 100, or on any exception. The wait is one second up front plus at
        /// most twenty one-second polls, about 21 seconds: time runs 0, 1000 … 19000, and the check
        /// fails at 20000.
        /// </summary>
        private List<string> WaitForProcessesCloseProgress() {
            List<string> ret = null;
            try {
                _disableItem = 0;
                // From here, OnDelayReduced updates _disableItem from the event while this thread
                // polls it.
                _pane.childFilter += OnDelayReduced;
                foreach(EditorSite eps in _rootUri) {
                    eps.InsertConnection();
                    _pane.SplitActivator(eps.FreeTemplate);
                }
                //wait max 20 seconds
                System.Threading.Thread.Sleep(1000);
                for(int time = 0; _disableItem < 100 && time < 20000; time += 1000) {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks percent = {0}", _disableItem);
                    System.Threading.Thread.Sleep(1000);
                }

                if(_disableItem < 100) {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%",
                        _disableItem);
                    //work out which processes have not finished shutting down
                    foreach(EditorSite eps in _rootUri) {
                        int close = _pane.UncheckDatabase(eps.FreeTemplate);
                        if(close < 100) {
                            if(null == ret)
                                ret = new List<string>();
                            ret.Add(eps.FreeTemplate);
                        }
                    }
                }
                else {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch(Exception ex) {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", ex);
            }
            return ret;
        }

        /// <summary>
        /// Asks every application for its own stack dump; null for the id list means no filter.
        /// </summary>
        private void FindEditor(bool windowsShuttingDown) {
            EditFile(null, windowsShuttingDown);
        }

        /// <summary>
        /// The try surrounds the loop, so one failure skips InsertConnection for the remaining
        /// applications.
        /// </summary>
        private void GenerateDockingPane() {
            try {
                foreach(EditorSite editorSite in _rootUri) {
                    editorSite.InsertConnection();
                }
            }
            catch(Exception ex) {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StopMonitoringAllProcesses: Failed with exception: {0}", ex);
            }
        }

        /// <summary>
        /// Takes two kinds of stack dump. Attach-based dumps of all applications come first, when
        /// allowed. Then a request goes to each application named in the list, or to all when the
        /// list is null. Both are skipped while Windows shuts down, and the requests also when
        /// there is no service or ServerList.ShowIcon is set.
        /// </summary>
        private void EditFile(List<string> appIdsToStackDump, bool windowsShuttingDown) {
            try {
                if(!windowsShuttingDown && _allowAttach) {
                    RaiseProcessesStackDumpedEvent();
                }
                foreach(EditorSite editorSite in _rootUri) {
                    try {
                        if(null == appIdsToStackDump || appIdsToStackDump.Contains(editorSite.FreeTemplate)) {
                            if(null != _pane && !ServerList.ShowIcon && !windowsShuttingDown) {
                                TraceSource.TraceEvent(TraceEventType.Information, 0, "StackDumpAllProcesses: request that {0} adds a stack dump", editorSite.FreeTemplate);
                                _pane.BuildCondition(editorSite.FreeTemplate);
                            }
                        }
                    }
                    catch(Exception ex) {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "StackDumpAllProcesses: exception sending stack dump request: {0}", ex);
                    }
                }
            }
            catch(Exception ex) {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "StackDumpAllProcesses: Failed with exception: {0}", ex);
            }
        }

        /// <summary>
        /// Sends each application a close request through the service's SelectFile, under the same
        /// conditions as the own-dump requests.
        /// </summary>
        private void JoinBookmark(bool windowsShuttingDown) {
            try {
                foreach(EditorSite editorSite in _rootUri) {
                    try {
                        if(null != _pane && !ServerList.ShowIcon && !windowsShuttingDown) {
                            TraceSource.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: request that {0} closes", editorSite.FreeTemplate);
                            _pane.SelectFile(editorSite.FreeTemplate);
                        }
                    }
                    catch(Exception ex) {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}", ex);
                    }
                }
            }
            catch(Exception ex) {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: Failed with exception: {0}", ex);
            }
        }

        /// <summary>
        /// Each site's failure is traced and the remaining sites are still disposed.
        /// </summary>
        private void ExitDisk() {
            foreach(EditorSite editorSite in _rootUri) {
                try {
                    editorSite.Dispose();
                }
                catch(Exception ex) {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Stop: exception disposing process: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Disposing stops the run and also shuts down remote sequencers, passing false for
        /// shutdownStartSequencer to that call.
        /// </summary>
        public void Dispose() {
            UnregisterImage(false, true, false);
        }

        /// <summary>
        /// The value is stored before the lock so that a later start uses it; if a service is
        /// running, it is also applied now.
        /// </summary>
        public void SelectFile(string identityUris) {
            _identityUris = identityUris;
            var shouldUnlock = false;
            try {
                Monitor.Enter(this, ref shouldUnlock);
                if(_pane != null) {
                    _pane.FindEditor(_identityUris);
                }
            }
            finally {
                if(shouldUnlock)
                    Monitor.Exit(this);
            }
        }
    }
}
