/*
 * Builds and holds the console-wide centre-section functions, each addressed as PerConsole with
 * regular 0 and most created only when the matching Options flag is set. CreateCentreSection
 * constructs the single instance and calls PerformEarlyInit, and CompletePostPathInit later calls
 * PerformPostPathInit; the EarlyInit and PostPathInit overrides hold this class's work for those
 * two phases. Many created functions are registered with one shared
 * MiscCentreSectionProcessingBlock, and the solo connectivity table is filled across both phases:
 * solo channels in the early phase, AFL and PFL busses in the post-path phase. Callers reach the
 * finished object through TheCentreSection, or read the same fields during start-up through the
 * TempestEarlyAccessWrapper returned by EarlyAccess.
 */
namespace PRIRORA.AudioServer.CentreSectionLib
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using global::AudioServer;
	using AudioServer.Common;
	using AudioServer.Common.CentreSectionLib;
	using AudioServer.Common.ProcessingBlockLib;
	using AssignerLib;
	using AssignerLib.Adaptors;
	using PRIRORA.DisplayUtils;
	using GenericFunctionLib;
	using NetworkTypes;
	using NetworkTypes.Enums;
	using Options;
	using PRIRORA.AudioServer;
	using UtilsLib;
	using ActivatorConverter = global::AudioServer.ActivatorConverter;
	using DirectoryTree = global::AudioServer.DirectoryTree;
	using DockingPaneLoader = global::AudioServer.DockingPaneLoader;
	using IconLayout = global::AudioServer.IconLayout;
	using PackageConverter = global::AudioServer.PackageConverter;

	/// <summary>
	/// Single console-level centre section; every field below stays null unless the phase that
	/// creates it has run and its Options flag was set.
	/// </summary>
	public class TempestCentreSection : CentreSection
	{
		/// <summary>
		/// Address of the console-wide functions: every function id built in this class that is not
		/// per path or per group uses this regularity with regular 0.
		/// </summary>
		private const AssignerRegularity projectRegularity = AssignerRegularity.PerConsole;
		private const int projectRegular = 0;
		/// <summary>
		/// Set by the constructor; CreateCentreSection checks it to refuse a second creation, and
		/// both static accessors read it.
		/// </summary>
		private static TempestCentreSection instance;

		private DockingPaneLoader dockingPaneLoader;
		private ComponentSet componentSet;
		private BroadcastSoloModeFunction broadcastSoloModeFunction;
		private MethodQueue methodQueue;
		private BoolOptionFunction preFaderSoloFollowsPanFunction;
		private BoolOptionFunction postFaderSoloFollowsPanFunction;
		private BoolOptionFunction autoMuteSafeFunction;
		private EditorLayout tempAutoMuteSafeFunction;
		private NetworkType networkType;
		private ConditionLoader conditionLoader;
		/// <summary>
		/// Created in the constructor so that it already exists when EarlyInit stores functions
		/// into it.
		/// </summary>
		private readonly MiscCentreSectionProcessingBlock miscProcessingBlock;
		private Matrices matrices;
		private MonoSignalOutputSlotReporter talkbackOutputSlotReporter;
		private MonoSignalOutputSlotReporter identOutputSlotReporter;
		private ToneOutputSlotReporter toneOutputSlotReporter;
		private ActivatorConverter transmissionModeStore;
		private EmulatorInfo talkbackGroups;
		private ContextQueue pathFaderGroupServoModeFunction;
		private SymbolDictionary faderGroupLockoutModeFunction;
		private ViewResolver vcaGroupAutoNullModeFunction;
		private DirectoryTree additiveGroupModeFunction;
		private BoolOptionFunction backstopPflEnableFunction;
		private ProcessSite dspRedundancyController;
		private PathConverter monitorSections;
		private QueueScope studioMonitors;
		private AssemblySet pathLiveStore;
		private PackageConverter globalRehearseModeFunction;
		private LineQueue busSendGroupMasterInputLockedFunction;
		/// <summary>
		/// Keyed first by solo destination regularity, then by regular. EarlyInit adds the
		/// PerSoloChan table and PostPathInit adds PerAflBus and PerPflBus. Dictionary.Add throws
		/// on a repeated key, so each phase may fill it only once.
		/// </summary>
		private readonly Dictionary<AssignerRegularity, Dictionary<int, OptionsEventArgs>> soloConnectivityTable = new Dictionary<AssignerRegularity, Dictionary<int, OptionsEventArgs>>();
		/// <summary>
		/// Holds exactly two entries, SystemDefault and Alternate, added in EarlyInit; other
		/// downmix values have no entry.
		/// </summary>
		private readonly Dictionary<PannerDownmix, IconLayout> folddownFunctions = new Dictionary<PannerDownmix, IconLayout>();
		/// <summary>
		/// PerChan and PerMaster both map to the same function object when the live output feed
		/// point option is on.
		/// </summary>
		private readonly Dictionary<AssignerRegularity, BusDefaultFeedPointFunction> defaultFeedPointFunctions = new Dictionary<AssignerRegularity, BusDefaultFeedPointFunction>();
		/// <summary>
		/// Capacity 8 matches the eight rehearse groups created in EarlyInit, keyed 1 to 8.
		/// </summary>
		private readonly Dictionary<int, IProvidesGroupRehearseMode> groupRehearsalModeFunctions = new Dictionary<int, IProvidesGroupRehearseMode>(8);
		private readonly Dictionary<int, MemoryTable> groupRehearsalModeNameFunctions = new Dictionary<int, MemoryTable>(8);

		internal MonoSignalOutputSlotReporter TalkbackOutputSlotReporter
		{
			get => talkbackOutputSlotReporter;
			private set => talkbackOutputSlotReporter = value;
		}

		internal MonoSignalOutputSlotReporter IdentOutputSlotReporter
		{
			get => identOutputSlotReporter;
			private set => identOutputSlotReporter = value;
		}

		internal ToneOutputSlotReporter ToneOutputSlotReporter
		{
			get => toneOutputSlotReporter;
			private set => toneOutputSlotReporter = value;
		}

		internal ActivatorConverter TransmissionModeStore
		{
			get => transmissionModeStore;
			private set => transmissionModeStore = value;
		}

		/// <summary>
		/// Registers this regularity and regular as the default centre section before the
		/// processing block is built. The static reference is assigned last, so it is only set once
		/// the constructor body has run.
		/// </summary>
		public TempestCentreSection()
			: base(projectRegularity, 0)
		{
			Singleton<CentreSectionStore>.Instance.RegisterDefaultCentreSectionRegularityRegular(Regularity, Regular);

			miscProcessingBlock = new MiscCentreSectionProcessingBlock(projectRegularity, 0, LedColourType.Black);

			instance = this;
		}

		/// <summary>
		/// Asserts that initialisation has finished. Code running inside EarlyInit or PostPathInit
		/// should read through EarlyAccess instead.
		/// </summary>
		public static TempestCentreSection TheCentreSection
		{
			get
			{
				var theInstance = instance;
				PriroraAssert.Assert(theInstance?.FullyInitialised == true, "TempestCentreSection.TheCentreSection called before CentreSection is ready");

				return theInstance;
			}
		}

		/// <summary>
		/// Hides the base member. It casts to CentreSection to reach the inherited wrapper, and the
		/// null-conditional yields null when no instance exists yet. The as-cast gives null for any
		/// wrapper not made by CreateEarlyAccessWrapper, and the assert reports both cases.
		/// </summary>
		public static new TempestEarlyAccessWrapper EarlyAccess
		{
			get
			{
				var theWrapper = ((CentreSection)instance)?.EarlyAccess as TempestEarlyAccessWrapper;
				PriroraAssert.Assert(theWrapper != null, "TempestCentreSection.EarlyAccess called before CentreSection is ready");

				return theWrapper;
			}
		}

		/// <summary>
		/// Chosen once when the type is initialised. AFL and PFL busses take precedence: if both
		/// flags are set, the result is PerAflBus then PerPflBus; with only solo busses it is
		/// PerSoloChan; otherwise it is empty.
		/// </summary>
		private static readonly AssignerRegularity[] allSoloDestRegularities = Options.HasAflPflBusPaths
			? new[] { AssignerRegularity.PerAflBus, AssignerRegularity.PerPflBus }
			: Options.HasSoloBussesAndChans
				? new[] { AssignerRegularity.PerSoloChan }
				: Array.Empty<AssignerRegularity>();

		public static IEnumerable<AssignerRegularity> AllSoloDestRegularities => allSoloDestRegularities;

		public BroadcastSoloModeFunction BroadcastSoloModeFunction => broadcastSoloModeFunction;
		/// <summary>
		/// These accessors return the two follow-pan options and the two mute-safe functions, which
		/// EarlyInit creates only under HasSoloBussesAndChans and HasMuteSafe respectively.
		/// </summary>
		internal BoolOptionFunction RemoveResource => preFaderSoloFollowsPanFunction;
		internal BoolOptionFunction RebuildBookmark => postFaderSoloFollowsPanFunction;
		internal BoolOptionFunction SearchPath => autoMuteSafeFunction;
		internal BoolOptionFunction RemoveXmlFile => tempAutoMuteSafeFunction;

		/// <summary>
		/// The docking pane loader is created unconditionally in EarlyInit. The condition loader
		/// exists only with HasFftOverlay, and matrices only after PostPathInit with HasMatrices.
		/// </summary>
		internal DockingPaneLoader ReduceProcess => dockingPaneLoader;

		internal ConditionLoader BatchBuildGroup => conditionLoader;

		internal EmulatorInfo TalkbackGroups
		{
			get => talkbackGroups;
			private set => talkbackGroups = value;
		}

		internal Matrices SaveStub => matrices;

		internal ComponentSet FindToolbox => componentSet;

		internal NetworkType ViewBuilder => networkType;

		internal MethodQueue TestRegistry => methodQueue;

		internal ContextQueue PathFaderGroupServoModeFunction
		{
			get => pathFaderGroupServoModeFunction;
			private set => pathFaderGroupServoModeFunction = value;
		}

		internal SymbolDictionary FaderGroupLockoutModeFunction
		{
			get => faderGroupLockoutModeFunction;
			private set => faderGroupLockoutModeFunction = value;
		}

		internal ViewResolver VcaGroupAutoNullModeFunction
		{
			get => vcaGroupAutoNullModeFunction;
			private set => vcaGroupAutoNullModeFunction = value;
		}

		internal DirectoryTree AdditiveGroupModeFunction
		{
			get => additiveGroupModeFunction;
			private set => additiveGroupModeFunction = value;
		}

		internal BoolOptionFunction BackstopPflEnableFunction
		{
			get => backstopPflEnableFunction;
			private set => backstopPflEnableFunction = value;
		}

		internal ProcessSite DspRedundancyController
		{
			get => dspRedundancyController;
			private set => dspRedundancyController = value;
		}

		internal PathConverter MonitorSections
		{
			get => monitorSections;
			private set => monitorSections = value;
		}

		internal QueueScope StudioMonitors
		{
			get => studioMonitors;
			private set => studioMonitors = value;
		}

		internal AssemblySet PathLiveStore
		{
			get => pathLiveStore;
			private set => pathLiveStore = value;
		}

		internal PackageConverter GlobalRehearseModeFunction
		{
			get => globalRehearseModeFunction;
			private set => globalRehearseModeFunction = value;
		}

		private Dictionary<int, IProvidesGroupRehearseMode> GroupRehearsalModeFunctions => groupRehearsalModeFunctions;

		private Dictionary<int, MemoryTable> GroupRehearsalModeNameFunctions => groupRehearsalModeNameFunctions;

		internal LineQueue BusSendGroupMasterInputLockedFunction
		{
			get => busSendGroupMasterInputLockedFunction;
			private set => busSendGroupMasterInputLockedFunction = value;
		}

		/// <summary>
		/// Entry point for start-up. It creates the instance and runs the early phase at once; the
		/// post-path phase must be requested later through CompletePostPathInit.
		/// </summary>
		public static void CreateCentreSection()
		{
			if (instance != null)
			{
				PriroraAssert.Assert(false, "TempestCentreSection.CreateCentreSection: attempt to create more than one CentreSection");
				return;
			}

			var theInstance = new TempestCentreSection();
			theInstance.PerformEarlyInit();
		}

		/// <summary>
		/// Must follow CreateCentreSection, because it dereferences the static instance.
		/// </summary>
		public static void CompletePostPathInit()
		{
			PriroraAssert.Assert(instance != null);

			instance.PerformPostPathInit();
		}

		/// <summary>
		/// Returning the Tempest-specific wrapper is what lets the static EarlyAccess property's
		/// as-cast succeed.
		/// </summary>
		protected override EarlyAccessWrapper CreateEarlyAccessWrapper()
		{
			return new TempestEarlyAccessWrapper(this);
		}

		/// <summary>
		/// Runs the base early phase first, then creates each option-gated function. The order
		/// matters only for the rehearse groups, whose dictionaries must be filled before
		/// TestEmulator is called.
		/// </summary>
		protected override void EarlyInit()
		{
			base.EarlyInit();

			dockingPaneLoader = new DockingPaneLoader();

			if (Options.HasTalkbackGroups)
			{
				TalkbackGroups = new EmulatorInfo();
			}

			// Both folddown entries take their source from the TemplateScope store for the same
			// downmix value and share the purple LED colour.
			folddownFunctions[PannerDownmix.SystemDefault] = new IconLayout(Singleton<TemplateScope>.Instance.UncheckStore(PannerDownmix.SystemDefault), "SystemDefaultFolddown", LedColourType.Purple);
			folddownFunctions[PannerDownmix.Alternate] = new IconLayout(Singleton<TemplateScope>.Instance.UncheckStore(PannerDownmix.Alternate), "AlternateFolddown", LedColourType.Purple);

			if (Options.HasSoloInPlace)
			{
				componentSet = new ComponentSet();
			}

			// LiveConsole dependent functions
			if (Options.IsLiveFamily)
			{
				// The assignment inside the call both keeps the field and registers the function
				// with the processing block. The same pattern is used for the group-mode functions
				// below.
				miscProcessingBlock.StoreFunction(broadcastSoloModeFunction = new BroadcastSoloModeFunction("BroadcastSoloMode", projectRegularity, 0, 0));
			}

			if (Options.HasTransmissionModes)
			{
				TransmissionModeStore = new ActivatorConverter();
			}

			if (Options.HasPathAutoMix)
			{
				methodQueue = new MethodQueue();
			}

			if (Options.HasFftOverlay)
			{
				conditionLoader = new ConditionLoader(AssignerRegularity.PerConsole, 0, AutoSection.FftOverlay);
			}

			if (Options.HasFaderGroupingServoModeOption)
			{
				miscProcessingBlock.StoreFunction(PathFaderGroupServoModeFunction = new ContextQueue("GroupServoMode", projectRegularity, 0, 0));
			}

			if (Options.HasGroupLockoutOption)
			{
				miscProcessingBlock.StoreFunction(
					FaderGroupLockoutModeFunction = new SymbolDictionary("GroupLockoutMode", projectRegularity, 0, 0, new[] { "Lock", "Group dB Lockout" }));
			}

			if (Options.HasVcaGroupAutoNullOption)
			{
				miscProcessingBlock.StoreFunction(
					VcaGroupAutoNullModeFunction = new ViewResolver("VcaGroupAutoNullMode", projectRegularity, 0, 0));
			}

			if (Options.HasAdditiveFaderGroupModeOption)
			{
				miscProcessingBlock.StoreFunction(
					AdditiveGroupModeFunction = new DirectoryTree("VcaGroupAdditiveMode", projectRegularity, 0, 0));
			}

			// Backstop PFL defaults to True, is saved with the showfile under the Misc memento
			// category, and uses a cyan LED.
			if (Options.HasBackstopPfl)
			{
				miscProcessingBlock.StoreFunction(
					BackstopPflEnableFunction = new BoolOptionFunction(
						"BackstopPflEnable",
						projectRegularity,
						0,
						0,
						new[] { "BPFL", "Backstop PFL Enable" },
						BoolValueEventArgs.True,
						GenericFunctionStorageClass.ShowfileStorage,
						mementoFileStorageCategory: FileStorageCategory.Misc), LedColourType.Cyan);
			}

			// The two branches differ in four ways. First, the global function id is
			// "GlobalRehearseMode" here and "RehearseMode" below. Second, the press-hold switch
			// name is taken from the id here but fixed below. Third, this branch passes true as
			// the third press-hold argument. Fourth, every group here shares the name
			// "RecorderSlotRehearseEngaged" and is told apart by the group number as its last
			// address element.
			if (Options.HasLegacyRehearseModeNames)
			{
				var groupRehearseMode = new PackageConverter("GlobalRehearseMode", projectRegularity, 0, 0, new[] { "GRM ", "Global Rehearse Mode" }, 8);
				GlobalRehearseModeFunction = groupRehearseMode;
				miscProcessingBlock.StoreAssignerFunction(groupRehearseMode);
				new PressHoldSwitch(
					GlobalRehearseModeFunction.Id,
					$"PressHold.{GlobalRehearseModeFunction.Id.Name}",
					true,
					false);

				// Runs for groups 1 to 8 inclusive. Each group gets a name function and a rehearse
				// function keyed by its number; Add throws if a number repeats.
				for (var i = 1; i <= 8; ++i)
				{
					var groupRehearseModeName = new MemoryTable(
						i,
						new FunctionId($"Group{i}RehearseModeName", projectRegularity, 0, 0),
						$"Group {i}",
						new[] { $"Reh{i}", $"Rehearse{i}", $"Rehearse Group {i}" });

					var groupRehearseModeLocal = new LineToken(
						i,
						"RecorderSlotRehearseEngaged",
						projectRegularity,
						0,
						i,
						new[] { $"Reh{i}", $"Rehearse{i}", $"Rehearse Group {i}" },
						BoolValueEventArgs.False,
						GenericFunctionStorageClass.ShowfileStorage);

					miscProcessingBlock.StoreFunction(groupRehearseModeName);
					// Each group's LED colour comes from its number, so group 3 always gets the
					// third rehearsal colour.
					miscProcessingBlock.StoreFunction(groupRehearseModeLocal, ColourConstants.GetRehearsalModeColour(i));
					GroupRehearsalModeNameFunctions.Add(i, groupRehearseModeName);
					GroupRehearsalModeFunctions.Add(i, groupRehearseModeLocal);

					// The press-hold switch is built on the id of the underlying assigner
					// function, reached by cast, and the new object is not kept here.
					new PressHoldSwitch(((DisableableAssignerFunction)groupRehearseModeLocal.GenericAssignerFunction).Id,
						$"PressHold.{(((DisableableAssignerFunction)groupRehearseModeLocal.GenericAssignerFunction).Id).Name}",
						true,
						false);
				}

				// Now that the group IDs have been inserted in the memory locations
				// we can connect up their listeners
				GlobalRehearseModeFunction.TestEmulator(GroupRehearsalModeFunctions);
			}
			else
			{
				// Default naming: the global function is "RehearseMode", and each group function
				// is "Group{i}RehearseMode" with last address element 0, so the group number lives
				// in the name instead.
				var groupRehearseMode = new PackageConverter(
					"RehearseMode", projectRegularity, 0, 0, new[] { "Rehs", "Rehearse", "Global Rehearse Mode" }, 8);
				GlobalRehearseModeFunction = groupRehearseMode;
				miscProcessingBlock.StoreAssignerFunction(groupRehearseMode);
				new PressHoldSwitch(
					GlobalRehearseModeFunction.Id,
					"PressHold.RehearseMode",
					false,
					false);

				for (var i = 1; i <= 8; ++i)
				{
					var groupRehearseModeName = new MemoryTable(
						i,
						new FunctionId($"Group{i}RehearseModeName", projectRegularity, 0, 0),
						$"Group {i}",
						new[] { $"Reh{i}", $"Rehearse{i}", $"Rehearse Group {i}" });

					var groupRehearseModeLocal = new LineToken(
						i,
						$"Group{i}RehearseMode",
						projectRegularity,
						0,
						0,
						new[] { $"Reh{i}", $"Rehearse{i}", $"Rehearse Group {i}" }, BoolValueEventArgs.False);

					miscProcessingBlock.StoreFunction(groupRehearseModeName);
					miscProcessingBlock.StoreFunction(groupRehearseModeLocal, ColourConstants.GetRehearsalModeColour(i));
					GroupRehearsalModeNameFunctions.Add(i, groupRehearseModeName);
					GroupRehearsalModeFunctions.Add(i, groupRehearseModeLocal);

					// The switch id is read back from the dictionary, which is why the two Add
					// calls above must come first.
					new PressHoldSwitch(
						this.GroupRehearsalModeFunctions[i].FunctionId,
						$"PressHold.RehearseGroup{i}",
						false,
						false);
				}

				// Now that the group IDs have been inserted in the memory locations
				// we can connect up their listeners
				GlobalRehearseModeFunction.TestEmulator(GroupRehearsalModeFunctions);
			}

			// Default feed point for channel outputs
			if (Options.HasLiveOutputBlockDefaultFeedPoints)
			{
				// Defaults to PostAll and offers PostTrim, PreEQ, PreFader and PostAll. It is
				// registered under both PerChan and PerMaster, so AllocateToolbar returns this one
				// object for either regularity.
				var defaultFeedPoint = new BusDefaultFeedPointFunction("ChanOutputDefaultFeedPoint", projectRegularity, 0, 0, new[] { "Feed", "Ch OP Feed", "Channel Output Feed" }, BusFeedPoint.PostAll, new[] { BusFeedPoint.PostTrim, BusFeedPoint.PreEQ, BusFeedPoint.PreFader, BusFeedPoint.PostAll }, miscProcessingBlock.AutoSection);
				miscProcessingBlock.StoreFunction(defaultFeedPoint);
				this.defaultFeedPointFunctions.Add(AssignerRegularity.PerChan, defaultFeedPoint);
				this.defaultFeedPointFunctions.Add(AssignerRegularity.PerMaster, defaultFeedPoint);
			}

			// Created unconditionally, so ListMemory on the wrapper is never null after EarlyInit.
			DspRedundancyController = new ProcessSite();

			if (Options.HasSoloBussesAndChans)
			{
				var table = new Dictionary<int, OptionsEventArgs>();
				// One XmlFileInfo is made per solo channel regular; FormatStream later relies on
				// these entries being XmlFileInfo.
				foreach (var regular in AssignerRegularity.PerSoloChan.AllRegulars())
				{
					table.Add(regular, new XmlFileInfo(AssignerRegularity.PerSoloChan, regular));
				}

				this.soloConnectivityTable.Add(AssignerRegularity.PerSoloChan, table);

				// Both follow-pan options default to True and are saved with the showfile.
				miscProcessingBlock.StoreFunction(preFaderSoloFollowsPanFunction = new BoolOptionFunction(
						"PreFaderSoloFollowsPan",
						projectRegularity,
						0,
						0,
						new[] { "PrFP", "Follow Pan: Pre Fader Sends" },
						BoolValueEventArgs.True,
						GenericFunctionStorageClass.ShowfileStorage));

				miscProcessingBlock.StoreFunction(postFaderSoloFollowsPanFunction = new BoolOptionFunction(
						"PostFaderSoloFollowsPan",
						projectRegularity,
						0,
						0,
						new[] { "PoFP", "Follow Pan: Post Fader Sends" },
						BoolValueEventArgs.True,
						GenericFunctionStorageClass.ShowfileStorage));
			}

			if (Options.HasSoloPriority)
			{
				this.networkType = new NetworkType(projectRegularity, 0);
			}

			// Mute safe
			if (Options.HasMuteSafe)
			{
				// Both mute-safe functions default to False, are saved with the showfile and share
				// the orange LED colour.
				miscProcessingBlock.StoreFunction(autoMuteSafeFunction = new BoolOptionFunction(
						"AutoMuteSafe",
						projectRegularity,
						0,
						0,
						new[] { "ASf", "Auto Safe", "Auto Mute Safe"},
						BoolValueEventArgs.False,
						GenericFunctionStorageClass.ShowfileStorage), LedColourType.Orange);

				miscProcessingBlock.StoreFunction(tempAutoMuteSafeFunction = new EditorLayout(
						"TempAutoMuteSafe",
						projectRegularity,
						0,
						0,
						new[] { "TASf", "Temp Auto Mute Safe", "Temporary Auto Mute Safe" },
						BoolValueEventArgs.False,
						GenericFunctionStorageClass.ShowfileStorage), LedColourType.Orange);
			}

			// Create a Dummy Daw Control Concurrent Reader Action type, this is required to create its states etc.
			if (Options.HasDawControl)
			{
				new global::AudioServer.ImageToken();
			}

			if (Options.HasBusSendGainGrouping)
			{
				// Unlike most functions here, this one is not stored in the processing block; only
				// the property keeps it.
				BusSendGroupMasterInputLockedFunction = new LineQueue("LockBusSendMasterInput", projectRegularity, 0, 0, new[] { "Lock", "Lock V-Aux & V-Stem Control" });
			}
		}

		/// <summary>
		/// Runs after paths exist. The order is required: the AFL and PFL tables must be in place
		/// before CreateSoloClearFunctions reads all solo connectivity, and both monitor objects
		/// must be assigned before PathLiveStore is built from them.
		/// </summary>
		protected override void PostPathInit()
		{
			base.PostPathInit();
			if (Options.HasAflPflBusPaths)
			{
				foreach (var theRegularity in new[] { AssignerRegularity.PerAflBus, AssignerRegularity.PerPflBus })
				{
					var table = new Dictionary<int, OptionsEventArgs>();
					foreach (var regular in theRegularity.AllRegulars())
					{
						table.Add(
							regular,
							new DatabaseTree(theRegularity, regular, flag: theRegularity == AssignerRegularity.PerAflBus));
					}

					this.soloConnectivityTable.Add(theRegularity, table);
				}

				// Inside this call, componentSet is dereferenced when HasSoloInPlace is set;
				// EarlyInit creates it under that same flag.
				CreateSoloClearFunctions();
			}

			/* Do we have a matrix send page */
			if (Options.HasMatrices)
			{
				matrices = new Matrices();
			}

			if (Options.HasTalkbackPaths)
			{
				this.TalkbackOutputSlotReporter = new MonoSignalOutputSlotReporter(AssignerRegularity.PerTalkbackChan, 1);
			}

			if (Options.HasIdentPaths)
			{
				this.IdentOutputSlotReporter = new MonoSignalOutputSlotReporter(AssignerRegularity.PerIdentBus, 1);
			}

			if (Options.HasTonePaths)
			{
				this.ToneOutputSlotReporter = new ToneOutputSlotReporter(AssignerRegularity.PerToneBus);
			}

			// Create Studio Monitors Section Object
			if (Options.HasMonitorSection)
			{
				this.MonitorSections = new PathConverter();
			}

			if (Options.HasStudioMonitors)
			{
				this.StudioMonitors = new QueueScope();
			}

			// Add Live/Off switch functions
			if (Options.HasPathLive)
			{
				// Either argument is null when its own monitor flag is off.
				this.PathLiveStore = new AssemblySet(this.StudioMonitors, this.MonitorSections);
				if (Options.HasTransmissionModes)
				{
					// Needs PathLiveStore, which is why this call sits inside the HasPathLive
					// block after the assignment.
					this.CreatePathLiveTransmissionModeFunctions();
				}
			}

			if (Options.HasSignalSwitchers)
			{
				NodeStream.DeleteDisk();
			}

			// At the moment this just needs to exist
			new ActionEventArgs("AllFormats", projectRegularity, 0, 0);
		}

		/// <summary>
		/// Defers the callback to the store using the same console address the constructor
		/// registered.
		/// </summary>
		public static void CallWhenCentreSectionFullyCreated(EventHandler theCallback)
		{
			Singleton<CentreSectionStore>.Instance.CallWhenCentreSectionFullyCreated(projectRegularity, 0, theCallback);
		}

		/// <summary>
		/// Builds one console-wide SoloClear OR switch fed by the PublishAddin of every solo
		/// connectivity entry, then SoloClear switches at regulars 1 and 2, each fed only by
		/// entries whose PublishAddin regular matches. For example, an AFL bus with regular 2 feeds
		/// the console-wide switch and SoloClear 2, but not SoloClear 1. With solo-in-place, its
		/// extra input is added to all three switches.
		/// </summary>
		private void CreateSoloClearFunctions()
		{
			var extraSwitchInputStates = Options.HasSoloInPlace
				? new[] { new NetworkFunctionId(componentSet.OpenQueue.Id, null) }
				: Array.Empty<NetworkFunctionId>();

			// All Groups switch
			var lineNames = new[] { "Clr", "Clear", "Solo Clear" };
			// A null argument asks LoadTextFile for the entries of every regularity present in the
			// table.
			var switchInputIds = LoadTextFile(null)
				.Select(f => f.PublishAddin)
				.Select(f => new NetworkFunctionId(f, null))
				.Concat(extraSwitchInputStates)
				.ToArray();

			new OrSwitchFunction("SoloClear", AssignerRegularity.PerConsole, 0, 0, lineNames, switchInputIds, OrSwitchFunction.SwitchInputBehaviour.InputToAllFunctions, ColourConstants.SoloClearColour);

			// Individual group switches
			int[] groupNumbersToSupport = { 1, 2 };
			foreach (var groupId in groupNumbersToSupport)
			{
				var groupNumber = groupId;
				var soloLineNames = new[] { "Clr", "Clear " + groupNumber, "Solo Clear " + groupNumber };
				switchInputIds = LoadTextFile(null)
					.Select(f => f.PublishAddin)
					.Where(f => f.Regular == groupNumber)
					.Select(f => new NetworkFunctionId(f, null))
					.Concat(extraSwitchInputStates)
					.ToArray();

				new OrSwitchFunction("SoloClear", AssignerRegularity.PerConsole, 0, groupNumber, soloLineNames, switchInputIds, OrSwitchFunction.SwitchInputBehaviour.InputToAllFunctions, ColourConstants.SoloClearColour);
			}
		}

		/// <summary>
		/// For each entry in PathLiveStore, three AND switches are created at that entry's
		/// regularity and regular. Each combines the entry's live function with
		/// TransmissionModeOff, TransmissionModeRehearsal or TransmissionModeOnAir at the same
		/// address.
		/// </summary>
		private void CreatePathLiveTransmissionModeFunctions()
		{
			// Path Live Solo Sends
			foreach (var soloMode in this.PathLiveStore.AddCommand)
			{
				var pathLiveId = soloMode.OpenFunction;
				var parentRegularity = soloMode.Regularity;
				var parentRegular = soloMode.Regular;
				new AndSwitchFunction("PathLiveAndTransmissionModeOff", parentRegularity, parentRegular, 0, new[] { "PathLive/Off" }, new NetworkFunctionId[] { new NetworkFunctionId(pathLiveId, null), new NetworkFunctionId("TransmissionModeOff", parentRegularity, parentRegular, 0, AssignerFunctionLocation.Here) });
				new AndSwitchFunction("PathLiveAndTransmissionModeRehearsal", parentRegularity, parentRegular, 0, new[] { "PathLive/Rehearsal" }, new NetworkFunctionId[] { new NetworkFunctionId(pathLiveId, null), new NetworkFunctionId("TransmissionModeRehearsal", parentRegularity, parentRegular, 0, AssignerFunctionLocation.Here) });
				new AndSwitchFunction("PathLiveAndTransmissionModeOnAir", parentRegularity, parentRegular, 0, new[] { "PathLive/OnAir" }, new NetworkFunctionId[] { new NetworkFunctionId(pathLiveId, null), new NetworkFunctionId("TransmissionModeOnAir", parentRegularity, parentRegular, 0, AssignerFunctionLocation.Here) });
			}
		}

		/// <summary>
		/// Two-level lookup that returns null when either the regularity or the regular is absent.
		/// For example, asking for PerPflBus before PostPathInit returns null.
		/// </summary>
		internal OptionsEventArgs DisableIcon(AssignerRegularity regularity, int regular)
		{
			OptionsEventArgs theEvent = null;
			if (soloConnectivityTable.TryGetValue(regularity, out var theEventsTable))
			{
				theEventsTable.TryGetValue(regular, out theEvent);
			}

			return theEvent;
		}

		/// <summary>
		/// A null argument returns the entries of every regularity. Otherwise only the listed
		/// regularities are used, in argument order, and unknown ones are skipped; an empty array
		/// gives an empty result, and a regularity listed twice contributes its entries twice.
		/// </summary>
		internal OptionsEventArgs[] LoadTextFile(AssignerRegularity[] regularities)
		{
			OptionsEventArgs[] theSoloConnectivity;
			if (regularities != null)
			{
				var theSoloConnectivityList = new List<OptionsEventArgs>();
				foreach (var theRegularity in regularities)
				{
					if (soloConnectivityTable.TryGetValue(theRegularity, out var theEventsTable))
					{
						theSoloConnectivityList.AddRange(theEventsTable.Values);
					}
				}

				theSoloConnectivity = theSoloConnectivityList.ToArray();
			}
			else
			{
				theSoloConnectivity = soloConnectivityTable.SelectMany(de => de.Value.Values).ToArray();
			}

			return theSoloConnectivity;
		}

		/// <summary>
		/// Returns null for any downmix other than SystemDefault and Alternate.
		/// </summary>
		internal IconLayout AllocateMemory(PannerDownmix downmix)
		{
			folddownFunctions.TryGetValue(downmix, out var theViewCollection);
			return theViewCollection;
		}

		/// <summary>
		/// Maps a slave regularity to its master before the lookup, so a slave of PerChan gets the
		/// shared channel function. It returns null for every other regularity, or when the feed
		/// point option is off.
		/// </summary>
		internal BusDefaultFeedPointFunction AllocateToolbar(AssignerRegularity regularity)
		{
			var mainRegularity = regularity.IsSlaveRegularity()
				? regularity.GetMasterRegularity()
				: regularity;

			this.defaultFeedPointFunctions.TryGetValue(mainRegularity, out var theDefaultFeedPoint);
			return theDefaultFeedPoint;
		}

		/// <summary>
		/// Exposes the same fields without the FullyInitialised assert, for use during start-up.
		/// Each value is whatever the running phase has set so far, so a function created later in
		/// EarlyInit or in PostPathInit still reads as null.
		/// </summary>
		public class TempestEarlyAccessWrapper : EarlyAccessWrapper
		{
			public TempestEarlyAccessWrapper(TempestCentreSection theCentreSection)
				: base(theCentreSection)
			{
			}

			/// <summary>
			/// An as-cast, so a non-Tempest wrapped section yields null and every accessor below
			/// would then dereference null.
			/// </summary>
			private TempestCentreSection Section => WrappedCentreSection as TempestCentreSection;

			public BroadcastSoloModeFunction BroadcastSoloModeFunction => Section.broadcastSoloModeFunction;
			internal BoolOptionFunction CheckComponent => Section.preFaderSoloFollowsPanFunction;
			internal BoolOptionFunction CleanAspect => Section.postFaderSoloFollowsPanFunction;
			internal BoolOptionFunction SortVector => Section.autoMuteSafeFunction;
			internal EditorLayout DisposeGroup => Section.tempAutoMuteSafeFunction;
			internal ComponentSet QuoteActivity => Section.componentSet;
			internal NetworkType DisposeStream => Section.networkType;
			internal ContextQueue BatchBuildEmulator => Section.PathFaderGroupServoModeFunction;
			internal SymbolDictionary DeployCommand => Section.FaderGroupLockoutModeFunction;
			internal ViewResolver ReplacePage => Section.VcaGroupAutoNullModeFunction;
			internal DirectoryTree UpdateStub => Section.AdditiveGroupModeFunction;
			internal BoolOptionFunction InsertEmulator => Section.BackstopPflEnableFunction;
			internal PackageConverter CopyCondition => Section.GlobalRehearseModeFunction;

			/// <summary>
			/// The fallback is null, so numbers outside the registered groups 1 to 8 return null.
			/// </summary>
			public IProvidesGroupRehearseMode GetGroupRehearseModeFunction(int groupNumber)
			{
				return this.Section.GroupRehearsalModeFunctions.TryGetValueOrDefault(groupNumber, null);
			}

			internal MemoryTable IncreaseProject(int groupNumber)
			{
				return Section.GroupRehearsalModeNameFunctions.TryGetValueOrDefault(groupNumber, null);
			}

			internal ProcessSite ListMemory => Section.DspRedundancyController;
			internal MethodQueue ExitPackage => Section.TestRegistry;
			internal ActivatorConverter InsertControl => Section.TransmissionModeStore;

			/// <summary>
			/// Looks only in the PerSoloChan table. The as-cast returns null both for a missing
			/// regular and for an entry of another type.
			/// </summary>
			internal XmlFileInfo FormatStream(int regular)
			{
				return Section.DisableIcon(AssignerRegularity.PerSoloChan, regular) as XmlFileInfo;
			}

			/// <summary>
			/// Delegates to AllocateToolbar, so slave regularities are mapped to their master here
			/// too.
			/// </summary>
			internal BusDefaultFeedPointFunction ExtractControl(AssignerRegularity regularity)
			{
				return Section.AllocateToolbar(regularity);
			}

			internal EmulatorInfo ConnectPath => Section.TalkbackGroups;
			internal ConditionLoader SearchVector => Section.BatchBuildGroup;
			internal LineQueue EditSymbol => Section.BusSendGroupMasterInputLockedFunction;
		}
	}
}
