/*
 * Bootstraps a Tempest process. The static constructor picks a cryptography provider and records
 * the hardware and software platform. SortStream then builds a "TempestApp.Begin" init section
 * whose elements run in the order added, with progress reporters at 5, 10 and 15 between them.
 * Each element reads its settings from the InitParameters session, and several throw
 * ArgumentException when a required key is absent. The protected steps further down share the
 * Assigner and ProjectClient properties, so InitialiseAssigner must run before the steps that
 * open, wait on or pass the Assigner. Process-wide handlers log unhandled dispatcher, domain and
 * task exceptions, and the SSS callbacks drive shutdown through LifetimeManagement and forward
 * shutdown progress.
 */
using System.Windows.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.TempestAppInit;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.Telnet;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.TalbeVik.Platform.Cryptography;
using PRIRORA.TempestUtils;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Utils;
using PRIRORA.SystemStartSequencerClientLib;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerNetworked;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using HardwareInformation = PRIRORA.TalbeVik.HardwareInformation;
using Microsoft.Win32;
using PRIRORA.StatusBarLib;
using PRIRORA.Utils.NativeInterop.Win32;
using System.Windows;
using System.IO;

namespace PRIRORA.RalneRen.AppInit
{
    public partial class TempestApp : PriroraApp
    {
        /// <summary>
        /// Runs once before TempestApp is first used, so the cryptography provider and platform are
        /// set before any init element runs. Windows Embedded gets the console cryptography, and
        /// every other system gets the PC one.
        /// </summary>
        static TempestApp()
        {
            if (UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded)
            {
                TalbeVik.Cryptography.Cryptography.SetCryptographyProvider(new Platform.Cryptography.TempestConsoleCryptography());
            }
            else
            {
                TalbeVik.Cryptography.Cryptography.SetCryptographyProvider(new PcCryptography());
            }
            // This is a case-insensitive substring test. An executable named "MeterBridgeHost"
            // matches, while one named "Bridge" does not.
            var metering = UtilsLib.ProcessUtil.ExecutableName.IndexOf("meterbridge", StringComparison.InvariantCultureIgnoreCase) >= 0;
            // This is a nested conditional. On Windows Embedded, metering selects
            // TempestMeterBridge and anything else selects TempestConsole. Off Embedded the result
            // is PC whatever the executable name is.
            UtilsLib.ProcessUtil.SetHardwarePlatform(UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded ? metering ? UtilsLib.HardwarePlatform.TempestMeterBridge : UtilsLib.HardwarePlatform.TempestConsole : UtilsLib.HardwarePlatform.PC);
            UtilsLib.ProcessUtil.SetSoftwarePlatform(UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded ? UtilsLib.SoftwarePlatform.WindowsEmbedded : UtilsLib.SoftwarePlatform.Windows);

            // Thread listing is initialised here, before any init element runs. AddCommonCommands
            // registers its interpreter commands later.
            PRIRORA.Diagnostics.ListThreads.Init();
        }

        /// <summary>
        /// Sets up the initialisation stream for Tempest
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            // Moved the common stuff from the init into the SortStream function that can be shared 
            // across multiple applications
            SortStream();
        }

