/*
 * Configures start-up and shutdown for the live audio server application by extending the base
 * application's initialisation. It sets default init parameters, then fills named init sections
 * with ordered steps. Those steps create the assigner, project server and client, sync card, DSP
 * engine, dialog, automation, event management, presets, storage and telnet services. Many steps
 * depend on objects made by earlier steps, so their order in the sections matters. On shutdown, a
 * nested helper runs the final save, the shutdown commands and the DSP disconnect on a background
 * task and reports progress to the shutdown progress combiner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.AudioUtils;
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
using PRIRORA.ProjectLib;
using PRIRORA.PatchRouting;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.SyncCardServer;
using PRIRORA.AudioServer;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.Backup;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.ConsoleIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.EventManagement;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.SyncCardAdapterLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Server application that overrides the base class's parameter and init-order hooks and
    /// supplies the handlers those init sections call.
    /// </summary>
    class LineStreamDirectoryManager : AudioServerApp
    {
        public LineStreamDirectoryManager()
        {
        }

        /// <summary>
        /// The as-cast yields null until the Assigner step has stored a
        /// NodeFactoryDirectoryManager, so steps that dereference this property must be ordered
        /// after that step.
        /// </summary>
        public NodeFactoryDirectoryManager DeploySolution
        {
            get { return Assigner as NodeFactoryDirectoryManager; }
        }

        /// <summary>
        /// Create the command line arguments.
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            // keep existing parameters from base classes
            base.ConfigureInitParameters();

            // These are new for the server...
            InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);
            // These console-init flags mark this process as the assigner server with a project
            // client and telnet access control.
            InitParameters.AddParameter<bool>("AddConsoleInitSections.HasProjectClient", true);
            InitParameters.AddParameter<bool>("AddConsoleInitSections.HasTelnetAccessControl", true);
            InitParameters.AddParameter<String>("InitTelnetAndSeverity.Prompt", "AudioServer"); // default propmpt displayed after init is complete
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2324);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);
            InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.All);
            // Only the two listed adapter ids are given as restorable, although detection covers
            // all adapters.
            InitParameters.AddParameter<NetAdapterId[]>("DetectNetworkAdapters.RestorableAdapterIds", new[] { NetAdapterId.Prirora1, NetAdapterId.Prirora2 });
            InitParameters.AddParameter<bool>("DetectNetworkAdapters.TryFixAdapterErrorStatus", true);
            InitParameters.AddParameter<bool>("DisplaySystemInformation.Required", true);
            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.L3);
            InitParameters.AddParameter<String>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);

            var highMemoryUse = 7516192768L; // 7GB
            // The normal threshold is 85% of the high one, truncated by the long cast: 7516192768
            // × 0.85 = 6388763852.8, stored as 6388763852.
            var normalMemoryUse = (long)(highMemoryUse * 0.85);
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemoryUse);
            // 104857600 is 100 × 1048576 bytes.
            InitParameters.AddParameter<long>("GarbageTest.PhysicalMemoryTraceDelta", 104857600L); // 100MB
            // 419430400 is 400 × 1048576 bytes.
            InitParameters.AddParameter<long>("GarbageTest.GcMemoryTraceDelta", 419430400L); // 400MB
        }

        /// <summary>
        /// Configure the order of initialisation for the system.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            // Base sections are built first, so the lookups of the console begin, main and end
            // sections below find existing sections.
            base.ConfigureInitOrder();


            // Holds steps that run right after the console begin section, ahead of the main
            // section.
            var lateStageLiveInit = new InitSection("LiveAudioServerApp.Begin", false);

            lateStageLiveInit.AddLast(CreateInitElement(@"SetSystemTimerResolution", SetSystemTimerResolution));

            // Inserts the new section directly after the console begin section in the top-level
            // sequence.
            TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), lateStageLiveInit);

            // Appends the server's main steps to the end of the console main section.
            CleanForm(GetConsoleAppMainInitSection());

            // Holds steps that need the fully configured system, such as thread start-up and the
            // name service.
            var postConfigInit = new InitSection("LiveAudioServerApp.MidEndInit", false);
            
            CopyMenuItem(postConfigInit);

            // Places the post-configuration steps after the "StartThreadTest" element of the
            // console end section.
            GetConsoleAppEndInitSection().AddAfter("StartThreadTest", postConfigInit);
        }

        /// <summary>
        /// Appends the main start-up steps in execution order. Later steps use objects built here:
        /// the connectivity step reads the assigner, DSP registration needs both the project server
        /// and the DSP engine, and event management reads the CueManager built by the automation
        /// step.
        /// </summary>
        void CleanForm(InitSection captionID)
        {
            captionID.AddLast(CreateInitElement("Early Static Construction", parameters => AudioServerApp.DoEarlyStaticConstruction()));
            captionID.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types", parameters => RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes()));
            captionID.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types", parameters => ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes()));
            // Progress markers at 20, 40 and 70 are placed between groups of steps.
            captionID.AddLast(CreateInitProgressReporter(20));
            // Must come before "Connectivity", which calls DeploySolution and would get null
            // without it.
            captionID.AddLast(CreateInitElement("Assigner", IncreaseSolution));
            captionID.AddLast(CreateInitElement("Project Server", parameters => Project.Instance.InitServer()));
            captionID.AddLast(CreateInitElement("Connectivity", FormatActivator));
            captionID.AddLast(CreateInitElement("Start Sync Card Service", parameters => SyncCardServiceManager.Instance.StartSyncCardService()));
            captionID.AddLast(CreateInitElement("Sync Card Proxy Manager", BindInterface));
            captionID.AddLast(CreateInitElement("Timecode", parameters => TimecodeSetup.Init()));
            captionID.AddLast(CreateInitElement("DSP Engine", CreateVisibilityFunction));
            captionID.AddLast(CreateInitElement("Modal Dialogue Service", AssignDialogueService));
            captionID.AddLast(CreateInitElement("Modal Dialogue Manager", AssignDialogueClient));
            // Runs after both "Project Server" and "DSP Engine", because it subscribes an engine
            // handler to a project server event.
            captionID.AddLast(CreateInitElement("Register DSP Engine With Project", RegisterProjectComponentsWithEngine));
            captionID.AddLast(CreateInitElement("Local Project Client", QuoteFile));
            captionID.AddLast(CreateInitElement("Generic Storage Legacy Project Items", RegisterDspModelNumbers));
            captionID.AddLast(CreateInitProgressReporter(40));
            captionID.AddLast(CreateInitElement("Live Composition Preparation", PrepareLivesProjects));
            captionID.AddLast(CreateInitElement("Init Licence Manager", parameters => LicenceManager.Instance.Initialise()));
            // Shared audio-server steps come between licence initialisation and the solo GPI link.
            AddCommonAudioServerEntriesToInitSection(captionID);
            captionID.AddLast(CreateInitElement("Solo GPI Link", InitializeEmulatorAndConnectFunction));
            // The automation step creates CueManager, which "Event Management" then installs as
            // the event manager's action provider.
            captionID.AddLast(CreateInitElement("Automation", __automationInit));
            captionID.AddLast(CreateInitElement("Event Management", __eventManagementInit));
            captionID.AddLast(CreateInitElement("Initialise EM StatusBar Listener", __statusBarListenerInit));
            captionID.AddLast(CreateInitElement("Initialise EM PSU Listener", __statusPSUListenerInit));
            captionID.AddLast(CreateInitElement("Presets", __presetInit));
            captionID.AddLast(CreateInitElement("CopyManager", __activateFileSystemMgr));
            captionID.AddLast(CreateInitElement("Data Transfer Functions", __IinitializeDataTransferFunctions));
            captionID.AddLast(CreateInitElement("Brightness Settings", __intialiseBrightnessSettings));
            captionID.AddLast(CreateInitElement("LayerBank Settings", __initLayerBankSettingsManager));
            captionID.AddLast(CreateInitProgressReporter(70));
            captionID.AddLast(CreateInitElement("Timecode Settings", __timeCodeAddIn));
            captionID.AddLast(CreateInitElement("CSGS/USGS Load", __storageLoading));
            captionID.AddLast(CreateInitElement("Project Set Ready For Load", __projectSetReadyInit));
            captionID.AddLast(CreateInitElement("Telnet Access Function", __telnetInit));
        }

        /// <summary>
        /// Appends steps to the late section; the name service uses the assigner's connectivity,
        /// and the cue and event managers only start their threads here, after both were set up in
        /// the main section.
        /// </summary>
        void CopyMenuItem(InitSection captionID)
        {
            captionID.AddLast(CreateInitElement("Start Name Service", InitNameAccessService));
            captionID.AddLast(CreateInitElement("Set Process Priority", __processSTuff));
            captionID.AddLast(CreateInitElement("Start Cue Manager checking for changes", parameters => CueManager.Instance.StartThreads()));
            captionID.AddLast(CreateInitElement("Start Event Manager threads", parameters => EventManager.Instance.StartThreads()));
            captionID.AddLast(CreateInitElement("Start Authentication Service", parameters => AuthenticationDatabase.Instance.StartAuthenticationService()));
            captionID.AddLast(CreateInitElement("Init Patch Routing", PatchRoutingState));
        }



        /// <summary>
        /// This is called when the user terminates the application with Ctrl-C. The default behaviour is to stop the application.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
        {
            // The base shutdown tasks run before the background save and shutdown commands are
            // started.
            base.DoBeginShutDownTasks(sender, eventArgs);

            var project = new WindowInfoDirectoryManager();
            // Replicate the progress so that we can report progress on subscribes to our ProgressChanged
            // event.
            var combiner = new ProgressEventForwarder(LifetimeManagement.OnBeginShutDownProgressCombiner, 80);
            Project.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += combiner.UpdateProgress;

            // The reporter id is stored on the helper before the task starts, so the shutdown
            // commands report through it.
            project.captionID = LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);

            // The task is not awaited, so this handler returns while the save and disconnect
            // continue in the background.
            Task.Run(project.ReplaceDomain);
        }


        void IncreaseSolution(InitParameters captionID)
        {
            // Replaces the base Assigner with an L3 NodeFactoryDirectoryManager, which
            // DeploySolution exposes.
            Assigner = new NodeFactoryDirectoryManager(ComponentType.L3);
        }

        void FormatActivator(InitParameters captionID)
        {
            DeploySolution.CloseServer();
        }

        void QuoteFile(InitParameters captionID)
        {
            // The client is passed to the project, and the project's resulting Client, not the
            // local variable, is kept in ProjectClient.
            var client = new DeploymentStreamDirectoryManager(ComponentType.L3);
            Project.Instance.InitClient(client);
            ProjectClient = Project.Instance.Client;
        }

       
        void BindInterface(InitParameters captionID)
        {
            // Local surface 1 gets a sync card handler first, since arguments are evaluated before
            // the call, and that handler is then passed for adapter lookup and card registration.
            SyncCardAdapterManager.Instance.FindAdapterAndRegisterCard(new SurfaceId(ConnectivityMode.Local, 1), SyncCardServiceManager.Instance.AddSyncCardHandler(new SurfaceId(ConnectivityMode.Local, 1)));
        }

 
        void CreateVisibilityFunction(InitParameters captionID)
        {
            // Boots the DSP engine for the current system model and sample rate with a monitor
            // boot file and a boot file per hardware variant; Variant1 and Variant2 share the
            // HwVar1 file.
            DspEngine.Init(true, SystemModel.Instance.CurrentModel, SystemSampleRate.Instance, @"DspBootCode\Monitor.rtb", new Dictionary<DspHardwareVariant, String>()
            {
                {DspHardwareVariant.Variant1,@"DspBootCode\HardwareVariant1\DspEngineBoot_HwVar1.rtb"},
                {DspHardwareVariant.Variant2,@"DspBootCode\HardwareVariant1\DspEngineBoot_HwVar1.rtb"},
                {DspHardwareVariant.Variant3,@"DspBootCode\HardwareVariant2\DspEngineBoot_HwVar2.rtb"},
                {DspHardwareVariant.Variant4,@"DspBootCode\HardwareVariant3\DspEngineBoot_HwVar3.rtb"},
                {DspHardwareVariant.Variant8,@"DspBootCode\HardwareVariant7\DspEngineBoot_HwVar7.rtb"},
                {DspHardwareVariant.Variant9,@"DspBootCode\HardwareVariant8\DspEngineBoot_HwVar8.rtb"},
                {DspHardwareVariant.Variant12,@"DspBootCode\HardwareVariant11\DspEngineBoot_HwVar11.rtb"}
            }
                , "198.51.100.1", "", "","");
            
        }

        void AssignDialogueService(InitParameters captionID)
        {
            // A Live needs to have a dialog service
            DialogService.CreateService();
        }

        void AssignDialogueClient(InitParameters captionID)
        {
            // The dialog client is created after the dialog service, matching the step order in
            // the main section.
            DialogClient.CreateClient(ComponentType.L3);
        }

        void InitNameAccessService(InitParameters captionID)
        {
            // Dereferences DeploySolution, so the Assigner step must have run first.
            DeploySolution.MasterConnectivity.InitNameService();
        }
        void RegisterProjectComponentsWithEngine(InitParameters captionID)
        {
            // Each change in the project server's command execution state is delivered to the DSP
            // engine's connection handler.
            Project.Instance.Server.Feedback.CommandExecutionStatechanged += DspEngine.DspConnectionHandler;
        }

        void PrepareLivesProjects(InitParameters captionID)
        {
            DeploymentProviderDirectoryManager.AttachComponent();
        }

        void InitializeEmulatorAndConnectFunction(InitParameters captionID)
        {
            // register to receive broadcast solo mode changes
            var centreSection = CentreSection.TheCentreSection;
            // The direct cast throws if the broadcast solo function is not a BoolGenericFunction;
            // its current value seeds the new object before change events arrive.
            var emulator = new DriveContextDirectoryManager(((BoolGenericFunction)centreSection.BroadcastSoloModeFunction).CurrentBoolValue.BoolValue);
            // Later broadcast solo mode changes go to the handler subscribed here.
            centreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += emulator.ReplaceDomain;
        }

        void __automationInit(InitParameters captionID)
        {
            var foo = CueManager.Instance; // force the creation of CueManager.
            // Clearing all GPOs on the sync card adapter manager is attached to this CueManager
            // event.
            Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge += Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos;
        }

        void __eventManagementInit(InitParameters captionID)
        {
            // Configure EventManager IIOActionProvider (CueManager)
            var eventManagerHelperAssignerFunctions = new EventManagerHelperAssignerFunctions();

            // Relies on the automation step having created CueManager before this step.
            Singleton<EventManager>.Instance.IOActionProvider = CueManager.Instance;
            Singleton<EventManager>.Instance.PathAccessor = new EventManagerPathAccess() as IEventManagerPathAccessor;
        }

        internal void __statusBarListenerInit(InitParameters captionID)
        {
            StatusBarMessageListener.Instance.Init();
        }

        internal void __statusPSUListenerInit(InitParameters captionID)
        {
            PsuStatusListener.Instance.Init();
        }
        
        void __presetInit(InitParameters captionID)
        {
            PresetManager.Instance.Init();
        }

        void __activateFileSystemMgr(InitParameters captionID)
        {
            // Constructing the CopyManager is the whole step; the instance is not kept.
            var fileCopier = new CopyManager();
        }

        void __IinitializeDataTransferFunctions(InitParameters captionID)
        {
            // A new progress reporter is passed to the data transfer functions at initialisation.
            DataTransferFunctions.Instance.Init(new DataTransferProgressReporter ());
        }

        void __intialiseBrightnessSettings(InitParameters captionID)
        {
            BrightnessSettingManager.Instance.Init();
        }

        void __initLayerBankSettingsManager(InitParameters captionID)
        {
            LayerBankSettingManager.Instance.Init();
        }

        void __timeCodeAddIn(InitParameters captionID)
        {
            TimecodeSetup.LateInit();
        }

        void __storageLoading(InitParameters captionID)
        {
            // Console storage values are loaded before user storage values.
            ConsoleStorageGenericStorage.LoadValuesFromFile();
            UserStorageGenericStorage.LoadValuesFromFile();
        }

        void __projectSetReadyInit(InitParameters captionID)
        {
            // Runs after the storage loads and other managers above, just before the telnet step
            // ends the main section.
            Project.Instance.SetClientReadyForLoad();
        }

        void __telnetInit(InitParameters captionID)
        {
            // Reading Instance forces the telnet access function to be created.
            var foo = TelnetAccessFunction.Instance;
        }

        void __processSTuff(InitParameters captionID)
        {
            // Raises the process priority to AboveNormal.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
        }
        
        void PatchRoutingState(InitParameters captionID)
        {
            // Constructing PatchRoutingInit is the whole step; the object is not kept.
            new PatchRoutingInit();
        }

        /// <summary>
        /// Carries the shutdown progress reporter id from the Ctrl-C handler to the background
        /// shutdown work.
        /// </summary>
        class WindowInfoDirectoryManager
        {
            /// <summary>
            /// Reporter id returned by the combiner's registration with weight 20.
            /// </summary>
            public int captionID;

            /// <summary>
            /// Saves unsaved edits, then runs the shutdown commands, then disconnects from the DSP
            /// computers, so the commands run before the DSP link is dropped.
            /// </summary>
            internal void ReplaceDomain()
            {
                try
                {
                    // Names the worker thread for diagnostics; the finally block clears the name
                    // on both success and failure.
                    ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");

                    // Ok we're about to shut down, so let's ask ProjectDocument to make sure the server has saved any unsaved edits
                    Project.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();

                    // run project shutdown commands
                    new SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner, captionID).RunCommands();

                    AudioEngine.Instance.DisconnectFromDspComputers();

                }
                catch (Exception ex)
                {
                    // Failures are traced as errors and only rethrown when
                    // ProcessUtil.UnhandledExceptionsTerminateProcess is set; otherwise the
                    // failure is only traced.
                    PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", ex);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        
        }
        
    }
}
