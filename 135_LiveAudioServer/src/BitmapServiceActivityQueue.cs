/*
 * Sets up the startup and shutdown of a live audio server application built on a base app class.
 * It registers named init parameters with defaults, then places init elements into sections
 * supplied by the base class, which runs them in order. Most elements create or initialise a
 * singleton. Their order matters: the assigner comes before anything that reads SaveConnection,
 * sync cards before timecode, the DSP engine before the dialog service and project registration,
 * and the cue manager before the event manager. On shutdown, a background task saves the project,
 * runs the shutdown commands and only then disconnects from the DSP computers, reporting progress
 * through a shared combiner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.EventManagement;
using PRIRORA.GenericFunctionLib;
using PRIRORA.EventManagement;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.PatchRouting;
using PRIRORA.ProjectLib;
using PRIRORA.Snmp;
using PRIRORA.SnmpService;
using PRIRORA.RalneRen.Platform.Backup;
using PRIRORA.TalbeVik;
using PRIRORA.AudioServer.Common.Utils;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardServer;
using PRIRORA.AudioServer.TimecodeLib;
using PRIRORA.UtilsLib;
using PRIRORA.ConsoleIO;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.AudioServer.Settings;
using PRIRORA.AudioServer.AudioUtils;
using PRIRORA.AudioServer.Presets;
using PRIRORA.TempestDante;

namespace LiveAudioServer
{
    partial class BitmapServiceActivityQueue : AudioServerApp
    {
        public BitmapServiceActivityQueue()
        {
        }

        /// <summary>
        /// Casts the inherited Assigner to its concrete type. The as-cast yields null until
        /// AssignerNetworkedInitialisation has set Assigner, or if Assigner holds another type.
        /// Every step that dereferences this property must therefore run after the "Assigner" init
        /// element.
        /// </summary>
        public AddinScopeActivityQueue SaveConnection => this.Assigner as AddinScopeActivityQueue;

        /// <summary>
        /// Each default is keyed "Step.Name", where the prefix names the init step that reads it.
        /// The base class registers its own parameters first, and these are added after them.
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            //Parameters for AddConsoleInitSections
            this.InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);
            this.InitParameters.AddParameter<bool>("AddConsoleInitSections.HasProjectClient", true);
            this.InitParameters.AddParameter<bool>("AddConsoleInitSections.HasTelnetAccessControl", true);

            //Parameters for Telnet and Severity -init 
            this.InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "AudioServer");
            this.InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2324);
            this.InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);

            // Parameters for Network adapters init
            this.InitParameters.AddParameter<DetectionScope>(
                "DetectNetworkAdapters.DetectionScope", DetectionScope.All);
            this.InitParameters.AddParameter<bool>("DetectNetworkAdapters.TryFixAdapterErrorStatusAndRestoreSetting",
                true);
            // Adapter selection is saved to disk only when the detected hardware platform is not a
            // PC; on a PC this default evaluates to false.
            this.InitParameters.AddParameter<bool>("DetectNetworkAdapters.SaveAdapterSelectionOnDisk",
                PRIRORA.UtilsLib.ProcessUtil.HardwarePlatform != HardwarePlatform.PC);

            // Parameters for Gathering Information On System
            this.InitParameters.AddParameter<bool>("DisplaySystemInformation.Required", true);

            //Parameters for Network database discovery
            this.InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType",
                NetworkComponentType.LiveAudioServer);

            //Parameters for optional system start sequences
            this.InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
            this.InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);

            // Parameters for GarbageTest
			this.InitParameters.AddParameter<Int64>("GarbageTest.HighMemoryUse", 10737418240);			// 10GB
			// 9126805504 bytes is 8.5 × 1073741824, which matches the 8.5GB note. The high
			// threshold above, 10737418240, is 10 × 1073741824.
			this.InitParameters.AddParameter<Int64>("GarbageTest.NormalMemoryUse", 9126805504);		    // 8.5GB
            // Trace deltas are written as multiples of 1048576 bytes: 100 * 1048576 = 104857600
            // bytes here, and 400 * 1048576 = 419430400 bytes for the GC delta below.
            this.InitParameters.AddParameter<Int64>("GarbageTest.PhysicalMemoryTraceDelta", 100 * 1048576);
            this.InitParameters.AddParameter<Int64>("GarbageTest.GcMemoryTraceDelta", 400 * 1048576);
        }

        /// <summary>
        /// Builds the run order on top of the base class's order, so base.ConfigureInitOrder must
        /// run first; every insertion below targets a section or element obtained from it. A new
        /// top section holding only the timer-resolution step is inserted right after the console
        /// begin section. The main elements are appended to the console main section, and a
        /// separate mid-end section is placed after the "StartThreadTest" element of the console
        /// end section.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            InitSection topSection = new InitSection("LiveAudioServerApp.Begin", false);
            topSection.AddLast(CreateInitElement("SetSystemTimerResolution",
                SetSystemTimerResolution));
            TopLevelInitSection.AddAfter(
                GetConsoleAppBeginInitSection(),
                topSection);

            AddMainInitElements(GetConsoleAppMainInitSection());

            InitSection midEndSection = new InitSection("LiveAudioServerApp.MidEndInit", false);
            AddEndInitElements(midEndSection);
            GetConsoleAppEndInitSection().AddAfter("StartThreadTest", midEndSection);
        }

        /// <summary>
        /// Elements are added with AddLast, so their order in this method is their run order; the
        /// single AddBefore insertion is the one exception. Progress reporter elements with the
        /// values 20, 40 and 70 are placed between groups of steps.
        /// </summary>
        private void AddMainInitElements(InitSection section)
        {
            InitSection mainSection = section;

            mainSection.AddLast(CreateInitElement("Early Static Construction",
                delegate(InitParameters parameters) { DoEarlyStaticConstruction(); }));  // Must be before register dante assigner eventargs
            mainSection.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types",
                delegate(InitParameters parameters) { RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes(); }));
            mainSection.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types",
                delegate(InitParameters parameters) { ConsoleIoUtils.RegisterAssignerEventArgsForSolraLorTypes(); }));

            mainSection.AddLast(CreateInitProgressReporter(20));
            // Creates the assigner that SaveConnection casts. The "Connectivity" step two entries
            // later dereferences it, so this element must stay ahead of that one.
            mainSection.AddLast(CreateInitElement("Assigner", AssignerNetworkedInitialisation));
            mainSection.AddLast(CreateInitElement("Project Server", ProjectServerInitialisation));
            mainSection.AddLast(CreateInitElement("Connectivity", AddConnectivityResponder));
            mainSection.AddLast(CreateInitElement("Start Sync Card Service", StartSyncCardService));
            
            // sync cards are required before the codes are set-up
            mainSection.AddLast(CreateInitElement("Sync Card Proxy Manager",
                SyncCardProxyManagerInitialisation));
            mainSection.AddLast(CreateInitElement("Timecode", TimecodeSetupInit));

            mainSection.AddLast(CreateInitElement("Init Licence Manager",
                InitLicenceManager));

            // Essential before Show File
            mainSection.AddLast(CreateInitElement("DSP Engine", InitialiseDspEngine));

            // this must be before we initialise the dialog service - which happens in Prirora.ModalDialogService App constructor
            mainSection.AddLast(CreateInitElement("Modal Dialogue Service", InitialiseDialogService));

            mainSection.AddLast(CreateInitElement("Modal Dialogue Manager",
                ModalDialogInitialisation));

            // Needs both the project server, for its Feedback events, and the DSP engine. Both
            // were set up by earlier elements in this section.
            mainSection.AddLast(CreateInitElement("Register DSP Engine With Project",
                AddDspEngineToProjectFeedback));

            // This step assigns ProjectClient. The legacy item registration and the ready-for-load
            // step further down both read the project's client, so they depend on it.
            mainSection.AddLast(CreateInitElement("Local Project Client",
                LocalProjectClientInitialisation));

            mainSection.AddLast(CreateInitElement("Generic Storage Legacy Project Items",
                RegisterLegacyProjectItems));

            mainSection.AddLast(CreateInitElement("Initialise Legacy Rehearse Mode Showfile Handler",
                InitialiseRehearseModeShowfileHandler));

            mainSection.AddLast(CreateInitProgressReporter(40));

            AddCommonAudioServerEntriesToInitSection(mainSection);

            // AddBefore finds its anchor by name. An element called "General Composition
            // Preparation" must therefore already be in the section at this point, which leaves
            // the common entries added just above as the only place it can come from.
            mainSection.AddBefore("General Composition Preparation",
                CreateInitElement("Live Composition Preparation",
                    InitLiveComposerAction));

            // Dynamic Actions get set by setting
            mainSection.AddLast(CreateInitElement("Solo GPI Link", LinkSoloAndGpiState));
            // Must come before "Event Management", which uses the cue manager singleton as the
            // event manager's IO action provider.
            mainSection.AddLast(CreateInitElement("Automation", InitialiseCueManager));

            mainSection.AddLast(CreateInitElement("Event Management", InitialiseEventManager));
            mainSection.AddLast(CreateInitElement("Initialise EM StatusBar Listener", InitialiseEmStatusBarListener));
            mainSection.AddLast(CreateInitElement("Initialise EM PSU Listener",
                InitialiseEmPsuListener));
            
            mainSection.AddLast(CreateInitElement("Presets", LoadPresets));

            mainSection.AddLast(CreateInitElement("CopyManager", InitialiseCopyManager));
            mainSection.AddLast(CreateInitElement("Data Transfer Functions",
                InitialiseDataTransferFunctions));
            mainSection.AddLast(CreateInitElement("Brightness Settings",
                InitialiseBrightnessSettingManager));
            mainSection.AddLast(CreateInitElement("LayerBank Settings",
                InitialiseLayerBankSettingManager));

            mainSection.AddLast(CreateInitProgressReporter(70));

            // This late timecode step runs well after TimecodeSetup.Init in the sync card group,
            // and after the presets and settings managers have been initialised.
            mainSection.AddLast(CreateInitElement("Timecode Settings", delegate(InitParameters parameters)
            {
                TimecodeSetup.LateInit();
            }));

            mainSection.AddLast(CreateInitElement("CSGS/USGS Load", LoadLegacyGSSettings));
            // Marks the project client ready for load only after the project items, settings
            // managers and legacy storage values above are in place.
            mainSection.AddLast(CreateInitElement("Project Set Ready For Load",
                delegate(InitParameters parameters) { Singleton<Project>.Instance.SetClientReadyForLoad(); }));
            mainSection.AddLast(CreateInitElement("Telnet Access Function",
                InstantiateTelnetAccessFunction));
            mainSection.AddLast(CreateInitElement("Snmp Service Manager", InitialiseSnmpServices));
            // The SNMP manager is built from the live object store, after the SNMP service manager
            // step.
            mainSection.AddLast(CreateInitElement("Snmp Manager",
                delegate(InitParameters parameters) { new SnmpManager(BuildObjectStore.GetLiveObjectStore()); }));
        }

        /// <summary>
        /// Fills the mid-end section, which runs after the end section's "StartThreadTest" element,
        /// so every object created in the main section already exists. The steps run in the order
        /// they are added here.
        /// </summary>
        private void AddEndInitElements(InitSection section)
        {
            InitSection endSection = section;

            endSection.AddLast(CreateInitElement("Start Name Service",
                delegate(InitParameters parameters)
                {
                    // Dereferences SaveConnection, so it depends on the Assigner step having set
                    // an AddinScopeActivityQueue.
                    SaveConnection.MasterConnectivity.InitNameService();
                }
            ));

            // Raises this process's priority class to AboveNormal for the rest of its run.
            endSection.AddLast(CreateInitElement("Set Process Priority",
                delegate(InitParameters parameters) { Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal; }));

            endSection.AddLast(CreateInitElement("Start Cue Manager checking for changes",
                delegate(InitParameters parameters) { Singleton<CueManager>.Instance.StartThreads(); }));

            // Important that CueManager starts first as EventManager is dependent on it as an IIOActionProvider
            endSection.AddLast(CreateInitElement("Start Event Manager threads", delegate(InitParameters parameters)
            {
                Singleton<EventManager>.Instance.StartThreads();
            }));

            endSection.AddLast(CreateInitElement("Start Authentication Service",
                delegate(InitParameters parameters) { AuthenticationDatabase.Instance.StartAuthenticationService(); }));

            endSection.AddLast(CreateInitElement("Init Patch Routing",
                delegate(InitParameters parameters)
                {
                    PatchRoutingInit init = new PatchRoutingInit();
                }));
        }

        /// <summary>
        /// Extends the base shutdown tasks by splitting progress in the shared combiner between two
        /// sources. The first is the background project save, forwarded from its progress event
        /// with the value 80. The second is the shutdown command sequence, a reporter added with
        /// 20. The save, the commands and the DSP disconnect then run on a thread-pool task, so
        /// this method returns without waiting for them.
        /// </summary>
        protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
        {
            base.DoBeginShutDownTasks(sender, eventArgs);

            ProgressReporter saveProgressForwarder = new ProgressReporter(
                LifetimeManagement.OnBeginShutDownProgressCombiner, 80);

            // Subscribing before the task starts lets progress events raised during the final save
            // reach the combiner through the forwarder.
            Singleton<Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged +=
                saveProgressForwarder.ReceiveReport;

            // The number returned by AddReporter is handed to SafeShutdown so that its progress
            // goes to this slot of the combiner.
            int shutdownProgressReporter = LifetimeManagement.OnBeginShutDownProgressCombiner
                .AddReporter(20);

            // as for consoles we would like the xml writes to start as early as possible - but we don't want them 
            // to write the file with an invalid state so they must wait for the other tasks to complete
            Task.Run(delegate
            {
                try
                {
                    // Names the pool thread for debugging output. The finally block clears the
                    // name whether the steps succeed or throw.
                    ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");
                    Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();

                    var safeShutDown =
                        new SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner, shutdownProgressReporter);
                    safeShutDown.RunCommands();

                    // Disconnect from Dsp must be only after the shutdown tasks
                    PRIRORA.AudioEngineLib.AudioEngine.Instance.DisconnectFromDspComputers();
                }
                catch (Exception ex)
                {
                    // Any failure is traced. After a failure the remaining steps are skipped; for
                    // example, a failed save skips both SafeShutdown and the DSP disconnect. The
                    // exception is rethrown only when the process is set so that unhandled
                    // exceptions terminate it.
                    s_trace.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", ex);
                    if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }

        private void AssignerNetworkedInitialisation(InitParameters parameters)
        {
            // Replaces the inherited Assigner with an AddinScopeActivityQueue, the type
            // SaveConnection expects.
            this.Assigner = new AddinScopeActivityQueue(ComponentType.AudioServer);	//create the Assigner: no network yet
        }

        private void AddConnectivityResponder(InitParameters parameters)
        {
            // Runs after the Assigner element; SaveConnection is null before that step.
            SaveConnection.DisableImage();
        }

        private void ProjectServerInitialisation(InitParameters parameters)
        {
            // Sets up the project server. Later steps rely on its Server members, namely Feedback
            // when registering the DSP engine and BackgroundCtrl at shutdown.
            Singleton<Project>.Instance.InitServer();
        }

        private void StartSyncCardService(InitParameters parameters)
        {
            Singleton<SyncCardServiceManager>.Instance.StartSyncCardService();
        }

        private void SyncCardProxyManagerInitialisation(InitParameters parameters)
        {
            // The same surface identity, the main surface with index 1, is used to add the handler
            // and to register the card. This way the adapter manager receives the enumeration
            // response that belongs to that surface.
            var enumerationResponse = Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(ConnectivityMode.MainSurface, 1));

            Singleton<SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(new SurfaceId(ConnectivityMode.MainSurface, 1), enumerationResponse);
        }

        private void TimecodeSetupInit(InitParameters parameters)
        {
            TimecodeSetup.Init();
        }

        private void InitLicenceManager(InitParameters parameters)
        {
            Singleton<LicenceManager>.Instance.Initialise();
        }

        private void InitialiseDspEngine(InitParameters parameters)
        {
            // Passes the boot image paths: a monitor image, and a map from hardware variant to
            // engine boot image. Unknown maps to the same file as the first listed variant. A
            // variant that is absent from this dictionary has no entry here.
            DspEngine.Init(true, Singleton<SystemModel>.Instance.CurrentModel,
                Singleton<SystemSampleRate>.Instance,
                "DspBootCode\\Monitor.rtb",
                new Dictionary<DspHardwareVariant, string>
                {
                    {DspHardwareVariant.Unknown, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"},
                    {DspHardwareVariant.SingleIntelXeonE51650, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"},
                    {DspHardwareVariant.SingleIntelXeonE52697V2, "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb"},
                    {DspHardwareVariant.SingleIntelXeonE51650V2, "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb"},
                    {DspHardwareVariant.SingleIntelXeonE52618LV4, "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb"},
                    {DspHardwareVariant.SingleIntelXeonE52680V4, "DspBootCode\\HardwareVariant8\\DspEngineBoot_HwVar8.rtb"},
                    {DspHardwareVariant.SingleIntelXeonE52695V4, "DspBootCode\\HardwareVariant11\\DspEngineBoot_HwVar11.rtb"},
                    {DspHardwareVariant.SingleIntelXeonGold6230R, "DspBootCode\\HardwareVariant14\\DspEngineBoot_HwVar14.rtb"},
                    {DspHardwareVariant.SingleIntelXeonSilver4210R, "DspBootCode\\HardwareVariant15\\DspEngineBoot_HwVar15.rtb"}
                }, "198.51.100.1", "",
                "", "");
        }

        private void InitialiseDialogService(InitParameters parameters)
        {
            DialogService.CreateService();
        }

        private void ModalDialogInitialisation(InitParameters parameters)
        {
            // Creates the dialog client for the audio server component; this element sits right
            // after the dialog service is created.
            DialogClient.CreateClient(ComponentType.AudioServer);
        }

        private void AddDspEngineToProjectFeedback(InitParameters parameters)
        {
            Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged +=
                DspEngine.DspConnectionHandler;
        }

        private void LocalProjectClientInitialisation(InitParameters parameters)
        {
            ServerClientInit projectClientInit = new ServerClientInit(ComponentType.AudioServer);
            // A server-side client init for the audio server component, passed in as its base
            // ClientInit type.
            Singleton<Project>.Instance.InitClient((ClientInit)projectClientInit);
            // Read only after InitClient returns, so ProjectClient holds the project's client as
            // it stands after initialisation.
            ProjectClient = Singleton<Project>.Instance.Client;
        }

        /// <summary>
        /// The legacy generic storage items the project client loads first and last (the load
        /// order list's "LegacyBeforeLoad" and "LegacyLoadOnly"): the first clears the legacy values
        /// of the previous load, the last applies those the other items found to their functions.
        /// </summary>
        private void RegisterLegacyProjectItems(InitParameters parameters)
        {
            new GenericStorageProjectItemDictionary(Singleton<Project>.Instance.Client,
                new[] { GenericStorageProjectItemType.LegacyBeforeLoad, GenericStorageProjectItemType.LegacyLoadOnly });
        }

        private void InitialiseRehearseModeShowfileHandler(InitParameters parameters)
        {
            FormDictionaryActivityQueue.ClearView();
        }

        private void InitLiveComposerAction(InitParameters parameters)
        {
            ComponentStreamActivityQueue.PublishDeployment();
        }


        private void LinkSoloAndGpiState(InitParameters parameters)
        {
            // Seeds the link with the current broadcast solo state, read through a cast to
            // BoolGenericFunction, and then subscribes it to later changes. If the function is
            // some other type, the cast throws InvalidCastException during this init step.
            SoloGpiLinkFunctions m =
                new SoloGpiLinkFunctions(
                    ((BoolGenericFunction)TempestCentreSection.TheCentreSection.BroadcastSoloModeFunction)
                    .CurrentBoolValue.BoolValue);

            TempestCentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += m.OnBroadcastSoloModeChanged;
        }

        private void InitialiseCueManager(InitParameters parameters)
        {
            var temp = Singleton<CueManager>.Instance; // shouldn't need this but is tidier than suppressing the warning

            // Hooks the sync card adapter manager's ClearAllGpos onto a cue manager event. Both
            // singletons are in use at this point, and the sync card elements ran earlier in the
            // section.
            Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge +=
                Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos;
        }

        private void InitialiseEventManager(InitParameters parameters)
        {
            new EventManagerHelperAssignerFunctions();

            // The explicit cast needs CueManager to implement IIOActionProvider; otherwise it
            // throws InvalidCastException. Because the cue manager is created in the earlier
            // "Automation" element, the event manager receives that instance.
            Singleton<EventManager>.Instance.IOActionProvider = (IIOActionProvider)Singleton<CueManager>.Instance;
            Singleton<EventManager>.Instance.PathAccessor = new EventManagerPathAccess();
        }

        private void InitialiseEmStatusBarListener(InitParameters parameters)
        {
            Singleton<StatusBarMessageListener>.Instance.Init();
        }

        private void InitialiseEmPsuListener(InitParameters parameters)
        {
            Singleton<PsuStatusListener>.Instance.Init();
        }

        private void LoadPresets(InitParameters parameters)
        {
            Singleton<PresetManager>.Instance.Init();
        }

        private void InitialiseCopyManager(InitParameters parameters)
        {
            new CopyManager();
        }

        private void InitialiseDataTransferFunctions(InitParameters parameters)
        {
            // Initialises the data transfer functions with a progress reporter and a stack dumper
            // created for this call.
            Singleton<PRIRORA.RalneRen.Platform.Backup.DataTransferFunctions>.Instance.Init(new DataTransferProgressReporter(),
                new DataTransferStackDumper());
        }

        private void InitialiseBrightnessSettingManager(InitParameters parameters)
        {
            Singleton<BrightnessSettingManager>.Instance.Init();
        }

        private void InitialiseLayerBankSettingManager(InitParameters parameters)
        {
            Singleton<LayerBankSettingManager>.Instance.Init();
        }

        private void LoadLegacyGSSettings(InitParameters parameters)
        {
            // Loads console-level generic storage values first and user-level values second, from
            // their files.
            ConsoleStorageGenericStorage.LoadValuesFromFile();
            UserStorageGenericStorage.LoadValuesFromFile();
        }

        private void InstantiateTelnetAccessFunction(InitParameters parameters)
        {
            var temp = Singleton<TelnetAccessFunction>.Instance;
        }

        private void InitialiseSnmpServices(InitParameters parameters)
        {
            new SnmpServiceManager();
        }
    }
}
