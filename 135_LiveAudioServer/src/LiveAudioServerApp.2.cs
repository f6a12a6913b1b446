/*
 * Sets up startup and shutdown for the audio server process. ConfigureInitParameters stores named
 * values for the init steps to read. ConfigureInitOrder places this app's steps into the console
 * init sections: a begin section after the console begin section, the main list appended to the
 * console main section, and a mid-end section after the StartThreadTest element. Each step is a
 * private method taking InitParameters, and the steps run in list order, so later steps rely on
 * objects that earlier ones create. Shutdown work runs on a background task that reports into a
 * shared progress combiner.
 */
using System;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServerServices.Device;
using PRIRORA.TalbeVik;
using PRIRORA.AudioServer.Settings;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.Utils;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.DualDomainRouting;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkDatabaseLib.DeviceLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.Driver.AssignerController;
using System.Collections.Generic;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.AudioServer.TimecodeLib;
using PRIRORA.AudioEngineLib.Misc;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.AudioServer.Presets;
using PRIRORA.BlacklightIIBridgeCommon;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.ModalDialogLib;
using PRIRORA.AudioServer.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.Utils;
using PRIRORA.BlacklightTiiBridgeLib;
using PRIRORA.ConsoleIO;
using PRIRORA.SyncCardServer;
using PRIRORA.ProjectDevicesLib;
using PRIRORA.ProjectDevicesLib.OfflineSetup;
using PRIRORA.RecallableRouting;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace LiveAudioServer
{
    internal partial class LiveAudioServerApp : AudioServerApp
    {
        public LiveAudioServerApp()
        {
        }

        /// <summary>
        /// Returns Assigner through an as-cast, so it is null until CreateAssigner has run or
        /// whenever Assigner holds another type. InitConnectivity and StartNameService dereference
        /// it directly, so they must run after CreateAssigner.
        /// </summary>
        public NodeQueueConditionSet GenerateSymbol
        {
            get
            {
                return Assigner as NodeQueueConditionSet;
            }
        }

        /// <summary>
        /// Runs the base parameter set first, then adds the keys below. Each key has the form
        /// "Step.Setting".
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            // add global values for init sections
            this.InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);
            this.InitParameters.AddParameter<bool>("AddConsoleInitSections.HasProjectClient", true);
            this.InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "AudioServer");
            this.InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2324);
            this.InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);
            this.InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.Common);
            // Only the primary and secondary DSP adapters are listed as restorable.
            this.InitParameters.AddParameter("DetectNetworkAdapters.RestorableAdapterIds", new NetAdapterId[] { NetAdapterId.DSP, NetAdapterId.DSP_Secondary });
            this.InitParameters.AddParameter("DisplaySystemInformation.Required", true);
            this.InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.AudioServer);
            // Formats to the literal name "CLive.LiveAudioServer".
            this.InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", string.Format("CLive.{0}", "LiveAudioServer"));
            this.InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);

            // 0x1C0000000 is 7 × 2^30 = 7,516,192,768 bytes.
            var highMemoryUse = 0x1C0000000L; // 7 GB.
            // This is 85 % of the high mark, truncated by the long cast: 7,516,192,768 × 0.85 =
            // 6,388,763,852.8, stored as 6,388,763,852.
            var normalMemoryUse = (long)(highMemoryUse * 0.85);
            this.InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMemoryUse);
            this.InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemoryUse);
            // 100 MiB (104,857,600 bytes). The GC delta below is four times that, 400 MiB
            // (419,430,400 bytes).
            this.InitParameters.AddParameter<long>("GarbageTest.PhysicalMemoryTraceDelta", 100L * 1024L * 1024L);
            this.InitParameters.AddParameter<long>("GarbageTest.GcMemoryTraceDelta", 4L * 100L * 1024L * 1024L);
        }

        /// <summary>
        /// Builds on the base order, then inserts this app's sections relative to sections and
        /// named elements already present in it.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            // A separate section, so the timer resolution is set right after the console begin
            // section and ahead of everything in the main section.
            var theAppBeginInitSection = new InitSection("LiveAudioServerApp.Begin", false);
            theAppBeginInitSection.AddLast(CreateInitElement("SetSystemTimerResolution", SetSystemTimerResolution));
            TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), theAppBeginInitSection);

            AddMainInitElements(GetConsoleAppMainInitSection());

            var mid = new InitSection("LiveAudioServerApp.MidEndInit", false);
            AddMidEndInitElements(mid);
            // Placed after the element named StartThreadTest in the console end section, so the
            // insertion depends on an element with that name being present.
            GetConsoleAppEndInitSection().AddAfter("StartThreadTest", mid);
        }

        /// <summary>
        /// Appends the main startup steps in dependency order, with progress reporters at 20, 40
        /// and 70 marking the reported stages. The assigner precedes Connectivity, the project
        /// server precedes registering the DSP engine with it, the sync card service starts before
        /// its proxy manager and the dialogue service precedes its client. Timecode runs early, and
        /// Timecode Settings calls LateInit near the end.
        /// </summary>
        private void AddMainInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Early Static Construction", EarlyStaticConstruction));
            section.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types", RegisterDanteTypes));
            section.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types", RegisterSolraLorTypes));
            section.AddLast(CreateInitProgressReporter(20));
            section.AddLast(CreateInitElement("Assigner", CreateAssigner));
            section.AddLast(CreateInitElement("Project Server", InitProjectServer));
            section.AddLast(CreateInitElement("Connectivity", InitConnectivity));
            section.AddLast(CreateInitElement("Start Sync Card Service", StartSyncCardService));
            section.AddLast(CreateInitElement("Sync Card Proxy Manager", InitSyncCardProxyManager));
            section.AddLast(CreateInitElement("Timecode", InitTimecode));
            section.AddLast(CreateInitElement("DSP Engine", InitDspEngine));
            section.AddLast(CreateInitElement("Modal Dialogue Service", CreateDialogService));
            section.AddLast(CreateInitElement("Modal Dialogue Manager", CreateDialogClient));
            section.AddLast(CreateInitElement("Register DSP Engine With Project", RegisterDspEngineWithProject));
            section.AddLast(CreateInitElement("Local Project Client", InitLocalProjectClient));
            section.AddLast(CreateInitElement("Generic Storage Legacy Project Items", CleanContext));
            section.AddLast(CreateInitProgressReporter(40));
            section.AddLast(CreateInitElement("Live Composition Preparation", PrepareLiveComposition));
            // The shared audio server steps go between Live Composition Preparation and Solo GPI
            // Link.
            this.AddCommonAudioServerEntriesToInitSection(section);
            section.AddLast(CreateInitElement("Solo GPI Link", InitSoloGpiLink));
            section.AddLast(CreateInitElement("Automation", InitAutomation));
            section.AddLast(CreateInitElement("Presets", InitPresets));
            section.AddLast(CreateInitElement("CopyManager", CreateCopyManager));
            section.AddLast(CreateInitElement("Data Transfer Functions", InitDataTransferFunctions));
            section.AddLast(CreateInitElement("Brightness Settings", InitBrightnessSettings));
            section.AddLast(CreateInitElement("LayerBank Settings", InitLayerBankSettings));
            section.AddLast(CreateInitProgressReporter(70));
            section.AddLast(CreateInitElement("Timecode Settings", InitTimecodeSettings));
            section.AddLast(CreateInitElement("ConsoleStorageGenericStorageLoad", LoadConsoleStorageGenericStorage));
            section.AddLast(CreateInitElement("Project Set Ready For Load", SetProjectReadyForLoad));
            section.AddLast(CreateInitElement("Telnet Access Function", InitTelnetAccessFunction));
        }

        /// <summary>
        /// These steps run later, in the end section. The name service uses the assigner from the
        /// main section, and the cue manager created in InitAutomation only has its threads started
        /// here.
        /// </summary>
        private void AddMidEndInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Start Name Service", StartNameService));

            section.AddLast(CreateInitElement("Set Process Priority", SetProcessPriority));

            section.AddLast(CreateInitElement("Start Cue Manager checking for changes", StartCueManagerThreads));
            section.AddLast(CreateInitElement("Start Authentication Service", StartAuthenticationService));
            section.AddLast(CreateInitElement("Init Recallable Routing", InitRecallableRouting));
        }

        private void InitConnectivity(InitParameters parameters)
        {
            // Throws NullReferenceException if reached before CreateAssigner, since GenerateSymbol
            // would then be null.
            GenerateSymbol.GenerateImage();
        }

        private void InitLocalProjectClient(InitParameters parameters)
        {
            // The client is built with the same ComponentType as the assigner. The resulting
            // Client is then kept in ProjectClient.
            Singleton<Project>.Instance.InitClient(new TreeNodeListConditionSet(ComponentType.AudioServer));
            ProjectClient = Singleton<Project>.Instance.Client;
        }

        private void CreateAssigner(InitParameters parameters)
        {
            // Assigner must hold a NodeQueueConditionSet for GenerateSymbol to return a non-null
            // value.
            Assigner = new NodeQueueConditionSet(ComponentType.AudioServer);
        }

        private void StartNameService(InitParameters parameters)
        {
            GenerateSymbol.MasterConnectivity.InitNameService();
        }

        /// <summary>
        /// Calls the base tasks first, then starts the project save and the safe shutdown on a task
        /// without waiting for it. This method therefore returns before that work finishes.
        /// </summary>
        protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
        {
            base.DoBeginShutDownTasks(sender, eventArgs);

            // Background-save progress is forwarded into the shared combiner, with 80 passed as
            // the forwarder's range argument. The subscription is made before the task starts, so
            // no progress from DoFinalBackgroundCheckAndSave is missed.
            var progressForwarder = new ProgressEventForwarder(LifetimeManagement.OnBeginShutDownProgressCombiner, 80); // Combine ranges [20-50) and [50-80)
            Singleton<Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += progressForwarder.UpdateProgress;

            // The id is passed to SafeShutdown, so its commands report through this same reporter.
            var progressReporterId = LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20); // fine grained reporting for the first 20 percent

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Names the worker thread for diagnostics. The finally block clears the name
                    // whether or not the steps throw.
                    ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");

                    Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave(); // 20 - 50 %

                    new SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner,
                           progressReporterId).RunCommands(); // 50 - 80 %
                    
                    // Runs only after the save and the shutdown commands return; an exception in
                    // either of them skips the disconnect.
                    AudioEngine.Instance.DisconnectFromDspComputers();
                }
                catch (Exception ex)
                {
                    // must trace due to application is shutting, thus a simple notification is not sufficient.
                    PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", ex);
                    // Rethrows from the task only when this flag is set. Otherwise the exception
                    // is traced and the task ends normally.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }

        private void InitSyncCardProxyManager(InitParameters parameters)
        {
            // AddSyncCardHandler runs first, as an argument, and its result is registered with the
            // adapter found for the same surface, DSP_Computer 1. Both calls use that same
            // SurfaceId.
            Singleton<SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(new SurfaceId(ConnectivityMode.DSP_Computer, 1), Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(ConnectivityMode.DSP_Computer, 1)));
        }

        private void StartSyncCardService(InitParameters parameters)
        {
            Singleton<SyncCardServiceManager>.Instance.StartSyncCardService();
        }

        private void InitProjectServer(InitParameters parameters)
        {
            Singleton<Project>.Instance.InitServer();
        }

        private void RegisterSolraLorTypes(InitParameters parameters)
        {
            ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes();
        }

        private void EarlyStaticConstruction(InitParameters parameters)
        {
            AudioServerApp.DoEarlyStaticConstruction();
        }

        private void RegisterDanteTypes(InitParameters parameters)
        {
            RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes();
        }

        private void InitTimecode(InitParameters parameters)
        {
            TimecodeSetup.Init();
        }

        /// <summary>
        /// Must follow InitProjectServer because it reads Server.Feedback.
        /// DspEngine.DspConnectionHandler then receives command execution state changes.
        /// </summary>
        private void RegisterDspEngineWithProject(InitParameters parameters)
        {
            // Subscribe to Dsp connection events
            Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += DspEngine.DspConnectionHandler;
        }

        private void InitDspEngine(InitParameters parameters)
        {
            // Boot images are relative paths chosen per DspHardwareVariant, and Monitor.rtb is
            // passed separately. HardwareVariant1 and HardwareVariant1Enhanced share one file. The
            // current SystemModel and SystemSampleRate singletons are passed in.
            DspEngine.Init(true,
                           Singleton<SystemModel>.Instance.CurrentModel,
                           Singleton<SystemSampleRate>.Instance,
                           "DspBootCode\\Monitor.rtb",
                           new Dictionary<DspHardwareVariant, string>
                           {
                               {DspHardwareVariant.HardwareVariant1,
                                   "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"},
                               {DspHardwareVariant.HardwareVariant1Enhanced,
                                   "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"},
                               {DspHardwareVariant.HardwareVariant2,
                                   "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb"},
                               {DspHardwareVariant.HardwareVariant3,
                                   "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb"},
                               {DspHardwareVariant.HardwareVariant7,
                                   "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb"},
                               {DspHardwareVariant.HardwareVariant8,
                                   "DspBootCode\\HardwareVariant8\\DspEngineBoot_HwVar8.rtb"},
                               {DspHardwareVariant.HardwareVariant11,
                                   "DspBootCode\\HardwareVariant11\\DspEngineBoot_HwVar11.rtb"}
                           }
                           );
        }

        private void CreateDialogService(InitParameters parameters)
        {
            DialogService.CreateService();
        }

        private void CreateDialogClient(InitParameters parameters)
        {
            DialogClient.CreateClient(ComponentType.AudioServer, null);
        }

        private void PrepareLiveComposition(InitParameters parameters)
        {
            TreeNodeSerializerConditionSet.HideEmulator();
        }

        private void InitSoloGpiLink(InitParameters parameters)
        {
            // The link starts from the current broadcast solo mode value. The handler subscribed
            // below then forwards each later change through PublishAssistant.
            var soloModeLink = new DeviceLayoutConditionSet(CentreSection.TheCentreSection.BroadcastSoloModeFunction.CurrentBoolValue.BoolValue);
            CentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += soloModeLink.PublishAssistant;
        }

        /// <summary>
        /// Creates the CueManager singleton and subscribes the sync card adapter manager's
        /// ClearAllGpos to its ProjectClearGpioClearTempBodge event. The cue manager's threads
        /// start later, in StartCueManagerThreads.
        /// </summary>
        private void InitAutomation(InitParameters parameters)
        {
            // force the creation of the cue manager here
            var cueManager = Singleton<CueManager>.Instance;

            // Hook up the clear gpo handler...
            Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge += Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos;
        }

        private void InitPresets(InitParameters parameters)
        {
            Singleton<PresetManager>.Instance.Init();
        }

        private void InitDataTransferFunctions(InitParameters parameters)
        {
            // The instance is read only for the effect of accessing it; the local is not used
            // further.
            var workaround = Singleton<DataTransferFunctions>.Instance;
        }

        private void CreateCopyManager(InitParameters parameters)
        {
            // The new CopyManager is not kept here, so this step relies only on what its
            // constructor does.
            var copyManager = new CopyManager();
        }

        private void InitBrightnessSettings(InitParameters parameters)
        {
            Singleton<BrightnessSettingManager>.Instance.Init();
        }

        private void InitLayerBankSettings(InitParameters parameters)
        {
            Singleton<LayerBankSettingManager>.Instance.Init();
        }

        private void InitTimecodeSettings(InitParameters parameters)
        {
            // Second timecode stage, run after InitTimecode and after the settings managers above.
            TimecodeSetup.LateInit();
        }

        private void LoadConsoleStorageGenericStorage(InitParameters parameters)
        {
            // Load GenericStorage settings
            ConsoleStorageGenericStorage.LoadValuesFromFile();
        }

        /// <summary>
        /// Placed after the generic storage settings load in the main order.
        /// </summary>
        private void SetProjectReadyForLoad(InitParameters parameters)
        {
            Singleton<Project>.Instance.SetClientReadyForLoad();
        }

        private void InitTelnetAccessFunction(InitParameters parameters)
        {
            // As with DataTransferFunctions, only the access to the singleton matters here.
            var doesTelnetex = Singleton<TelnetAccessFunction>.Instance;
        }

        /// <summary>
        /// Runs in the mid-end section, so startup up to this point runs at the default priority.
        /// </summary>
        private void SetProcessPriority(InitParameters parameters)
        {
            // Elevate the priority above default
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
        }

        private void StartCueManagerThreads(InitParameters parameters)
        {
            // Start async procedures
            Singleton<CueManager>.Instance.StartThreads();
        }

        private void StartAuthenticationService(InitParameters parameters)
        {
            AuthenticationDatabase.Instance.StartAuthenticationService();
        }

        private void InitRecallableRouting(InitParameters parameters)
        {
            // Constructs RecallableRoutingInit and discards it, so its constructor carries all the
            // work.
            new RecallableRoutingInit();
        }
    }
}
