/*
 * Sets up the live audio server's startup and shutdown on top of AudioServerApp. The two configure
 * overrides each call the base first, then add named init parameters and insert extra init
 * sections into the base's ordered init tree. The main section creates the assigner, project
 * server and client, DSP engine, sync card and the various managers, in list order. A mid-end
 * section placed in the end section then starts the name service, threads and authentication. The
 * Assigner that CreateAssigner stores is read back through BuildFile by the connectivity and name
 * service steps, so those steps rely on it having run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.AudioServer.Utils;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using Assigner = PRIRORA.AssignerLib.Assigner;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik;
using PRIRORA.PatchRouting;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardServer;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.AudioServer.TimecodeLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.AudioUtils;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.EventManagement;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.AudioServer.Presets;
using PRIRORA.AudioServer.Settings;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.ConsoleIO;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkUtils.Platform;
using ClientInit = PRIRORA.ProjectLib.ClientInit;

namespace LiveAudioServer
{
    internal class MemoryConverterMethodTree : AudioServerApp
    {
        public MemoryConverterMethodTree()
        {
        }
        /// <summary>
        /// Uses `as`, so this is null until CreateAssigner has run, or if Assigner holds another
        /// type; AllocateConnectivityDomain and StartNameService dereference it without a check.
        /// </summary>
        public FormTreeMethodTree BuildFile => Assigner as FormTreeMethodTree;

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();
            InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("AddConsoleInitSections.HasProjectClient", true);
            InitParameters.AddParameter("AddConsoleInitSections.HasTelnetAccessControl", true);

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "AudioServer");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2324);
            // These three telnet values configure the base's telnet and severity init step under
            // its "InitTelnetAndSeverity." key prefix.
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.GlobalNetwork);
            // Only these two adapter ids are listed as restorable during adapter detection.
            InitParameters.AddParameter("DetectNetworkAdapters.RestorableAdapterIds", new[]
                                                                                      {
                                                                                          NetAdapterId.DanteA,
                                                                                          NetAdapterId.DanteB
                                                                                      } );
            InitParameters.AddParameter("DetectNetworkAdapters.TryFixAdapterErrorStatus", true);

            InitParameters.AddParameter("DisplaySystemInformation.Required", true);

            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveAudioServer);

            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);

            const long highMemoryUse = 7516192768;
            // The cast truncates: 7516192768 * 0.85 = 6388763852.8, so normalMemoryUse is
            // 6388763852.
            const long normalMemoryUse = (long) (highMemoryUse * 0.85);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
            // The `L` suffix keeps the product in long arithmetic: 100 * 1024 * 1024 = 104857600
            // here and 400 * 1024 * 1024 = 419430400 on the next line.
            InitParameters.AddParameter("GarbageTest.PhysicalMemoryTraceDelta", 100L * 1024 * 1024);
            InitParameters.AddParameter("GarbageTest.GcMemoryTraceDelta", 400L * 1024 * 1024);
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            // The new section goes right after the base's console begin section, so the timer
            // resolution is set before any main init element runs.
            InitSection beginSection = new InitSection("LiveAudioServerApp.Begin", false);
            beginSection.AddLast(CreateInitElement("SetSystemTimerResolution", SetSystemTimerResolution));
            TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), beginSection);

            // The main elements are appended to the end of the base's main section, after whatever
            // the base already put there.
            AddMainInitElements(GetConsoleAppMainInitSection());

            InitSection midEndSection = new InitSection("LiveAudioServerApp.MidEndInit", false);
            AddMidEndInitElements(midEndSection);
            // The mid-end section is inserted after the element named "StartThreadTest", so that
            // name must exist in the base's end section.
            GetConsoleAppEndInitSection().AddAfter("StartThreadTest", midEndSection);
        }

        private void AddMainInitElements(InitSection initSection)
        {
            // These three registrations are ordered ahead of the "Assigner" element that creates
            // the assigner.
            initSection.AddLast(CreateInitElement("Early Static Construction", parameters => AudioServerApp.DoEarlyStaticConstruction()));
            initSection.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types", parameters => RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes()));
            initSection.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types", parameters => ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes()));
            // Progress reporters at 20, 40 and 70 mark stages of this section's run.
            initSection.AddLast(CreateInitProgressReporter(20));
            initSection.AddLast(CreateInitElement("Assigner", CreateAssigner));
            initSection.AddLast(CreateInitElement("Project Server", parameters => Singleton<Project>.Instance.InitServer()));
            // Must come after "Assigner", because AllocateConnectivityDomain reads Assigner
            // through BuildFile.
            initSection.AddLast(CreateInitElement("Connectivity", AllocateConnectivityDomain));
            initSection.AddLast(CreateInitElement("Start Sync Card Service", parameters => Singleton<SyncCardServiceManager>.Instance.StartSyncCardService()));
            // Registered after the sync card service starts. The handler for local surface 1 is
            // created as an argument before FindAdapterAndRegisterCard is called for that same
            // surface.
            initSection.AddLast(CreateInitElement("Sync Card Proxy Manager", parameters => Singleton<SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(new SurfaceId( ConnectivityMode.Local, 1 ), Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId( ConnectivityMode.Local, 1 )))));
            initSection.AddLast(CreateInitElement("Timecode", parameters => TimecodeSetup.Init()));
            // Unknown is mapped to the same boot file as HwVar1, so an unidentified hardware
            // variant boots the HwVar1 image.
            initSection.AddLast(CreateInitElement("DSP Engine", parameters => DspEngine.Init(true, Singleton<SystemModel>.Instance.CurrentModel, Singleton<SystemSampleRate>.Instance, "DspBootCode\\Monitor.rtb", new Dictionary<DspHardwareVariant, string> {
                {
                    DspHardwareVariant.Unknown, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" },
                {
                    DspHardwareVariant.HwVar1, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" },
                {
                    DspHardwareVariant.HwVar2, "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb" },
                {
                    DspHardwareVariant.HwVar3, "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb" },
                {
                    DspHardwareVariant.HwVar7, "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb" },
                {
                    DspHardwareVariant.HwVar8, "DspBootCode\\HardwareVariant8\\DspEngineBoot_HwVar8.rtb" },
                {
                    DspHardwareVariant.HwVar11, "DspBootCode\\HardwareVariant11\\DspEngineBoot_HwVar11.rtb" }
            }, "198.51.100.1", "", "", "")));
            initSection.AddLast(CreateInitElement("Modal Dialogue Service", parameters => DialogService.CreateService()));
            initSection.AddLast(CreateInitElement("Modal Dialogue Manager", parameters => DialogClient.CreateClient(ComponentType.LiveAudioServer)));
            // Hooks DspEngine.DspConnectionHandler onto the project server's feedback event, so it
            // needs "Project Server" to have run earlier.
            initSection.AddLast(CreateInitElement("Register DSP Engine With Project", parameters => Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += DspEngine.DspConnectionHandler));
            initSection.AddLast(CreateInitElement("Local Project Client", InitLocalProjectClient));
            initSection.AddLast(CreateInitElement("Generic Storage Legacy Project Items", parameters => Singleton<Project>.Instance.AddTrackedStorage(new Descriptor(ProjectSegment.SoloGpioMasks), new GenericRegisterStorage(StorageLocation.ProjectOptional, ProjectItem.SoloGpioMasks))));
            initSection.AddLast(CreateInitProgressReporter(40));
            // Called for its side effects.
            initSection.AddLast(CreateInitElement("Live Composition Preparation", parameters => BitmapResolverMethodTree.PublishLine()));
            initSection.AddLast(CreateInitElement("Init Licence Manager", parameters => Singleton<LicenceManager>.Instance.Initialise()));
            AddCommonAudioServerEntriesToInitSection(initSection);
            // The listener is built with the solo mode value read at this moment, and its
            // PublishLine is then subscribed to later changes. The cast throws
            // InvalidCastException if the function is not a BoolGenericFunction.
            initSection.AddLast(CreateInitElement("Solo GPI Link", parameters => CentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += new ActionOptionsMethodTree(((BoolGenericFunction)CentreSection.TheCentreSection.BroadcastSoloModeFunction).CurrentBoolValue.BoolValue).PublishLine));
            initSection.AddLast(CreateInitElement("Automation", parameters =>
                                                                 {
                                                                     // Reading Instance forces the CueManager singleton
                                                                     // into existence here; the local is otherwise
                                                                     // unused.
                                                                     CueManager dummy = Singleton<CueManager>.Instance;


                                                                     // Clears every sync card GPO when the cue manager
                                                                     // raises this event.
                                                                     Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge +=
                                                                         Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos;
                                                                 }));
            // Depends on the "Automation" step having already created the CueManager it hands
            // over.
            initSection.AddLast(CreateInitElement("Event Management", parameters => Singleton<PRIRORA.EventManagement.EventManager>.Instance.IOActionProvider = Singleton<CueManager>.Instance));
            initSection.AddLast(CreateInitElement("Initialise EM StatusBar Listener", parameters => Singleton<StatusBarMessageListener>.Instance.Init()));
            initSection.AddLast(CreateInitElement("Initialise EM PSU Listener", parameters => Singleton<PsuStatusListener>.Instance.Init()));
            initSection.AddLast(CreateInitElement("Presets", parameters => Singleton<PresetManager>.Instance.Init()));
            // The CopyManager reference is not kept here; the step is there for what its
            // constructor does.
            initSection.AddLast(CreateInitElement("CopyManager", parameters => new CopyManager()));
            // Reading Instance only forces singleton construction at this point in the order.
            initSection.AddLast(CreateInitElement("Data Transfer Functions", parameters => {DataTransferFunctions dummy = Singleton<DataTransferFunctions>.Instance;}));
            initSection.AddLast(CreateInitElement("Brightness Settings", parameters => Singleton<BrightnessSettingManager>.Instance.Init()));
            initSection.AddLast(CreateInitElement("LayerBank Settings", parameters => Singleton<LayerBankSettingManager>.Instance.Init()));
            initSection.AddLast(CreateInitProgressReporter(70));
            // Second timecode phase, which follows the "Timecode" element's TimecodeSetup.Init
            // call earlier in the section.
            initSection.AddLast(CreateInitElement("Timecode Settings", parameters => TimecodeSetup.LateInit()));
            initSection.AddLast(CreateInitElement("CSGS/USGS Load", parameters =>
                                                                         {
                                                                             // Console storage is loaded before user storage.
                                                                             ConsoleStorageGenericStorage.LoadValuesFromFile();
                                                                             UserStorageGenericStorage.LoadValuesFromFile();
                                                                         }));
            // Placed near the end of the main section, after the local project client, storages
            // and settings have been set up.
            initSection.AddLast(CreateInitElement("Project Set Ready For Load", parameters => Singleton<Project>.Instance.SetClientReadyForLoad()));
            // Reading Instance only forces singleton construction.
            initSection.AddLast(CreateInitElement("Telnet Access Function", parameters => {TelnetAccessFunction dummy = Singleton<TelnetAccessFunction>.Instance;}));
        }

        private void AddMidEndInitElements(InitSection initSection)
        {
            // Uses BuildFile.MasterConnectivity, so the assigner and its connectivity domain must
            // already exist.
            initSection.AddLast(CreateInitElement("Start Name Service", StartNameService));
            // Raises the priority class of the whole process, not just the current thread.
            initSection.AddLast(CreateInitElement("Set Process Priority", parameters => Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal));
            // Starts the CueManager threads after the main section's "Automation" step has created
            // the singleton.
            initSection.AddLast(CreateInitElement("Start Cue Manager checking for changes", parameters => Singleton<CueManager>.Instance.StartThreads()));
            initSection.AddLast(CreateInitElement("Start Event Manager threads", parameters=> Singleton<PRIRORA.EventManagement.EventManager>.Instance.StartThreads()));
            initSection.AddLast(CreateInitElement("Start Authentication Service", parameters => AuthenticationDatabase.Instance.StartAuthenticationService()));
            // The PatchRoutingInit instance is not stored; only its construction matters here.
            initSection.AddLast(CreateInitElement("Init Patch Routing", parameters => new PatchRoutingInit()));
        }

        /// <summary>
        /// Runs the base shutdown tasks first, then feeds progress into the shared begin-shutdown
        /// progress combiner. Background-save progress goes through a forwarder created with 80. A
        /// second reporter is registered with 20, and its id is passed to SafeShutdown.
        /// </summary>
        protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
        {
            base.DoBeginShutDownTasks(sender, eventArgs);
// ReSharper disable once RedundantNameQualifier
ProgressEventForwarder forwarder = new ProgressEventForwarder(PRIRORA.UtilsLib.LifetimeManagement.OnBeginShutDownProgressCombiner, 80);
            Singleton<Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += forwarder.UpdateProgress;
            int progressReportId = PRIRORA.UtilsLib.LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);

            // The work runs on a pool thread and is not awaited, so this method returns before the
            // save and shutdown finish.
            Task.Run(() =>
                                       {
                                           try
                                           {
                                               ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");
                                               // The final background save runs before the safe
                                               // shutdown commands, and the DSP computers are
                                               // disconnected last.
                                               Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
                                               new SafeShutdown(PRIRORA.UtilsLib.LifetimeManagement.OnBeginShutDownProgressCombiner, progressReportId).RunCommands();
                                               AudioEngine.Instance.DisconnectFromDspComputers();
                                           }
                                           catch(Exception e)
                                           {
                                               // The exception is always traced. It propagates only
                                               // when
                                               // ProcessUtil.UnhandledExceptionsTerminateProcess is
                                               // set, and is swallowed otherwise.
                                               s_trace.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", e);
                                               if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                               {
                                                   // A bare `throw` rethrows the caught exception with
                                                   // its original stack trace.
                                                   throw;
                                               }
                                           }
                                           finally
                                           {
                                               // Clears the debug name set at the start of the task
                                               // whether the work succeeded or threw.
                                               ThreadManager.ClearDebugName();
                                           }
                                       });
        }

        private void CreateAssigner(InitParameters initParameters)
        {
            // Storing a FormTreeMethodTree is what lets the BuildFile cast succeed in the later
            // connectivity and name service steps.
            Assigner = new LiveAudioServer.FormTreeMethodTree(ComponentType.LiveAudioServer);
        }

        private void AllocateConnectivityDomain(InitParameters initParameters)
        {
            BuildFile.AllocateDomain();
        }

        private void InitLocalProjectClient(InitParameters initParameters)
        {
            // The DialogFactoryMethodTree serves as the ClientInit; ProjectClient is read only
            // after InitClient has run, so it takes the client that call set up.
            ClientInit clientInit = new LiveAudioServer.DialogFactoryMethodTree(ComponentType.LiveAudioServer);
            Singleton<Project>.Instance.InitClient(clientInit);
            ProjectClient = Singleton<Project>.Instance.Client;
        }

        private void StartNameService(InitParameters initParameters) 
        { 
            BuildFile.MasterConnectivity.InitNameService(); 
        }
    }
}
