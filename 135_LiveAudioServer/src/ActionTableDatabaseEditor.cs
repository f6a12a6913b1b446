/*
 * Sets up how the live audio server starts and shuts down. It first registers init parameters,
 * keyed by the init step that reads them: console and telnet, network adapter detection, startup
 * sequencer registration and memory thresholds. It then adds its own init sections into the base
 * app's begin, main and end sections, where steps run in list order with progress reports at 20,
 * 40 and 70 percent. The Assigner set by the "Assigner" step is shared state, and later steps read
 * it through SortPartition. At shutdown, a background task saves the project, runs the
 * safe-shutdown commands and disconnects the DSP engine while reporting progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtils;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.AudioServer.Presets;
using PRIRORA.AudioServer.Settings;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.AudioServer.TimecodeLib;
using PRIRORA.AudioServer.Utils;
using PRIRORA.ConsoleIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.ProjectLib;
using PRIRORA.RecallableRouting;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardServer;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    class ActionTableDatabaseEditor : AudioServerApp
    {
        #region -- CreateConsoleShell ---------------------------------------------------------------------

        public ActionTableDatabaseEditor()
        {
        }
        /// <summary>
        /// Casts Assigner with "as", so this is null until InitAssigner has run or if Assigner
        /// holds another type; callers dereference it without a check, so they rely on init order.
        /// </summary>
        public PaneStackDatabaseEditor SortPartition
        {
            get { return Assigner as PaneStackDatabaseEditor; }
        }

        #endregion

        #region -- ConfigurInit ---------------------------------------------------------------------------

        /// <summary>
        /// The base parameters are registered first; each key below is prefixed with the name of
        /// the init step that looks it up.
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            // AddConsoleInitSections
            InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);
            InitParameters.AddParameter<bool>("AddConsoleInitSections.HasProjectClient", true);

            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "AudioServer");
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2324);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);

            //DetectNetworkAdapters
            InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope",
                                                        DetectionScope.PriroraConnectivityAreaNetworkAdapters);
            // Only LAN A and LAN B are listed as adapters that adapter detection may restore.
            InitParameters.AddParameter<NetAdapterId[]>("DetectNetworkAdapters.RestorableAdapterIds",
                                                        new[]
                                                          {NetAdapterId.PriroraLanA, NetAdapterId.PriroraLanB});

            // DisplaySystemInformation
            InitParameters.AddParameter<bool>("DisplaySystemInformation.Required", true);

            // NetworkDatabase
            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType",
                                                              NetworkComponentType.AudioServer);

            // SysStartup registration
            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
            // Registers with the start sequencer as a process with no GUI.
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);

            // GarbageTest
            long high = 7L * 1024 * 1024 * 1024;
            // The 7L literal keeps the arithmetic in long, since 7 * 1024^3 overflows int; high is
            // 7,516,192,768 bytes and normal is 85 percent of that, 6,388,763,852.8, truncated by
            // the cast to 6,388,763,852.
            long normal = (long)(high * 0.85);

            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", high);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normal);
            // The trace deltas are 100 MiB (104,857,600 bytes) for physical memory and 400 MiB
            // (419,430,400 bytes) for GC memory.
            InitParameters.AddParameter<long>("GarbageTest.PhysicalMemoryTraceDelta", 100L * 1024 * 1024);
            InitParameters.AddParameter<long>("GarbageTest.GcMemoryTraceDelta", 400L * 1024 * 1024);
        }

        /// <summary>
        /// The base builds the top-level sections first. The new begin section goes straight after
        /// the console app's begin section, the main elements are appended to its main section, and
        /// the mid-end section is inserted after the "StartThreadTest" element of the end section.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            InitSection beginSection = new InitSection("LiveAudioServerApp.Begin", false);
            // Timer resolution is set in its own section before any main init element runs.
            beginSection.AddLast(CreateInitElement("SetSystemTimerResolution", SetSystemTimerResolution));
            TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), beginSection);

            AddMainInitElements(GetConsoleAppMainInitSection());

            InitSection midEndSection = new InitSection("LiveAudioServerApp.MidEndInit", false);
            AddMidEndInitElements(midEndSection);
            GetConsoleAppEndInitSection().AddAfter("StartThreadTest", midEndSection);
        }


        /// <summary>
        /// The order of the elements matters. "Assigner" must run before "Connectivity", which
        /// reads SortPartition. "Project Server" and "DSP Engine" must run before the DSP
        /// connection handler is subscribed to Server.Feedback. Progress reporters mark 20, 40 and
        /// 70 percent between groups.
        /// </summary>
        private void AddMainInitElements(InitSection section)
        {

            section.AddLast(CreateInitElement("Early Static Construction", parameters => DoEarlyStaticConstruction()));
            section.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types", parameters => RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes()));
            section.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types", parameters => ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes()));
            // -- 20%
            section.AddLast(CreateInitProgressReporter(20));
            section.AddLast(CreateInitElement("Assigner", InitAssigner));
            section.AddLast(CreateInitElement("Project Server", parameters => Singleton<Project>.Instance.InitServer()));
            section.AddLast(CreateInitElement("Connectivity", InitConnectivity));
            section.AddLast(CreateInitElement("Start Sync Card Service", parameters => Singleton<SyncCardServiceManager>.Instance.StartSyncCardService()));
            // The same SurfaceId (Standard, 1) is used both to add the sync card handler and to
            // register the card; the handler is created first because it is an argument of the
            // registration call.
            section.AddLast(CreateInitElement("Sync Card Proxy Manager", parameters =>
                Singleton<SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(
                    new SurfaceId(ConnectivityMode.Standard, 1),
                    Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(ConnectivityMode.Standard, 1)))));
            section.AddLast(CreateInitElement("Timecode", parameters => TimecodeSetup.Init()));
            // Maps each DSP hardware variant to its boot image path; HwVar0 and HwVar1 share the
            // HardwareVariant1 image.
            section.AddLast(CreateInitElement("DSP Engine", parameters =>
                DspEngine.Init(true,
                               Singleton<SystemModel>.Instance.CurrentModel,
                               Singleton<SystemSampleRate>.Instance,
                               "DspBootCode\\Monitor.rtb",
                               new Dictionary<DspHardwareVariant, string>
                                 {
                                   { DspHardwareVariant.HwVar0, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" },
                                   { DspHardwareVariant.HwVar1, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" },
                                   { DspHardwareVariant.HwVar2, "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb" },
                                   { DspHardwareVariant.HwVar3, "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb" },
                                   { DspHardwareVariant.HwVar7, "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb" },
                                   { DspHardwareVariant.HwVar8, "DspBootCode\\HardwareVariant8\\DspEngineBoot_HwVar8.rtb" },
                                   { DspHardwareVariant.HwVar11, "DspBootCode\\HardwareVariant11\\DspEngineBoot_HwVar11.rtb" }
                                 },
                               "198.51.100.1", "", "", "")));
            section.AddLast(CreateInitElement("Modal Dialogue Service", parameters => DialogService.CreateService()));
            section.AddLast(CreateInitElement("Modal Dialogue Manager", parameters => DialogClient.CreateClient(ComponentType.AudioServer, null)));
            section.AddLast(CreateInitElement("Register DSP Engine With Project", parameters =>
                Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += DspEngine.DspConnectionHandler));
            section.AddLast(CreateInitElement("Local Project Client", InitLocalProjectClient));
            section.AddLast(CreateInitElement("Generic Storage Legacy Project Items", parameters => LegacyShowfileItemGenericStorage.EnableConfiguration()));
            // -- 40%
            section.AddLast(CreateInitProgressReporter(40));
            section.AddLast(CreateInitElement("Live Composition Preparation", parameters => DeviceCollectionDatabaseEditor.RegisterTreeNode()));

            // The common audio server entries go here, after the 40 percent report and before the
            // Solo GPI Link step.
            AddCommonAudioServerEntriesToInitSection(section);

            section.AddLast(CreateInitElement("Solo GPI Link", parameters =>
            {
                // The links start enabled or disabled from the current broadcast solo mode value,
                // and the subscription below keeps them in step. The object is then reachable only
                // through that event handler.
                MemoryManagerDatabaseEditor soloGpioLinks
                  = new MemoryManagerDatabaseEditor(CentreSection.TheCentreSection.BroadcastSoloModeFunction.CurrentBoolValue.BoolValue);
                CentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += soloGpioLinks.ExtractControl;
            }));
            section.AddLast(CreateInitElement("Automation", parameters =>
            {
                // Creates the CueManager singleton here, so that the ClearAllGpos subscription
                // exists before its threads are started in the mid-end section.
                _ = Singleton<CueManager>.Instance;
                Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge += Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos;
            }));
            section.AddLast(CreateInitElement("Presets", parameters => Singleton<PresetManager>.Instance.Init()));
            // The CopyManager instance is not stored; the step only constructs it.
            section.AddLast(CreateInitElement("CopyManager", parameters => new CopyManager()));
            section.AddLast(CreateInitElement("Data Transfer Functions", parameters => { _ = Singleton<PRIRORA.AudioServer.DataTransferFunctions>.Instance; }));
            section.AddLast(CreateInitElement("Brightness Settings", parameters => Singleton<BrightnessSettingManager>.Instance.Init()));
            section.AddLast(CreateInitElement("LayerBank Settings", parameters => Singleton<LayerBankSettingManager>.Instance.Init()));
            // -- 70%
            section.AddLast(CreateInitProgressReporter(70));
            section.AddLast(CreateInitElement("Timecode Settings", parameters => TimecodeSetup.LateInit()));
            section.AddLast(CreateInitElement("ConsoleStorageGenericStorageLoad", parameters => ConsoleStorageGenericStorage.LoadValuesFromFile()));
            // The client is marked ready for load only after presets, settings, timecode and
            // console storage values have been loaded.
            section.AddLast(CreateInitElement("Project Set Ready For Load", parameters => Singleton<Project>.Instance.SetClientReadyForLoad()));
            section.AddLast(CreateInitElement("Telnet Access Function", parameters => { _ = Singleton<TelnetAccessFunction>.Instance; }));
        }

        /// <summary>
        /// Runs after "StartThreadTest". The name service reads SortPartition.MasterConnectivity,
        /// so it needs the Assigner from the main section. The process priority is raised to
        /// AboveNormal, and the CueManager threads are started only now.
        /// </summary>
        private void AddMidEndInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Start Name Service",      StartNameService));
            section.AddLast(CreateInitElement("Set Process Priority",    parameters => Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal));
            section.AddLast(CreateInitElement("Start Cue Manager checking for changes",           parameters => Singleton<CueManager>.Instance.StartThreads()));
            section.AddLast(CreateInitElement("Start Authentication Service", parameters => AuthenticationDatabase.Instance.StartAuthenticationService()));
            section.AddLast(CreateInitElement("Init Recallable Routing", parameters => new RecallableRoutingInit()));
        }

        #endregion

        #region -- DoBeginShutDownTasks -------------------------------------------------------------------

        /// <summary>
        /// Returns as soon as the task is queued. Background-save progress is forwarded to the
        /// shutdown progress combiner with weight 80, and the safe-shutdown commands report under a
        /// second reporter with weight 20. On the task, the final save runs before the shutdown
        /// commands, and the DSP computers are disconnected last.
        /// </summary>
        protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
        {
            base.DoBeginShutDownTasks(sender, eventArgs);

            ProgressEventForwarder forwarder
              = new ProgressEventForwarder(LifetimeManagement.OnBeginShutDownProgressCombiner, 80);
            Singleton<Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged
              += forwarder.UpdateProgress;

            int progressReporterId = LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);
            Task.Run(() =>
            {
                try
                {

                    ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");

                    Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();

                    SafeShutdown safeShutdown
                      = new SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner, progressReporterId);
                    safeShutdown.RunCommands();

                    AudioEngine.Instance.DisconnectFromDspComputers();
                }
                catch (Exception ex)
                {
                    // Failures are logged, then rethrown only when ProcessUtil says unhandled
                    // exceptions end the process; otherwise the exception is swallowed here.
                    PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0,
                        "DoBeginShutDownTasks: Exception: {0}", ex);

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    // Clears the thread's debug name on every path, including after an exception.
                    ThreadManager.ClearDebugName();
                }
            });
        }

        #endregion

        #region Private members

        private void InitAssigner(InitParameters parameters)
        {
            Assigner = new PaneStackDatabaseEditor(ComponentType.AudioServer);
        }

        private void InitConnectivity(InitParameters parameters)
        {
            // Depends on the "Assigner" step having run earlier; if it has not, SortPartition is
            // null and this throws.
            SortPartition.DeleteForm();
        }

        private void InitLocalProjectClient(InitParameters parameters)
        {
            OptionsStreamDatabaseEditor clientInit = new OptionsStreamDatabaseEditor(ComponentType.AudioServer);
            Singleton<Project>.Instance.InitClient(clientInit);
            // Keeps the client the Project singleton created from clientInit in the app's
            // ProjectClient property.
            ProjectClient = Singleton<Project>.Instance.Client;
        }

        private void StartNameService(InitParameters parameters)
        {
            SortPartition.MasterConnectivity.InitNameService();
        }
        #endregion
    }
}
