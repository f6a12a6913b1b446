/*
 * Starts and stops a set of applications listed in configuration XML, and exposes console
 * diagnostics for them. ViewAction closes any earlier run, builds m_container, turns each
 * application element into a ProcessEventArgs stored in m_processes by its id, and starts those
 * marked for autostart; IncreaseClient repeats the read and starts autostart apps that are not
 * running. SelectTeltanex(bool, bool, bool) stops a run: it asks for stack dumps, waits for a
 * clean close, may ask remote sequencers to exit, then closes and disposes every app and
 * m_container. m_processes is guarded by m_syncObject, while lock(this) keeps start, stop, power,
 * stack-dump and data-path changes from overlapping.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using Microsoft.Win32;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.CmdInterp;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.Diagnostics.Platform;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib.Platform;
using TempestProcessUtil = PRIRORA.TempestUtils.ProcessUtil;

namespace SystemStartSequencer
{
    //-------------------------------------------------------------------------
    public class ClientScope : IDisposable
    {
        /// <summary>
        /// Shared by every method; the sequencer's own trace lines go to the "StartSequencer"
        /// source at Information level and above.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("StartSequencer", SourceLevels.Information);
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode runs the private constructor at most
        /// once, on the first read of Instance; if the constructor throws, that exception is cached
        /// and rethrown on later reads.
        /// </summary>
        private static readonly Lazy<ClientScope> SingletonLazy = new Lazy<ClientScope>(()=>new ClientScope());
        /// <summary>
        /// Guards every read and write of m_processes; it is separate from lock(this), so lookups
        /// wait only for a dictionary access or a ProcessXml pass, not for a whole start or stop.
        /// </summary>
        private readonly object m_syncObject = new object();
        /// <summary>
        /// Set only when the constructor finds this machine is one to be controlled (Standby, or
        /// Test off-console); otherwise null, and later uses go through ?. so progress reports are
        /// then dropped.
        /// </summary>
        private readonly SystemStartSequencerPelberiaServiceManager m_pelberiaService = null;
        /// <summary>
        /// Set only on the controlling side (Primary, or Test on a console or pretending to be);
        /// SelectTeltanex checks it for null before asking remote sequencers to exit.
        /// </summary>
        private readonly SystemStartSequencerPelberia m_pelberiaClient = null;
        /// <summary>
        /// Keyed by each application element's id attribute with the default ordinal,
        /// case-sensitive comparer, so ids differing only in case are separate apps; emptied only
        /// at the end of SelectTeltanex.
        /// </summary>
        private readonly Dictionary<string, ProcessEventArgs> m_processes = new Dictionary<string, ProcessEventArgs>();
        /// <summary>
        /// Non-null only between ViewAction building it and SelectTeltanex disposing it; methods
        /// that use it either check for null or run inside a start or stop.
        /// </summary>
        private FormContext m_container = null;
        private CmdLevel m_processMonitorCommands = null;
        /// <summary>
        /// Last close percentage reported through OnCloseProgress;
        /// WaitForProcessesCleanShutdownTasks resets it to 0 and polls it for 100.
        /// </summary>
        private int m_progress = 0;
        /// <summary>
        /// Default for contexts created by ProcessXml and the gate for AttachAndGetStackDumps in
        /// OnDiskAdd and StackDumpTheseProcesses; changed only by the AllowAttach command.
        /// </summary>
        private bool m_allowAttachAndGetStack = false;
        /// <summary>
        /// Passed to FormContext.BuildOptions on the next ViewAction and pushed to a live container
        /// by PublishServer; null until PublishServer is called.
        /// </summary>
        private string m_altDataPath = null;


        //---------------------------------------------------------------------
        public event EventHandler<ContextAttribute> ShutdownRequested;
        /// <summary>
        /// First access runs the constructor, which wires Pelberia, power and disk handlers and
        /// registers the console commands.
        /// </summary>
        public static ClientScope Instance => SingletonLazy.Value;


        //---------------------------------------------------------------------
        private ClientScope()
        {
            // Each registration sits in its own try, so a failure in Pelberia setup is traced and
            // the power and disk handlers are still attached.
            try
            {
                // Rank decides the Pelberia role. A Test machine takes one role by the console
                // check: off-console and not pretending it becomes controllable, on a console or
                // pretending it becomes a controller. Primary and Standby each take one fixed
                // role; any other rank gets neither, leaving both fields null.
                if(NetworkGroupManager.Instance.GetMachineRank() == MachineRank.MrStandby ||
                  (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.MrTest && !TempestProcessUtil.IsOnAConsole && !TempestProcessUtil.PretendOnAConsole))
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia Service So We Can Be Controlled.");
                    m_pelberiaService = new SystemStartSequencerPelberiaServiceManager();
                    // Exit and stack-dump requests from the controlling side arrive through these
                    // events; OnPelberiaExitRequested may refuse, and OnPelberiaStkDumpRequested
                    // needs a live m_container.
                    m_pelberiaService.Service.ExitRequested += OnPelberiaExitRequested;
                    m_pelberiaService.Service.StackDumpRequested += OnPelberiaStkDumpRequested;
                }

                if(NetworkGroupManager.Instance.GetMachineRank() == MachineRank.MrPrimary ||
                  (NetworkGroupManager.Instance.GetMachineRank() == MachineRank.MrTest && (TempestProcessUtil.IsOnAConsole || TempestProcessUtil.PretendOnAConsole)))
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "Constructor: Start Pelberia So We Can Control.");
                    m_pelberiaClient = new SystemStartSequencerPelberia();
                }
            }
            catch(Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception setting up Pelberia: {0}", exception);
            }

            try
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "Constructor: Current directory: " + Directory.GetCurrentDirectory());
                Tracer.TraceEvent(TraceEventType.Information, 0, "Constructor: Executable directory: " + ProcessUtil.ExecutableDirectory);
                // The handler takes lock(this), so a suspend or resume never interleaves with a
                // start or stop of the container.
                SystemEvents.PowerModeChanged += OnSystemEventsPowerModeChanged;
            }
            catch(Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Constructor: Got exception: {0}", exception);
            }

            try
            {
                // Delegate addition appends OnDiskAdd to whatever handlers the disk manager
                // already holds rather than replacing them.
                FileSystemFuncs.DiskMgr.DiskAddHandler = FileSystemFuncs.DiskMgr.DiskAddHandler + OnDiskAdd;
            }
            catch(Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Constructor: Error registering with Disk Manager: {0}", exception);
            }

            // Outside any try: an exception while registering commands escapes the constructor,
            // and so the read of Instance.
            RegisterCommands();
        }

        //---------------------------------------------------------------------
        private ProcessEventArgs[] GetProcessMonitorContexts()
        {
            // Returns a copy so callers can start, dump or dispose apps without holding the lock;
            // contexts added or removed afterwards are not seen in the copy.
            lock(m_syncObject)
            {
                return m_processes.Values.ToArray();
            }
        }

        //---------------------------------------------------------------------
        public class ContextAttribute : EventArgs
        {
            /// <summary>
            /// ShutdownAfterExit comes from the request itself; RemoteShutdown is true only for
            /// requests arriving over Pelberia through OnPelberiaExitRequested, and false for those
            /// from m_container through OnRequestExitReceived.
            /// </summary>
            private readonly bool m_shutdownAfterExit;
            private readonly bool m_remoteShutdown;

            public ContextAttribute(bool shutdownAfterExit, bool remoteShutdown)
            { 
                m_shutdownAfterExit = shutdownAfterExit;
                m_remoteShutdown = remoteShutdown;
            }

            public bool ShutdownAfterExit => m_shutdownAfterExit;
            public bool RemoteShutdown => m_remoteShutdown;
        }

        //----------------------------------------------------------------------------------
        private void AttachAndGetStackDumps()
        {
            // Two passes over fresh snapshots: every app gets SplitBuilder before any app gets
            // ConnectView. Each call has its own try, so one app's failure does not skip the
            // others.
            foreach(var processMonitorContext in GetProcessMonitorContexts())
            {
                try
                {
                    processMonitorContext.ResolveSolution.SplitBuilder();
                }
                catch(Exception exception)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception starting stack dump: {0}", exception);
                }
            }

            foreach(var processMonitorContext in GetProcessMonitorContexts())
            {
                try
                {
                    processMonitorContext.ResolveSolution.ConnectView();
                }
                catch(Exception exception)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "AttachAndGetStackDumps: exception waiting and writing stack dump: {0}", exception);
                }
            }
        }

        //----------------------------------------------------------------------------------
        private void AskAppsToStackDump()
        {
            // This lock on this is the same one taken by ViewAction, IncreaseClient, SelectTeltanex
            // and the power handler. A stack-dump request therefore cannot overlap with
            // m_container being built or disposed.
            lock(this)
            {
                // Every change to m_processes happens in ProcessXml or SelectTeltanex, both under
                // lock(this), which this method holds too, so the two snapshots taken here hold
                // the same apps.
                var monitoringArray = GetProcessMonitorContexts();
                Tracer.TraceEvent(TraceEventType.Information, 0, "AskAppsToStackDump: Asking {0} apps to Dump Stack info.", monitoringArray.Length);
                foreach(var processMonitorContext in GetProcessMonitorContexts())
                {
                    try
                    {
                        // Only running apps (BuildForm true) are sent IncreaseBitmap; a failure is
                        // traced and the loop moves on to the next app.
                        if(processMonitorContext.BuildForm)
                        {
                            m_container.IncreaseBitmap(processMonitorContext.SearchTeltanex);
                        }
                    }
                    catch(Exception exception)
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", exception);
                    }
                }

                // The 30000 ms is one budget for the whole wait, not per app. Each DetachVector
                // call gets what is left and its elapsed time is subtracted: if the first app
                // takes 12000 ms the second gets 18000 ms, and if that takes 20000 ms the budget
                // falls to -2000 and every later app is skipped. Unlike the request loop, this one
                // covers every app in the snapshot, running or not.
                int lastTickCount = Environment.TickCount;
                int attachTimeout = 30000; // ms
                foreach(var processMonitorContext in monitoringArray)
                {
                    if(attachTimeout > 0)
                    {
                        try
                        {
                            int loopTickCount = Environment.TickCount;
                            m_container.DetachVector(processMonitorContext.SearchTeltanex, attachTimeout);
                            attachTimeout -= (Environment.TickCount - loopTickCount);
                        }
                        catch(Exception exception)
                        {
                            Tracer.TraceEvent(TraceEventType.Error, 0, "AskAppsToStackDump: exception waiting and writing stack dump: {0}", exception);
                        }
                    }
                }

                Tracer.TraceEvent(TraceEventType.Information, 0, string.Format("AskAppsToStackDump: waited {0}ms for apps to stack dump.", (Environment.TickCount - lastTickCount)));
            }
        }

        //----------------------------------------------------------------------------------
        private void OnDiskAdd(string diskName)
        {
            try
            {
                // Runs for each disk the disk manager reports; nothing happens unless the disk
                // root holds a Begbroke folder, and the whole body is in one try so any failure is
                // only traced.
                Tracer.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: disk \"{0}\" has been added.", diskName);

                string destLogDir = Path.Combine(diskName, "Begbroke");
                if(Directory.Exists(destLogDir))
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: found dir \"{0}\" on disk.", destLogDir);

                    // First ask all our apps to do a stackdump...
                    try
                    {
                        // Steps run in a fixed order before any file is copied: ask apps for stack
                        // dumps, optionally attach, then wait up to 30000 ms for output, tracing
                        // how long that wait took.
                        AskAppsToStackDump();
                    }
                    catch(Exception exception)
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error asking apps to stack dump: {0}", exception);
                    }

                    // Then attach and stack dump...
                    if(m_allowAttachAndGetStack)
                    { 
                        try
                        {
                            AttachAndGetStackDumps();
                        }
                        catch(Exception exception)
                        {
                            Tracer.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error attaching and stack dumping: {0}", exception);
                        }
                    }

                    int tickCount1 = Environment.TickCount;
                    TelnetAndSeverityInit.WaitForOutputToComplete(30000);
                    int tickCount2 = Environment.TickCount;
                    Tracer.TraceEvent(TraceEventType.Information, 0, "CheckCopyCurrentRun: Waited {0} for output to be output", tickCount2 - tickCount1);

                    // If the current log directory is missing, the method returns before creating
                    // any destination folder.
                    var logDir = new DirectoryInfo(SystemFilePaths.CurrentLogFileDir);
                    if(!logDir.Exists)
                    { 
                        Tracer.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: cannot find log files.");
                        return;
                    }
                
                    // Each disk event gets its own subfolder named from local time to the second,
                    // in the pattern yyyy-MM-dd_HH-mm-ss; two events in the same second share one
                    // folder.
                    destLogDir = Path.Combine(destLogDir, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                    if(!Directory.Exists(destLogDir))
                    {
                        Directory.CreateDirectory(destLogDir);
                    }

                    // FileInfo.Extension includes the dot and the comparison is case-sensitive, so
                    // app.log and app.zip are copied but app.LOG is not; subfolders are not
                    // searched.
                    foreach(FileInfo file in logDir.EnumerateFiles().Where(f=>f.Extension == ".log" || f.Extension == ".zip"))
                    {
                        try
                        {
                            string op = Path.Combine(destLogDir, file.Name);
                            // A file already in the destination is left in place, not overwritten,
                            // and each copy has its own try so one failing file does not stop the
                            // rest.
                            if(!File.Exists(op))
                            {
                                file.CopyTo(op);
                            }
                        }
                        catch(Exception e)
                        {
                            Tracer.TraceEvent(TraceEventType.Warning, 0, "CheckCopyCurrentRun: cannot move log file {0} with {1}", file.FullName, e);
                        }
                    }
                }
            }
            catch(Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "CheckCopyCurrentRun: error backing up current log files: {0}", exception);
            }
        }
        
        //---------------------------------------------------------------------
        private void RegisterCommands()
        {
            // Builds a StartSequencer command level holding four commands and a nested MONitor
            // level, then adds it to the shared interpreter.
            var processMonitorCommands = new CmdLevel("StartSequencer", "Start Sequencer Diagnostics");

            processMonitorCommands.AddCmd(new Cmd("StackDump",
                                                  "<appId> Use Stackdump.exe to dump app's stack to our logfile",
                                                  StackDumpApp,
                                                    new MandatoryArgument("appid", "Application ID")));

            processMonitorCommands.AddCmd(new Cmd("STats",
                                                  "Show stats for all apps",
                                                  ShowStats));

            processMonitorCommands.AddCmd(new Cmd("AllowAttach",
                                                  "[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe",
                                                  AllowAttach,
                                                  new OptionalArgument("allow", "Are we allowed to attach and get a stack up using StackDump.exe?")));

            processMonitorCommands.AddCmd(new Cmd("List",
                                                  "List the apps' IDs &c.",
                                                  ListApplications));

            // Kept in a field because ProcessXml hands it to each new context through DeleteIcon;
            // it holds no commands of its own here.
            m_processMonitorCommands = new CmdLevel("MONitor", "Process monitor commands - change how an individual app is managed.");
            processMonitorCommands.AddCmd(m_processMonitorCommands);

            Singleton<Interp>.Instance.AddCmd(processMonitorCommands);
        }

        //---------------------------------------------------------------------
        private void ListApplications()
        {
            // Prints a snapshot, so apps added by a later ProcessXml pass are not listed; the
            // StartDelay line shows AllocateProcess, which ProcessXml fills from the startdelay
            // attribute, and IsRunning shows BuildForm.
            Console.WriteLine("Listing all applications controlled by the System Start Sequencer:");
            foreach(var processMonitorContext in GetProcessMonitorContexts())
            {
                Console.WriteLine();
                Console.WriteLine("ID: {0}", processMonitorContext.SearchTeltanex);
                Console.WriteLine("    AllowAttchAndGetStackDump: {0}", processMonitorContext.AllowAttchAndGetStackDump);
                Console.WriteLine("    RestartOnCritical: {0}", processMonitorContext.RestartOnCritical);
                Console.WriteLine("    RestartOnUnresponsive: {0}", processMonitorContext.RestartOnUnresponsive);
                Console.WriteLine("    StartDelay {0}", processMonitorContext.AllocateProcess);
                Console.WriteLine("    IsRunning {0}", processMonitorContext.BuildForm);
            }
        }

        //----------------------------------------------------------------------------------
        private void AllowAttach(UserArgumentValues values)
        {
            // Without the allow argument the command only reports the current value. With it, the
            // new value is stored for contexts that ProcessXml creates later and is also copied
            // onto every existing context.
            if(values.ArgumentIsPresent("allow"))
            {
                values.GetBoolValueForArgument("allow", out m_allowAttachAndGetStack);
                foreach(var processMonitorContext in GetProcessMonitorContexts())
                {
                    processMonitorContext.AllowAttchAndGetStackDump = m_allowAttachAndGetStack;
                }
            }

            Console.WriteLine("Allow attach and stack dump is set to {0}", m_allowAttachAndGetStack);
        }

        //----------------------------------------------------------------------------------
        private void StackDumpApp(UserArgumentValues values)
        {
            // m_container is null before ViewAction runs and after SelectTeltanex runs, so this
            // command works only while the sequencer is running.
            if(m_container == null)
            {
                Console.WriteLine("No System Start Sequencer Service.");
                return;
            }

            // Runs the same SplitBuilder then ConnectView pair that AttachAndGetStackDumps runs
            // for all apps, here for one app and without checking m_allowAttachAndGetStack; the
            // appid match is case-sensitive.
            string appid;
            values.GetValueForArgument("appid", out appid);
            var monitor = FindProcessMonitor(appid);
            if(monitor != null)
            {
                monitor.ResolveSolution.SplitBuilder();
                monitor.ResolveSolution.ConnectView();
            }
            else
            {
                Console.WriteLine("Cannot find monitor for app with ID {0}", appid);
            }
        }

        //----------------------------------------------------------------------------------
        private void ShowAllMemoryStats()
        {
            // A single try wraps the loop, so an exception from one app's AddTeltanex ends the
            // output for the apps after it; a blank line follows each app's output.
            try
            {
                foreach(var processMonitorContext in GetProcessMonitorContexts())
                {
                    processMonitorContext.ResolveSolution.AddTeltanex();
                    Console.WriteLine();
                }
            }
            catch(Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "ShowAllMemeoryStats: Failed with exception {0}", exception);
            }
        }
        
        //----------------------------------------------------------------------------------
        private void ShowStats()
        {
            // Both the STats command and SelectTeltanex reach the stats output through here.
            ShowAllMemoryStats();
        }

        //---------------------------------------------------------------------
        private ProcessEventArgs FindProcessMonitor(string appid)
        {
            lock(m_syncObject)
            {
                // Used by the command handlers and the internal appid methods; every caller treats
                // a null result as an unknown id.
                return m_processes.TryGetValueOrDefault(appid, null);
            }
        }

        //---------------------------------------------------------------------
        private void OnSystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs powerChangeMode)
        {
            // Only Suspend and Resume act; other modes fall through the switch, and with no live
            // container both cases only trace.
            lock(this)
            {
                switch(powerChangeMode.Mode)
                {
                case PowerModes.Suspend:
                    Tracer.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Suspending ...");
                    m_container?.ResolvePath();
                    break;
                case PowerModes.Resume:
                    Tracer.TraceEvent(TraceEventType.Information, 0, "SystemEvents_PowerModeChanged: Resuming ...");
                    m_container?.BatchBuildFile();
                    break;
                }
            }
        }

        //---------------------------------------------------------------------
        private void OnExitProgress(int percent)
        {
            // Handed to FormContext.BuildOptions inside a PaneStack, so the container's exit
            // progress reaches the controlling side when this machine runs the Pelberia service,
            // and is dropped otherwise.
            m_pelberiaService?.Service.InformSubscriberOfExitProgress(percent);
        }

        //---------------------------------------------------------------------
        private void ProcessXml()
        {
            // Needs m_container built, since each accepted app calls m_container.SelectTeltanex;
            // ViewAction and IncreaseClient are its only callers and both hold lock(this) as well
            // as m_syncObject here.
            lock(m_syncObject)
            { 
                foreach(var application in Singleton<DriveStream>.Instance.ApplicationXElements)
                {
                    // An element lacking either the id or the path attribute is skipped with an
                    // error trace.
                    XAttribute appId = application.Attribute("id");
                    XAttribute appPath = application.Attribute("path");

                    if(appId == null || appPath == null)
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "ProcessXml: Could not parse 'id' and/or 'path' attribute for 'application' node.");
                        continue;
                    }

                    // Ids already in m_processes are skipped, which lets IncreaseClient rerun this
                    // method and pick up only new apps. An app rejected below by rank or screen is
                    // never added, so each later pass tests it again.
                    if(m_processes.ContainsKey(appId.Value))
                    {
                        Tracer.TraceEvent(TraceEventType.Information, 0, "ProcessXml: Application {0} has already been processed.", appId.Value);
                        continue;
                    }

                    string appPathName = appPath.Value;
                    // Relative paths are resolved against the executable's directory, not the
                    // current directory.
                    if(!Path.IsPathRooted(appPathName))
                    {
                        appPathName = ProcessUtil.ExecutableRelativePathToAbsolute(appPathName);
                    }

                    XAttribute cmdLine = application.Attribute("args");
                    XAttribute startDelay = application.Attribute("startdelay");
                    XAttribute include = application.Attribute("progress");
                    XAttribute restartOnCritical = application.Attribute("restartoncritical");
                    XAttribute restartOnUnresponsive = application.Attribute("restartonunresponsive");
                    XAttribute machineRank = application.Attribute("onlyranks");
                    XAttribute mustHaveScreenPresent = application.Attribute("ifscreenpresent");
                    XAttribute mustHaveScreenId = application.Attribute("ifhasscreenid");
                    XAttribute autostart = application.Attribute("autostart");

                    var machineRanks = new List<MachineRank>();
                    if(machineRank != null)
                    {
                        Tracer.TraceEvent(TraceEventType.Information, 0, "ProcessXml: Found onlyranks attribute for AppID {0} \"{1}\"", appId.Value, machineRank.Value);
                        // onlyranks is split on single spaces; each entry must parse as a
                        // MachineRank name, case-sensitive, or as a number. For example "MrPrimary
                        // MrStandby" yields two ranks. Entries that fail, including the empty ones
                        // left by a doubled space, are traced and dropped.
                        var rankValues = machineRank.Value.Split(' ');
                        foreach(var value in rankValues)
                        {
                            MachineRank rank;
                            if(Enum.TryParse(value, out rank))
                            { 
                                machineRanks.Add(rank);
                            }
                            else
                            {
                                Tracer.TraceEvent(TraceEventType.Error, 0, "ProcessXml: Unrecognised Machine Rank for AppID {0} \"{1}\"", appId.Value, value);
                            }
                        }
                    }

                    // An empty rank list means the app applies on every rank. That includes an
                    // onlyranks value whose entries all failed to parse, so such a value lets the
                    // app run everywhere.
                    if(machineRanks.Count == 0 || machineRanks.Contains(NetworkGroupManager.Instance.GetMachineRank()))
                    {
                        string altDataArg = null;

                        // Screen requirements are checked after the rank test; failing either one
                        // skips the app for this pass only.
                        if(mustHaveScreenPresent != null)
                        {
                            if(!HasAtLeastNumberofScreensFitted(mustHaveScreenPresent.Value))
                            {
                                Tracer.TraceEvent(TraceEventType.Error, 0, "ifscreenpresent " + mustHaveScreenPresent.Value + " didn't find valid screen");
                                continue;
                            }
                        }
                        if(mustHaveScreenId != null)
                        {
                            if(!HasScreenIdFitted(mustHaveScreenId.Value))
                            {
                                Tracer.TraceEvent(TraceEventType.Information, 0, "ifhasscreenid " + mustHaveScreenId.Value + " did not find valid screen.");
                                continue;
                            }
                        }

                        // An absent autostart means start; a present one means start only for
                        // "true" in any letter case, and every other value means do not start.
                        bool startOnListen = autostart == null || (autostart != null && autostart.Value.ToLower() == "true");

                        // The status object from the container is what the new context is built
                        // with, and it is fetched only for apps that passed every filter.
                        var processStatus = m_container.SelectTeltanex(appId.Value);
                        // An absent progress attribute follows autostart as read from the XML,
                        // before the running-process override below; a present one counts only
                        // when it is exactly lowercase "true". So an app with autostart="false",
                        // no progress attribute and a process already running gets AutoStart true
                        // but IncludeInProgress false.
                        processStatus.IncludeInProgress = include == null ? startOnListen : include.Value == "true";

                        // A missing args attribute gives an empty command line.
                        string appArg = cmdLine?.Value ?? "";
                        if(!string.IsNullOrEmpty(altDataArg))
                        {
                            appArg += altDataArg;
                        }

                        // If the process is already running then we cannot start it again, AND
                        // we cannot be sure that autostart for the process was not done by hand. 
                        // For this reason we always behave as though autostart is done in this case, 
                        // to avoid the situation where we re-start the app by mistake.
                        if(!startOnListen)
                        { 
                            // Matches by image name only: a path ending in Viewer.exe finds any
                            // process named Viewer, whatever its directory.
                            if(Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appPathName)).Any())
                            {
                                startOnListen = true;
                            }
                        }
                    
                        // A startdelay that is not a whole number reads as 0, as an absent one does.
                        var processMonitorContext = new ProcessEventArgs(appPathName, appArg, Path.GetDirectoryName(appPathName), false, processStatus, m_container, m_allowAttachAndGetStack)
                        { 
                            AllocateProcess = startDelay != null && int.TryParse(startDelay.Value, out var startDelayMs) ? startDelayMs : 0,
                            RestartOnCritical = (restartOnCritical != null && restartOnCritical.Value.ToLower() == "true"),
                            RestartOnUnresponsive = (restartOnUnresponsive != null && restartOnUnresponsive.Value.ToLower() == "true"),
                            AutoStart = startOnListen
                        };
                        
                        // The context is wired to the MONitor command level before it is stored;
                        // if that call throws, the app is not recorded and the exception ends this
                        // pass, leaving later elements for the next ProcessXml. Once stored, its
                        // ResolveSolution.firstVersion event is routed to
                        // m_container.IncreaseClient.
                        processMonitorContext.DeleteIcon(m_processMonitorCommands);
                        m_processes.Add(appId.Value, processMonitorContext);
                        processMonitorContext.ResolveSolution.firstVersion += new EventHandler(m_container.IncreaseClient);
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        public void ViewAction(PaneStack progressHandler)
        {
            // Runs the full stop sequence first, outside the lock, so any earlier container and
            // apps are closed and disposed before new ones are built; with nothing running it
            // still reports 100% to any Pelberia subscriber and sleeps 750 ms.
            SelectTeltanex(false, false, false);

            lock(this)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "Start: Starting...");

                // The container gets the caller's progress handler, OnExitProgress wrapped in a
                // PaneStack, the Pelberia client (null when this machine is not a controller) and
                // any data path set by PublishServer.
                m_container = FormContext.BuildOptions(progressHandler, new PaneStack(OnExitProgress), m_pelberiaClient, m_altDataPath);

                try
                {
                    // A configuration failure is traced as Critical but does not stop the start:
                    // whatever ProcessXml stored before the failure is still started below.
                    ProcessXml();
                }
                catch(Exception exception)
                {
                    Tracer.TraceEvent(TraceEventType.Critical, 0, "Start: Could not read configuration with {0}", exception);
                }

                foreach(var processMonitorContext in GetProcessMonitorContexts())
                {
                    try
                    {
                        // Starts every AutoStart app without checking BuildForm, whereas
                        // IncreaseClient skips apps already running; each start has its own try.
                        if(processMonitorContext.AutoStart)
                        {
                            processMonitorContext.SelectTeltanex();
                        }
                    }
                    catch(Exception exception)
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "Start: exception: {0}", exception);
                    }
                }

                // Subscribed only after the apps are started, so exit requests raised by the
                // container before this line are not forwarded to ShutdownRequested.
                m_container.managerPosition += new EventHandler<PluginInfo.TextFileAttribute>(OnRequestExitReceived);
            }
        }

        /// <summary>
        /// Re-reads the configuration into the live run and starts autostart apps that are not yet
        /// running; with no container, before ViewAction or after a stop, it only traces.
        /// </summary>
        public void IncreaseClient(PaneStack progressHandler)
        {
            lock(this)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "RecheckingAppStartRequirements: Checking if applications need to be started...");

                if(m_container != null)
                {
                    try
                    {
                        ProcessXml();
                    }
                    catch(Exception exception)
                    {
                        Tracer.TraceEvent(TraceEventType.Critical, 0, "RecheckingAppStartRequirements: Could not read configuration with {0}", exception);
                    }

                    foreach(var processMonitorContext in GetProcessMonitorContexts())
                    {
                        try
                        {
                            // Running apps are skipped so an app that is already running is not
                            // started a second time.
                            if(processMonitorContext.BuildForm)
                            {
                                Tracer.TraceEvent(TraceEventType.Information, 0, "RecheckingAppStartRequirements: Item {0} is already running", processMonitorContext.SearchTeltanex);
                                continue;
                            }

                            if(processMonitorContext.AutoStart)
                            {
                                Tracer.TraceEvent(TraceEventType.Information, 0, "RecheckingAppStartRequirements: Starting item {0}", processMonitorContext.SearchTeltanex);
                                processMonitorContext.SelectTeltanex();
                            }
                        }
                        catch(Exception exception)
                        {
                            Tracer.TraceEvent(TraceEventType.Error, 0, "RecheckingAppStartRequirements: exception: {0}", exception);
                        }
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        private bool HasScreenIdFitted(string screenId)
        {
            ScreenID id;
            // The ifhasscreenid value is matched to a ScreenID name ignoring case; an unknown name
            // is traced and counts as not fitted, so the app is skipped.
            if(Enum.TryParse(screenId, true, out id))
            {
                return ScreenConfiguration.Instance.HasScreenType(id);
            }
            Tracer.TraceEvent(TraceEventType.Error, 0, "HasScreenIdFitted: failed to enumerate \"" + screenId + "\" to ScreenID");
            return false;
        }

        //---------------------------------------------------------------------
        private bool HasAtLeastNumberofScreensFitted(string screencount)
        {
            int inc;

            // The ifscreenpresent value is a minimum count: "2" passes when two or more screens
            // are reported, and zero or a negative number always passes. A non-number is traced
            // and fails, skipping the app; the outcome is also printed to the console.
            if(int.TryParse(screencount, out inc))
            {
                bool present = inc <= ScreenConfiguration.Instance.GetScreens().Count;

                Console.WriteLine("Got screen number {0} fitted {1}", inc, present);
                return present;
            }
            Tracer.TraceEvent(TraceEventType.Error, 0, "HasAtLeastNumberofScreensFitted: Invalid screen number \"{0}\"", screencount);
            return false;
        }
        
        //---------------------------------------------------------------------
        private void OnCloseProgress(int progress)
        {
            // Set from the container's close-progress event; only this write and the reset in
            // WaitForProcessesCleanShutdownTasks change m_progress.
            m_progress = progress;
        }

        //---------------------------------------------------------------------
        private void RaiseShutdownRequested(bool shutdownAfterExit, bool remoteShutdown)
        {
            // Copies the delegate first, so the null check and the call see the same subscriber
            // list.
            var handle = ShutdownRequested;
            handle?.Invoke(this, new ContextAttribute(shutdownAfterExit, remoteShutdown));
        }

        //---------------------------------------------------------------------
        private void OnRequestExitReceived(object sender, PluginInfo.TextFileAttribute args)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "OnRequestExitReceived: Shutdown Request Received");
            // Requests from the container are always raised with RemoteShutdown false.
            RaiseShutdownRequested(args.ShutdownAfterExit, false);
        }

        //---------------------------------------------------------------------
        private void OnPelberiaExitRequested(object sender, SystemStartSequencerPelberiaService.ExitRequestedEventArgs exitRequest)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Received");
            // If this machine may not act on a remote shutdown, nothing is raised and 100% exit
            // progress is reported back to the Pelberia caller.
            if(NetworkGroupManager.Instance.CanPerformRemoteShutdown())
            { 
                RaiseShutdownRequested(exitRequest.Shutdown, true);
            }
            else
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "OnPelberiaExitRequested: Shutdown Request Ignored (this machine can not perform a remote shutdown).");
                m_pelberiaService?.Service.InformSubscriberOfExitProgress(100);
            }
        }

        //---------------------------------------------------------------------
        private void OnPelberiaStkDumpRequested(object sender, EventArgs args)
        {
            // Takes lock(this) so the request cannot arrive while m_container is being built or
            // disposed.
            lock(this)
            {
                if(m_container != null)
                {
                    m_container.RequestCompleteStackDump();
                }
                else
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed.");
                }
            }
        }

        //---------------------------------------------------------------------
        public void SelectTeltanex(bool windowsShuttingDown, bool shutdownRemotes, bool shutdownAfterExit)
        {
            // The whole stop sequence sits in one try: an exception at any step is traced, and the
            // steps after it, including disposing and clearing m_container, do not run.
            try
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes);
                lock(this)
                {
                    // ClearActivity on the container comes first, before any app is touched.
                    m_container?.ClearActivity();

                    bool weHadProcessesToControl = false;
                    int processCount;
                    // Only the count is read under m_syncObject; the helpers below each take their
                    // own snapshot.
                    lock(m_syncObject)
                    {
                        processCount = m_processes.Count;
                    }

                    // With apps present the order is: show stats, call SaveAspect on each, ask
                    // running apps for dumps, then, unless Windows is shutting down, wait up to
                    // about 31 s for a clean close and repeat the dump request for running apps if
                    // any timed out; then dump this process's threads, ask remote sequencers to
                    // exit, send close requests, dispose each context and empty m_processes.
                    if(processCount > 0)
                    {
                        ShowStats();
                        StopMonitoringAllProcesses();

                        StackDumpRunningProcesses(windowsShuttingDown);

                        if(!windowsShuttingDown)
                        {
                            // A null list means no app was recorded as timed out: the close
                            // finished, every app's own figure reached 100, or the wait threw.
                            List<string> timedoutApps = WaitForProcessesCleanShutdownTasks();
                            if(timedoutApps != null)
                            { 
                                Tracer.TraceEvent(TraceEventType.Error, 0, "Stop: Failed waiting for these apps to shut down: [{0}]", timedoutApps.AsString(false, false));
                                StackDumpRunningProcesses(windowsShuttingDown);
                            }

                            // Set only on this branch, so when Windows is shutting down the 750 ms
                            // pause at the end is skipped.
                            weHadProcessesToControl = true;
                        }

                        Tracer.TraceEvent(TraceEventType.Information, 0, "#### STACK DUMP OF OUR STACK BEGINS");
                        ListThreads.ShowStackdump();
                        Tracer.TraceEvent(TraceEventType.Information, 0, "#### DUMP OF OUR STACK COMPLETE");


                        try
                        {
                            // Remote sequencers are asked to exit only from here, so a stop with
                            // no local apps never reaches them; the wait for them is bounded at
                            // 10000 ms.
                            if(shutdownRemotes && m_pelberiaClient != null)
                            {
                                m_pelberiaClient.ExitOtherSystemStartSequencers(shutdownAfterExit);
                                m_pelberiaClient.WaitForOtherSystemStartSequencersToExit(10000);
                            }
                        }
                        catch(Exception exception)
                        {
                            Tracer.TraceEvent(TraceEventType.Error, 0, "Stop: Got exception shutting down remotes: {0}", exception);
                        }

                        SendNotifyCloseToAllProcesses(windowsShuttingDown);

                        // Every context is disposed after the close requests go out; a failure on
                        // one does not stop the others.
                        KillAllProcesses();

                        lock(m_syncObject)
                        {
                            m_processes.Clear();
                        }
                    }
                    else if(!shutdownRemotes)
                    {
                        // With no local apps and no remote shutdown, the controlling side is told
                        // at once that the exit is complete. With no local apps and
                        // shutdownRemotes set, as from Dispose, nothing is reported and there is
                        // no 750 ms pause.
                        m_pelberiaService?.Service.InformSubscriberOfExitProgress(100);
                        weHadProcessesToControl = true;
                    }

                    if(weHadProcessesToControl) 
                    {
                        Tracer.TraceEvent(TraceEventType.Information, 0, "Stop: Wait for progress updates to be sent...");
                        // A fixed 750 ms pause, taken only when weHadProcessesToControl is set,
                        // before the container is disposed.
                        System.Threading.Thread.Sleep(750);
                    }

                    // After this, StackDumpApp, the power handler, IncreaseClient and the Pelberia
                    // stack-dump handler all find no container until the next ViewAction.
                    m_container?.Dispose();
                    m_container = null;
                }
            }
            catch(Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Stop: Failed with exception: {0}", exception);
            }
        }

        //---------------------------------------------------------------------
        internal void ShowDockingPane(string appid)
        {
            lock(this)
            {
                // Forwards the id with TeltanexSite.CenterTop and 100 to the live container and
                // does nothing when no run is active; lock(this) keeps it from racing container
                // disposal.
                m_container?.ClearEditor(appid, TeltanexSite.CenterTop, 100);
            }
        }

        //---------------------------------------------------------------------
        internal void ResolvePath(string appid)
        {
            // An unknown id is ignored without any trace, unlike the appid methods below.
            FindProcessMonitor(appid)?.BuildPackage();
        }

        //---------------------------------------------------------------------
        internal void BatchBuildFile(string appid, List<CommandLineArgAndActionPair> switchesAndActions)
        {
            var processMonitor = FindProcessMonitor(appid);
            if(processMonitor != null)
            {
                // Each switch and action pair is applied through ResolveSolution, which looks the
                // app up again, before ViewPath is called; a null list applies nothing and
                // ViewPath is still called.
                switchesAndActions?.ForEach(s =>
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, $"StartProcessMonitor: Setting launch argument \"{s.Arg}\" with action \"{s.Action}\" for {appid}");
                    ResolveSolution(appid, s.Arg, s.Action);
                });

                processMonitor.ViewPath();
            }
            else
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "StartProcessMonitor: Cannot find process monitor for app " + appid);
            }
        }

        //---------------------------------------------------------------------
        internal void ResolveSolution(string appid, string flag, CommandLineArgAction action)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "ModifyAppCommandLineArg: called on " + appid + " to take the action " + action + " on the flag " + flag);

            var monitor = FindProcessMonitor(appid);
            if(monitor != null)
            {
                // SortTextFile receives the flag and action unchanged; an unknown appid is traced
                // and nothing else happens.
                monitor.SortTextFile(flag, action);
            }
            else
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "ModifyAppCommandLineArg: Cannot find process monitor for app " + appid);
            }
        }

        //---------------------------------------------------------------------
        internal void BatchBuildAssembly(string appid)
        {
            var processMonitor = FindProcessMonitor(appid);
            if(processMonitor != null)
            {
                // Calls PrintTeltanex on the found context; an unknown id is traced as an error.
                processMonitor.PrintTeltanex();
            }
            else
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "StopProcessMonitor: Cannot find process monitor for app " + appid);
            }
        }

        internal bool SaveAspect(string appid)
        {
            // Both queries here and below return false for an unknown id, so a caller cannot tell
            // a missing app from one whose flag is false.
            return FindProcessMonitor(appid)?.Monitoring ?? false;
        }

        internal bool BuildPackage(string appid)
        {
            return FindProcessMonitor(appid)?.BuildForm ?? false;
        }

        //---------------------------------------------------------------------
        private List<string> WaitForProcessesCleanShutdownTasks()
        {
            // Stays null until the first timed-out app is found, which is what SelectTeltanex
            // tests.
            List<string> timedOutApps = null;

            // Ask all apps to close...
            try
            {
                m_progress = 0;
                // Routes the container's close percentage into m_progress, reset to 0 first so a
                // value left from an earlier stop cannot end the wait early.
                m_container.urlLength += new PluginInfo.Condition(OnCloseProgress);

                foreach(var processMonitorContext in GetProcessMonitorContexts())
                {
                    // SaveAspect is called on each app, as StopMonitoringAllProcesses already did,
                    // and only running apps are then passed to BatchBuildAssembly on the
                    // container.
                    processMonitorContext.SaveAspect();
                    if(processMonitorContext.BuildForm)
                    {
                        m_container.BatchBuildAssembly(processMonitorContext.SearchTeltanex);
                    }
                }

                // Waits 1 s, then polls once a second until m_progress reaches 100 or 30 polls
                // have passed, about 31 s in all. If progress hits 100 at 4.5 s, the check after
                // the 5 s sleep ends the loop; if it stalls at 60, the loop ends with timePassedMs
                // at 30000.
                int timePassedMs = 0;
                System.Threading.Thread.Sleep(1000);
                while(m_progress < 100 && timePassedMs < 30000)
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Percent = {0}", m_progress);
                    System.Threading.Thread.Sleep(1000);
                    timePassedMs += 1000;
                }
                if(m_progress < 100)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", m_progress);
                    foreach(var processMonitorContext in GetProcessMonitorContexts())
                    {
                        // After a timeout each app is checked on its own: one whose LoadXmlFile
                        // figure on the container is below 100 is listed by id.
                        if(m_container.LoadXmlFile(processMonitorContext.SearchTeltanex) < 100)
                        {
                            if(timedOutApps == null)
                            {
                                timedOutApps = new List<string>();
                            }
                            timedOutApps.Add(processMonitorContext.SearchTeltanex);
                        }
                    }
                }
                else
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "WaitForProcessesCleanShutdownTasks: Clean shutdown complete.");
                }
            }
            catch(Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", exception);
            }

            return timedOutApps;
        }

        //---------------------------------------------------------------------
        private void StackDumpRunningProcesses(bool windowsShuttingDown)
        {
            // Only apps whose BuildForm is true at this moment are passed on as the subset.
            var runningApps = GetProcessMonitorContexts().Where(p => p.BuildForm).Select(p => p.SearchTeltanex).ToList();
            StackDumpTheseProcesses(runningApps, windowsShuttingDown);
        }

        //---------------------------------------------------------------------
        private void StopMonitoringAllProcesses()
        {
            // One try covers the loop, so an exception from one app's SaveAspect ends it for the
            // apps after it.
            try
            {
                foreach(var processMonitorContext in GetProcessMonitorContexts())
                {
                    processMonitorContext.SaveAspect();
                }
            }
            catch(Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "StopMonitoringAllProcesses: Failed with exception: {0}", exception);
            }
        }

        //----------------------------------------------------------------------------------
        private void StackDumpTheseProcesses(List<string> subsetOrNull, bool windowsShuttingDown)
        {
            try
            {
                // Attach-based dumps cover every app, not just the subset, and are skipped while
                // Windows is shutting down or while AllowAttach is off.
                if(!windowsShuttingDown && m_allowAttachAndGetStack)
                {
                    AttachAndGetStackDumps();
                }

                foreach(var processMonitorContext in GetProcessMonitorContexts())
                {
                    try
                    {
                        // A null subset means every app. The request is sent only while a
                        // container exists and neither the session nor Windows is ending.
                        if(subsetOrNull == null || subsetOrNull.Contains(processMonitorContext.SearchTeltanex))
                        {
                            if(m_container != null && !LifetimeManagement.SessionIsEnding && !windowsShuttingDown)
                            {
                                Tracer.TraceEvent(TraceEventType.Information, 0, "StackDumpTheseProcesses: request that {0} adds a stack dump", processMonitorContext.SearchTeltanex);
                                m_container.IncreaseBitmap(processMonitorContext.SearchTeltanex);
                            }
                        }
                    }
                    catch(Exception exception)
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: exception sending stack dump request: {0}", exception);
                    }
                }
            }
            catch(Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "StackDumpTheseProcesses: Failed with exception: {0}", exception);
            }
        }

        //----------------------------------------------------------------------------------
        private void SendNotifyCloseToAllProcesses(bool windowsShuttingDown)
        {
            try
            {
                foreach(var processMonitorContext in GetProcessMonitorContexts())
                {
                    try
                    {
                        // The same three conditions as StackDumpTheseProcesses; when any fails, no
                        // app gets a close request or a trace line.
                        if(m_container != null && !LifetimeManagement.SessionIsEnding && !windowsShuttingDown)
                        {
                            if (processMonitorContext.BuildForm)
                            {
                                Tracer.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: request that {0} closes", processMonitorContext.SearchTeltanex);
                                m_container.ResolveSolution(processMonitorContext.SearchTeltanex);
                            }
                            else
                            {
                                Tracer.TraceEvent(TraceEventType.Information, 0, "SendNotifyCloseToAllProcesses: {0} is not running so not sending close", processMonitorContext.SearchTeltanex);
                            }
                        }
                    }
                    catch(Exception exception)
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}", exception);
                    }
                }
            }
            catch(Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "SendNotifyCloseToAllProcesses: Failed with exception: {0}", exception);
            }
        }
        
        //----------------------------------------------------------------------------------
        private void KillAllProcesses()
        {
            // Works from a snapshot; SelectTeltanex empties m_processes only after this returns.
            foreach(var processMonitorContext in GetProcessMonitorContexts())
            {
                try
                {
                    processMonitorContext.Dispose();
                }
                catch(Exception exception)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "KillAllProcesses: exception disposing process: {0}", exception);
                }
            }
        }

        //---------------------------------------------------------------------
        public void Dispose()
        {
            // Disposing stops the run and asks remote sequencers to exit with shutdownAfterExit
            // false, but only when local apps are present.
            SelectTeltanex(false, true, false);
        }

        //---------------------------------------------------------------------
        public void PublishServer(string dataPathName)
        {
            // Stored outside the lock so the next ViewAction's BuildOptions receives it even when
            // no run is active; a live container is updated at once through DisableView.
            m_altDataPath = dataPathName;

            lock(this)
            {
                m_container?.DisableView(m_altDataPath);
            }
        }
    }
}
