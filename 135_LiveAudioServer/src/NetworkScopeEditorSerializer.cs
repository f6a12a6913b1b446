/*
 * Configures and sequences the startup and shutdown of an audio server process built on
 * AudioServerApp. ConfigureInitParameters fills InitParameters with settings keyed as
 * "Section.Parameter". ConfigureInitOrder builds named init sections and inserts them before,
 * inside and after the sections the base class supplies. Elements are appended one after another,
 * so list order carries the dependencies: Assigner must exist before Connectivity and the name
 * service use it, and Project Server must exist before later steps read its Server. Shutdown hands
 * the final save and disconnect to a background task that reports progress through a shared
 * combiner.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.TalbeVik;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Initialisation;

namespace LiveAudioServer
{
  /// <summary>
  /// Defines the <see cref="NetworkScopeEditorSerializer" />.
  /// </summary>
  internal class NetworkScopeEditorSerializer : AudioServerApp
  {
    public NetworkScopeEditorSerializer() { }

    #region Properties

    /// <summary>
    /// The as cast yields null when Assigner is unset or of another type, so InitConnectivity and
    /// StartNameService would then throw; InitAssigner has to have run first.
    /// </summary>
    public OptionsAttributeEditorSerializer AddSelection => Assigner as OptionsAttributeEditorSerializer;

    #endregion Properties

    protected override void ConfigureInitParameters()
    {
      // The base call comes first so the base defaults are in place before the entries below are
      // added.
      base.ConfigureInitParameters();

      // The cast on the first operand makes the whole product 64-bit: 1024 * 1024 * 1024 * 7 =
      // 7,516,192,768, which does not fit in Int32.
      Int64 highMemoryUse = (Int64)1024 * 1024 * 1024 * 7; // 7GB
      // 7,516,192,768 * 0.85 is 6,388,763,852.8, and the cast to Int64 truncates it to
      // 6,388,763,852.
      Int64 normalMemoryUse = (Int64)(highMemoryUse * 0.85);

      InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
      InitParameters.AddParameter("AddConsoleInitSections.HasProjectClient", true);
      InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", true);
      InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "AudioServer");
      InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2324);
      InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);
      InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.LocalMachine);
      // Only these two adapter ids are listed as restorable.
      InitParameters.AddParameter("DetectNetworkAdapters.RestorableAdapterIds", new NetAdapterId[] { NetAdapterId.Port_1, NetAdapterId.Port_2 });
      InitParameters.AddParameter("DetectNetworkAdapters.TryFixAdapterErrorStatus", true);
      InitParameters.AddParameter("DisplaySystemInformation.Required", true);
      InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", PRIRORA.NetworkDatabaseLib.NetworkComponentType.AudioServer);
      InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
      InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);
      InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
      InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
      // 1024 * 1024 * 100 = 104,857,600 bytes, and the next line's 400 gives 419,430,400 bytes.
      InitParameters.AddParameter("GarbageTest.PhysicalMemoryTraceDelta", (Int64)1024 * 1024 * 100);
      InitParameters.AddParameter("GarbageTest.GcMemoryTraceDelta", (Int64)1024 * 1024 * 400);
    }

    protected override void ConfigureInitOrder()
    {
      // The base sections must exist before the Get...InitSection calls below look them up.
      base.ConfigureInitOrder();

      InitSection startupBegin = new InitSection("LiveAudioServerApp.Begin", false);
      startupBegin.AddLast(CreateInitElement("SetSystemTimerResolution", SetSystemTimerResolution));

      // The new section runs directly after the console begin section, so the timer resolution is
      // set before any main-section element.
      TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), startupBegin);

      // Main elements are appended to the base main section rather than kept in a section of their
      // own.
      AddMainInitElements(GetConsoleAppMainInitSection());

      InitSection midEndSection = new InitSection("LiveAudioServerApp.MidEndInit", false);
      AddMidEndInitElements(midEndSection);
      // The mid-end section is placed after the element named "StartThreadTest", so that element
      // name must exist in the end section.
      GetConsoleAppEndInitSection().AddAfter("StartThreadTest", midEndSection);
    }

    private void AddMainInitElements(InitSection section)
    {
      section.AddLast(CreateInitElement("Early Static Construction", delegate
      {
        AudioServerApp.DoEarlyStaticConstruction();
      }));

      section.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types", delegate
      {
        PRIRORA.TempestDante.JalveVik.RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes();
      }));
      section.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types", delegate
      {
        PRIRORA.ConsoleIO.ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes();
      }));

      // Progress reporters are placed with 20, 40 and 70 at successive points in this section,
      // values that rise as the list proceeds.
      section.AddLast(CreateInitProgressReporter(20));

      // Creates the Assigner that the AddSelection property casts; "Connectivity" below depends on
      // it.
      section.AddLast(CreateInitElement("Assigner", InitAssigner));

      section.AddLast(CreateInitElement("Project Server", delegate
      {
        Singleton<PRIRORA.ProjectLib.Project>.Instance.InitServer();
      }));

      // Runs after "Assigner" because InitConnectivity calls through AddSelection.
      section.AddLast(CreateInitElement("Connectivity", InitConnectivity));

      section.AddLast(CreateInitElement("Start Sync Card Service", delegate
      {
        Singleton<PRIRORA.SyncCardServer.SyncCardServiceManager>.Instance.StartSyncCardService();
      }));

      section.AddLast(CreateInitElement("Sync Card Proxy Manager", delegate
      {
        // The same SurfaceId (Row1, 1) is used both to create the handler and to register the
        // card, and the handler returned by AddSyncCardHandler is passed straight to the
        // registration; this step follows "Start Sync Card Service".
        var self = Singleton<PRIRORA.SyncCardAdapterLib.SyncCardAdapterManager>.Instance;
        self.FindAdapterAndRegisterCard(
          new SurfaceId(ConnectivityMode.Row1, 1),
          Singleton<PRIRORA.SyncCardServer.SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(ConnectivityMode.Row1, 1))
        );
      }));

      section.AddLast(CreateInitElement("Timecode", delegate
      {
        PRIRORA.AudioServer.TimecodeLib.TimecodeSetup.Init();
      }));

      section.AddLast(CreateInitElement("DSP Engine", delegate
      {
        // Each hardware variant maps to a boot file path; Variant1 and Variant2 share the
        // HardwareVariant1 file.
        PRIRORA.AudioServer.AudioUtilsLib.DspEngine.Init(
          true, Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemModel>.Instance.CurrentModel,
          Singleton<PRIRORA.AudioServer.Settings.SystemSampleRate>.Instance, @"DspBootCode\Monitor.rtb",
          new System.Collections.Generic.Dictionary<DspHardwareVariant, string>
          {
            { DspHardwareVariant.Variant1,  @"DspBootCode\HardwareVariant1\DspEngineBoot_HwVar1.rtb" },
            { DspHardwareVariant.Variant2,  @"DspBootCode\HardwareVariant1\DspEngineBoot_HwVar1.rtb" },
            { DspHardwareVariant.Variant3,  @"DspBootCode\HardwareVariant2\DspEngineBoot_HwVar2.rtb" },
            { DspHardwareVariant.Variant4,  @"DspBootCode\HardwareVariant3\DspEngineBoot_HwVar3.rtb" },
            { DspHardwareVariant.Live3AHWVariant,  @"DspBootCode\HardwareVariant7\DspEngineBoot_HwVar7.rtb" },
            { DspHardwareVariant.Live3ABHWVariant, @"DspBootCode\HardwareVariant8\DspEngineBoot_HwVar8.rtb" },
            { DspHardwareVariant.Indus,            @"DspBootCode\HardwareVariant11\DspEngineBoot_HwVar11.rtb" },
          }, "198.51.100.1", "", "", "");
      }));

      section.AddLast(CreateInitElement("Modal Dialogue Service", delegate
      {
        PRIRORA.ModalDialogLib.Network.DialogService.CreateService();
      }));

      section.AddLast(CreateInitElement("Modal Dialogue Manager", delegate
      {
        PRIRORA.ModalDialogLib.Network.DialogClient.CreateClient(ComponentType.AudioServer);
      }));


      section.AddLast(CreateInitElement("Register DSP Engine With Project", delegate
      {
        // Reads Server, which the "Project Server" step creates, and subscribes the DSP connection
        // handler to its command state changes.
        Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged +=
          PRIRORA.AudioServer.AudioUtilsLib.DspEngine.DspConnectionHandler;
      }));

      // The local client is created here, well before "Project Set Ready For Load" marks it ready.
      section.AddLast(CreateInitElement("Local Project Client", InitLocalProjectClient));

      section.AddLast(CreateInitElement("Generic Storage Legacy Project Items", delegate
      {
        var self = Singleton<PRIRORA.AudioServer.CompositionLib.CompositionManager>.Instance;
        self.GenericStorageGpi.UpdateLocalObject();
        self.GenericStorageSync.UpdateLocalObject();
        self.GenericStorageLayer.UpdateLocalObject();
      }));

      section.AddLast(CreateInitProgressReporter(40));

      section.AddLast(CreateInitElement("Live Composition Preparation", delegate
      {
        MenuEventArgsEditorSerializer.ChangeProcess();
      }));

      section.AddLast(CreateInitElement("Init Licence Manager", delegate
      {
        Singleton<PRIRORA.AudioServer.LicenceManager.LicenceManager>.Instance.Initialise();
      }));

      // The shared audio server elements go between the licence step and "Solo GPI Link".
      AddCommonAudioServerEntriesToInitSection(section);

      section.AddLast(CreateInitElement("Solo GPI Link", delegate
      {
        // The cast to BoolGenericFunction throws InvalidCastException if the function is of
        // another type; its current value seeds the new object.
        var self = PRIRORA.AudioServer.CentreSectionLib.CentreSection.TheCentreSection.BroadcastSoloModeFunction;
        var codepath = new ControlLayoutEditorSerializer(((PRIRORA.GenericFunctionLib.BoolGenericFunction)self).CurrentBoolValue.BoolValue);
        // Subscribing ReplaceBuilder keeps the codepath object reachable through the event
        // delegate, because it is not stored anywhere else.
        self.BroadcastSoloModeChanged += codepath.ReplaceBuilder;
      }));

      section.AddLast(CreateInitElement("Automation", delegate
      {
        // Reading the singleton brings the CueManager into existence at this point in the
        // sequence; the value itself is unused.
        var discard1 = Singleton<CueManager>.Instance;
        Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge +=
          Singleton<PRIRORA.SyncCardAdapterLib.SyncCardAdapterManager>.Instance.ClearAllGpos;
      }));

      section.AddLast(CreateInitElement("Event Management", delegate
      {
        // The instance is not stored, so any effect comes from its constructor alone.
        new PRIRORA.AudioServer.EventManagement.EventManagerHelperAssignerFunctions();
        // The same CueManager that automation set up above becomes the event manager's IO action
        // provider, so this step follows "Automation".
        Singleton<PRIRORA.EventManagement.EventManager>.Instance.IOActionProvider = Singleton<CueManager>.Instance;
        Singleton<PRIRORA.EventManagement.EventManager>.Instance.PathAccessor = new PRIRORA.AudioServer.EventManagement.EventManagerPathAccess();
      }));

      section.AddLast(CreateInitElement("Initialise EM StatusBar Listener", delegate
      {
        Singleton<PRIRORA.AudioServer.EventManagement.StatusBarMessageListener>.Instance.Init();
      }));

      section.AddLast(CreateInitElement("Initialise EM PSU Listener", delegate
      {
        Singleton<PRIRORA.AudioServer.EventManagement.PsuStatusListener>.Instance.Init();
      }));

      section.AddLast(CreateInitElement("Presets", delegate
      {
        Singleton<PRIRORA.AudioServer.Presets.PresetManager>.Instance.Init();
      }));

      section.AddLast(CreateInitElement("CopyManager", delegate
      {
        // Like the event helper above, the instance is created only for what its constructor does.
        new PRIRORA.AudioServer.AudioUtils.CopyManager();
      }));

      section.AddLast(CreateInitElement("Data Transfer Functions", delegate
      {
        Singleton<PRIRORA.RalneRen.Platform.Backup.DataTransferFunctions>.Instance.Init(new PRIRORA.AudioServer.DataTransferProgressReporter());
      }));

      section.AddLast(CreateInitElement("Brightness Settings", delegate
      {
        Singleton<PRIRORA.AudioServer.Settings.BrightnessSettingManager>.Instance.Init();
      }));

      section.AddLast(CreateInitElement("LayerBank Settings", delegate
      {
        Singleton<PRIRORA.AudioServer.Settings.LayerBankSettingManager>.Instance.Init();
      }));

      section.AddLast(CreateInitProgressReporter(70));

      section.AddLast(CreateInitElement("Timecode Settings", delegate
      {
        PRIRORA.AudioServer.TimecodeLib.TimecodeSetup.LateInit();
      }));

      section.AddLast(CreateInitElement("CSGS/USGS Load", delegate
      {
        // Console and user storage values are loaded before the project client is marked ready for
        // load.
        PRIRORA.GenericFunctionLib.ConsoleStorageGenericStorage.LoadValuesFromFile();
        PRIRORA.GenericFunctionLib.UserStorageGenericStorage.LoadValuesFromFile();
      }));

      section.AddLast(CreateInitElement("Project Set Ready For Load", delegate
      {
        Singleton<PRIRORA.ProjectLib.Project>.Instance.SetClientReadyForLoad();
      }));

      section.AddLast(CreateInitElement("Telnet Access Function", delegate
      {
        // The singleton is created only by reading Instance; the local is unused.
        var discard2 = Singleton<PRIRORA.AudioServer.Utils.TelnetAccessFunction>.Instance;
      }));
    }

    /// <summary>
    /// These elements run after "StartThreadTest" in the end section, once every main element has
    /// finished. The cue manager and event manager threads start here, after those objects were
    /// configured in the main section.
    /// </summary>
    private void AddMidEndInitElements(InitSection section)
    {
      section.AddLast(CreateInitElement("Start Name Service", StartNameService));

      section.AddLast(CreateInitElement("Set Process Priority", delegate
      {
        // Raises the whole process above normal priority, not just the current thread.
        Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
      }));

      section.AddLast(CreateInitElement("Start Cue Manager checking for changes", delegate
      {
        Singleton<CueManager>.Instance.StartThreads();
      }));


      section.AddLast(CreateInitElement("Start Event Manager threads", delegate
      {
        Singleton<PRIRORA.EventManagement.EventManager>.Instance.StartThreads();
      }));

      section.AddLast(CreateInitElement("Start Authentication Service", delegate
      {
        PRIRORA.NetworkAuthentication.AuthenticationDatabase.Instance.StartAuthenticationService();
      }));

      section.AddLast(CreateInitElement("Init Patch Routing", delegate
      {
        new PRIRORA.PatchRouting.PatchRoutingInit();
      }));
    }

    /// <summary>
    /// The final save progress is given 80 and the first shutdown part 20 on the same combiner,
    /// shares that add up to 100.
    /// </summary>
    protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
    {
      base.DoBeginShutDownTasks(sender, eventArgs);

      var serverFinalCheckAndSaveProgressForwarder = new ProgressEventForwarder(LifetimeManagement.OnBeginShutDownProgressCombiner, 80);
      Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += serverFinalCheckAndSaveProgressForwarder.UpdateProgress;

      {
        var part1ProgressReporter = LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);
        // The task is discarded, so this method returns before the save, the safe shutdown
        // commands and the DSP disconnect have run.
        _ = System.Threading.Tasks.Task.Run(() =>
        {
          try
          {
            ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");
            // The order is fixed: final background check and save, then the SafeShutdown commands,
            // then disconnection from the DSP computers.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();

            var commandObject = new PRIRORA.ProjectLib.SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner, part1ProgressReporter);
            commandObject.RunCommands();

            PRIRORA.AudioEngineLib.AudioEngine.Instance.DisconnectFromDspComputers();
          }
          catch (Exception ex)
          {
            s_trace.TraceEvent(TraceEventType.Error, 0, "{0}: Exception: {1}", "DoBeginShutDownTasks", ex);
            // After tracing, the exception is rethrown only when the process-wide setting says
            // unhandled exceptions terminate the process; otherwise it is swallowed.
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
              throw;
            }
          }
          finally { ThreadManager.ClearDebugName(); }
        });
      }
    }


    #region Support functions

    private void InitAssigner(InitParameters parameters)
    {
      Assigner = new OptionsAttributeEditorSerializer(ComponentType.AudioServer);
    }

    private void InitConnectivity(InitParameters parameters)
    {
      AddSelection.ExtractVector();
    }

    private void InitLocalProjectClient(InitParameters parameters)
    {
      ProcessFactoryEditorSerializer clientInit = new ProcessFactoryEditorSerializer(ComponentType.AudioServer);
      Singleton<PRIRORA.ProjectLib.Project>.Instance.InitClient(clientInit);
      // The explicit cast throws if the project's client does not implement IProjectClient.
      ProjectClient = (PRIRORA.NetworkTypes.IProjectClient)Singleton<PRIRORA.ProjectLib.Project>.Instance.Client;
    }

    private void StartNameService(InitParameters parameters)
    {
      // Uses AddSelection, so "Assigner" in the main section must already have run.
      AddSelection.MasterConnectivity.InitNameService();
    }


    #endregion
  }
}
