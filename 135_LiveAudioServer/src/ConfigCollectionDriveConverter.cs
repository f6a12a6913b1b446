/*
 * Configures and orders the start-up of the live audio server process on top of AudioServerApp,
 * and starts its shutdown work. ConfigureInitParameters stores named settings whose keys are
 * prefixed with the init step that reads them. ConfigureInitOrder adds a begin section, fills the
 * console app's main section and places a mid-end section inside the end section. Each init
 * element wraps a lambda or private method taking InitParameters, and the order of the AddLast
 * calls is the run order, so the inline ordering comments are real dependencies. AssignerInit
 * stores the Assigner early, and SearchVector reads it back later for connectivity and the name
 * service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.AudioUtils;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.EventManagement;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.AudioServer.Presets;
using PRIRORA.AudioServer.Settings;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.AudioServer.TimecodeLib;
using PRIRORA.AudioServer.Utils;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.PatchRouting;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.Backup;
using PRIRORA.TalbeVik;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardServer;
using PRIRORA.Snmp;

using PRIRORA.SnmpService;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;
using IProjectClient = PRIRORA.NetworkTypes.IProjectClient;

namespace LiveAudioServer
{
    internal partial class ConfigCollectionDriveConverter : AudioServerApp
    {
        /// <summary>
        /// All setup happens in the Configure overrides and the init methods they register, so the
        /// constructor has nothing to do.
        /// </summary>
        public ConfigCollectionDriveConverter()
        {
        }

        /// <summary>
        /// The Assigner is cast with `as`, so this returns null until AssignerInit has run, or if
        /// Assigner holds another type. ConnectivityInit and NameServiceInit dereference it
        /// directly and would then throw a NullReferenceException.
        /// </summary>
        public FileStreamDriveConverter SearchVector
        {
            get { return Assigner as FileStreamDriveConverter; }
        }

        protected override void ConfigureInitParameters()
        {
            // The base parameters are added first, and the entries below are then added to the
            // same InitParameters collection.
            base.ConfigureInitParameters();

            // These flags tell the console init sections that this process is the Assigner server,
            // has a project client and uses telnet access control.
            InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("AddConsoleInitSections.HasProjectClient", true);
            InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", true);

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "AudioServer");
            // Telnet listens on port 2324 with the prompt "AudioServer", and console input is read
            // as well because ReadFromConsole is true.
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2324);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.Connectivity);
            InitParameters.AddParameter("DetectNetworkAdapters.TryFixAdapterErrorStatusAndRestoreSetting", true);

            // The comparison is evaluated once, while parameters are configured, so adapter
            // selection is saved to disk on every hardware platform except SSC.
            InitParameters.AddParameter("DetectNetworkAdapters.SaveAdapterSelectionOnDisk",
                                        PRIRORA.TalbeVik.ProcessUtil.HardwarePlatform != HardwarePlatform.SSC);

            InitParameters.AddParameter("DisplaySystemInformation.Required", true);

            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.Node);

            // With HasGui false, the process registers with the start sequencer as a non-GUI
            // application under this app name.
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            // The L suffix makes each literal a long. It is needed for the two values above
            // int.MaxValue, and it keeps all four memory thresholds the same type even where the
            // value would fit in an int.
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", 10737418240L);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", 9126805504L);
            InitParameters.AddParameter("GarbageTest.PhysicalMemoryTraceDelta", 104857600L);
            InitParameters.AddParameter("GarbageTest.GcMemoryTraceDelta", 419430400L);
        }

        protected override void ConfigureInitOrder()
        {
            // The base order is built first because the sections looked up below through
            // GetConsoleApp...InitSection must already exist before anything can be inserted after
            // them.
            base.ConfigureInitOrder();

            InitSection beginSection = new InitSection("LiveAudioServerApp.Begin", false);
            // The flag passed to InitSection is false here and for the mid-end section below.
            beginSection.AddLast(CreateInitElement("SetSystemTimerResolution", SetSystemTimerResolution));

            // Placing this section straight after the console app's begin section makes the timer
            // resolution change happen before any of the main init work.
            TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), beginSection);

            AddMainInitElements(GetConsoleAppMainInitSection());

            InitSection midEndInit = new InitSection("LiveAudioServerApp.MidEndInit", false);
            AddMidEndInitElements(midEndInit);

            // The mid-end elements are anchored to the "StartThreadTest" element of the end
            // section, so they run after it and before the remaining end steps.
            GetConsoleAppEndInitSection().AddAfter("StartThreadTest", midEndInit);
        }

        /// <summary>
        /// The elements run in the order they are appended. A new step must go after everything it
        /// needs and before everything that needs it, following the dependency comments below.
        /// </summary>
        private void AddMainInitElements(InitSection initSection)
        {
            // Before the final progress reporter.
            initSection.AddLast(CreateInitElement("Early Static Construction",
                                               (initParameters) => DoEarlyStaticConstruction()));

            // Dante and IO Net event argument types are registered before the Assigner is created
            // in the step below.
            initSection.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types",
                                               (initParameters) => RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes()));

            initSection.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types",
                                               (initParameters) => ConsoleIoUtils.RegisterAssignerEventArgsForSolraLorTypes()));

            // The progress reporters added with 20, 40 and 70 are spaced through the sequence in
            // increasing order, so they mark how far start-up has got.
            initSection.AddLast(CreateInitProgressReporter(20));

            // Needed before Connectivity.
            initSection.AddLast(CreateInitElement("Assigner", AssignerInit));

            // Must be before the connectivity init.
            initSection.AddLast(CreateInitElement("Project Server",
                                               (initParameters) => Singleton<Project>.Instance.InitServer()));

            initSection.AddLast(CreateInitElement("Connectivity", ConnectivityInit));

            initSection.AddLast(CreateInitElement("Start Sync Card Service",
                                               (initParameters) => Singleton<SyncCardServiceManager>.Instance.StartSyncCardService()));



            // The handler returned by AddSyncCardHandler is passed straight to
            // FindAdapterAndRegisterCard, and both use a new SurfaceId(ConnectivityMode.Auto, 1).
            // This step therefore relies on "Start Sync Card Service" having run just before it.
            initSection.AddLast(CreateInitElement("Sync Card Proxy Manager",
                                               (initParameters) => Singleton<SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(new SurfaceId(ConnectivityMode.Auto, 1), Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(ConnectivityMode.Auto, 1)))));

            //Must be after sample rate init (so callrp SampleRatePropertyChanged events can be handled).
            initSection.AddLast(CreateInitElement("Timecode",
                                               (initParameters) => TimecodeSetup.Init()));

            // Must be before the DSP engine and modal dialog init.
            initSection.AddLast(CreateInitElement("Init Licence Manager",
                                               (initParameters) => Singleton<LicenceManager>.Instance.Initialise()));

            // Must not be before sample rate init.
            // Must not be before Gpio Init.

            initSection.AddLast(CreateInitElement("DSP Engine",
                                               (initParameters) =>  DspEngine.Init(true,
                                                                                   Singleton<SystemModel>.Instance.CurrentModel, 
                                                                                   Singleton<SystemSampleRate>.Instance,
                                                                                   "DspBootCode\\Monitor.rtb",
                                                                                   new Dictionary<DspHardwareVariant, string>
                                                                                   {
                                                                                       {DspHardwareVariant.Variant1, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"},
                                                                                       {DspHardwareVariant.Variant1Variant, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"},
                                                                                       {DspHardwareVariant.Variant2, "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb"},
                                                                                       {DspHardwareVariant.Variant3, "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb"},
                                                                                       {DspHardwareVariant.Variant7, "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb"},
                                                                                       {DspHardwareVariant.Variant8, "DspBootCode\\HardwareVariant8\\DspEngineBoot_HwVar8.rtb"},
                                                                                       {DspHardwareVariant.Variant11, "DspBootCode\\HardwareVariant11\\DspEngineBoot_HwVar11.rtb"},
                                                                                       {DspHardwareVariant.Variant14, "DspBootCode\\HardwareVariant14\\DspEngineBoot_HwVar14.rtb"},
                                                                                       {DspHardwareVariant.Variant15, "DspBootCode\\HardwareVariant15\\DspEngineBoot_HwVar15.rtb"},
                                                                                   },
                                                                                   "198.51.100.1", "", "", "")));

            // Create the Dialog Service. Non-blocking.
            initSection.AddLast(CreateInitElement("Modal Dialogue Service",
                                               (initParameters) => DialogService.CreateService()));

            // Create the Dialog Manager. Blocking.
            initSection.AddLast(CreateInitElement("Modal Dialogue Manager",
                                               (initParameters) => DialogClient.CreateClient(ComponentType.AudioServer)));

            // DspEngine.DspConnectionHandler is subscribed to the project server's command
            // execution state changes. This needs the Project Server step and the DSP Engine step,
            // both of which run earlier.
            initSection.AddLast(CreateInitElement("Register DSP Engine With Project",
                                               (initParameters) => Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += DspEngine.DspConnectionHandler));

            // The local project client is created only after the project server, connectivity and
            // DSP engine steps.
            initSection.AddLast(CreateInitElement("Local Project Client", LocalProjectClientInit));

            initSection.AddLast(CreateInitElement("Generic Storage Legacy Project Items", LegacyStorageInit));

            initSection.AddLast(CreateInitElement("Initialise Legacy Rehearse Mode Showfile Handler",
                                               (initParameters) => ToolboxContextDriveConverter.ReplacePage()));



            initSection.AddLast(CreateInitProgressReporter(40));

            // AudioServer specific entries.
            AddCommonAudioServerEntriesToInitSection(initSection);

            // Must be before the Cue Manager init.
            initSection.AddBefore("General Composition Preparation",
                               CreateInitElement("Live Composition Preparation",
                                                (initParameters) => BuilderTypeDriveConverter.OrderResource()));

            // Must be after the Cue Manager init.
            initSection.AddLast(CreateInitElement("Solo GPI Link",
                                               (initParameters) =>
                                               {
                                                   // The object starts from the current broadcast solo
                                                   // mode value. After that, its AddCommand handler is
                                                   // subscribed to later changes of that mode.
                                                   OptionsLoaderDriveConverter func = new OptionsLoaderDriveConverter(TempestCentreSection.TheCentreSection.BroadcastSoloModeFunction.CurrentBoolValue.BoolValue);
                                                   // The event keeps a reference to the delegate, and
                                                   // through it to func, so the object stays alive
                                                   // while it is subscribed even though no field holds
                                                   // it.
                                                   TempestCentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += func.AddCommand;
                                               }));

            // Automation.
            initSection.AddLast(CreateInitElement("Automation",
                                               (initParameters) =>
                                               {
                                                   // Reading Instance creates the CueManager singleton
                                                   // at this point in the order, before its event is
                                                   // subscribed on the next line.
                                                   CueManager _ = Singleton<CueManager>.Instance;
                                                   // When the CueManager raises
                                                   // ProjectClearGpioClearTempBodge,
                                                   // SyncCardAdapterManager.ClearAllGpos is called.
                                                   Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge += Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos;
                                               }));

            // Event Management.
            initSection.AddLast(CreateInitElement("Event Management",
                                               (initParameters) =>
                                               {
                                                   new EventManagerHelperAssignerFunctions();
                                                   // The CueManager becomes the EventManager's IO
                                                   // action provider. This is why Event Management
                                                   // comes after the Automation step.
                                                   Singleton<EventManager>.Instance.IOActionProvider = Singleton<CueManager>.Instance;
                                                   Singleton<EventManager>.Instance.PathAccessor = new EventManagerPathAccess();
                                               }));

            initSection.AddLast(CreateInitElement("Initialise EM StatusBar Listener",
                                               (initParameters) => Singleton<StatusBarMessageListener>.Instance.Init()));

            initSection.AddLast(CreateInitElement("Initialise EM PSU Listener",
                                               (initParameters) => Singleton<PsuStatusListener>.Instance.Init()));

            // Must be after the Connectivity and Project Server init.
            initSection.AddLast(CreateInitElement("Presets",
                                               (initParameters) => Singleton<PresetManager>.Instance.Init()));

            initSection.AddLast(CreateInitElement("CopyManager",
                                               (initParameters) => new CopyManager()));

            // Data transfer is given its own progress reporter and stack dumper objects when it is
            // initialised.
            initSection.AddLast(CreateInitElement("Data Transfer Functions",
                                               (initParameters) => Singleton<DataTransferFunctions>.Instance.Init(new DataTransferProgressReporter(), new DataTransferStackDumper())));

            // Before Project Load.
            initSection.AddLast(CreateInitElement("Brightness Settings",
                                               (initParameters) => Singleton<BrightnessSettingManager>.Instance.Init()));

            // Before Project load.
            initSection.AddLast(CreateInitElement("LayerBank Settings",
                                               (initParameters) => Singleton<LayerBankSettingManager>.Instance.Init()));

            initSection.AddLast(CreateInitProgressReporter(70));

            // Timecode gets a second, late init here, in addition to TimecodeSetup.Init earlier in
            // the sequence.
            initSection.AddLast(CreateInitElement("Timecode Settings",
                                               (initParameters) => TimecodeSetup.LateInit()));

            // Must be late, after many other things have started.
            initSection.AddLast(CreateInitElement("CSGS/USGS Load",
                                               (initParameters) =>
                                               {
                                                   // Console storage values are loaded from file before
                                                   // user storage values.
                                                   ConsoleStorageGenericStorage.LoadValuesFromFile();
                                                   UserStorageGenericStorage.LoadValuesFromFile();
                                               }));

            // Marking the client ready for load comes after the settings managers and the generic
            // storage loads above.
            initSection.AddLast(CreateInitElement("Project Set Ready For Load",
                                               (initParameters) => Singleton<Project>.Instance.SetClientReadyForLoad()));

            // Must be late, after many other things have started.
            initSection.AddLast(CreateInitElement("Telnet Access Function",
                                               (initParameters) =>
                                               {
                                                   // Reading Instance creates the TelnetAccessFunction
                                                   // singleton late in start-up. The local variable is
                                                   // never used.
                                                   TelnetAccessFunction telnetAccessFunction = Singleton<TelnetAccessFunction>.Instance;
                                               }));

            initSection.AddLast(CreateInitElement("Snmp Service Manager",
                                               (initParameters) => new SnmpServiceManager()));

            // The SNMP manager is built over the live object store, and it comes after the SNMP
            // service manager.
            initSection.AddLast(CreateInitElement("Snmp Manager",
                                               (initParameters) => new SnmpManager(BuildObjectStore.GetLiveObjectStore())));
        }

        /// <summary>
        /// These steps run inside the end section after "StartThreadTest", once the main init has
        /// finished.
        /// </summary>
        private void AddMidEndInitElements(InitSection initSection)
        {
            initSection.AddLast(CreateInitElement("Start Name Service", NameServiceInit));

            // This raises the priority class of the whole process, not of a single thread.
            initSection.AddLast(CreateInitElement("Set Process Priority",
                                               (initParameters) => Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal));

            // The Cue Manager threads start here, while the Cue Manager itself was created during
            // the main init.
            initSection.AddLast(CreateInitElement("Start Cue Manager checking for changes",
                                               (initParameters) => Singleton<CueManager>.Instance.StartThreads()));

            // Must be after the Cue Manager init.
            initSection.AddLast(CreateInitElement("Start Event Manager threads",
                                               (initParameters) => Singleton<EventManager>.Instance.StartThreads()));

            initSection.AddLast(CreateInitElement("Start Authentication Service",
                                               (initParameters) => AuthenticationDatabase.Instance.StartAuthenticationService()));

            initSection.AddLast(CreateInitElement("Init Patch Routing",
                                               (initParameters) => new PatchRoutingInit()));
        }

        /// <summary>
        /// The shutdown progress combiner is split 80 to 20, between background save progress and
        /// safe-shutdown command progress. The work runs on a Task.Run task that is not awaited, so
        /// this method returns right after scheduling it.
        /// </summary>
        protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
        {
            base.DoBeginShutDownTasks(sender, eventArgs);

            // The 80 share is forwarded from the project's background save progress events into
            // the combiner.
            ProgressEventForwarder saveProgressForwarder =
                new ProgressEventForwarder(LifetimeManagement.OnBeginShutDownProgressCombiner, 80);

            // The subscription is made on the calling thread before the task starts, so progress
            // from the final save is captured from its beginning.
            Singleton<Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += saveProgressForwarder.UpdateProgress;

            // The remaining 20 share is registered separately, and the value returned is passed to
            // SafeShutdown for its command timeout progress.
            int commandTimeoutProgressPercent = LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);

            Task.Run(() =>
                     {
                         try
                         {
                             // The worker thread is named for debugging while the shutdown work
                             // runs, and the finally block clears the name again.
                             ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");

                             // Do a save before starting own shut down
                             // Will not starts a save if already active or has been started after an earlier save completes
                             Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();

                             SafeShutdown safeShutdown = new SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner, commandTimeoutProgressPercent);
                             // The safe-shutdown commands run only after the final background
                             // check and save has returned, and the DSP computers are disconnected
                             // last.
                             safeShutdown.RunCommands();
                             AudioEngine.Instance.DisconnectFromDspComputers();
                         }
                         catch (Exception ex)
                         {
                             // Any exception is traced as an error. It is rethrown only when
                             // UnhandledExceptionsTerminateProcess is set, and `throw;` keeps the
                             // original stack trace.
                             s_trace.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", ex);
                             if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                             {
                                 throw;
                             }
                         }
                         finally
                         {
                             // Because this is in finally, the debug name is cleared after
                             // success, after a caught exception and after a rethrow.
                             ThreadManager.ClearDebugName();
                         }
                     });
        }

        /// <summary>
        /// The Assigner is created for the AudioServer component type, which gives SearchVector a
        /// non-null value for the later steps.
        /// </summary>
        private void AssignerInit(InitParameters initParameters)
        {
            Assigner = new FileStreamDriveConverter(ComponentType.AudioServer);
        }

        private void ConnectivityInit(InitParameters initParameters)
        {
            // This depends on AssignerInit having run, which is why "Assigner" is appended before
            // "Connectivity".
            SearchVector.QuoteSolution();
        }

        private void LocalProjectClientInit(InitParameters initParameters)
        {
            // The client init object uses the same AudioServer component type as the Assigner.
            ComponentScopeDriveConverter clientInit = new ComponentScopeDriveConverter(ComponentType.AudioServer);

            Singleton<Project>.Instance.InitClient(clientInit);	   

            // The project's Client is cast to IProjectClient, the alias for the NetworkTypes
            // interface. This throws InvalidCastException if the client does not implement it.
            ProjectClient = (IProjectClient)Singleton<Project>.Instance.Client;  
        }

        private void NameServiceInit(InitParameters initParameters)
        {  
            // The name service is started through the Assigner's MasterConnectivity in the mid-end
            // section, long after ConnectivityInit has run.
            SearchVector.MasterConnectivity.InitNameService();
        }
    }
}
