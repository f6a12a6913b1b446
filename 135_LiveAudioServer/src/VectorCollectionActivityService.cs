/*
 * Defines startup and shutdown for the live audio server process by overriding the base
 * application's hooks. ConfigureInitParameters supplies named settings. ConfigureInitOrder adds a
 * begin section, appends the main startup elements to the console app's main section, and inserts
 * a mid-end section after the "ForceGc2" element. The main elements run in the order they are
 * added, so the assigner exists before connectivity starts, and the project server is initialised
 * before the project client. Shutdown runs a final background save and then the safe-shutdown
 * commands on a worker task, while reporting progress.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading.Tasks;

    using PRIRORA.AssignerLib;
    using PRIRORA.AudioEngineLib.Misc;
    using PRIRORA.AudioServer;
    using PRIRORA.AudioServer.AudioUtils;
    using PRIRORA.AudioServer.AudioUtilsLib;
    using PRIRORA.AudioServer.CentreSectionLib;
    using PRIRORA.AudioServer.CueAutomation;
    using PRIRORA.AudioServer.Initialisation;
    using PRIRORA.AudioServer.Presets;
    using PRIRORA.AudioServer.Settings;
    using PRIRORA.AudioServer.SystemCapabilities;
    using PRIRORA.AudioServer.TimecodeLib;
    using PRIRORA.AudioServer.TimecodeOemLib;
    using PRIRORA.ConsoleIO;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.ModalDialogLib.Network;
    using PRIRORA.NetworkAuthentication;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.ProjectLib;
    using PRIRORA.RalneRen.AppInit;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.TalbeVik;
    using PRIRORA.SyncCardAdapterLib;
    using PRIRORA.SyncCardServer;
    using PRIRORA.TempestDante.JalveVik;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Extensions;

    internal class VectorCollectionActivityService : AudioServerApp
    {
        public VectorCollectionActivityService()
        {
        }

        /// <summary>
        /// The as-cast gives null until CreateAssigner has stored a PartitionInfoActivityService,
        /// and it also gives null if Assigner holds another type. Callers use the result without a
        /// null check, so they must run after the "Assigner" init element.
        /// </summary>
        public PartitionInfoActivityService ChangeDomain => Assigner as PartitionInfoActivityService;

        protected override void ConfigureInitParameters()
        {
            // Calls the base first, so the base parameters are added before the ones below.
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "AudioServer");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2324);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.AllProjectsOnThisConsole);
            InitParameters.AddParameter("DetectNetworkAdapters.RestorableAdapterIds", new[] { NetAdapterId.Embedded1, NetAdapterId.Embedded2 });

            InitParameters.AddParameter("DisplaySystemInformation.Required", true);

            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.Device);

            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            InitParameters.AddParameter("GarbageTest.HighMemoryUse", 6442450944L); // 6 Gb
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", 4294967296L); // 4 Gb
            // Shifting left by 20 multiplies by 1,048,576, so 100L << 20 is 104,857,600 bytes and
            // 400L << 20 is 419,430,400. The long operand keeps the arithmetic in 64 bits.
            InitParameters.AddParameter("GarbageTest.PhysicalMemoryTraceDelta", 100L << 20); // 100 Mb
            InitParameters.AddParameter("GarbageTest.GcMemoryTraceDelta", 400L << 20); // 400 Mb    
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            var startupSection = new InitSection("LiveAudioServerApp.Begin");
            startupSection.AddLast(CreateInitElement("SetSystemTimerResolution", SetSystemTimerResolution));
            // Putting this section straight after the console app's begin section sets the system
            // timer resolution before the main startup elements run.
            TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), startupSection);

            AddMainInitElements(GetConsoleAppMainInitSection());

            var endSection = new InitSection("LiveAudioServerApp.MidEndInit", false);
            AddMidEndInitElements(endSection);

            // The end section is placed after "ForceGc2", so the name service, cue threads and
            // authentication service start only after that element.
            GetConsoleAppEndInitSection().AddAfter("ForceGc2", endSection);
        }
        private void AddMainInitElements(InitSection initSection)
        {
            initSection.AddLast(CreateInitElement("Early Static Construction", (InitParameters options) => AudioServerApp.DoEarlyStaticConstruction()));
            initSection.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types", options => RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes()));
            initSection.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types", options => ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes()));
            // Progress reporters at 20, 40 and 70 are placed between groups of elements to mark
            // how far startup has got.
            initSection.AddLast(CreateInitProgressReporter(20));
            // This element must stay ahead of "Connectivity" and "Start Name Service", because
            // both reach the assigner through ChangeDomain.
            initSection.AddLast(CreateInitElement("Assigner", (InitParameters options) => CreateAssigner(options)));
            initSection.AddLast(CreateInitElement("Project Server", options => {
                Singleton<Project>.Instance.InitServer();
            }));
            initSection.AddLast(CreateInitElement("Connectivity", (InitParameters options) => InitConnectivity(options)));
            // The sync card service starts before the proxy element below, which asks this service
            // for a handler.
            initSection.AddLast(CreateInitElement("Start Sync Card Service", options => {
                Singleton<SyncCardServiceManager>.Instance.StartSyncCardService();
            }));
            initSection.AddLast(CreateInitElement("Sync Card Proxy Manager", options => {
                // Start the sync card proxy manager to react to or create proxies for any sync cards on the network.
                Singleton<SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(new SurfaceId(default(ConnectivityMode), 1), Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(default(ConnectivityMode), 1)));
            }));
            initSection.AddLast(CreateInitElement("Timecode", options => {
                TimecodeSetup.Init();
            }));
            initSection.AddLast(CreateInitElement("DSP Engine", options =>
            {
                // HwVar1 and VCS share the same boot file. Every path is relative and uses
                // backslashes.
                var mapPath = new Dictionary<DspHardwareVariant, string>()
                    {
                        { DspHardwareVariant.HwVar1, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" },
                        { DspHardwareVariant.VCS, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" },
                        { DspHardwareVariant.Nucleus2, "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb" },
                        { DspHardwareVariant.HwVar3, "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb" },
                        { DspHardwareVariant.HwVar7, "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb" },
                        { DspHardwareVariant.HybridVCS, "DspBootCode\\HardwareVariant8\\DspEngineBoot_HwVar8.rtb" }
                    };
                // The monitor boot file is passed separately from the per-variant map. The current
                // system model and sample rate are read from their singletons.
                DspEngine.Init(true, Singleton<SystemModel>.Instance.CurrentModel, Singleton<SystemSampleRate>.Instance, "DspBootCode\\Monitor.rtb", mapPath);
            }));
            initSection.AddLast(CreateInitElement("Modal Dialogue Service", options =>
            {
                DialogService.CreateService();
            }));
            initSection.AddLast(CreateInitElement("Modal Dialogue Manager", options =>
            {
                DialogClient.CreateClient(ComponentType.Device, null);
            }));
            initSection.AddLast(CreateInitElement("Register DSP Engine With Project", options => {
                // This needs both the project server and the DSP engine, so it runs after both
                // have been initialised.
                Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += DspEngine.DspConnectionHandler;
            }));
            initSection.AddLast(CreateInitElement("Local Project Client", options =>
            {
                var projectClient = new IconDictionaryActivityService(ComponentType.Device);
                // The client is created and handed over only after InitServer has run in the
                // "Project Server" element.
                Singleton<Project>.Instance.InitClient(projectClient);
            }));
            initSection.AddLast(CreateInitElement("Generic Storage Legacy Project Items", options => {
                GenericStorage.DoLegacyProjectSetItemLoad(Singleton<Project>.Instance.SetItemStorage);
            }));
            initSection.AddLast(CreateInitProgressReporter(40));
            AddCommonAudioServerEntriesToInitSection(initSection);
            initSection.AddLast(CreateInitElement("Solo GPI Link", options =>
            {
                // The current broadcast solo value is read once, when the link is constructed.
                // Later changes reach the link through the event subscribed below.
                var soloGpiLink = new MethodTokenActivityService(CentreSection.TheCentreSection.BroadcastSoloModeFunction.CurrentBoolValue.BoolValue);
                CentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += soloGpiLink.ClonePane;
            }));
            initSection.AddLast(CreateInitElement("Automation", options =>
            {
                var cueManager = Singleton<CueManager>.Instance;
                // Subscribes the sync card manager's ClearAllGpos to the cue manager event.
                Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge += Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos;
            }));
            initSection.AddLast(CreateInitElement("Presets", options => {
                Singleton<PresetManager>.Instance.Init();
            }));
            initSection.AddLast(CreateInitElement("CopyManager", options => {
                new CopyManager();
            }));
            initSection.AddLast(CreateInitElement("Backup Functions", options => {
                // Initialise its dependants.
                var backupFunctions = Singleton<BackupFunctions>.Instance;
            }));

            initSection.AddLast(CreateInitElement("Brightness Settings", options => Singleton<BrightnessSettingManager>.Instance.Init()));
            initSection.AddLast(CreateInitElement("LayerBank Settings", options => Singleton<LayerBankSettingManager>.Instance.Init()));
            initSection.AddLast(CreateInitProgressReporter(70));
            initSection.AddLast(CreateInitElement("Timecode Settings", options => TimecodeSetup.LateInit()));
            initSection.AddLast(CreateInitElement("ConsoleStorageGenericStorageLoad", options => ConsoleStorageGenericStorage.LoadValuesFromFile()));
            // Runs last in the main section, after all the settings and generic storage values
            // have been loaded.
            initSection.AddLast(CreateInitElement("Project Set Ready For Load", options => Singleton<Project>.Instance.SetClientReadyForLoad()));
        }

        private void AddMidEndInitElements(InitSection initSection)
        {
            initSection.AddLast(CreateInitElement("Start Name Service", StartNameService));
            // Raises the whole process to AboveNormal priority once startup reaches the end
            // section.
            initSection.AddLast(CreateInitElement("Set Process Priority", options => Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal ));
            initSection.AddLast(CreateInitElement("Start Cue Manager checking for changes", options => Singleton<CueManager>.Instance.StartThreads()));
            initSection.AddLast(CreateInitElement("Start Authentication Service", options => AuthenticationDatabase.Instance.StartAuthenticationService()));
        }

        /// <summary>
        /// Do the work of shutting this appliction down.        
        /// </summary>
        /// <param name="sender">The parent.</param>
        /// <param name="eventArgs">The event arguments.</param>
        protected override void DoBeginShutDownTasks(object sender, System.EventArgs eventArgs)
        {
            // Runs the base shutdown work first, on the calling thread.
            base.DoBeginShutDownTasks(sender, eventArgs);

            // The forwarder has a weight of 80 and the save reporter below has a weight of 20.
            // Both are registered with the same shutdown progress combiner.
            ProgressEventForwarder forwarder = new ProgressEventForwarder(LifetimeManagement.OnBeginShutDownProgressCombiner, 80);

            Singleton<Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += forwarder.UpdateProgress;

            var saveProgressReporter = LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);

            // The task is not awaited, so this method returns before the save and the shutdown
            // commands have finished. Progress is reported through the combiner.
            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");

                    // The final check and save completes before the safe-shutdown commands run.
                    Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();

                    SafeShutdown shutdown = new SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner, saveProgressReporter);
                    shutdown.RunCommands();
                }
                catch (System.Exception ex)
                {
                    // The exception is always logged. It is rethrown only when unhandled
                    // exceptions are set to end the process; otherwise it is swallowed here.
                    PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", ex);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Clears the thread's debug name on both the success path and the failure
                    // path.
                    ThreadManager.ClearDebugName();                    
                }
            });
        }

        private void CreateAssigner(InitParameters options)
        {
            // Properly create the assigner and hook it into the framework
            Assigner = new PartitionInfoActivityService(ComponentType.Device);
        }

        private void InitConnectivity(InitParameters options)
        {
            // Creates MasterConnectivity, which StartNameService uses later.
            ChangeDomain.ClearTextFile();
        }

        private void StartNameService(InitParameters options)
        {
            // We have to initialise the client first up so that the table will be
            // populated when the server starts
            ChangeDomain.MasterConnectivity.InitNameService();
        }
    }
}
