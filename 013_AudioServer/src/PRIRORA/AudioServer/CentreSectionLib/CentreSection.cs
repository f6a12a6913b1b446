/*
 * Builds and holds the console-wide solo, rehearse, grouping, folddown, mute safe and default feed
 * point functions in two phases. The constructor creates everything that depends only on console
 * options, registers most global switches with a shared BitmapLayout and publishes itself as the
 * early instance. CompletePostPathInit then runs CompleteInit, which adds the Aux and PFL solo
 * functions, solo clear switches, output slot reporters, monitor and path-live objects. Only then
 * does it publish the fully created instance and fire the waiting callbacks. EarlyAccessWrappers
 * reads only members set by the constructor, so callers can use it between the two phases.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using AudioServer;

namespace PRIRORA.AudioServer.CentreSectionLib
{
    /// <summary>
    /// Holds the console-wide centre section functions, such as solo, rehearse,
    /// grouping and mute safe settings, and gives access to them both while they
    /// are being created and once creation is complete.
    /// </summary>
    public class CentreSection
    {
        /// <summary>
        /// Callbacks waiting for CompleteInit to finish; NotifyFullyCreated fires it once and then
        /// sets it to null, so no handler is kept or called twice.
        /// </summary>
        private static event EventHandler fullyCreated;
        
        /// <summary>
        /// Set as the last step of the constructor and read by EarlyAccess and
        /// CompletePostPathInit; constructing another CentreSection replaces it.
        /// </summary>
        private static CentreSection instance;
        /// <summary>
        /// Stays null until CompleteInit has run, which is how TheCentreSection and
        /// CallWhenCentreSectionFullyCreated tell whether the second phase has finished.
        /// </summary>
        private static CentreSection fullyCreatedInstance;
        
        /// <summary>
        /// Solo functions keyed first by regularity and then by regular number; the constructor
        /// adds the SoloBussesAndChans entry and CompleteInit adds Aux and PflSignalPath, so the
        /// keys never clash.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, Dictionary<int, SolutionInfo>> soloFunctions = 
            new Dictionary<AssignerRegularity, Dictionary<int, SolutionInfo>>();
        /// <summary>
        /// Always holds exactly the Standard and Alternative entries, both added in the
        /// constructor.
        /// </summary>
        private readonly Dictionary<PannerDownmix, DockingPaneList> folddowns = 
            new Dictionary<PannerDownmix, DockingPaneList>();
        private readonly CentreSection.EarlyAccessWrappers earlyAccessWrappers;
        private readonly ToolbarFactory toolbarFactory;
        private readonly NodeEditor soloInPlace;
        /// <summary>
        /// Holds one function under two keys, the live channel output regularity and its slave,
        /// when the default feed point option is on; otherwise it stays empty.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, BusDefaultFeedPointFunction> defaultFeedPointFunctions = 
            new Dictionary<AssignerRegularity, BusDefaultFeedPointFunction>();
        private readonly BroadcastSoloModeFunction broadcastSoloModeFunction;
        private readonly EmulatorAttribute pathAutoMix;
        private readonly StreamCollection preFaderSoloFollowsPanFunction;
        private readonly StreamCollection postFaderSoloFollowsPanFunction;
        private readonly StreamCollection autoMuteSafeFunction;
        private readonly VectorToken tempAutoMuteSafeFunction;
        /// <summary>
        /// The capacity of 4 matches the rehearse groups 1 to 4 that the constructor adds; the
        /// dictionary stays empty unless the global record return option is on.
        /// </summary>
        private readonly Dictionary<int, GroupEditor> groupRehearsalModeFunctions = 
            new Dictionary<int, GroupEditor>(4);
        private readonly PaneList soloPriority;
        private readonly DriveToken fftOverlay;
        private readonly BitmapLayout globalFunctions;
        
        /// <summary>
        /// These fields are not readonly because CompleteInit assigns them after construction, or
        /// because the constructor assigns them through a private property setter; each one stays
        /// null when its option is off.
        /// </summary>
        private Matrices matrices;
        private BitmapProvider talkbackOutputSlotReporter;
        private BitmapProvider identOutputSlotReporter;
        private IconManager toneOutputSlotReporter;
        private AssistantContext transmissionModeStore;
        private MenuItemInfo talkbackGroups;
        private ActionConverter pathFaderGroupServoModeFunction;
        private DatabaseDesigner faderGroupLockoutModeFunction;
        private FileLayout vcaGroupAutoNullModeFunction;
        private SymbolConverter additiveGroupModeFunction;
        private StreamCollection backstopPflEnableFunction;
        private ResourceLayout dspRedundancyController;
        private DomainCollection monitorSections;
        private SelectionLoader studioMonitors;
        private SelectionSerializer pathLiveStore;
        private readonly ControlSerializer globalRehearseModeFunction;
        private readonly ActionContext busSendGroupMasterInputLockedFunction;

        /// <summary>
        /// First phase of creation; each optional feature is created only when its Options flag is
        /// set, and every field for a feature that is off is left null, so callers must allow for
        /// null results from the accessors.
        /// </summary>
        public CentreSection()
        {
            // Created first because every later StoreFunction call in this constructor registers
            // its function with it.
            globalFunctions = new BitmapLayout(
                AssignerRegularity.Global,
                0,
                LedColourType.Signal);
            toolbarFactory = new ToolbarFactory();
            if (Options.Options.HasTalkbackGroups)
            {
                TalkbackGroups = new MenuItemInfo();
            }
            // Both folddowns are created whatever the options, so DetachTemplate always finds
            // these two keys.
            folddowns[PannerDownmix.Standard] = 
                new DockingPaneList(
                    ControlEditor.Instance.ExtractDatabase(PannerDownmix.Standard),
                    "SystemDefaultFolddown",
                    LedColourType.Routing2);
            folddowns[PannerDownmix.Alternative] = 
                new DockingPaneList(
                    ControlEditor.Instance.ExtractDatabase(PannerDownmix.Alternative),
                    "AlternateFolddown",
                    LedColourType.Routing2);
            if (Options.Options.HasSoloInPlace)
            {
                soloInPlace = new NodeEditor();
            }
            if (Options.Options.IsLiveFamily)
            {
                // Assigning the field inside the argument makes the stored field and the
                // registered function the same object; the same pattern is used for the other
                // global switches below.
                globalFunctions.StoreFunction(
                    broadcastSoloModeFunction = new BroadcastSoloModeFunction(
                        "BroadcastSoloMode",
                        AssignerRegularity.Global,
                        0,
                        0));
            }
            if (Options.Options.HasTransmissionModes)
            {
                // Set through the private setter; CreatePathLiveTransmissionModeFunctions later
                // refers to the TransmissionMode function ids only when this option is also on.
                TransmissionModeStore = new AssistantContext();
            }
            if (Options.Options.HasPathAutoMix)
            {
                pathAutoMix = new EmulatorAttribute();
            }
            if (Options.Options.HasFftOverlay)
            {
                // Not passed to globalFunctions; it is only kept in the field and exposed through
                // CleanServer and BatchBuildComponent.
                fftOverlay = new DriveToken(
                    AssignerRegularity.Global,
                    0,
                    AutoSection.Level);
            }
            if (Options.Options.HasFaderGroupingServoModeOption)
            {
                globalFunctions.StoreFunction(
                    PathFaderGroupServoModeFunction = new ActionConverter(
                        "GroupServoMode",
                        AssignerRegularity.Global,
                        0,
                        0));
            }
            if (Options.Options.HasGroupLockoutOption)
            {
                globalFunctions.StoreFunction(
                    FaderGroupLockoutModeFunction = new DatabaseDesigner(
                        "GroupLockoutMode",
                        AssignerRegularity.Global,
                        0,
                        0,
                        new[]
                        {
                            "Lock",
                            "Group dB Lockout"
                        },
                        GenericStorageProjectItemType.ListenConfiguration));
            }
            if (Options.Options.HasVcaGroupAutoNullOption)
            {
                globalFunctions.StoreFunction(
                    VcaGroupAutoNullModeFunction = new FileLayout(
                        "VcaGroupAutoNullMode",
                        AssignerRegularity.Global,
                        0,
                        0));
            }
            if (Options.Options.HasAdditiveFaderGroupModeOption)
            {
                globalFunctions.StoreFunction(
                    AdditiveGroupModeFunction = new SymbolConverter(
                        "VcaGroupAdditiveMode",
                        AssignerRegularity.Global,
                        0,
                        0));
            }
            if (Options.Options.HasBackstopPfl)
            {
                // Defaults to on and is stored with the session file, unlike the mute safe
                // switches below, which use console settings storage.
                globalFunctions.StoreFunction(
                    BackstopPflEnableFunction = new StreamCollection(
                        "BackstopPflEnable",
                        AssignerRegularity.Global,
                        0,
                        0,
                        new[] {"BPFL", "Backstop PFL Enable"},
                        BoolValueEventArgs.True,
                        SwitchBoolGenericFunction.SwitchBoolStorageClass.SessionFile,
                        GenericStorageProjectItemType.SessionData),
                    LedColourType.FilterBypass);
            }
            if (Options.Options.HasGlobalRecordReturnInSwitching)
            {
                // The rehearse function goes through StoreAssignerFunction rather than
                // StoreFunction, and is built with 4, matching the number of group functions
                // created below.
                globalFunctions.StoreAssignerFunction(
                    globalRehearseModeFunction = new ControlSerializer(
                        "RehearseMode",
                        AssignerRegularity.Global,
                        0,
                        0,
                        4));
                // ReSharper disable once ObjectCreationAsStatement
                new PressHoldSwitch(
                    GlobalRehearseModeFunction.Id,
                    "PressHold.RehearseMode");
                // Builds groups 1 to 4; for group 3 this gives the name "Group3RehearseMode", the
                // labels "Reh3", "Rehearse3" and "Rehearse Group 3", and the press-hold switch
                // "PressHold.RehearseGroup3".
                for (int group = 1; group <= 4; group++)
                {
                    GroupEditor groupFunction = new GroupEditor(
                        group,
                        $"Group{group}RehearseMode",
                        AssignerRegularity.Global,
                        0,
                        0,
                        new[]
                        {
                            $"Reh{group}",
                            $"Rehearse{group}",
                            $"Rehearse Group {group}"
                        },
                        BoolValueEventArgs.False);
                    globalFunctions.StoreFunction(
                        groupFunction);
                    // Add throws on a repeated key, which cannot happen here because each loop
                    // pass uses a new group number.
                    GroupRehearsalModeFunctions.Add(
                        group,
                        groupFunction);
                    // ReSharper disable once ObjectCreationAsStatement
                    new PressHoldSwitch(
                        ((AssignableFunction)GroupRehearsalModeFunctions[group].GenericAssignerFunction).Id,
                        $"PressHold.RehearseGroup{group}");
                }
                // Runs after the loop so the rehearse function is handed the dictionary with all
                // four groups already in it.
                GlobalRehearseModeFunction
                    .NavigateReference(GroupRehearsalModeFunctions);
            }
            if (Options.Options.HasLiveOutputBlockDefaultFeedPoints)
            {
                const AssignerRegularity liveChanOutRegularity = AssignerRegularity.LiveChannelOutput;
                const AssignerRegularity liveChanOutSlaveRegularity = AssignerRegularity.LiveChannelOutputSlave;
                BusDefaultFeedPointFunction chanOutputDefaultFeedPoint;
                // One default feed point function, initially BeforeProcVcaTrim, chosen from the
                // four listed feed points.
                globalFunctions.StoreFunction(
                    chanOutputDefaultFeedPoint = 
                        new BusDefaultFeedPointFunction(
                            "ChanOutputDefaultFeedPoint",
                            AssignerRegularity.Global,
                            0,
                            0,
                            new[]
                            {
                                "Feed",
                                "Ch OP Feed",
                                "Channel Output Feed"
                            },
                            BusFeedPoint.BeforeProcVcaTrim,
                            new[]
                            {
                                BusFeedPoint.BeforeProcConsoleTrim,
                                BusFeedPoint.BeforeProcEq,
                                BusFeedPoint.BeforeProcFader,
                                BusFeedPoint.BeforeProcVcaTrim
                            },
                            AutoSection.ProductionAudio));
                // The same object is added under both the master and slave keys, so a lookup finds
                // it whichever of the two regularities is asked for.
                defaultFeedPointFunctions.Add(
                    liveChanOutRegularity,
                    chanOutputDefaultFeedPoint);
                defaultFeedPointFunctions.Add(
                    liveChanOutSlaveRegularity,
                    chanOutputDefaultFeedPoint);
            }
            // Created whatever the options, so DspRedundancyController is never null once the
            // constructor has finished.
            DspRedundancyController = new ResourceLayout();
            if (Options.Options.HasSoloBussesAndChans)
            {
                // Creates one FileQueue for every regular of SoloBussesAndChans; these are the
                // entries CloseProject casts back to FileQueue and the solo clear switches gather.
                AssignerRegularity regularity = AssignerRegularity.SoloBussesAndChans;
                Dictionary<int, SolutionInfo> regulars = 
                    new Dictionary<int, SolutionInfo>();
                foreach (var regular in regularity.AllRegulars())
                {
                    regulars.Add(regular, new FileQueue(regularity, regular));
                }
                soloFunctions.Add(regularity, regulars);
                // Both follow-pan switches default to on and are stored with the session file.
                globalFunctions.StoreFunction(
                    preFaderSoloFollowsPanFunction = 
                        new StreamCollection(
                            "PreFaderSoloFollowsPan",
                            AssignerRegularity.Global,
                            0,
                            0,
                            new[] {"PrFP", "Follow Pan: Pre Fader Sends"},
                            BoolValueEventArgs.True,
                            SwitchBoolGenericFunction.SwitchBoolStorageClass.SessionFile,
                            GenericStorageProjectItemType.SessionAudio));
                globalFunctions.StoreFunction(
                    postFaderSoloFollowsPanFunction = new StreamCollection(
                        "PostFaderSoloFollowsPan",
                        AssignerRegularity.Global,
                        0,
                        0,
                        new[] {"PoFP", "Follow Pan: Post Fader Sends"},
                        BoolValueEventArgs.True,
                        SwitchBoolGenericFunction.SwitchBoolStorageClass.SessionFile,
                        GenericStorageProjectItemType.SessionAudio));
            }
            if (Options.Options.HasSoloPriority)
            {
                soloPriority = new PaneList(
                    AssignerRegularity.Global,
                    0);
            }
            if (Options.Options.HasMuteSafe)
            {
                // The auto and temporary mute safe switches both default to off and are stored
                // with the console settings.
                globalFunctions.StoreFunction(
                    autoMuteSafeFunction = new StreamCollection(
                        "AutoMuteSafe",
                        AssignerRegularity.Global,
                        0,
                        0,
                        new[] {"ASf", "Auto Safe", "Auto Mute Safe"},
                        BoolValueEventArgs.False,
                        SwitchBoolGenericFunction.SwitchBoolStorageClass.ConsoleSettings,
                        GenericStorageProjectItemType.SessionData),
                    LedColourType.BusAssigned);
                globalFunctions.StoreFunction(
                    tempAutoMuteSafeFunction = new VectorToken(
                        "TempAutoMuteSafe",
                        AssignerRegularity.Global,
                        0,
                        0,
                        new[] {"TASf", "Temp Auto Mute Safe", "Temporary Auto Mute Safe"},
                        BoolValueEventArgs.False,
                        SwitchBoolGenericFunction.SwitchBoolStorageClass.ConsoleSettings,
                        GenericStorageProjectItemType.SessionData),
                LedColourType.BusAssigned);
            }
            if (Options.Options.HasDawControl)
            {
                // ReSharper disable once ObjectCreationAsStatement
                new ConfigCollection();
            }
            if (Options.Options.HasBusSendGainGrouping)
            {
                // Unlike most switches here, this function is not registered with globalFunctions
                // and is only reachable through the field.
                busSendGroupMasterInputLockedFunction = 
                    new ActionContext(
                        "LockBusSendMasterInput",
                        AssignerRegularity.Global,
                        0,
                        0,
                        new[] {"Lock", "Lock V-Aux & V-Stem Control"},
                        GenericStorageProjectItemType.SessionData);
            }
            // The wrappers are created before instance is set, so EarlyAccess never returns null
            // once instance is visible.
            earlyAccessWrappers = new CentreSection.EarlyAccessWrappers(this);
            instance = this;
        }

        /// <summary>
        /// Calls the given callback once the centre section has been fully created.
        /// </summary>
        /// <remarks>
        /// A support function which also deals with the case where a subscriber notices that the
        /// property is already set and is late to subscriber - if so it's immediately invoked.
        /// </remarks>
        /// <param name="theCallback">Callback to invoke when creation is complete</param>
        public static void CallWhenCentreSectionFullyCreated(EventHandler theCallback)
        {
            // The second phase is already complete, so the late subscriber is called at once with
            // the current instance as sender and is not added to the event.
            if (fullyCreatedInstance != null)
            {
                theCallback(
                    instance,
                    EventArgs.Empty);
                return;
            }
            // Otherwise it waits on the event, which NotifyFullyCreated fires once and then
            // clears.
            CentreSection.fullyCreated += theCallback;
        }

        /// <summary>
        /// Evaluated once when the type is initialised; with AFL/PFL bus paths it is {Aux,
        /// PflSignalPath}, else with solo busses it is {SoloBussesAndChans}, else empty, matching
        /// the keys that end up in soloFunctions.
        /// </summary>
        private static readonly AssignerRegularity[] soloDestRegularities =
            Options.Options.HasAflPflBusPaths
                ? new[] {AssignerRegularity.Aux, AssignerRegularity.PflSignalPath}
                : Options.Options.HasSoloBussesAndChans
                    ? new[] {AssignerRegularity.SoloBussesAndChans}
                    : new AssignerRegularity[0];

        /// <summary>
        /// Null until CompleteInit has run, so callers that may run earlier should use
        /// CallWhenCentreSectionFullyCreated or EarlyAccess.
        /// </summary>
        public static CentreSection TheCentreSection => fullyCreatedInstance;

        /// <summary>
        /// Throws NullReferenceException if read before the constructor has run, because instance
        /// is still null.
        /// </summary>
        public static CentreSection.EarlyAccessWrappers EarlyAccess => instance.earlyAccessWrappers;

        /// <summary>
        /// Returns the regularity values used for any soloing destinations
        /// lists which require a solo.  Useful because they can differ
        /// with console models.
        /// </summary>
        public static IEnumerable<AssignerRegularity> AllSoloDestRegularities => soloDestRegularities;
        
        public BroadcastSoloModeFunction BroadcastSoloModeFunction => broadcastSoloModeFunction;

        /// <summary>
        /// These internal accessors return the option-gated fields directly, so each returns null
        /// when its option is off.
        /// </summary>
        internal StreamCollection HideResource => preFaderSoloFollowsPanFunction;

        internal StreamCollection ReduceDatabase => postFaderSoloFollowsPanFunction;

        internal StreamCollection PrintToolbox => autoMuteSafeFunction;

        internal StreamCollection DetachControl => tempAutoMuteSafeFunction;

        internal ToolbarFactory CleanDisk => toolbarFactory;

        internal DriveToken CleanServer => fftOverlay;

        /// <summary>
        /// The private setters limit assignment to this class; the constructor or CompleteInit sets
        /// each one at most once.
        /// </summary>
        internal MenuItemInfo TalkbackGroups
        {
            get => talkbackGroups;
            private set => talkbackGroups = value;
        }

        internal BitmapProvider TalkbackOutputSlotReporter
        {
            get => talkbackOutputSlotReporter;
            private set => talkbackOutputSlotReporter = value;
        }

        internal BitmapProvider IdentOutputSlotReporter
        {
            get => identOutputSlotReporter;
            private set => identOutputSlotReporter = value;
        }

        internal IconManager ToneOutputSlotReporter
        {
            get => toneOutputSlotReporter;
            private set => toneOutputSlotReporter = value;
        }

        /// <summary>
        /// Null before CompleteInit and whenever the matrices option is off.
        /// </summary>
        internal Matrices CheckWindow => matrices;

        internal AssistantContext TransmissionModeStore
        {
            get => transmissionModeStore;
            private set => transmissionModeStore = value;
        }

        internal NodeEditor ProcessPlugin => soloInPlace;

        internal PaneList CloseView => soloPriority;

        internal EmulatorAttribute BatchBuildQueue => pathAutoMix;

        internal ActionConverter PathFaderGroupServoModeFunction
        {
            get => pathFaderGroupServoModeFunction;
            private set => pathFaderGroupServoModeFunction = value;
        }

        internal DatabaseDesigner FaderGroupLockoutModeFunction
        {
            get => faderGroupLockoutModeFunction;
            private set => faderGroupLockoutModeFunction = value;
        }

        internal FileLayout VcaGroupAutoNullModeFunction
        {
            get => vcaGroupAutoNullModeFunction;
            private set => vcaGroupAutoNullModeFunction = value;
        }

        internal SymbolConverter AdditiveGroupModeFunction
        {
            get => additiveGroupModeFunction;
            private set => additiveGroupModeFunction = value;
        }

        internal StreamCollection BackstopPflEnableFunction
        {
            get => backstopPflEnableFunction;
            private set => backstopPflEnableFunction = value;
        }

        /// <summary>
        /// Always set in the constructor, unlike the option-gated members around it.
        /// </summary>
        internal ResourceLayout DspRedundancyController
        {
            get => dspRedundancyController;
            private set
            {
                dspRedundancyController = value;
            }
        }

        /// <summary>
        /// Monitor sections, studio monitors and the path-live store are set only in CompleteInit,
        /// so they read null during the first phase.
        /// </summary>
        internal DomainCollection MonitorSections
        {
            get => monitorSections;
            private set => monitorSections = value;
        }

        internal SelectionLoader StudioMonitors
        {
            get => studioMonitors;
            private set => studioMonitors = value;
        }

        internal SelectionSerializer PathLiveStore
        {
            get => pathLiveStore;
            private set => pathLiveStore = value;
        }

        internal ControlSerializer GlobalRehearseModeFunction => globalRehearseModeFunction;

        private Dictionary<int, GroupEditor> GroupRehearsalModeFunctions => groupRehearsalModeFunctions;

        internal ActionContext BusSendGroupMasterInputLockedFunction => busSendGroupMasterInputLockedFunction;

        /// <summary>
        /// Second phase entry point; it must follow construction, and running it twice with AFL/PFL
        /// bus paths would make soloFunctions.Add throw on the repeated Aux key.
        /// </summary>
        public static void CompletePostPathInit()
        {
            instance.CompleteInit();
        }

        /// <summary>
        /// Creates the members that are created only after construction, then publishes the
        /// instance and notifies waiters, in that order.
        /// </summary>
        private void CompleteInit()
        {
            if (Options.Options.HasAflPflBusPaths)
            {
                foreach(AssignerRegularity regularity in 
                    new[]
                    {
                        AssignerRegularity.Aux,
                        AssignerRegularity.PflSignalPath
                    })
                {
                    Dictionary<int, SolutionInfo> regulars = 
                        new Dictionary<int, SolutionInfo>();
                    foreach (var regular in regularity.AllRegulars())
                    {
                        // Builds one AssistantService per regular; the final flag is true only for
                        // the Aux regularity and false for PflSignalPath.
                        regulars.Add(
                            regular,
                            new AssistantService(
                                regularity,
                                regular,
                                regularity == AssignerRegularity.Aux));
                    }
                    soloFunctions.Add(regularity, regulars);
                }
                // Called only after both regularities are in soloFunctions, so the solo clear
                // switches gather every solo function.
                CreateSoloClearFunctions();
            }
            if (Options.Options.HasMatrices)
            {
                matrices = new Matrices();
            }

            if (Options.Options.HasTalkbackPaths)
            {
                TalkbackOutputSlotReporter = new BitmapProvider(
                    AssignerRegularity.LiveTalkbackOutput,
                    1);
            }
            if (Options.Options.HasIdentPaths)
            {
                IdentOutputSlotReporter = new BitmapProvider(
                    AssignerRegularity.IdentOutput,
                    1);
            }
            if (Options.Options.HasTonePaths)
            {
                ToneOutputSlotReporter = new IconManager(
                    AssignerRegularity.ToneOutput);
            }
            if (Options.Options.HasMonitorSection)
            {
                MonitorSections = new DomainCollection();
            }
            if (Options.Options.HasStudioMonitors)
            {
                StudioMonitors = new SelectionLoader();
            }
            if (Options.Options.HasPathLive)
            {
                // StudioMonitors and MonitorSections are created just above so they can be passed
                // in here; either is null when its option is off.
                PathLiveStore = new SelectionSerializer(
                    StudioMonitors,
                    MonitorSections);
                if (Options.Options.HasTransmissionModes)
                {
                    // Must follow the assignment of PathLiveStore, whose SaveStream it enumerates.
                    CreatePathLiveTransmissionModeFunctions();
                }
            }
            if (Options.Options.HasSignalSwitchers)
            {
                BuilderHelper.RegisterEditor();
            }
            // ReSharper disable once ObjectCreationAsStatement
            new SelectionDictionary("AllFormats", AssignerRegularity.Global, 0, 0);
            // Set before the notification so that callbacks see TheCentreSection as non-null, and
            // a callback that subscribes while the event is firing is called immediately instead
            // of being lost.
            fullyCreatedInstance = this;
            NotifyFullyCreated();
        }

        private void NotifyFullyCreated()
        {
            // Copying the delegate to a local first means the invocation is unaffected by the
            // event field being cleared on the next line.
            EventHandler handler = fullyCreated;
            handler?.Invoke(this, EventArgs.Empty);
            fullyCreated = null;
        }
        
        /// <summary>
        /// Builds one main SoloClear switch at regular 0 and one for each of groups 1 and 2, each
        /// resetting all its inputs when pressed.
        /// </summary>
        private void CreateSoloClearFunctions()
        {
            // When solo in place is on, its ReplaceEditor id joins every solo clear switch;
            // soloInPlace is created under the same option in the constructor, so it is not null
            // here.
            NetworkFunctionId[] soloClearCompanions =
                Options.Options.HasSoloInPlace
                    ? new[]
                    {
                        new NetworkFunctionId(
                            soloInPlace.ReplaceEditor.Id,
                            AssignerFunctionLocation.LiveSurface)
                    }
                    : new NetworkFunctionId[0];
            // NB it's important to be sure everything is completely created before the
            // combined switch, in case it tries to enumerate the components and misses
            // anything incompletely created when it's doing so.
            // ReSharper disable once ObjectCreationAsStatement
            new OrSwitchFunction(
                "SoloClear",
                AssignerRegularity.Global,
                0,
                0,
                new[] {"Clr", "Clear", "Solo Clear"},
                ChangeAction(null)
                    .Select(solo => solo.RebuildControl)
                    .Select(id => new NetworkFunctionId(id, AssignerFunctionLocation.LiveSurface))
                    .Concat(soloClearCompanions).ToArray(),
                OrSwitchFunction.SwitchInputBehaviour.ResetAllOnPress,
                ColourConstants.SoloClearColour);
            // For group 2, only solo functions whose RebuildControl id has Regular 2 become
            // inputs, plus any solo-in-place companion.
            int[] soloClearGroups = {1, 2};
            for (int j = 0; j < soloClearGroups.Length; j++)
            {
                int soloClearGroup = soloClearGroups[j];
                // ReSharper disable once ObjectCreationAsStatement
                new OrSwitchFunction(
                    "SoloClear",
                    AssignerRegularity.Global,
                    0,
                    soloClearGroup,
                    new[]
                    {
                        "Clr",
                        $"Clear {soloClearGroup}",
                        $"Solo Clear {soloClearGroup}"
                    },
                    ChangeAction(null)
                        .Select(solo => solo.RebuildControl)
                        .Where(id => id.Regular == soloClearGroup)
                        .Select(id => new NetworkFunctionId(id, AssignerFunctionLocation.LiveSurface))
                        .Concat(soloClearCompanions).ToArray(),
                    OrSwitchFunction.SwitchInputBehaviour.ResetAllOnPress,
                    ColourConstants.SoloClearColour);
            }
        }
        
        private void CreatePathLiveTransmissionModeFunctions()
        {
            // For each path-live command, three AND switches are built that combine its control
            // with the TransmissionModeOff, Rehearsal or OnAir function of the same regularity and
            // regular.
            foreach (CommandTable cmd in PathLiveStore.SaveStream)
            {
                var controlLocation = cmd.SortDialog;
                var regularity = cmd.Regularity;
                var regular = cmd.Regular;
                // ReSharper disable once ObjectCreationAsStatement
                new AndSwitchFunction(
                    "PathLiveAndTransmissionModeOff",
                    regularity,
                    regular,
                    0,
                    new[] {"PathLive/Off"},
                    new[]
                    {
                        new NetworkFunctionId(controlLocation,
                            AssignerFunctionLocation.LiveSurface),
                        new NetworkFunctionId(
                            "TransmissionModeOff",
                            regularity,
                            regular,
                            0,
                            AssignerFunctionLocation.LiveSurface)
                    });
                // ReSharper disable once ObjectCreationAsStatement
                new AndSwitchFunction(
                    "PathLiveAndTransmissionModeRehearsal",
                    regularity,
                    regular,
                    0,
                    new[] {"PathLive/Rehearsal"},
                    new[]
                    {
                        new NetworkFunctionId(controlLocation,
                            AssignerFunctionLocation.LiveSurface),
                        new NetworkFunctionId(
                            "TransmissionModeRehearsal",
                            regularity,
                            regular,
                            0,
                            AssignerFunctionLocation.LiveSurface)
                    });
                // ReSharper disable once ObjectCreationAsStatement
                new AndSwitchFunction(
                    "PathLiveAndTransmissionModeOnAir",
                    regularity,
                    regular,
                    0,
                    new[] {"PathLive/OnAir"},
                    new[]
                    {
                        new NetworkFunctionId(controlLocation,
                            AssignerFunctionLocation.LiveSurface),
                        new NetworkFunctionId(
                            "TransmissionModeOnAir",
                            regularity,
                            regular,
                            0,
                            AssignerFunctionLocation.LiveSurface)
                    });
            }
        }

        /// <summary>
        /// Returns the solo function (solo latch and destination list) for the "regular"ly numbered
        /// group with the specified set of required behaviours.
        /// </summary>
        /// <param name="regularity">Regularity behaviour</param>
        /// <param name="regular">Which regularly numbered instance</param>
        /// <returns>The appropriate set of functions, or null if no match found</returns>
        internal SolutionInfo RemoveOutline(AssignerRegularity regularity, int regular)
        {
            // Returns null when either the regularity or the regular number has no entry.
            SolutionInfo item = null;
            if (soloFunctions.TryGetValue(regularity, out Dictionary<int, SolutionInfo> solos))
            {
                solos.TryGetValue(regular, out item);
            }
            return item;
        }

        /// <summary>
        /// Returns all the solo functions (solo latch and destination list) with the specified set of
        /// required behaviours.
        /// </summary>
        /// <param name="regularities">Regularities which are wanted - null returns all</param>
        /// <returns>The appropriate set of functions, or an empty array if no match found</returns>
        internal SolutionInfo[] ChangeAction(AssignerRegularity[] regularities)
        {
            SolutionInfo[] functions;
            // Passing null returns every solo function; otherwise unknown regularities are
            // skipped, and a regularity listed twice contributes its functions twice.
            if (regularities != null)
            {
                List<SolutionInfo> outList = new List<SolutionInfo>();
                foreach (var regularity in regularities)
                {
                    if (soloFunctions.TryGetValue(regularity, out Dictionary<int, SolutionInfo> solos))
                    {
                        outList.AddRange(solos.Values);
                    }
                }
                functions = outList.ToArray();
            }
            else
            {
                // Flattens every regularity's functions into one array, which gives the combined
                // list used by the main solo clear switch.
                functions = soloFunctions.SelectMany(pair => pair.Value.Values).ToArray();
            }
            return functions;
        }

        /// <summary>
        /// Returns null for any downmix setting other than the two added in the constructor.
        /// </summary>
        internal DockingPaneList DetachTemplate(PannerDownmix setting)
        {
            folddowns.TryGetValue(setting, out DockingPaneList item);
            return item;
        }

        /// <summary>
        /// A slave regularity is first mapped to its master, so the lookup uses the master key; it
        /// returns null when the default feed point option is off or the regularity has no entry.
        /// </summary>
        internal BusDefaultFeedPointFunction CopyRegistry(AssignerRegularity regularity)
        {
            AssignerRegularity baseRegularity = regularity.IsSlaveRegularity() 
                ? regularity.GetMasterRegularity() 
                : regularity;
            defaultFeedPointFunctions.TryGetValue(
                baseRegularity,
                out BusDefaultFeedPointFunction defaultFeedPointFunction);
            return defaultFeedPointFunction;
        }
        
        /// <summary>
        /// Each member reads only members set by the constructor, so it can be used after
        /// construction but before CompleteInit; nothing created in CompleteInit is exposed here.
        /// </summary>
        public class EarlyAccessWrappers
        {
            private readonly CentreSection centreSection;

            public EarlyAccessWrappers(CentreSection theCentreSection)
            {
                centreSection = theCentreSection;
            }

            public BroadcastSoloModeFunction BroadcastSoloModeFunction => centreSection.broadcastSoloModeFunction;

            internal StreamCollection SaveStream => centreSection.preFaderSoloFollowsPanFunction;

            internal StreamCollection ChangeMemory => centreSection.postFaderSoloFollowsPanFunction;

            internal StreamCollection RebuildPath => centreSection.autoMuteSafeFunction;

            internal VectorToken DisconnectBitmap => centreSection.tempAutoMuteSafeFunction;

            internal NodeEditor DisposeFunction => centreSection.soloInPlace;

            internal PaneList ConnectNode => centreSection.soloPriority;

            internal ActionConverter ChangeCommand => centreSection.PathFaderGroupServoModeFunction;

            internal DatabaseDesigner UncheckAssembly => centreSection.FaderGroupLockoutModeFunction;

            internal FileLayout IncreaseSolution => centreSection.VcaGroupAutoNullModeFunction;

            internal SymbolConverter ConnectPane => centreSection.AdditiveGroupModeFunction;

            internal StreamCollection ProcessDrive => centreSection.BackstopPflEnableFunction;

            internal ControlSerializer ReduceAction => centreSection.GlobalRehearseModeFunction;

            /// <summary>
            /// Looks up a rehearse group by number, 1 to 4; the dictionary is empty unless the
            /// global record return option is on.
            /// </summary>
            internal GroupEditor UnregisterXmlFile(int regular) =>
                centreSection.GroupRehearsalModeFunctions.TryGetValueOrDefault(regular);

            internal ResourceLayout IncreaseDeployment => centreSection.DspRedundancyController;

            internal EmulatorAttribute RegisterAssistant => centreSection.BatchBuildQueue;

            internal AssistantContext CleanProcess => centreSection.TransmissionModeStore;

            /// <summary>
            /// The as cast yields null both when no SoloBussesAndChans entry exists for that
            /// regular and when the entry is not a FileQueue.
            /// </summary>
            internal FileQueue CloseProject(int regular) =>
                centreSection.RemoveOutline(AssignerRegularity.SoloBussesAndChans, regular) as FileQueue;

            internal BusDefaultFeedPointFunction NavigateDomain(AssignerRegularity regularity) =>
                centreSection.CopyRegistry(regularity);

            internal MenuItemInfo RebuildPartition => centreSection.TalkbackGroups;

            internal DriveToken BatchBuildComponent => centreSection.CleanServer;

            internal ActionContext JoinEditor => centreSection.BusSendGroupMasterInputLockedFunction;
        }
    }
}
