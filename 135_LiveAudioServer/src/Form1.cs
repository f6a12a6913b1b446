/*
 * Sets up the console audio server process by listing its start-up parameters and the ordered
 * steps that build its services, and it links solo dim GPIOs to broadcast solo mode.
 * LiveAudioServerApp adds its own parameters and steps on top of the base AudioServerApp sequence,
 * and Program hands the command-line arguments to it. Several steps depend on earlier ones: the
 * assigner has to exist before connectivity and the name service use it, and the project server is
 * set up before the DSP engine and the local client hook into it. During the "Solo GPI Link" step
 * a SoloGpiLink is built from the current broadcast solo state, and it then enables or disables
 * every linked GPIO function whenever that state changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.AudioUtils;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.GPIOLogic;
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
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.TalbeVik;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardServer;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal class LiveAudioServerApp : AudioServerApp
    {
        /// <summary>
        /// The `as` cast gives null until CreateAssigner has run, or if Assigner is some other
        /// type, so callers must run after the "Assigner" init step.
        /// </summary>
        public QueueStreamGroupAttribute ConsoleAssigner => Assigner as QueueStreamGroupAttribute;

		/// <summary>
		/// The base parameters are added first, and the keys added here are read by the init steps
		/// named in each key's prefix.
		/// </summary>
		protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();
            InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "AudioServer");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2324);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);
            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.CurrentNetworkAdapters);
            InitParameters.AddParameter("DetectNetworkAdapters.RestorableAdapterIds", new[] { NetAdapterId.DatapathEthernet, NetAdapterId.DatapathEthernetUpgrade });
            InitParameters.AddParameter("DisplaySystemInformation.Required", true);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.ConsoleSystem);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);

            const long highMemoryUse = 7516192768;
            // The warning threshold is 85% of the high limit, truncated by the cast: 7516192768 ×
            // 0.85 = 6388763852.8, which becomes 6388763852.
            var normalMemoryUse = (long)(highMemoryUse * 0.8500);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse); // maximum bytes in user memory 

            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse); // bytes before we display a warning

            InitParameters.AddParameter("GarbageTest.PhysicalMemoryTraceDelta", 100L * 1024 * 1024); // 100MB
            InitParameters.AddParameter("GarbageTest.GcMemoryTraceDelta", 400L * 1024 * 1024); // 400MB
        }
        
        /// <summary>
        /// The base call has to come first, because it creates the console-app sections that the
        /// new sections are placed relative to.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            var appBegin = new InitSection("LiveAudioServerApp.Begin", false);
            appBegin.AddLast(CreateInitElement("SetSystemTimerResolution", SetSystemTimerResolution));
            // The timer-resolution step gets its own section directly after the console-app begin
            // section, so it comes before anything in the main section.
            TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), appBegin);

            var mainInitSection = GetConsoleAppMainInitSection();

            AddMainInitElements(mainInitSection);

            var midEndInit = new InitSection("LiveAudioServerApp.MidEndInit", false);
            AddMidEndInitElements(midEndInit);

            var endInit = GetConsoleAppEndInitSection();
            // The mid-end section goes right after the "ForceGc2" element of the end section, so
            // the name service, process priority, cue threads and authentication start only after
            // that point.
            endInit.AddAfter("ForceGc2", midEndInit);
        }

        /// <summary>
        /// Steps are appended in the order listed, and later ones rely on earlier ones. For
        /// example, the project server comes before the DSP engine handler is attached to its
        /// feedback, and the assigner comes before connectivity. Progress reporters at 20, 40 and
        /// 70 mark stages of the sequence.
        /// </summary>
        private void AddMainInitElements(InitSection mainInitSection) 
        {
            mainInitSection.AddLast(CreateInitElement("Early Static Construction", _ => DoEarlyStaticConstruction()));
            mainInitSection.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types", _ => RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes()));
            mainInitSection.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types", _ => ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes()));
            mainInitSection.AddLast(CreateInitProgressReporter(20));
            mainInitSection.AddLast(CreateInitElement("Assigner", CreateAssigner));
            mainInitSection.AddLast(CreateInitElement("Project Server", _ => Singleton<Project>.Instance.InitServer()));
            mainInitSection.AddLast(CreateInitElement("Connectivity", InitConnectivity));
            mainInitSection.AddLast(CreateInitElement("Start Sync Card Service", _ => Singleton<SyncCardServiceManager>.Instance.StartSyncCardService()));
            // The same surface id, built from the default connectivity mode and surface 1, is used
            // both to add the sync card handler and to register the card with the adapter manager.
            mainInitSection.AddLast(CreateInitElement("Sync Card Proxy Manager", _ => Singleton<SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(
                new SurfaceId(default(ConnectivityMode), 1),
                Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(default(ConnectivityMode), 1)))));
            mainInitSection.AddLast(CreateInitElement("Timecode", _ => TimecodeSetup.Init()));
            // The DSP engine gets the current system model, the sample rate singleton, a monitor
            // boot file and a lookup from hardware variant to engine boot file.
            mainInitSection.AddLast(CreateInitElement("DSP Engine", _ => DspEngine.Init(
                true,
                Singleton<SystemModel>.Instance.CurrentModel,
                Singleton<SystemSampleRate>.Instance,
                "DspBootCode\\Monitor.rtb",
                new Dictionary<DspHardwareVariant, string>
                {
                    { DspHardwareVariant.HardwareVariant0, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" },
                    { DspHardwareVariant.HardwareVariant1, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" },
                    { DspHardwareVariant.HardwareVariant2, "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb" },
                    { DspHardwareVariant.HardwareVariant3, "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb" },
                    { DspHardwareVariant.HardwareVariant7, "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb" },
                    { DspHardwareVariant.HardwareVariant8, "DspBootCode\\HardwareVariant8\\DspEngineBoot_HwVar8.rtb" },
                    { DspHardwareVariant.HardwareVariant11, "DspBootCode\\HardwareVariant11\\DspEngineBoot_HwVar11.rtb" }
                },
                "198.51.100.1", "", "", "")));
            mainInitSection.AddLast(CreateInitElement("Modal Dialogue Service", _ => DialogService.CreateService()));
            mainInitSection.AddLast(CreateInitElement("Modal Dialogue Manager", _ => DialogClient.CreateClient(ComponentType.ConsoleSystem, null)));
            // This can only run after "Project Server", since it subscribes to the server's
            // feedback event, which is created by InitServer.
            mainInitSection.AddLast(CreateInitElement("Register DSP Engine With Project", _ => Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += DspEngine.DspConnectionHandler));
            mainInitSection.AddLast(CreateInitElement("Local Project Client", _ =>
            {
                var clientInit = new DeviceEventArgsGroupAttribute(ComponentType.ConsoleSystem);
                Singleton<Project>.Instance.InitClient(clientInit);
            }));
            mainInitSection.AddLast(CreateInitElement("Generic Storage Legacy Project Items", _ => GenericStorage.LegacyRegisterProjectItems()));
            mainInitSection.AddLast(CreateInitProgressReporter(40));
            mainInitSection.AddLast(CreateInitElement("Live Composition Preparation", _ => ControlDesignerGroupAttribute.CloseActivator()));
            // The shared audio server entries are inserted at this point, between the 40% progress
            // mark and the solo GPI link, so they see the project client but not the presets or
            // settings below.
            AddCommonAudioServerEntriesToInitSection(mainInitSection);
            mainInitSection.AddLast(CreateInitElement("Solo GPI Link", _ =>
            {
                // The link is seeded with the current broadcast solo value and then kept in step
                // by the event subscription. The object lives on through the event handler it
                // registers.
                var soloGpiLink = new SoloGpiLink(CentreSection.TheCentreSection.BroadcastSoloModeFunction.CurrentBoolValue.BoolValue);
                CentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += soloGpiLink.OnBroadcastSoloModeChanged;
            }));
            mainInitSection.AddLast(CreateInitElement("Automation", parameters =>
            {
                // Reading Instance makes the cue manager exist at this point in the sequence. Its
                // threads are started later, in the mid-end section.
                _ = Singleton<CueManager>.Instance;
                Singleton<CueManager>.Instance.ProjectClearGpioClearTempBodge += Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos;
            }));
            mainInitSection.AddLast(CreateInitElement("Presets", _ => Singleton<PresetManager>.Instance.Init()));
            mainInitSection.AddLast(CreateInitElement("CopyManager", _ => new CopyManager()));
            // The discarded read is there only so the singleton is constructed during this step.
            mainInitSection.AddLast(CreateInitElement("Data Transfer Functions", parameters => { _ = Singleton<DataTransferFunctions>.Instance; }));
            mainInitSection.AddLast(CreateInitElement("Brightness Settings", _ => Singleton<BrightnessSettingManager>.Instance.Init()));
            mainInitSection.AddLast(CreateInitElement("LayerBank Settings", _ => Singleton<LayerBankSettingManager>.Instance.Init()));
            mainInitSection.AddLast(CreateInitProgressReporter(70));
            mainInitSection.AddLast(CreateInitElement("Timecode Settings", _ => TimecodeSetup.LateInit()));
            mainInitSection.AddLast(CreateInitElement("ConsoleStorageGenericStorageLoad", _ => ConsoleStorageGenericStorage.LoadValuesFromFile()));
            mainInitSection.AddLast(CreateInitElement("Project Set Ready For Load", _ => Singleton<Project>.Instance.SetClientReadyForLoad()));
            mainInitSection.AddLast(CreateInitElement("Telnet Access Function", parameters => { _ = Singleton<TelnetAccessFunction>.Instance; }));
        }

        /// <summary>
        /// The parameter is named mainInitSection, but the caller passes the mid-end section.
        /// </summary>
        private void AddMidEndInitElements(InitSection mainInitSection)
        {
            mainInitSection.AddLast(CreateInitElement("Start Name Service", StartNameService));
            mainInitSection.AddLast(CreateInitElement("Set Process Priority", _ => Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal)); // Need to be above normal to guarantee good cpu and io behaviour
            mainInitSection.AddLast(CreateInitElement("Start Cue Manager checking for changes", _ => Singleton<CueManager>.Instance.StartThreads()));
            mainInitSection.AddLast(CreateInitElement("Start Authentication Service", _ => AuthenticationDatabase.Instance.StartAuthenticationService()));
        }
        
        /// <summary>
        /// Shutdown progress is split between the background save, forwarded with a weight of 80,
        /// and the safe shutdown commands, registered with a weight of 20. The work then runs on a
        /// pool thread, so this method returns without waiting for it.
        /// </summary>
        protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
        {
            base.DoBeginShutDownTasks(sender, eventArgs);
            var progressCombiner = new ProgressEventForwarder(LifetimeManagement.OnBeginShutDownProgressCombiner, 80);
            Singleton<Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += progressCombiner.UpdateProgress;
            var progressReporterId = LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);

            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");
                    // The final save comes before the shutdown commands and before the DSP
                    // disconnect, so project state is written while the engine is still connected.
                    Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
                    new SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner, progressReporterId).RunCommands();
                    AudioEngine.Instance.DisconnectFromDspComputers();
                }
                catch (Exception e)
                {
                    // Failures are logged. They are rethrown only when the process is set up so
                    // that unhandled exceptions terminate it.
                    PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", e);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    // The finally block clears the debug name whether the steps succeed or throw.
                    ThreadManager.ClearDebugName();
                }
            });
        }

        private void CreateAssigner(InitParameters parameters)
        {
            // This sets the base Assigner property, which ConsoleAssigner later reads back through
            // its cast.
            Assigner = new QueueStreamGroupAttribute(ComponentType.ConsoleSystem);
        }

        private void InitConnectivity(InitParameters parameters)
        {
            ConsoleAssigner.RegisterEmulator();
        }

        private void StartNameService(InitParameters parameters)
        {
            ConsoleAssigner.MasterConnectivity.InitNameService();
        }
    }

    internal class Program
    {
        /// <summary>
        /// The static field creates the app when Program is first used, before Main runs.
        /// </summary>
        private static readonly LiveAudioServerApp App = new LiveAudioServerApp();

        private static void Main(string[] args)
        {
            App.Main(args);
        }
    }

    /// <summary>
    /// This is a GPIO link function bound to the FaderDim assigner function for one card. It is
    /// backed by a switch function, showfile GPIO storage and no grouping.
    /// </summary>
    public sealed class SoloGpiDimLinkFunction : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public SoloGpiDimLinkFunction(int card, bool valid, ushort number) : base(DefaultValue, new NetworkFunctionId("FaderDim", AssignerRegularity.FaderDim, card, 0, AssignerFunctionLocation.ConsoleSystem), number)
        {
            SwitchGenericAssignerFunction dimFunction;
            // The switch is assigned inside the call so it can be marked invalid afterwards. Its
            // two labels are a short tag and "Link to GPI n", where n is the GPI number.
            SetFunctions(dimFunction = new SwitchGenericAssignerFunction("SoloGpiDimLink", AssignerRegularity.FaderDim, card, 0, new[] { "GLNK", "Link to GPI " + number }, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Gpio), new NoGenericGrouping(this));

            // The caller passes the broadcast solo state as `valid`, so the dim switch starts out
            // invalid when broadcast solo mode is off.
            if (valid == false)
                dimFunction.SetValidity(false);
        }
    }

    public class SoloGpiLink
    {
        /// <summary>
        /// This list holds every link function created for the FaderDim range. All of them are
        /// toggled together on each mode change.
        /// </summary>
        private readonly List<LocalGpioLinkGenericFuncion> _linkGpioEvents = new List<LocalGpioLinkGenericFuncion>();

        /// <summary>
        /// Each count in the FaderDim range gets two link functions, one for an even GPI and one
        /// for an odd GPI. For example, count 1 gives GPI 2 and GPI 1, and count 3 gives GPI 6 and
        /// GPI 5.
        /// </summary>
        public SoloGpiLink(bool inBroadcastSoloMode)
        {
            //Add GPIO events
            for (var count = AssignerRegularityHelper.Min(AssignerRegularity.FaderDim); count <= AssignerRegularityHelper.Max(AssignerRegularity.FaderDim); count++)
            {
                _linkGpioEvents.Add(new BitmapTypeGroupAttribute(count, inBroadcastSoloMode, (ushort)(count * 2)));
                _linkGpioEvents.Add(new SoloGpiDimLinkFunction(count, inBroadcastSoloMode, (ushort)(count * 2 - 1)));
            }
        }

        public void OnBroadcastSoloModeChanged(object sender, EventArgs e)
        {
            // Events whose arguments are not BroadcastSoloModeChangedEventArgs are ignored and
            // leave every link function unchanged.
            var broadcastSoloModeEventArgs = e as BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs;
            if (broadcastSoloModeEventArgs != null)
            {
                foreach (var gpioEvent in _linkGpioEvents)
                {
                    gpioEvent.Enable(broadcastSoloModeEventArgs.InBroadcastSoloMode);
                }
            }
        }
    }
}