        /// <summary>
        /// The lifetime handlers only trace that they were called. They are virtual so a derived
        /// app can add work, and StartInitialisation subscribes all seven of them.
        /// </summary>
        protected virtual void DoSuspendTasks(object sender, EventArgs eventArgs)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "TempestApp.DoSuspendTasks");
        }

        protected virtual void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "TempestApp.DoResumeTasks");
        }

        protected virtual void DoLockTasks(object sender, EventArgs eventArgs)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "TempestApp.DoLockTasks");
        }

        protected virtual void DoUnlockTasks(object sender, EventArgs eventArgs)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "TempestApp.DoUnlockTasks");
        }

        protected virtual void DoEndInitTasks(object sender, EventArgs eventArgs)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "TempestApp.DoEndInitTasks");
        }

        protected virtual void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "TempestApp.DoBeginShutDownTasks");
        }

        /// <summary>
        /// Creates an init element that reports the given progress
        /// </summary>
        protected InitProgressReporter CreateInitProgressReporter(int progress)
        {
            // The reporter shares the class trace source. SortStream inserts reporters with rising
            // values between groups of elements.
            return new InitProgressReporter(s_trace, progress);
        }

        /// <summary>
        /// Gets the init section that begins the application's initialisation
        /// </summary>
        protected InitSection GetAppBeginInitSection()
        {
            // Looks the section up by name, so it finds it only after ConfigureInitOrder has built
            // it. The name must stay identical to the one used in SortStream.
            return TopLevelInitSection.GetInitSection("TempestApp.Begin");
        }

        #region Init Stream

        /// <summary>
        /// Sort for the common stream; can be reused by different applications/components
        /// </summary>
        private void SortStream()
        {
            // Elements run in the order they are added, so the exception handlers are in place
            // before any other step, and the culture is fixed before tracing begins.
            InitSection initSection = new InitSection("TempestApp.Begin");

            initSection.AddLast(CreateInitElement("RegisterForUnhandledExceptions", RegisterForUnhandledExceptions));
            initSection.AddLast(CreateInitElement("AddMainThreadToThreadManager", AddMainThreadToThreadManager));
            initSection.AddLast(CreateInitElement("SetThreadCulture", SetThreadCulture));
            initSection.AddLast(CreateInitElement("StartInitialisation", StartInitialisation));
            initSection.AddLast(CreateInitElement("InitTelnetAndSeverity", InitTelnetAndSeverity));
            initSection.AddLast(CreateInitElement("InitLogFileArchiver", InitLogFileArchiver));
            initSection.AddLast(CreateInitElement("BeginTrace", BeginTrace));
            initSection.AddLast(CreateInitElement("RegisterWithSystemStartSequencer", RegisterWithSystemStartSequencer));
            initSection.AddLast(CreateInitProgressReporter(5));
            initSection.AddLast(CreateInitElement("DetectNetworkAdapters", DetectNetworkAdapters));
            initSection.AddLast(CreateInitElement("DisplaySystemInformation", DisplaySystemInformation));
            initSection.AddLast(CreateInitProgressReporter(10));
            initSection.AddLast(CreateInitElement("StartNetworkDatabaseDiscovery", StartNetworkDatabaseDiscovery));
            initSection.AddLast(CreateInitElement("RegisterForSystemTimeChanges", RegisterForSystemTimeChanges));
            initSection.AddLast(CreateInitProgressReporter(15));

            // AddLast places this section after anything already in the top-level stream.
            TopLevelInitSection.AddLast(initSection);
        }


        /// <summary>
        /// The AppDomain and TaskScheduler handlers are hooked on every call. The Dispatcher
        /// handler is hooked only when the session flag exists and is true, because it reads
        /// Application.Current, which is null when no WPF Application exists.
        /// </summary>
        private void RegisterForUnhandledExceptions(InitParameters activeSession)
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            bool includeDispatcherExceptions;

            if (activeSession.TryGetParameter("RegisterForUnhandledExceptions.IncludeDispatcherExceptions", out includeDispatcherExceptions) && includeDispatcherExceptions)
            {
                System.Windows.Application.Current.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
            }

            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private void SetThreadCulture(InitParameters activeSession)
        {
            // en-GB fixes date and number formatting regardless of the machine locale.
            // DefaultThreadCurrentCulture covers threads that don't set their own culture, but the
            // thread running this step is already running and must be set directly.
            var cultureInfo = CultureInfo.CreateSpecificCulture("en-GB");
            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }

        private void StartInitialisation(InitParameters activeSession)
        {
            // Subscribe to lifetime managment events
            UtilsLib.LifetimeManagement.OnSuspend += DoSuspendTasks;
            UtilsLib.LifetimeManagement.OnResume += DoResumeTasks;
            UtilsLib.LifetimeManagement.OnLock += DoLockTasks;
            UtilsLib.LifetimeManagement.OnUnlock += DoUnlockTasks;
            UtilsLib.LifetimeManagement.OnEndInit += DoEndInitTasks;
            UtilsLib.LifetimeManagement.OnBeginShutDown += DoBeginShutDownTasks;
            UtilsLib.LifetimeManagement.OnShutDown += DoShutDownTasks;

            // Every handler is subscribed before InformBeginInit, so none of the lifetime events
            // raised from this point on are missed.
            UtilsLib.LifetimeManagement.InformBeginInit();
        }

        private void InitLogFileArchiver(InitParameters activeSession)
        {
            // Logfiles are only archived when not started by SSS. Logfiles will be archived by Tempest if started by SSS, because it knows it is 
            // started by SSS.
            if (!SystemStartSequencerClient.IsStartedUsingSss)
            {
                Singleton<SeveritySetter>.Instance.ArchiveLogs();
            }
        }

        private void BeginTrace(InitParameters activeSession)
        {
            // The system information string is passed to Begin, and the assert trace source is
            // registered only after tracing has started.
            s_trace.Begin(UtilsLib.ProcessUtil.GetSystemInformationString());

            // Should stay in shared part because there will not be a different one for Pro or Tempest
            // Get the asserts to go to a visible trace source.
            PriroraAssert.RegisterTraceSource(new SeverityTraceSource("PriroraAssert"));            
        }

        private void DetectNetworkAdapters(InitParameters activeSession)
        {
            // DetectionScope is required. A missing value throws ArgumentException out of this
            // element.
            if(!activeSession.TryGetParameter("DetectNetworkAdapters.DetectionScope", out DetectionScope discoveryScope))
            {
                throw new ArgumentException("Could not get parameter: DetectNetworkAdapters.DetectionScope");
            }

            // The remaining three flags are optional, and their TryGetParameter results are
            // ignored. The restore and fix flags are OR-ed into one argument, so either one being
            // true requests it from DetectAdapters.
            activeSession.TryGetParameter("DetectNetworkAdapters.ShouldRestorePhysicalAdapters", out bool restorePhysAdapters);
            
            activeSession.TryGetParameter("DetectNetworkAdapters.TryFixAdapterErrorStatus", out bool tryFix);
            activeSession.TryGetParameter("DetectNetworkAdapters.SaveAdapterSelectionOnDisk", out bool saveToDisk);            
           
            Singleton<NetworkAdapters>.Instance.DetectAdapters(discoveryScope, tryFix || restorePhysAdapters, saveToDisk);
            
        }

        private void DisplaySystemInformation(InitParameters activeSession)
        {
            // Everything below runs only when the flag exists and is true. BuildData is called
            // first to fill the HardwareInformation properties that are read after it.
            if (activeSession.TryGetParameter("DisplaySystemInformation.Required", out bool printInformation) && printInformation)
            {
                // Should stay in shared part because there will not be a different one for Pro or Tempest
                // Output useful system information
                HardwareInformation.BuildData();

                var executableVersion = UtilsLib.ProcessUtil.ExecutableVersionInfo;
                s_trace.TraceInformation("Executable Version: (" + executableVersion.ProductVersion + ", " + executableVersion.FileVersion + ")");
                s_trace.TraceInformation("Execution Mode: {0}", UtilsLib.ProcessUtil.IsInDevelopmentMode ? "Development" : "Retail");
                s_trace.TraceInformation("Platform: ({0}, {1})", UtilsLib.ProcessUtil.IsOnAConsole ? "Console" : "PC", UtilsLib.ProcessUtil.Architecture == Architecture.Sixtyfour ? "64-bit" : "32-bit");
                s_trace.TraceInformation("Machine Name: " + UtilsLib.ProcessUtil.MachineName);

                s_trace.TraceInformation(HardwareInformation.ProcessorName.ToString());
                s_trace.TraceInformation(HardwareInformation.ProcessorDescription.ToString());
                // The driver date and version lists are indexed by the name list's count, so they
                // must hold at least as many entries.
                for (int i = 0; i < HardwareInformation.VideoControllerName.Count; i++)
                {
                    s_trace.TraceInformation(HardwareInformation.VideoControllerName[i].ToString());
                    s_trace.TraceInformation(HardwareInformation.VideoControllerDriverDate[i].ToString());
                    s_trace.TraceInformation(HardwareInformation.VideoControllerDriverVersion[i].ToString());
                }
                
                // Consoles log serial numbers, memory, network adapters, motherboard and BIOS. PCs
                // log only the OS version plus memory manufacturer and capacity.
                if (UtilsLib.ProcessUtil.IsOnAConsole)
                {
                    s_trace.TraceInformation(HardwareInformation.ConsoleSerialNumber.ToString());
                    s_trace.TraceInformation(HardwareInformation.SsdSerialNumber.ToString());
                    s_trace.TraceInformation(HardwareInformation.SsdModel.ToString());
                    // Serial number and capacity are indexed by the manufacturer list's count, so
                    // those lists must be at least as long. The adapter loop below follows the
                    // same rule.
                    for (int i = 0; i < HardwareInformation.PhysicalMemoryManufacturer.Count; i++)
                    {
                        s_trace.TraceInformation(HardwareInformation.PhysicalMemoryManufacturer[i].ToString());
                        s_trace.TraceInformation(HardwareInformation.PhysicalMemorySerialNumber[i].ToString());
                        s_trace.TraceInformation(HardwareInformation.PhysicalMemoryCapacity[i].ToString());
                    }
                    for (int i = 0; i < HardwareInformation.NetworkAdapterManufacturer.Count; i++)
                    {
                        s_trace.TraceInformation(HardwareInformation.NetworkAdapterManufacturer[i].ToString());
                        s_trace.TraceInformation(HardwareInformation.NetworkAdapterName[i].ToString());
                        s_trace.TraceInformation(HardwareInformation.NetworkAdapterMacAddress[i].ToString());
                    }
                    s_trace.TraceInformation(HardwareInformation.MotherboardManufacturer.ToString());
                    s_trace.TraceInformation(HardwareInformation.MotherboardProduct.ToString());
                    s_trace.TraceInformation(HardwareInformation.BiosManufacturer.ToString());
                    s_trace.TraceInformation(HardwareInformation.BiosVersion.ToString());
                    s_trace.TraceInformation(HardwareInformation.BiosReleaseDate.ToString());
                }
                else
                {
                    s_trace.TraceInformation($"OS: {UtilsLib.ProcessUtil.OSVersion}");
                    for (int i = 0; i < HardwareInformation.PhysicalMemoryManufacturer.Count; i++)
                    {
                        s_trace.TraceInformation(HardwareInformation.PhysicalMemoryManufacturer[i].ToString());
                        s_trace.TraceInformation(HardwareInformation.PhysicalMemoryCapacity[i].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Start the picking up of config details immediately. The pickup is expensive so we need to start this as soon as possible.
        /// </summary>
        /// <param name="activeSession"></param>
        private void StartNetworkDatabaseDiscovery(InitParameters activeSession)
        {
            // NetworkComponentType is required, and discovery does not start without it.
            if (!activeSession.TryGetParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", out NetworkComponentType netType))
            {
                throw new ArgumentException("Could not get parameter: StartNetworkDatabaseDiscovery.NetworkComponentType");
            }

            NetworkDatabase.Instance.StartDiscovering(netType);
        }

        /// <summary>
        /// Static because it touches only SystemEvents. No code here removes the handler, so it
        /// stays for the lifetime of the process.
        /// </summary>
        private static void RegisterForSystemTimeChanges(InitParameters activeSession)
        {
            // Install hook to detect clock changes..
            SystemEvents.TimeChanged += OnSystemTimeChanged;
        }

        /// <summary>
        /// Called when the system time changes
        /// </summary>
        private static void OnSystemTimeChanged(object sender, EventArgs e)
        {
            // Both caches are cleared so that later local-time conversions and culture data aren't
            // served from values captured before the clock change.
            TimeZoneInfo.ClearCachedData();
            CultureInfo.CurrentCulture.ClearCachedData();
        }

        private void RegisterWithSystemStartSequencer(InitParameters activeSession)
        {
            // Outside SSS nothing is read. Under SSS, AppName and HasGui must both be present, or
            // ArgumentException is thrown.
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                if (!activeSession.TryGetParameter("RegisterWithSystemStartSequencer.AppName", out string appName))
                {
                    throw new ArgumentException("Could not get parameter: RegisterWithSystemStartSequencer.AppName");
                }

                if (!activeSession.TryGetParameter("RegisterWithSystemStartSequencer.HasGui", out bool hasGui))
                {
                    throw new ArgumentException("Could not get parameter: RegisterWithSystemStartSequencer.HasGui");
                }

                // OnSssClose and OnSssBeginClose are handed over as callbacks, and they are the
                // only way SSS-driven shutdown enters this class.
                SystemStartSequencerClient.Instance.Load(appName, hasGui, OnSssClose, OnSssBeginClose);
            }
        }
        #endregion

        /// <summary>
        /// The parameters argument is unused. The signature matches the other init elements so this
        /// method can be placed in a stream.
        /// </summary>
        protected void SetSystemTimerResolution(InitParameters parameters)
        {
            // Sets the Windows timer resolution to 1 millisecond. This increases the overall CPU usage of the system,
            // but improves determinism and coherence of software Timers and Threads.
            // See: https://en.wikipedia.org/wiki/Timer_resolution
            WindowsTimers.SetWindowsTimerResolution(1);
        }

        private static void RunCommandInterpreter()
        {
            // The parameterless Add runs on the interpreter thread itself, in addition to the
            // Add(thread) made by StartCmdInterp before Start.
            ThreadManager.Add();
            // The process command line and "-B" are passed to CmdInterpLoop, which then occupies
            // this thread.
            Singleton<Interp>.Instance.CmdInterpLoop(Environment.GetCommandLineArgs(), "-B");
        }

        protected void StartCmdInterp(InitParameters parameters)
        {
            // Create a thread just for command interpreter
            Thread thread = new Thread(RunCommandInterpreter)
                { Name = "Command Interpreter", IsBackground = true };
            // IsBackground lets the process exit while the loop is still running. The thread is
            // registered with ThreadManager before it starts.
            ThreadManager.Add(thread);
            thread.Start();
        }

        // Things that should stay in shared part because there will not be a different one for Pro or Tempest
        protected void AddCommonCommands(InitParameters parameters)
        {
            // Add top level commands
            PRIRORA.Diagnostics.ListThreads.AddCommands();
            ListQueues.AddCommands();
            ProfilingInit.AddCommands();
            
            // Add the 'showinit' and 'exitinit' commands
            AddInitialisationCommands();
            // Add the 'prirora_query' command
            WmiQueryCommands.AddCommands();

            // The environmental commands go on the interpreter's current level.
            Singleton<Interp>.Instance.CurrentLevel.AddCmd(PRIRORA.Diagnostics.Environmental.CommandsBuilder.Build());
        }

        /// <summary>
        /// Create and start the Assigner
        /// </summary>
        /// <param name="parameters"></param>
        protected void InitialiseAssigner(InitParameters parameters)
        {
            // CreateAssigner throws NotImplementedException here, so a derived class must override
            // it before this element runs. The stored Assigner is then read by
            // OpenAssignerService, WaitForAssignerClientsToConnect and InitTelnetAccessControl.
            Assigner = CreateAssigner(parameters);
        }

        protected virtual Assigner CreateAssigner(InitParameters parameters)
        {
            throw new NotImplementedException("This method must be provided by a derived class.");
        }

        /// <summary>
        /// End of initialisation
        /// </summary>
        /// <param name="parameters"></param>
        protected void EndInitialisation(InitParameters parameters)
        {
            // Pairs with InformBeginInit in StartInitialisation. DoEndInitTasks runs through the
            // OnEndInit subscription made there.
            UtilsLib.LifetimeManagement.InformEndInit();
        }

        protected void SaveIniFiles(InitParameters parameters)
        {
            // Save ini files to disk to ensure they are available if reset occurs during init sequence.
            IniFileManager.SaveIniFiles();
        }

        protected void ForceGc2(InitParameters parameters)
        {
            GarbageTest.ForceGc2("TempestApp.Initialisation", true);
        }

        protected void StartThreadTest(InitParameters parameters)
        {
            // The ThreadTest instance is not stored. Only its message event is wired up, so that
            // it posts debug status messages.
            new ThreadTest(80, true).ThreadTestMessageEvent += (s, e) => StatusBarLib.StatusBar.SendMessage(new DebugErrorMsgEventArgs(e.Message, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
        }

        protected void StartGarbageTest(InitParameters parameters)
        {
            // When a limit is missing, the maximum and high limits default to long.MaxValue and
            // the normal level defaults to 0.
            if (!parameters.TryGetParameter("GarbageTest.MaximumMemoryUse", out long maximumMemoryUse))
            {
                maximumMemoryUse = long.MaxValue;
            }

            if (!parameters.TryGetParameter("GarbageTest.HighMemoryUse", out long highMemoryUse))
            {
                highMemoryUse = long.MaxValue;
            }

            if (!parameters.TryGetParameter("GarbageTest.NormalMemoryUse", out long normalMemoryUse))
            {
                normalMemoryUse = 0;
            }

            if (!parameters.TryGetParameter("GarbageTest.GcMemoryTraceDelta", out long gcMemoryTraceDelta))
            {
                // The default GC trace delta is 50 × 2 MiB = 104,857,600 bytes.
                gcMemoryTraceDelta = 50 * (1024 * 1024 * 2);
            }

            if (!parameters.TryGetParameter("GarbageTest.PhysicalMemoryTraceDelta", out long physicalMemoryTraceDelta))
            {
                // The default physical trace delta is 25 × 1 MiB = 26,214,400 bytes.
                physicalMemoryTraceDelta = 25 * (1024 * 1024);
            }

            // The static callback is subscribed before the instance is created, and each call to
            // this method adds another subscription.
            GarbageTest.GarbageTestMessageCallback += (s, e) => StatusBarLib.StatusBar.SendMessage(new DebugErrorMsgEventArgs(e.Message, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
            // The physical delta is passed before the GC delta, which is the reverse of the order
            // in which they are read.
            new GarbageTest(maximumMemoryUse, highMemoryUse, normalMemoryUse, physicalMemoryTraceDelta, gcMemoryTraceDelta);
        }

        protected void OpenAssignerService(InitParameters parameters)
        {
            // Only a ConnectedAssigner has a service to open. A null Assigner or any other type
            // logs an error, and init continues.
            if (Assigner is AssignerNetworked.ConnectedAssigner connectedAssigner)
            {
                connectedAssigner.OpenService();
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "OpenAssignerService - cannot get Assigner");
            }
        }

        protected void MakeDiscoverable(InitParameters parameters)
        {
            NetworkDatabase.Instance.MakeDiscoverable();
        }

        protected void WaitForAssignerClientsToConnect(InitParameters parameters)
        {
            // A null Assigner is skipped silently, a non-connected Assigner logs an error, and a
            // connected Assigner without clients is not waited on.
            if (Assigner != null)
            {
                if (Assigner is AssignerNetworked.ConnectedAssigner connectedAssigner)
                {
                    if (connectedAssigner.HasClients)
                    {
                        // The optional list of server locations not to wait for is read here and
                        // handed to the waiter.
                        InitParameters.TryGetParameter("Assigner.DontWaitForTheseAssignerClients", out List<ServerLocation> unnecessaryServerLocations);
                        WaitForAssignerWithProgress waitForAssignerWithProgress = new WaitForAssignerWithProgress(connectedAssigner, 86, 95, 90000, 30000, unnecessaryServerLocations);
                        waitForAssignerWithProgress.WaitWhilstSendingProgressToSssClient();
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "WaitForAssignerClientsToConnect - cannot get Assigner");
                }
            }
        }

        protected void WaitForProjectClientRestore(InitParameters parameters)
        {
            // Unlike the Assigner wait, a null ProjectClient is logged as an error.
            if (ProjectClient != null)
            {
                WaitForProjectClientLoadWithProgress waitForProjectClientLoadWithProgress = new WaitForProjectClientLoadWithProgress(ProjectClient, 95, 99);
                waitForProjectClientLoadWithProgress.WaitWhilstSendingProgressToSssClient();
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "WaitForProjectClientRestore - no IProjectClient");
            }
        }

        protected void InitTelnetAccessControl(InitParameters parameters)
        {
            // The instance is not kept here. It receives the current Assigner, which is still null
            // if InitialiseAssigner has not run.
            new TelnetAccessControl(Assigner);
        }

        protected void InitGroupDebugging(InitParameters parameters)
        {
            // Initialise runs only when GroupDebugger.Enabled is set.
            if (GroupDebugger.Enabled)
            {
                Singleton<GroupDebugger>.Instance.Initialise();
            }
        }

        /// <summary>
        /// Assigned by InitialiseAssigner and null until then.
        /// </summary>
        protected Assigner Assigner { get; set; }

        /// <summary>
        /// Nothing in this class assigns it, so WaitForProjectClientRestore logs an error unless
        /// derived code sets it first.
        /// </summary>
        protected IProjectClient ProjectClient { get; set; }

        /// <summary>
        /// Becomes true once SSS begins a close and is never reset. Only this class can set it.
        /// </summary>
        protected bool ShutdownViaSssRequested { get; private set; }

        /// <summary>
        /// Treats all unobserved exceptions thrown by Tasks as halted and ignores the exception.
        /// If the task's exception is an error of interest, it should be explicitly handled and the Observed state set using a continuation task.
        /// However, observing a task's Exception may have unintended consequences, so avoid doing so. 
        /// We should largely be solving the root cause of unobserved exceptions as at best the resultant software state is unclear 
        /// and the software cannot self recover. 
        /// If exiting the application, then the application should terminate if a task's Exception is observed causing the state change..
        /// </summary>
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Every unobserved task exception is logged as Critical. SetObserved is called only
            // when unhandled exceptions should not end the process, which stops the runtime from
            // escalating it; otherwise the exception is left unobserved.
            s_trace.TraceEvent(TraceEventType.Critical, 0, "Unobserved Task exception: {0}", e.Exception);
            if (!UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                e.SetObserved();
            }
        }

        /// <summary>
        /// Handles exceptions thrown on the main thread
        /// </summary>
        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // The status message and trace come first, so even an exception that is then left
                // unhandled gets reported.
                StatusBar.SendMessage(new WarningMsgEventArgs("An unexpected event occurred.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
                s_trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled Dispatcher exception: {0}", e.Exception);
                // This one HResult returns before Handled is assigned, so it stays false and the
                // exception is not marked handled, whatever the terminate setting.
                if (e.Exception.HResult == -2003303418)
                {
                    return;
                }
            }
            catch (Exception exception)
            {
                // If reporting itself throws, that failure is traced. With terminate enabled it is
                // rethrown from the handler; otherwise control falls through to the Handled
                // assignment.
                s_trace.TraceEvent(TraceEventType.Critical, 0, "Dispatcher_UnhandledException failed with: {0}", exception);

                if (UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            // With terminate disabled, Handled is true and the dispatcher keeps running. With
            // terminate enabled, the exception continues unhandled.
            e.Handled = !UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess;
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "Unhandled exception: {0}", e.ExceptionObject);
            // When IsTerminating is true the runtime is already ending the process. With terminate
            // disabled, Environment.Exit(1) ends it with exit code 1. Non-terminating reports are
            // only logged.
            if (e.IsTerminating && !UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                // At least quit, this may lead to periodic restarts, until the software is fixed
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Called if SSS is used to initiate shutdown.
        /// </summary>
        private void OnSssBeginClose()
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "SSS BeginClose request.");
            // The flag is set before any shutdown handler runs, so handlers can read
            // ShutdownViaSssRequested.
            ShutdownViaSssRequested = true;

            // Subscribed before InformBeginShuttingDown so that progress reported by handlers
            // during begin-shutdown reaches SSS.
            UtilsLib.LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressChanged += ReportProgress;

            UtilsLib.LifetimeManagement.InformBeginShuttingDown(ShutdownSource.SystemStartSequencer);
        }

        /// <summary>
        /// Called if SSS is used to shutdown.
        /// </summary>
        private void OnSssClose()
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");

            // We no longer need to send progress events to SSS since it is now going to kill us
            UtilsLib.LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressChanged -= ReportProgress;

            // Removal happens before this call, so no progress raised during the final shutdown is
            // forwarded.
            UtilsLib.LifetimeManagement.InformShuttingDown(ShutdownSource.SystemStartSequencer);
        }

        private static void ReportProgress(object sender, ProgressEventArgs e)
        {
            // Forwards e.PercentProgress unchanged to SystemStartSequencerClient.
            SystemStartSequencerClient.SendCloseProgressIfStartedBySss(e.PercentProgress);
        }
    }
}
