/*
 * Configures and orders the start-up and shutdown of an audio server process built on
 * AudioServerApp. ConfigureInitParameters seeds typed, dotted-key parameters. ConfigureInitOrder
 * then places named init elements into the base class's begin, main and end sections, and most
 * elements are one-line wrappers that initialise or start a singleton. The order of the elements
 * carries the dependencies between them: CreateAssigner must run before anything that reads
 * AudioServer, and the project server and client steps come before the steps that use them.
 * DoBeginShutDownTasks moves the final save, the shutdown commands and the DSP disconnect onto a
 * worker task that reports into the shutdown progress combiner.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Misc;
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
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.PatchRouting;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.Backup;
using PRIRORA.Snmp;
using PRIRORA.SnmpService;
using PRIRORA.TalbeVik;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardServer;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace LiveAudioServer
{
  partial class LiveAudioServerApp : AudioServerApp
  {
    public LiveAudioServerApp()
    {
    }

    /// <summary>
    /// The `as` cast gives null while Assigner is unset or holds another Assigner type, so
    /// InitConnectivity and StartNameService depend on CreateAssigner having run first.
    /// </summary>
    public AudioServerAssigner AudioServer => this.Assigner as AudioServerAssigner;

    /// <summary>
    /// The base parameters are registered first, and the entries below follow them. Each key is a
    /// dotted string paired with a typed default value.
    /// </summary>
    protected override void ConfigureInitParameters()
    {
      base.ConfigureInitParameters();
      this.InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);
      this.InitParameters.AddParameter<bool>("AddConsoleInitSections.HasProjectClient", true);
      this.InitParameters.AddParameter<bool>("AddConsoleInitSections.HasTelnetAccessControl", true);
      this.InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "AudioServer");
      this.InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2324);
      this.InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);
      this.InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.OnlyPhysicalAdapters);
      this.InitParameters.AddParameter<bool>("DetectNetworkAdapters.ShouldRestorePhysicalAdapters", true);
      this.InitParameters.AddParameter<bool>("DetectNetworkAdapters.TryFixAdapterErrorStatus", true);
      this.InitParameters.AddParameter<bool>("DetectNetworkAdapters.SaveAdapterSelectionOnDisk", true);
      this.InitParameters.AddParameter<bool>("DisplaySystemInformation.Required", true);
      this.InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.AudioServer);
      this.InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
      this.InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);
      // 7516192768 bytes is exactly 7 × 1024³. The normal level is 85% of it, and the cast
      // truncates the fraction: 7516192768 × 0.85 = 6388763852.8, which becomes 6388763852.
      long highMemoryUse = 7516192768L;
      long normalMemoryUse = (long) (highMemoryUse * 0.85);
      this.InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMemoryUse);
      this.InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemoryUse);
      // The two trace deltas are 100 × 1024 × 1024 = 104857600 bytes for physical memory and 400 ×
      // 1024 × 1024 = 419430400 bytes for GC memory.
      this.InitParameters.AddParameter<long>("GarbageTest.PhysicalMemoryTraceDelta", 100L * 1024L * 1024L);
      this.InitParameters.AddParameter<long>("GarbageTest.GcMemoryTraceDelta", 400L * 1024L * 1024L);
    }

    /// <summary>
    /// The base order has to exist first, because the begin, main and end sections fetched below
    /// come from it.
    /// </summary>
    protected override void ConfigureInitOrder()
    {
      base.ConfigureInitOrder();
      InitSection section1 = new InitSection("LiveAudioServerApp.Begin", false);
      section1.AddLast((IPerformsInit) this.CreateInitElement("SetSystemTimerResolution", new InitElementImpl(this.SetSystemTimerResolution)));
      // The new section goes directly after the console begin section, so SetSystemTimerResolution
      // runs before any element of the main section.
      this.TopLevelInitSection.AddAfter(this.GetConsoleAppBeginInitSection(), (IPerformsInit) section1);
      this.AddMainInitElements(this.GetConsoleAppMainInitSection());
      InitSection section3 = new InitSection("LiveAudioServerApp.MidEndInit", false);
      this.AddMidEndInitElements(section3);
      // The mid-end section is inserted after the element named "StartThreadTest" in the end
      // section, so that element must already exist there. Everything in the mid-end section runs
      // once all of the main section has finished.
      this.GetConsoleAppEndInitSection().AddAfter("StartThreadTest", (IPerformsInit) section3);
    }

    /// <summary>
    /// Elements run in the order they are appended, and later steps rely on the state set up by
    /// earlier ones. The progress reporters at 20, 40 and 70 mark the points reached between
    /// groups.
    /// </summary>
    private void AddMainInitElements(InitSection section)
    {
      section.AddLast((IPerformsInit) this.CreateInitElement("Early Static Construction", new InitElementImpl(LiveAudioServerApp.EarlyStaticConstruction)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Register Assigner EventArgs For Dante Types", new InitElementImpl(LiveAudioServerApp.RegisterDanteEventArgs)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Register Assigner EventArgs For IO Net Types", new InitElementImpl(LiveAudioServerApp.RegisterSolraLorEventArgs)));
      section.AddLast((IPerformsInit) this.CreateInitProgressReporter(20));
      // CreateAssigner comes before Connectivity because InitConnectivity reads this.AudioServer,
      // which stays null until Assigner is set.
      section.AddLast((IPerformsInit) this.CreateInitElement("Assigner", new InitElementImpl(this.CreateAssigner)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Project Server", new InitElementImpl(LiveAudioServerApp.InitProjectServer)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Connectivity", new InitElementImpl(this.InitConnectivity)));
      // The sync card service is started before the proxy manager step, which registers a handler
      // with that same service.
      section.AddLast((IPerformsInit) this.CreateInitElement("Start Sync Card Service", new InitElementImpl(LiveAudioServerApp.StartSyncCardService)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Sync Card Proxy Manager", new InitElementImpl(LiveAudioServerApp.InitSyncCardProxyManager)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Timecode", new InitElementImpl(LiveAudioServerApp.InitTimecode)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Init Licence Manager", new InitElementImpl(LiveAudioServerApp.InitLicenceManager)));
      section.AddLast((IPerformsInit) this.CreateInitElement("DSP Engine", new InitElementImpl(LiveAudioServerApp.InitDspEngine)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Modal Dialogue Service", new InitElementImpl(LiveAudioServerApp.CreateDialogService)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Modal Dialogue Manager", new InitElementImpl(LiveAudioServerApp.CreateDialogClient)));
      // This step subscribes to Project.Server.Feedback, so it must stay after "Project Server",
      // which calls InitServer.
      section.AddLast((IPerformsInit) this.CreateInitElement("Register DSP Engine With Project", new InitElementImpl(LiveAudioServerApp.RegisterDspEngineWithProject)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Local Project Client", new InitElementImpl(this.InitLocalProjectClient)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Generic Storage Legacy Project Items", new InitElementImpl(LiveAudioServerApp.SaveMenu)));
      section.AddLast((IPerformsInit) this.CreateInitProgressReporter(40));
      section.AddLast((IPerformsInit) this.CreateInitElement("Live Composition Preparation", new InitElementImpl(LiveAudioServerApp.PrepareLiveComposition)));
      // The shared audio server entries from the base class go in at this point, after the project
      // client and the composition preparation, and before the solo link and automation steps.
      this.AddCommonAudioServerEntriesToInitSection(section);
      section.AddLast((IPerformsInit) this.CreateInitElement("Solo GPI Link", new InitElementImpl(LiveAudioServerApp.InitSoloGpiLink)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Automation", new InitElementImpl(LiveAudioServerApp.InitAutomation)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Event Management", new InitElementImpl(LiveAudioServerApp.InitEventManagement)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Initialise EM StatusBar Listener", new InitElementImpl(LiveAudioServerApp.InitStatusBarListener)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Initialise EM PSU Listener", new InitElementImpl(LiveAudioServerApp.InitPsuListener)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Presets", new InitElementImpl(LiveAudioServerApp.InitPresets)));
      section.AddLast((IPerformsInit) this.CreateInitElement("CopyManager", new InitElementImpl(LiveAudioServerApp.CreateCopyManager)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Data Transfer Functions", new InitElementImpl(LiveAudioServerApp.InitDataTransferFunctions)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Brightness Settings", new InitElementImpl(LiveAudioServerApp.InitBrightnessSettings)));
      section.AddLast((IPerformsInit) this.CreateInitElement("LayerBank Settings", new InitElementImpl(LiveAudioServerApp.InitLayerBankSettings)));
      section.AddLast((IPerformsInit) this.CreateInitProgressReporter(70));
      section.AddLast((IPerformsInit) this.CreateInitElement("Timecode Settings", new InitElementImpl(LiveAudioServerApp.LateInitTimecode)));
      section.AddLast((IPerformsInit) this.CreateInitElement("CSGS/USGS Load", new InitElementImpl(LiveAudioServerApp.LoadGenericStorage)));
      // This is placed after the generic storage load and the settings managers, so the client is
      // flagged ready only once those values are in place.
      section.AddLast((IPerformsInit) this.CreateInitElement("Project Set Ready For Load", new InitElementImpl(LiveAudioServerApp.SetProjectReadyForLoad)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Telnet Access Function", new InitElementImpl(LiveAudioServerApp.InitTelnetAccessFunction)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Snmp Service Manager", new InitElementImpl(LiveAudioServerApp.CreateSnmpServiceManager)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Snmp Manager", new InitElementImpl(LiveAudioServerApp.CreateSnmpManager)));
    }

    /// <summary>
    /// These steps start the name service, raise the process priority, start the worker threads,
    /// and then bring up authentication and patch routing. All of them come after the main section
    /// has built the objects they use.
    /// </summary>
    private void AddMidEndInitElements(InitSection section)
    {
      section.AddLast((IPerformsInit) this.CreateInitElement("Start Name Service", new InitElementImpl(this.StartNameService)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Set Process Priority", new InitElementImpl(LiveAudioServerApp.SetProcessPriority)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Start Cue Manager checking for changes", new InitElementImpl(LiveAudioServerApp.StartCueManagerThreads)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Start Event Manager threads", new InitElementImpl(LiveAudioServerApp.StartEventManagerThreads)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Start Authentication Service", new InitElementImpl(LiveAudioServerApp.StartAuthenticationService)));
      section.AddLast((IPerformsInit) this.CreateInitElement("Init Patch Routing", new InitElementImpl(LiveAudioServerApp.InitPatchRouting)));
    }

    /// <summary>
    /// The base shutdown tasks run first. The rest is handed to Task.Run, so this method returns
    /// before the save and disconnect have finished.
    /// </summary>
    protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
    {
      base.DoBeginShutDownTasks(sender, eventArgs);
      // Background save progress is forwarded into the shutdown combiner with weight 80, and the
      // safe shutdown commands get their own reporter with weight 20 on the next line.
      ProgressEventForwarder eventForwarder = new ProgressEventForwarder(LifetimeManagement.OnBeginShutDownProgressCombiner, 80);
      // The handler is attached before the task starts, so that progress from
      // DoFinalBackgroundCheckAndSave reaches the combiner.
      Singleton<Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += new EventHandler<ProgressEventArgs>(eventForwarder.UpdateProgress);
      int beginShutdownProgressID = LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);
      Task.Run(() =>
      {
        try
        {
          ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");
          // The final save runs before the shutdown commands and the DSP disconnect, while the
          // project server and the DSP links are still up.
          Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
          new SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner, beginShutdownProgressID).RunCommands();
          AudioEngine.Instance.DisconnectFromDspComputers();
        }
        catch (Exception ex)
        {
          // The exception is traced, and it is rethrown only when
          // ProcessUtil.UnhandledExceptionsTerminateProcess is set. Otherwise shutdown continues
          // with the later steps of this block skipped.
          PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", ex);
          if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            throw;
        }
        finally
        {
          // This sits in finally so the debug name is cleared on both the success path and the
          // exception path.
          ThreadManager.ClearDebugName();
        }
      });
    }

    private static void EarlyStaticConstruction(InitParameters parameters) => LiveAudioServerApp.DoEarlyStaticConstruction();

    private static void RegisterDanteEventArgs(InitParameters parameters) => RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes();

    private static void RegisterSolraLorEventArgs(InitParameters parameters) => ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes();

    /// <summary>
    /// Assigner is set to an AudioServerAssigner here, and that is what the AudioServer property
    /// casts back to.
    /// </summary>
    private void CreateAssigner(InitParameters parameters) => this.Assigner = (Assigner) new AudioServerAssigner(ComponentType.AudioServer);

    private void InitConnectivity(InitParameters parameters) => this.AudioServer.CleanStream();

    private static void InitProjectServer(InitParameters parameters) => Singleton<Project>.Instance.InitServer();

    private static void StartSyncCardService(InitParameters parameters) => Singleton<SyncCardServiceManager>.Instance.StartSyncCardService();

    /// <summary>
    /// The arguments are evaluated first, so AddSyncCardHandler registers a handler for server
    /// surface 1 before FindAdapterAndRegisterCard receives its result. Both calls use the same
    /// SurfaceId, with mode Server and index 1.
    /// </summary>
    private static void InitSyncCardProxyManager(InitParameters parameters) => Singleton<SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(new SurfaceId(ConnectivityMode.Server, 1), Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(ConnectivityMode.Server, 1)));

    private static void InitTimecode(InitParameters parameters) => TimecodeSetup.Init();

    private static void InitLicenceManager(InitParameters parameters) => Singleton<LicenceManager>.Instance.Initialise();

    /// <summary>
    /// The engine receives the current system model, the sample-rate provider and a monitor boot
    /// file, plus a table that picks a boot file per hardware variant. A16_D16 and A32 share the
    /// variant 1 file, and each other variant has its own file. A variant with no entry in this
    /// table has no boot file here.
    /// </summary>
    private static void InitDspEngine(InitParameters parameters) => DspEngine.Init(true, Singleton<SystemModel>.Instance.CurrentModel, (ISystemSampleRateProvider) Singleton<SystemSampleRate>.Instance, "DspBootCode\\Monitor.rtb", new Dictionary<DspHardwareVariant, string>()
    {
      {
        DspHardwareVariant.A16_D16,
        "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"
      },
      {
        DspHardwareVariant.A32,
        "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb"
      },
      {
        DspHardwareVariant.Blacklight,
        "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb"
      },
      {
        DspHardwareVariant.BlacklightMonitor,
        "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb"
      },
      {
        DspHardwareVariant.D64,
        "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb"
      },
      {
        DspHardwareVariant.ZenleLin,
        "DspBootCode\\HardwareVariant8\\DspEngineBoot_HwVar8.rtb"
      },
      {
        DspHardwareVariant.DanteStageBox,
        "DspBootCode\\HardwareVariant11\\DspEngineBoot_HwVar11.rtb"
      },
      {
        DspHardwareVariant.BlacklightII,
        "DspBootCode\\HardwareVariant14\\DspEngineBoot_HwVar14.rtb"
      },
      {
        DspHardwareVariant.GPIO32,
        "DspBootCode\\HardwareVariant15\\DspEngineBoot_HwVar15.rtb"
      }
    }, "198.51.100.1", "", "", "");

    private static void CreateDialogService(InitParameters parameters) => DialogService.CreateService();

    private static void CreateDialogClient(InitParameters parameters) => DialogClient.CreateClient(ComponentType.AudioServer);

    /// <summary>
    /// DspEngine.DspConnectionHandler is called whenever the project server reports a change in
    /// command execution state. The subscription needs Project.Server, which exists only after
    /// InitServer.
    /// </summary>
    private static void RegisterDspEngineWithProject(InitParameters parameters) => Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += new EventHandler<ServerCommandDataEventArgs>(DspEngine.DspConnectionHandler);

    /// <summary>
    /// The client is initialised for the AudioServer component type. Project's Client is then
    /// stored as ProjectClient, so ProjectClient is set only after InitClient has run.
    /// </summary>
    private void InitLocalProjectClient(InitParameters parameters)
    {
      QueueCollectionOutlineAttribute collectionOutlineAttribute = new QueueCollectionOutlineAttribute(ComponentType.AudioServer);
      Singleton<Project>.Instance.InitClient((ClientInit) collectionOutlineAttribute);
      this.ProjectClient = (IProjectClient) Singleton<Project>.Instance.Client;
    }

    private static void PrepareLiveComposition(InitParameters parameters) => WindowEditorOutlineAttribute.SearchActivity();

    private static void InitSoloGpiLink(InitParameters parameters)
    {
      // The solo mode is read once here, as the starting value. The cast throws
      // InvalidCastException if BroadcastSoloModeFunction is not a BoolGenericFunction.
      DomainStreamOutlineAttribute outlineAttribute = new DomainStreamOutlineAttribute(((BoolGenericFunction) PRIRORA.AudioServer.CentreSectionLib.CentreSection.TheCentreSection.BroadcastSoloModeFunction).CurrentBoolValue.BoolValue);
      // Each later change of the broadcast solo mode calls ReplacePage on the object created
      // above, which keeps it in step after the starting value.
      PRIRORA.AudioServer.CentreSectionLib.CentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += new EventHandler(outlineAttribute.ReplacePage);
    }

    private static void InitAutomation(InitParameters parameters)
    {
      CueManager instance = Singleton<CueManager>.Instance;
      // When the cue manager raises ProjectClearGpioClearTempBodge, the sync card adapter
      // manager's ClearAllGpos runs.
      Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge += new EventHandler(Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos);
    }

    private static void InitEventManagement(InitParameters parameters)
    {
      // The instance is created only for what its constructor does, and the reference is not kept.
      new EventManagerHelperAssignerFunctions();
      // The event manager takes its IO actions from the cue manager singleton, which is configured
      // in the Automation step before this one.
      Singleton<EventManager>.Instance.IOActionProvider = (IIOActionProvider) Singleton<CueManager>.Instance;
      Singleton<EventManager>.Instance.PathAccessor = (IEventManagerPathAccessor) new EventManagerPathAccess();
    }

    private static void InitStatusBarListener(InitParameters parameters) => Singleton<StatusBarMessageListener>.Instance.Init();

    private static void InitPsuListener(InitParameters parameters) => Singleton<PsuStatusListener>.Instance.Init();

    private static void InitPresets(InitParameters parameters) => Singleton<PresetManager>.Instance.Init();

    /// <summary>
    /// The constructor is the whole step, and the new CopyManager is not stored here.
    /// </summary>
    private static void CreateCopyManager(InitParameters parameters) => new CopyManager();

    /// <summary>
    /// The data transfer singleton is given a fresh progress reporter and a fresh stack dumper as
    /// its two collaborators.
    /// </summary>
    private static void InitDataTransferFunctions(InitParameters parameters) => Singleton<DataTransferFunctions>.Instance.Init((IReportsDataTransferProgress) new DataTransferProgressReporter(), (IPerformsStackDumps) new DataTransferStackDumper());

    private static void InitBrightnessSettings(InitParameters parameters) => Singleton<BrightnessSettingManager>.Instance.Init();

    private static void InitLayerBankSettings(InitParameters parameters) => Singleton<LayerBankSettingManager>.Instance.Init();

    private static void LateInitTimecode(InitParameters parameters) => TimecodeSetup.LateInit();

    private static void LoadGenericStorage(InitParameters parameters)
    {
      // Console-wide values load before user values.
      ConsoleStorageGenericStorage.LoadValuesFromFile();
      UserStorageGenericStorage.LoadValuesFromFile();
    }

    private static void SetProjectReadyForLoad(InitParameters parameters) => Singleton<Project>.Instance.SetClientReadyForLoad();

    private static void InitTelnetAccessFunction(InitParameters parameters)
    {
      // Getting the singleton's Instance is the whole step, and the value is discarded.
      _ = Singleton<TelnetAccessFunction>.Instance;
    }

    private static void CreateSnmpServiceManager(InitParameters parameters) => new SnmpServiceManager();

    /// <summary>
    /// The SNMP manager is built over the live object store returned by BuildObjectStore.
    /// </summary>
    private static void CreateSnmpManager(InitParameters parameters) => new SnmpManager(BuildObjectStore.GetLiveObjectStore());

    /// <summary>
    /// This runs in the mid-end section, after CreateAssigner, so AudioServer is already set when
    /// it is read here.
    /// </summary>
    private void StartNameService(InitParameters parameters) => this.AudioServer.MasterConnectivity.InitNameService();

    /// <summary>
    /// Priority is raised to AboveNormal only after the main section finishes, so every
    /// main-section init element has already run at the default priority.
    /// </summary>
    private static void SetProcessPriority(InitParameters parameters) => Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;

    /// <summary>
    /// The cue manager's threads start only here, after Automation and Event Management configured
    /// it during the main section.
    /// </summary>
    private static void StartCueManagerThreads(InitParameters parameters) => Singleton<CueManager>.Instance.StartThreads();

    private static void StartEventManagerThreads(InitParameters parameters) => Singleton<EventManager>.Instance.StartThreads();

    private static void StartAuthenticationService(InitParameters parameters) => AuthenticationDatabase.Instance.StartAuthenticationService();

    /// <summary>
    /// As with CopyManager, routing init happens in the constructor and the object is not kept.
    /// </summary>
    private static void InitPatchRouting(InitParameters parameters) => new PatchRoutingInit();
  }
}
