/*
 * Starts the live audio server process on the AudioServerApp framework by adding its own init
 * parameters, init sections and shutdown work to those of the base class. Init elements are
 * appended in sequence, and later steps lean on earlier ones: the assigner created early is
 * reached again through DualDomainAssigner by the connectivity and name-service steps, and the DSP
 * engine is initialised before it is hooked to project feedback. Shutdown starts from the base
 * tasks, then runs a final background save and safe-shutdown commands on a worker task that
 * reports into the shutdown progress combiner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.NetworkUtils;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.SyncCardServer;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.AudioServer.Presets;
using PRIRORA.AudioServer.Settings;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.AudioServer.TimecodeLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.NetworkAuthentication;
using PRIRORA.ConsoleIO;

namespace LiveAudioServer
{
    /// <summary>
    /// The properties and overrides below assume Assigner was set by InitAssigner during the main
    /// init section.
    /// </summary>
    class LiveAudioServerApp : AudioServerApp
    {
        public LiveAudioServerApp()
            :base()
        {
         
        }

        // dual domain subclassing feature
        public DialogHelperMemoryResolver DualDomainAssigner { get { return Assigner as DialogHelperMemoryResolver; } }

        // the following are overriden versions of methods in base class
        // please take a look at base class methods first

        protected override void ConfigureInitParameters()
        {
            // The base parameters are registered first, and this server's values are added on top
            // of them.
            base.ConfigureInitParameters();
            InitParameters.AddParameter<bool>("AddConsoleInitSections.IsAssignerServer", true);
            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "AudioServer");            
            // The telnet console listens on this port with the prompt set above, and input is also
            // read from the process console.
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2324);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", true);
            InitParameters.AddParameter<PRIRORA.NetworkUtils.DetectionScope>("DetectNetworkAdapters.DetectionScope", PRIRORA.NetworkUtils.DetectionScope.DetectAll);
            // Only these two adapter ids are given as restorable, while detection itself covers
            // all adapters.
            InitParameters.AddParameter<PRIRORA.NetworkUtils.NetAdapterId[]>("DetectNetworkAdapters.RestorableAdapterIds", new [] { NetAdapterId.PriroraA, NetAdapterId.PriroraB });
            InitParameters.AddParameter<bool>("DisplaySystemInformation.Required", true);
            InitParameters.AddParameter<PRIRORA.NetworkDatabaseLib.NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", PRIRORA.NetworkDatabaseLib.NetworkComponentType.AudioServer);
            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", false);
            // The long cast comes before the multiplication because 6 * 1024 * 1024 * 1024 =
            // 6,442,450,944 is larger than int.MaxValue (2,147,483,647).
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", (long)6 * 1024 * 1024 * 1024);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", (long)4 * 1024 * 1024 * 1024);
            // No cast is needed here: 100 * 1024 * 1024 = 104,857,600, and the 400 MiB below is
            // 419,430,400, so both fit in an int and are widened to long.
            InitParameters.AddParameter<long>("GarbageTest.PhysicalMemoryTraceDelta", 100 * 1024 * 1024);
            InitParameters.AddParameter<long>("GarbageTest.GcMemoryTraceDelta", 400 * 1024 * 1024);
        }        

        protected override void ConfigureInitOrder()
        {
            // The base order has to be built first, because the lookups below return base sections
            // and elements.
            base.ConfigureInitOrder();

            var earlyInitAdd = new InitSection("LiveAudioServerApp.Begin", dependant: false);
            earlyInitAdd.AddLast(CreateInitElement("SetSystemTimerResolution", SetSystemTimerResolution));
            // Placed right after the console begin section, so the timer resolution is set before
            // any of the main init runs.
            TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), earlyInitAdd);

            // The main elements are appended to the existing console main section rather than to a
            // new section.
            var audioServerAdds = GetConsoleAppMainInitSection();

            AddMainInitElements(audioServerAdds);                      

            var midEndInitAdd = new InitSection("LiveAudioServerApp.MidEndInit", dependant: false);
            AddMidEndInitElements(midEndInitAdd);
            // Anchored after the element named "ForceGc2" in the end section, so that name has to
            // exist in the base end section.
            GetConsoleAppEndInitSection().AddAfter("ForceGc2", midEndInitAdd);
        }        

        private void AddMainInitElements(InitSection section)
        {            
            // The event-args registrations below run before the assigner is created on the
            // following lines.
            section.AddLast(CreateInitElement("Early Static Construction", parameters => DoEarlyStaticConstruction()));                      
            section.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types", parameters => RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes()));
            section.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types", parameters => ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes()));            
            // Progress reporters with the values 20, 40 and 70 are placed between groups of steps.
            section.AddLast(CreateInitProgressReporter(20));            
            // Creates the assigner that DualDomainAssigner casts. InitConnectivity and
            // StartNameService use it, and the cast gives null if Assigner is not a
            // DialogHelperMemoryResolver.
            section.AddLast(CreateInitElement("Assigner", InitAssigner));            
            // The project server starts here. Its Feedback is subscribed to later, and the local
            // project client is started after that.
            section.AddLast(CreateInitElement("Project Server", parameters => Singleton<Project>.Instance.InitServer()));            
            section.AddLast(CreateInitElement("Connectivity", InitConnectivity));            
            // The service must be running before the next step adds a card handler to it.
            section.AddLast(CreateInitElement("Start Sync Card Service", parameters => Singleton<SyncCardServiceManager>.Instance.StartSyncCardService()));            
            // The same surface id (PriroraA, 1) is used for the card handler and the adapter
            // registration, so the handler is created first and passed in.
            section.AddLast(CreateInitElement("Sync Card Proxy Manager", parameters => Singleton<SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(new SurfaceId(ConnectivityMode.PriroraA, 1), Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(ConnectivityMode.PriroraA, 1)))));            
            // TimecodeSetup.Init runs here, and TimecodeSetup.LateInit runs much later, after the
            // settings managers.
            section.AddLast(CreateInitElement("Timecode", parameters => TimecodeSetup.Init()));

            // Initialises the DSP engine with the current model, the system sample rate, a monitor
            // boot file and a map from hardware variant to boot image. The two HardwareVariant1
            // entries share the same image.
            section.AddLast(CreateInitElement("DSP Engine", parameters => DspEngine.Init(true, Singleton<SystemModel>.Instance.CurrentModel, Singleton<PRIRORA.AudioServer.Settings.SystemSampleRate>.Instance, "DspBootCode\\Monitor.rtb", new Dictionary<PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspHardwareVariant, string>() { { PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspHardwareVariant.HardwareVariant1Standard, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" }, { PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspHardwareVariant.HardwareVariant1HighCreall, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" }, { PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspHardwareVariant.HardwareVariant2Standard, "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb" }, { PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspHardwareVariant.HardwareVariant3Standard, "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb" }, { PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspHardwareVariant.HardwareVariant7DualConfig, "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb" }, { PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspHardwareVariant.HardwareVariant8DualCreall, "DspBootCode\\HardwareVariant8\\DspEngineBoot_HwVar8.rtb" } }, "198.51.100.1", "", "", "")));

            // The dialog service is created before the client that uses it.
            section.AddLast(CreateInitElement("Modal Dialogue Service", parameters => DialogService.CreateService()));
            section.AddLast(CreateInitElement("Modal Dialogue Manager", parameters => DialogClient.CreateClient(ComponentType.AudioServer, null)));

            // Needs both the project server and the initialised DSP engine, so that engine
            // connection handling follows project command-execution state changes.
            section.AddLast(CreateInitElement("Register DSP Engine With Project", parameters => Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += DspEngine.DspConnectionHandler));
            section.AddLast(CreateInitElement("Local Project Client", parameters => Singleton<Project>.Instance.InitClient(new ContextResolverMemoryResolver(ComponentType.AudioServer))));
            section.AddLast(CreateInitElement("Generic Storage Legacy Project Items", parameters => Init.GenericStorageLegacyProjectItems()));
            section.AddLast(CreateInitProgressReporter(40));            
            AddCommonAudioServerEntriesToInitSection(section);            
            // The current broadcast-solo value is passed as the links' validity. Afterwards every
            // link is enabled or disabled on each mode change, and the event subscription holds
            // the only reference to the SoloGpiLink.
            section.AddLast(CreateInitElement("Solo GPI Link", parameters => { var soloGpiLink = new SoloGpiLink(CentreSection.TheCentreSection.BroadcastSoloModeFunction.CurrentBoolValue.BoolValue); CentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += soloGpiLink.OnBroadcastSoloModeChanged; }));
            // Reading Instance creates the cue manager. Its project-clear event is then wired so
            // that all GPOs on the sync card adapter are cleared.
            section.AddLast(CreateInitElement("Automation", parameters => { var bodge = Singleton<CueManager>.Instance; Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge += Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos; }));
            section.AddLast(CreateInitElement("Presets", parameters => Singleton<PresetManager>.Instance.Init()));
            section.AddLast(CreateInitElement("CopyManager", parameters => new PRIRORA.AudioServer.AudioUtils.CopyManager()));
            // Reading Instance is enough to create the singleton; nothing else is done with it.
            section.AddLast(CreateInitElement("Backup Functions", parameters => { var bodge = Singleton<BackupFunctions>.Instance; }));
            section.AddLast(CreateInitElement("Brightness Settings", parameters => Singleton<BrightnessSettingManager>.Instance.Init()));
            section.AddLast(CreateInitElement("LayerBank Settings", parameters => Singleton<LayerBankSettingManager>.Instance.Init()));
            section.AddLast(CreateInitProgressReporter(70));
            section.AddLast(CreateInitElement("Timecode Settings", parameters => TimecodeSetup.LateInit()));
            // Console storage values are loaded from file after the brightness, layer-bank and
            // timecode settings are initialised.
            section.AddLast(CreateInitElement("ConsoleStorageGenericStorageLoad", parameters => ConsoleStorageGenericStorage.LoadValuesFromFile()));
            // This is the last main step, so the project client is marked ready for load only
            // after all the components above exist.
            section.AddLast(CreateInitElement("Project Set Ready For Load", parameters => Singleton<Project>.Instance.SetClientReadyForLoad()));
        }

        private void AddMidEndInitElements(InitSection section)
        {
            // This dereferences DualDomainAssigner, so it depends on the assigner created in the
            // main section.
            section.AddLast(CreateInitElement("Start Name Service", StartNameService));
            // Raises the whole process to AboveNormal priority once the main init is done.
            section.AddLast(CreateInitElement("Set Process Priority", parameters => Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal));
            section.AddLast(CreateInitElement("Start Cue Manager checking for changes", parameters => Singleton<CueManager>.Instance.StartThreads()));
            section.AddLast(CreateInitElement("Start Authentication Service", parameters => AuthenticationDatabase.Instance.StartAuthenticationService()));            
        }

        protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
        {
            // The base shutdown tasks run first, and this server's reporting is added to the same
            // progress combiner afterwards.
            base.DoBeginShutDownTasks(sender, eventArgs);

            // Background-save progress is forwarded into the combiner with the value 80, and the
            // safe-shutdown reporter is registered with 20.
            var forwarder = new ProgressEventForwarder(LifetimeManagement.OnBeginShutDownProgressCombiner, 80);
            Singleton<Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += forwarder.UpdateProgress;
            int progressReporterId = LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);

            // Runs on a worker task, so this method returns without waiting for the save or the
            // shutdown commands.
            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");
                    // The final background save completes before the safe-shutdown commands run.
                    Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
                    var safeShutdown = new SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner, progressReporterId);
                    safeShutdown.RunCommands();
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", ex);
                    // Exceptions are always logged, and they are rethrown only when unhandled
                    // exceptions are set to terminate the process.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs on both success and failure, so the thread's debug name is always
                    // cleared.
                    ThreadManager.ClearDebugName();
                }
            });
        }
        /// <summary>
        /// Stores the assigner that DualDomainAssigner returns for the rest of the app.
        /// </summary>
        private void InitAssigner(InitParameters parameters)
        {
            Assigner = new DialogHelperMemoryResolver(ComponentType.AudioServer);
        }

        private void InitConnectivity(InitParameters parameters)
        {
            // Runs as the "Connectivity" step, after the assigner and the project server have been
            // created.
            DualDomainAssigner.SortOptions();
        }

        private void StartNameService(InitParameters parameters)
        {
            // Starts the name service on the master connectivity in the mid-end section, after the
            // main init is complete.
            DualDomainAssigner.MasterConnectivity.InitNameService();
        }
    }
}
