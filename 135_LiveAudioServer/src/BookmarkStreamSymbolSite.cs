/*
 * Builds and orders the startup of a console-hosted audio server application by overriding its
 * base class's init hooks, and also adds to its shutdown. ConfigureInitParameters supplies keyed
 * settings. ConfigureInitOrder puts a timer-resolution section after the console's begin section,
 * fills the main section through NavigateDomain and places a late section from RebuildPartition in
 * the end section. Each init element wraps a small method that mostly starts or configures one
 * singleton, so the order of the AddLast calls is the order the services start. State is shared
 * through the inherited Assigner and ProjectClient members and the project, event manager and cue
 * manager singletons. At shutdown, project saving and DSP disconnection run on a background task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using SsCap = PRIRORA.AudioServer.SystemCapabilities;
using SysPath = System.IO.Path;

namespace LiveAudioServer
{
    using SsEng = PRIRORA.AudioEngineLib;
    using SsProj = PRIRORA.ProjectLib;
    using SsSsm = PRIRORA.SyncCardServer;
    using SsEvt = PRIRORA.EventManagement;
    using SsSys = PRIRORA;
    using AudioServer = PRIRORA.AudioServer;
    using GenericFunctionLib = PRIRORA.GenericFunctionLib;
    using ModalDialogLib = PRIRORA.ModalDialogLib;
    using NetworkDatabaseLib = PRIRORA.NetworkDatabaseLib;
    using NetworkTypes = PRIRORA.NetworkTypes;
    using NetworkUtils = PRIRORA.NetworkUtils;
    using SnmpService = PRIRORA.SnmpService;
    using RalneRen = PRIRORA.RalneRen;
    using TalbeVik = PRIRORA.TalbeVik;
    using UtilsLib = PRIRORA.UtilsLib;

    /// <summary>
    /// Application class whose init and shutdown hooks are overridden here. Later steps depend on
    /// earlier ones: the Assigner from the "Assigner" step is read by the "Connectivity" and "Start
    /// Name Service" steps.
    /// </summary>
    internal class BookmarkStreamSymbolSite : AudioServer.Initialisation.AudioServerApp
    {
        public BookmarkStreamSymbolSite()
        { }

        /// <summary>
        /// The `as` cast yields null until JoinEditor has assigned Assigner, or if Assigner holds
        /// another type. FormatAssistant and FindDockingPane dereference it straight away, so they
        /// must run after JoinEditor.
        /// </summary>
        public RegistryEventArgsSymbolSite BatchBuildComponent
        {
            get { return Assigner as RegistryEventArgsSymbolSite; }
        }

        protected override void ConfigureInitParameters()
        {
            // The base parameters are added first, so the keys below join the inherited set. Keys
            // follow a "Section.Setting" pattern naming the init step that reads them.
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("AddConsoleInitSections.HasProjectClient", true);
            InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", true);

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "AudioServer");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2324);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", NetworkUtils.Platform.DetectionScope.ApplicationServer);
            InitParameters.AddParameter("DetectNetworkAdapters.ShouldRestorePhysicalAdapters", true);
            InitParameters.AddParameter("DetectNetworkAdapters.TryFixAdapterErrorStatus", true);
            InitParameters.AddParameter("DetectNetworkAdapters.SaveAdapterSelectionOnDisk", true);

            InitParameters.AddParameter("DisplaySystemInformation.Required", true);

            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkDatabaseLib.NetworkComponentType.AudioServer);

            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            // The L suffix makes the arithmetic run in long, because 7 * 1024^3 = 7,516,192,768
            // would overflow int.
            const long k7Gig = 7L * 1024 * 1024 * 1024;
            // 7,516,192,768 * 0.85 = 6,388,763,852.8, and the cast to long truncates this to
            // 6,388,763,852 bytes.
            const long k85PcGig = (long)(k7Gig * 0.85);
            const long kMeg = 1024 * 1024;
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", k7Gig);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", k85PcGig);
            // kMeg * 100 = 104,857,600 bytes. The GC delta on the next line is kMeg * 400 =
            // 419,430,400 bytes. Both fit in int, but the const is long, so the value passed is
            // long.
            InitParameters.AddParameter("GarbageTest.PhysicalMemoryTraceDelta", kMeg * 100);
            InitParameters.AddParameter("GarbageTest.GcMemoryTraceDelta", kMeg * 400);
        }

        protected override void ConfigureInitOrder()
        {
            // The base call must come first because it creates the sections that the
            // Get...InitSection calls below look up and insert into.
            base.ConfigureInitOrder();

            var setTimerResolution = new TalbeVik.InitSection("LiveAudioServerApp.Begin", false);
            setTimerResolution.AddLast(CreateInitElement("SetSystemTimerResolution", SetSystemTimerResolution));

            // Placing this section right after the console's begin section sets the timer
            // resolution before any main-section service starts.
            TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), setTimerResolution);

            NavigateDomain(GetConsoleAppMainInitSection());

            var midInit = new TalbeVik.InitSection("LiveAudioServerApp.MidEndInit", false);
            // The mid section is built before it is inserted, so its elements are in place when
            // the end section takes it.
            RebuildPartition(midInit);

            var endInit = GetConsoleAppEndInitSection();
            // The section is placed after the element named "StartThreadTest". Name service,
            // process priority, cue and event threads, authentication and patch routing therefore
            // start only after the whole main section has run.
            endInit.AddAfter("StartThreadTest", midInit);
        }

        /// <summary>
        /// Appends the main-section steps in execution order, with progress reporters between
        /// groups. Visible dependencies include: "Project Server" (InitServer) comes before the
        /// steps that use Project.Server or InitClient. "Start Sync Card Service" comes before the
        /// proxy handler is added. "Timecode" Init comes before "Timecode Settings" LateInit.
        /// "Local Project Client" comes before "Project Set Ready For Load".
        /// </summary>
        private void NavigateDomain(TalbeVik.InitSection activeSession)
        {
            activeSession.AddLast(CreateInitElement("Early Static Construction", SelectMemory));
            activeSession.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types", AttachControl));
            activeSession.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types", HideResource));

            activeSession.AddLast(CreateInitProgressReporter(20));

            // Creates the Assigner, which the next "Connectivity" step and the later name-service
            // step read through BatchBuildComponent.
            activeSession.AddLast(CreateInitElement("Assigner", JoinEditor));
            activeSession.AddLast(CreateInitElement("Project Server", ReduceDatabase));
            activeSession.AddLast(CreateInitElement("Connectivity", FormatAssistant));
            activeSession.AddLast(CreateInitElement("Start Sync Card Service", PrintToolbox));
            activeSession.AddLast(CreateInitElement("Sync Card Proxy Manager", DetachControl));
            activeSession.AddLast(CreateInitElement("Timecode", CleanDisk));
            activeSession.AddLast(CreateInitElement("Init Licence Manager", CleanServer));
            activeSession.AddLast(CreateInitElement("DSP Engine", CheckWindow));
            activeSession.AddLast(CreateInitElement("Modal Dialogue Service", ProcessPlugin));
            activeSession.AddLast(CreateInitElement("Modal Dialogue Manager", CloseView));
            activeSession.AddLast(CreateInitElement("Register DSP Engine With Project", BatchBuildQueue));
            activeSession.AddLast(CreateInitElement("Local Project Client", ChangeBuilder));
            activeSession.AddLast(CreateInitElement("Generic Storage Legacy Project Items", BatchBuildActivity));

            activeSession.AddLast(CreateInitProgressReporter(40));

            activeSession.AddLast(CreateInitElement("Live Composition Preparation", RebuildStub));

            // The shared audio-server steps from the base class are spliced in here. They
            // therefore run after live composition preparation and before the solo GPI link.
            AddCommonAudioServerEntriesToInitSection(activeSession);

            activeSession.AddLast(CreateInitElement("Solo GPI Link", GeneratePath));
            activeSession.AddLast(CreateInitElement("Automation", LoadFunction));
            activeSession.AddLast(CreateInitElement("Event Management", RemoveOutline));
            activeSession.AddLast(CreateInitElement("Initialise EM StatusBar Listener", ChangeAction));
            activeSession.AddLast(CreateInitElement("Initialise EM PSU Listener", DetachTemplate));
            activeSession.AddLast(CreateInitElement("Presets", CopyRegistry));
            activeSession.AddLast(CreateInitElement("CopyManager", CleanLine));
            activeSession.AddLast(CreateInitElement("Data Transfer Functions", CopyDialog));
            activeSession.AddLast(CreateInitElement("Brightness Settings", ProcessNetwork));
            activeSession.AddLast(CreateInitElement("LayerBank Settings", DisposeConfig));

            activeSession.AddLast(CreateInitProgressReporter(70));

            activeSession.AddLast(CreateInitElement("Timecode Settings", FreeReference));

            activeSession.AddLast(CreateInitElement("CSGS/USGS Load", TogglePartition));
            activeSession.AddLast(CreateInitElement("Project Set Ready For Load", AllocateEditor));
            activeSession.AddLast(CreateInitElement("Telnet Access Function", NavigateTextFile));
            activeSession.AddLast(CreateInitElement("Snmp Service Manager", DisposeAssembly));
            activeSession.AddLast(CreateInitElement("Snmp Manager", DisablePlugin));
        }

        /// <summary>
        /// Fills the section that runs late in the end phase. Its thread-starting steps rely on the
        /// cue manager and event manager having been configured by the main section's "Automation"
        /// and "Event Management" steps.
        /// </summary>
        private void RebuildPartition(TalbeVik.InitSection activeSession)
        {
            activeSession.AddLast(CreateInitElement("Start Name Service", FindDockingPane));
            activeSession.AddLast(CreateInitElement("Set Process Priority", ToggleAspect));
            activeSession.AddLast(CreateInitElement("Start Cue Manager checking for changes", UpdateEditor));
            activeSession.AddLast(CreateInitElement("Start Event Manager threads", CloseTextFile));
            activeSession.AddLast(CreateInitElement("Start Authentication Service", PublishAspect));
            activeSession.AddLast(CreateInitElement("Init Patch Routing", SortStream));
        }

        /// <summary>
        /// Every init method takes the InitParameters it is handed, and none of the methods shown
        /// here reads it.
        /// </summary>
        private static void SelectMemory(TalbeVik.InitParameters activeSession)
        {
            AudioServer.Initialisation.AudioServerApp.DoEarlyStaticConstruction();
        }

        private static void AttachControl(TalbeVik.InitParameters activeSession)
        {
            SsSys.TempestDante.JalveVik.RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes();
        }

        private static void HideResource(TalbeVik.InitParameters activeSession)
        {
            SsSys.ConsoleIO.ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes();
        }

        private void ReduceDatabase(TalbeVik.InitParameters activeSession)
        {
            UtilsLib.Singleton<SsProj.Project>.Instance.InitServer();
        }

        private static void PrintToolbox(TalbeVik.InitParameters activeSession)
        {
            UtilsLib.Singleton<SsSsm.SyncCardServiceManager>.Instance.StartSyncCardService();
        }

        /// <summary>
        /// Two equal SurfaceId values are built, each with the default connectivity mode and 1. The
        /// proxy id that AddSyncCardHandler returns is passed to the adapter manager, so the card
        /// registered with the adapter is bound to the handler just added.
        /// </summary>
        private static void DetachControl(TalbeVik.InitParameters activeSession)
        {
            // Needs PrintToolbox to have started the sync card service first, which the init order
            // guarantees.
            var syncCardProxyId = UtilsLib.Singleton<SsSsm.SyncCardServiceManager>.Instance.AddSyncCardHandler(new NetworkTypes.SurfaceId(default(NetworkTypes.ConnectivityMode), 1));
            UtilsLib.Singleton<SsSys.SyncCardAdapterLib.SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(
                                                                                          new NetworkTypes.SurfaceId(default(NetworkTypes.ConnectivityMode), 1),
                                                                                          syncCardProxyId);
        }

        private static void CleanDisk(TalbeVik.InitParameters activeSession)
        {
            AudioServer.TimecodeLib.TimecodeSetup.Init();
        }

        private static void CleanServer(TalbeVik.InitParameters activeSession)
        {
            UtilsLib.Singleton<AudioServer.LicenceManager.LicenceManager>.Instance.Initialise();
        }

        private static void CheckWindow(TalbeVik.InitParameters activeSession)
        {
            // Maps each supported DSP hardware variant to a relative boot image path. Variant1 and
            // Variant1v2 share the HwVar1 image. The dictionary is built fresh on each call, and
            // this step runs once during init.
            var sDspBootCodeMap = new Dictionary<NetworkTypes.DspHardwareVariant, string>
                                      {
                                          {NetworkTypes.DspHardwareVariant.Variant1, @"DspBootCode\HardwareVariant1\DspEngineBoot_HwVar1.rtb"},
                                          {NetworkTypes.DspHardwareVariant.Variant1v2, @"DspBootCode\HardwareVariant1\DspEngineBoot_HwVar1.rtb"},
                                          {NetworkTypes.DspHardwareVariant.Variant2, @"DspBootCode\HardwareVariant2\DspEngineBoot_HwVar2.rtb"},
                                          {NetworkTypes.DspHardwareVariant.Variant3, @"DspBootCode\HardwareVariant3\DspEngineBoot_HwVar3.rtb"},
                                          {NetworkTypes.DspHardwareVariant.Variant7, @"DspBootCode\HardwareVariant7\DspEngineBoot_HwVar7.rtb"},
                                          {NetworkTypes.DspHardwareVariant.Variant8, @"DspBootCode\HardwareVariant8\DspEngineBoot_HwVar8.rtb"},
                                          {NetworkTypes.DspHardwareVariant.Variant11, @"DspBootCode\HardwareVariant11\DspEngineBoot_HwVar11.rtb"},
                                          {NetworkTypes.DspHardwareVariant.Variant14, @"DspBootCode\HardwareVariant14\DspEngineBoot_HwVar14.rtb"},
                                          {NetworkTypes.DspHardwareVariant.Variant15, @"DspBootCode\HardwareVariant15\DspEngineBoot_HwVar15.rtb"},
                                      };
            // Passes the current system model, the sample-rate singleton, the monitor boot image
            // and the variant map into the DSP engine's initialisation.
            AudioServer.AudioUtilsLib.DspEngine.Init(true,
                                                     UtilsLib.Singleton<SsCap.SystemModel>.Instance.CurrentModel,
                                                     UtilsLib.Singleton<AudioServer.Settings.SystemSampleRate>.Instance,
                                                     @"DspBootCode\Monitor.rtb",
                                                     sDspBootCodeMap,
                                                     "198.51.100.1",
                                                     String.Empty,
                                                     String.Empty,
                                                     String.Empty);
        }

        private static void ProcessPlugin(TalbeVik.InitParameters activeSession)
        {
            ModalDialogLib.Network.DialogService.CreateService();
        }

        private static void CloseView(TalbeVik.InitParameters activeSession)
        {
            ModalDialogLib.Network.DialogClient.CreateClient(NetworkTypes.ComponentType.AudioServer);
        }

        /// <summary>
        /// Routes project command-execution state changes to the DSP engine's connection handler.
        /// Project.Server must already exist, which the earlier "Project Server" step guarantees.
        /// </summary>
        private void BatchBuildQueue(TalbeVik.InitParameters activeSession)
        {
            UtilsLib.Singleton<SsProj.Project>.Instance.Server.Feedback.CommandExecutionStatechanged
                += AudioServer.AudioUtilsLib.DspEngine.DspConnectionHandler;
        }

        private void ChangeBuilder(TalbeVik.InitParameters activeSession)
        {
            // The connectivity object is created for the AudioServer component type and given to
            // the project's client initialisation.
            var connectivity = new PartitionSymbolSite(NetworkTypes.ComponentType.AudioServer);
            UtilsLib.Singleton<SsProj.Project>.Instance.InitClient(connectivity);
            // ProjectClient is set only after InitClient, so it receives the client that
            // InitClient set up.
            ProjectClient = UtilsLib.Singleton<SsProj.Project>.Instance.Client;
        }

        private void FindDockingPane(TalbeVik.InitParameters activeSession)
        {
            BatchBuildComponent.MasterConnectivity.InitNameService();
        }

        private void JoinEditor(TalbeVik.InitParameters activeSession)
        {
            // Setting Assigner is what makes BatchBuildComponent non-null for later steps.
            Assigner = new RegistryEventArgsSymbolSite(NetworkTypes.ComponentType.AudioServer);
        }

        private void FormatAssistant(TalbeVik.InitParameters activeSession)
        {
            BatchBuildComponent.ConnectAssistant();
        }

        private static void RebuildStub(TalbeVik.InitParameters activeSession)
        {
            ControlResolverSymbolSite.TogglePlugin();
        }

        private static void GeneratePath(TalbeVik.InitParameters activeSession)
        {
            // The handler is seeded with the current broadcast solo mode value. It then follows
            // later changes through the event subscription, which is the only reference kept to
            // it.
            var handler = new IconOptionsSymbolSite(AudioServer.CentreSectionLib.CentreSection.TheCentreSection.BroadcastSoloModeFunction.CurrentBoolValue.BoolValue);
            AudioServer.CentreSectionLib.CentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += handler.SaveStream;
        }

        private static void LoadFunction(TalbeVik.InitParameters activeSession)
        {
            AudioServer.CueAutomation.CueManager cuemanager = UtilsLib.Singleton<AudioServer.CueAutomation.CueManager>.Instance;
            // Hooks the sync card adapter manager's ClearAllGpos to this CueManager event, so the
            // adapter manager clears GPOs whenever the cue manager raises it.
            UtilsLib.Singleton<AudioServer.CueAutomation.CueManager>.Instance.ProjectClearGpioClearTempBodge +=
                UtilsLib.Singleton<SsSys.SyncCardAdapterLib.SyncCardAdapterManager>.Instance.ClearAllGpos;
        }

        private static void RemoveOutline(TalbeVik.InitParameters activeSession)
        {
            // The object is constructed and not stored, so any effect of this step comes from its
            // constructor.
            new AudioServer.EventManagement.EventManagerHelperAssignerFunctions();

            // The event manager takes the cue manager singleton as its IO action provider.
            // CloseTextFile later starts the event manager's threads.
            UtilsLib.Singleton<SsEvt.EventManager>.Instance.IOActionProvider = UtilsLib.Singleton<AudioServer.CueAutomation.CueManager>.Instance;
            UtilsLib.Singleton<SsEvt.EventManager>.Instance.PathAccessor = new AudioServer.EventManagement.EventManagerPathAccess();
        }

        private static void ChangeAction(TalbeVik.InitParameters activeSession)
        {
            UtilsLib.Singleton<AudioServer.EventManagement.StatusBarMessageListener>.Instance.Init();
        }

        private static void DetachTemplate(TalbeVik.InitParameters activeSession)
        {
            UtilsLib.Singleton<AudioServer.EventManagement.PsuStatusListener>.Instance.Init();
        }

        private static void CopyRegistry(TalbeVik.InitParameters activeSession)
        {
            UtilsLib.Singleton<AudioServer.Presets.PresetManager>.Instance.Init();
        }

        private static void CleanLine(TalbeVik.InitParameters activeSession)
        {
            // Constructed and not kept, so only its constructor has any effect.
            new AudioServer.AudioUtils.CopyManager();
        }

        private static void CopyDialog(TalbeVik.InitParameters activeSession)
        {
            // Gives the data transfer functions a progress reporter and a stack dumper before
            // anything else uses them.
            UtilsLib.Singleton<RalneRen.Platform.Backup.DataTransferFunctions>.Instance
                .Init(new AudioServer.DataTransferProgressReporter(), new AudioServer.DataTransferStackDumper());
        }

        private static void ProcessNetwork(TalbeVik.InitParameters activeSession)
        {
            UtilsLib.Singleton<AudioServer.Settings.BrightnessSettingManager>.Instance.Init();
        }

        private static void DisposeConfig(TalbeVik.InitParameters activeSession)
        {
            UtilsLib.Singleton<AudioServer.Settings.LayerBankSettingManager>.Instance.Init();
        }

        private static void FreeReference(TalbeVik.InitParameters activeSession)
        {
            AudioServer.TimecodeLib.TimecodeSetup.LateInit();
        }

        private static void TogglePartition(TalbeVik.InitParameters activeSession)
        {
            // Console storage values are loaded before user storage values.
            GenericFunctionLib.ConsoleStorageGenericStorage.LoadValuesFromFile();
            GenericFunctionLib.UserStorageGenericStorage.LoadValuesFromFile();
        }

        private static void AllocateEditor(TalbeVik.InitParameters activeSession)
        {
            // Depends on ChangeBuilder having initialised the project client earlier in the same
            // section.
            UtilsLib.Singleton<SsProj.Project>.Instance.SetClientReadyForLoad();
        }

        private static void NavigateTextFile(TalbeVik.InitParameters activeSession)
        {
            // The step consists only of obtaining the telnet access function's singleton instance.
            AudioServer.Utils.TelnetAccessFunction telnetAccessFunction = UtilsLib.Singleton<AudioServer.Utils.TelnetAccessFunction>.Instance;
        }

        private static void DisposeAssembly(TalbeVik.InitParameters activeSession)
        {
            // Constructed and not kept, like the SNMP manager in the next step.
            new SnmpService.SnmpServiceManager();
        }

        private static void DisablePlugin(TalbeVik.InitParameters activeSession)
        {
            // The SNMP manager is built over the live object store that BuildObjectStore returns.
            new SsSys.Snmp.SnmpManager(SsSys.Snmp.BuildObjectStore.GetLiveObjectStore());
        }

        private static void ToggleAspect(TalbeVik.InitParameters activeSession)
        {
            // Raises the priority of the whole process, not only the calling thread, to
            // AboveNormal.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
        }

        private static void UpdateEditor(TalbeVik.InitParameters activeSession)
        {
            // Starts the cue manager's threads after its automation event hook was attached in the
            // main section.
            UtilsLib.Singleton<AudioServer.CueAutomation.CueManager>.Instance.StartThreads();
        }

        private static void CloseTextFile(TalbeVik.InitParameters activeSession)
        {
            UtilsLib.Singleton<SsEvt.EventManager>.Instance.StartThreads();
        }

        private static void PublishAspect(TalbeVik.InitParameters activeSession)
        {
            SsSys.NetworkAuthentication.AuthenticationDatabase.Instance.StartAuthenticationService();
        }

        private static void SortStream(TalbeVik.InitParameters activeSession)
        {
            // Patch routing setup happens in this constructor, and no reference to the object is
            // kept.
            new SsSys.PatchRouting.PatchRoutingInit();
        }

        #region Other methods

        protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
        {
            // The base shutdown work runs first, then the project save and DSP disconnection are
            // queued.
            base.DoBeginShutDownTasks(sender, eventArgs);

            // Background save progress from the project server is forwarded into the
            // begin-shutdown progress combiner with 80, and the DSP part is registered separately
            // with 20.
            var projectProgress = new UtilsLib.ProgressEventForwarder(UtilsLib.LifetimeManagement.OnBeginShutDownProgressCombiner, 80);
            // This subscription stays in place for the rest of the process, so every later
            // background save progress change is forwarded.
            UtilsLib.Singleton<SsProj.Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += projectProgress.UpdateProgress;

            var dspProgressEnd = UtilsLib.LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);


            // The work runs on a thread-pool task, and this method returns without waiting for it
            // to finish.
            Task.Run(() =>
                     {
                         try
                         {
                             // Names the pool thread for diagnostics, and the finally block clears
                             // the name before the thread goes back to the pool.
                             UtilsLib.ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");
                             // The final project save happens before the safe-shutdown commands
                             // run. The DSP computers are disconnected last, after both have
                             // finished.
                             UtilsLib.Singleton<SsProj.Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
                             // SafeShutdown reports into the same combiner through the
                             // dspProgressEnd reporter registered above.
                             new SsProj.SafeShutdown(UtilsLib.LifetimeManagement.OnBeginShutDownProgressCombiner, dspProgressEnd).RunCommands();
                             SsEng.AudioEngine.Instance.DisconnectFromDspComputers();
                         }
                         catch (Exception e)
                         {
                             // Each exception from the three shutdown steps is logged with its
                             // full details before the rethrow decision.
                             s_trace.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", e);
                             if (UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                             {
                                 // Rethrows only when unhandled exceptions are set to terminate
                                 // the process. Otherwise the exception stops here after being
                                 // logged.
                                 throw;
                             }
                         }
                         finally
                         {
                             UtilsLib.ThreadManager.ClearDebugName();
                         }
                     });
        }

        #endregion
    }
}
