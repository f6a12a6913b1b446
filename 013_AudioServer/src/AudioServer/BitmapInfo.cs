/*
 * Drives one DSP monitor section from a large set of assigner control functions: the constructor
 * allocates the DSP process, creates and stores every per-leg and global control, wires switch
 * helpers and subscribes to sample-rate, folddown and solo-slot events. Each internal handler runs
 * when its control changes and recomputes DSP state from the current values of all related
 * controls, not from the change alone. For example, UpdateMainOutputTrims rereads level, dim, cut,
 * solo, mute, phase and the per-leg trims every time. Input slots arrive through the setter
 * methods, are kept in per-leg tables and are routed by MakeMainInputRoute according to the
 * monitor source. AFL and PFL activity comes from four panner objects that are filled only once
 * the centre section exists. Events report changed output slots and changed active external inputs
 * to listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using InputSelect = PRIRORA.AudioEngineLib.MonitorSectionProcess.InputSelect;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
	/// <summary>
	/// Owns one monitor section instance. The regularity and regular values passed to the base
	/// constructor are also stamped into every function created here, so all of this block's
	/// controls share one identity.
	/// </summary>
	internal class BitmapInfo : ProcessingBlock
	{
		/// <summary>
		/// Reused below as the physical main leg capacity, so changing it resizes every main
		/// per-leg array, the input slot tables and the loops that walk them.
		/// </summary>
		public const int previousDataAndreasonCount = 12;
		/// <summary>
		/// Reused as the alt leg capacity; alt and PFL per-leg arrays and loops are bounded by it.
		/// </summary>
		public const int variableHandleAndreasonCount = 2;
		/// <summary>
		/// Reused as the main leg bound checked by the insert-send and main-output slot queries.
		/// </summary>
		public const int activeTimerAndreasonCount = 12;
		public const int addressInitializedAndreasonCount = 2;
		public const int idLengthAndreasonCount = 2;
		public const int colorAndreasonCount = 2;

		private const int kMaxNumPhysicalMonitorSectionLegs = previousDataAndreasonCount;
		private const int kNumMainMonitorSectionLegs = activeTimerAndreasonCount;
		private const int kMaxNumAuxMonitorSectionLegs = variableHandleAndreasonCount;
		private const int kExternalSumInput = 1;
		/// <summary>
		/// Passed to SetMainInputTrims; legs beyond the current main format get 0 instead, which
		/// mutes them.
		/// </summary>
		private const float kUnityGain = 1f;
		private const int kNumExternalInputs = 2;
		private const int kNumMainOutputs = 2;

		/// <summary>
		/// Shared by every instance; the handlers below trace each control change at Verbose level
		/// and inconsistent states at Error level.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MonitorSectionBlock");

		/// <summary>
		/// Legend arrays are handed to the EnumToSwitch helpers; each runs from a short legend to
		/// longer text.
		/// </summary>
		private static readonly string[] ext1Legends = { "Ext1", "Ext Mon 1" };
		private static readonly string[] ext2Legends = { "Ext2", "Ext Mon 2" };
		private static readonly string[] monoModeLegends = { "M", "Mono Mode" };
		private static readonly string[] stereoModeLegends = { "St", "Stereo Mode" };
		private static readonly string[] monoFromLeftLegends = { "L", "Left", "Mono from Left" };
		private static readonly string[] monoFromRightLegends = { "R", "Right", "Mono from Right" };
		private static readonly string[] monoFromLeftRightLegends = { "L+R", "Left + Right", "Mono from Left + Right" };
		private static readonly string[] monoToLeftLegends = { "L", "Left", "Mono to Left" };
		private static readonly string[] monoToRightLegends = { "R", "Right", "Mono to Right" };
		private static readonly string[] monoToLeftRightLegends = { "L+R", "Left + Right", "Mono to Left + Right" };

		/// <summary>
		/// CreateComponentSwitchModeSwitches looks up every value of the switch-mode enum here, so
		/// a new enum value without an entry makes the dictionary indexer throw during
		/// construction.
		/// </summary>
		private static readonly Dictionary<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode, string[]> switchModeLegends =
			new Dictionary<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode, string[]>
			{
				{ AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.Mute, new[] { "Mute" } },
				{ AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.Solo, new[] { "Solo" } },
				{ AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.PhaseInvert, new[] { "Ø", "Ø Invert" } }
			};

		/// <summary>Source of the external monitor inputs.</summary>
		private readonly NetworkToken externalInputs;

		/// <summary>Source of the AFL and PFL DSP slots.</summary>
		private readonly TextFileFactory soloSlots;

		/// <summary>
		/// Seeded with all four categories mapped to null so that indexer reads elsewhere never
		/// throw. A null entry means no format, which GetNumMainLegs and the alt code treat as zero
		/// legs.
		/// </summary>
		private readonly Dictionary<MonitorSectionFormatCategory, Format> formats = new Dictionary<MonitorSectionFormatCategory, Format>
		{
			{ MonitorSectionFormatCategory.Main, null },
			{ MonitorSectionFormatCategory.Alt, null },
			{ MonitorSectionFormatCategory.Pfl, null },
			{ MonitorSectionFormatCategory.Calibrate, null }
		};

		private readonly MonitorSectionProcess monitorSection;
		/// <summary>
		/// Lock object; in the shown code only UpdateFolddownGains takes it, so folddown
		/// recalculations run one at a time.
		/// </summary>
		protected readonly object cancelList = new object();
		/// <summary>
		/// Cached so that ToggleLine touches the monitor source's input validity only when the
		/// constrained state actually changes.
		/// </summary>
		private bool monitorSourceConstrained;

		/// <summary>
		/// Index 0 holds bus 1 and index 1 holds bus 2. Both arrays stay null until
		/// OnCentreSectionFullyCreated fills them. UpdateInputSelections reads an entry only after
		/// its bus has been selected, while FindPflPlaysToMain and ClearPflBusPanning check for
		/// null first.
		/// </summary>
		private readonly OptionsEventArgs[] aflPanners = new OptionsEventArgs[2];
		private readonly OptionsEventArgs[] pflPanners = new OptionsEventArgs[2];

		private readonly ProcessTree aflInputGain;
		private readonly TeltanexType alt2Active;
		private readonly AssistantSite alt2Enable;
		private readonly TreeNodeLayout altAflSource;
		private readonly VectorFactory[] alt1CalibrateEnable = new VectorFactory[kMaxNumAuxMonitorSectionLegs];
		private readonly VectorFactory[] alt2CalibrateEnable = new VectorFactory[kMaxNumAuxMonitorSectionLegs];
		private readonly OptionsContext altDMix;
		private readonly TextFileCollection altFlip;
		private readonly OutlineLoader altIsolateMainLevel;
		private readonly DirectorySerializer altIsolateMainMute;
		private readonly ShowAfmFaderAssignerFunction[] alt1LevelTrim = new ShowAfmFaderAssignerFunction[kMaxNumAuxMonitorSectionLegs];
		private readonly ShowAfmFaderAssignerFunction[] alt2LevelTrim = new ShowAfmFaderAssignerFunction[kMaxNumAuxMonitorSectionLegs];
		private readonly MethodSerializer altMonitor;
		private readonly DeviceList altMono;
		private readonly ToolboxResolver[] altMute = new ToolboxResolver[kMaxNumAuxMonitorSectionLegs];
		private readonly ResourceTable altPflSource;
		private readonly DriveEditor altStereoReturn;
		private readonly GroupStream altTrim;
		private readonly AddinInfo calibrateEnable;
		private readonly ActivatorEditor calibrateSum;
		private readonly Database main2Active;
		private readonly AssistantSite main2Enable;
		private readonly ContextStream mainAflSource;
		/// <summary>
		/// Main 1 and Main 2 each have a parallel per-leg set of calibrate enable, delay and level
		/// trim controls. main2Active picks which set feeds DSP, and the trailing 0 or 1 given at
		/// construction is the set index.
		/// </summary>
		private readonly ControlSite[] main1CalibrateEnable = new ControlSite[kMaxNumPhysicalMonitorSectionLegs];
		private readonly ControlSite[] main2CalibrateEnable = new ControlSite[kMaxNumPhysicalMonitorSectionLegs];
		private readonly EditorEditor mainCutState;
		private readonly ConditionLayout[] main1Delay = new ConditionLayout[kMaxNumPhysicalMonitorSectionLegs];
		private readonly ConditionLayout[] main2Delay = new ConditionLayout[kMaxNumPhysicalMonitorSectionLegs];
		private readonly SymbolList mainDimLevel;
		private readonly MenuList mainDimState;
		private readonly StoreSerializer external1Select;
		private readonly ConfigConverter externalSumEnable;
		private readonly RegistryProvider external2Select;
		private readonly NetworkSite mainInsertA;
		private readonly DriveSet mainInsertB;
		private readonly MenuEditor mainLeftInvert;
		private readonly ActivityConverter mainLevel;
		private readonly FileProvider[] main1LevelTrim = new FileProvider[kMaxNumPhysicalMonitorSectionLegs];
		private readonly FileProvider[] main2LevelTrim = new FileProvider[kMaxNumPhysicalMonitorSectionLegs];
		private readonly ToolboxTree mainLRReverse;
		private readonly TextFileTable mainMonitorMode;
		private readonly PaneDesigner mainMonitorSource;
		private readonly OutlineList[] mainMute = new OutlineList[kMaxNumPhysicalMonitorSectionLegs];
		private readonly StreamCollection mainFormatComponentSwitchMode;
		private readonly ConditionEditor mainPflSource;
		private readonly SolutionCollection[] mainPhase = new SolutionCollection[kMaxNumPhysicalMonitorSectionLegs];
		private readonly RegistryConverter[] mainSolo = new RegistryConverter[kMaxNumPhysicalMonitorSectionLegs];
		private readonly ResourceOptions monoFrom;
		private readonly CommandOptions monoTo;
		private readonly AssistantService pflAutoDim;
		private readonly ReferenceInfo pflInputGain;
		private readonly MenuItemSettings pflLevel;
		private readonly MemoryResolver pflMono;
		private readonly ProjectQueue pflPflSource;
		private readonly PflToMainFunction pflToMain;
		private readonly ReadonlyStringAssignerFunction routeName;
		/// <summary>
		/// Holds one solo-cancel switch per InsertReturn value. DisposeConnection, JoinPane and
		/// SearchDeployment read the InsertA, InsertB and Alt entries.
		/// </summary>
		private readonly Dictionary<ComponentSite.InsertReturn, ComponentSite> soloCancelInserts = new Dictionary<ComponentSite.InsertReturn, ComponentSite>();
		/// <summary>
		/// Filled only for Main and Alt in the constructor. Looking up the Pfl or Calibrate
		/// category here would throw.
		/// </summary>
		private readonly Dictionary<MonitorSectionFormatCategory, RegistryDictionary> formatComponentLabels = new Dictionary<MonitorSectionFormatCategory, RegistryDictionary>();
		/// <summary>
		/// Unlike the other per-leg controls, these are not passed to StoreFunction.
		/// UpdateMainFormat rebuilds them with each leg's format component, or with null for a leg
		/// beyond the format.
		/// </summary>
		private readonly ConditionInfo[] mainFormatXyzPos = new ConditionInfo[kMaxNumPhysicalMonitorSectionLegs];
		/// <summary>
		/// Backing field for MainSoloActive. Write through the property so that the insert and
		/// return states are re-evaluated.
		/// </summary>
		private bool mainSoloActive;

		/// <summary>
		/// Per-leg input slot tables, all set to SILENCE in the constructor. BatchBuildIcon fills
		/// the primary table, DeployVector fills ext 1 and ext 2, and TestDatabase fills the ext 1
		/// sum table. MakeMainInputRoute and SortToolbox choose among them.
		/// </summary>
		private readonly int[] primaryInputSlots = new int[kMaxNumPhysicalMonitorSectionLegs];
		private readonly int[] extSlots1 = new int[kMaxNumPhysicalMonitorSectionLegs];
		private readonly int[] extSumSlots = new int[kMaxNumPhysicalMonitorSectionLegs];
		private readonly int[] extSlots2 = new int[kMaxNumPhysicalMonitorSectionLegs];

		/// <summary>
		/// Constructor for the monitor section block.
		/// </summary>
		/// <param name="externalInputs">Source of the external monitor inputs</param>
		/// <param name="soloSlots">Source of the AFL and PFL DSP slots</param>
		/// <param name="externalSumSupported">Whether the external sum switch is available</param>
		public BitmapInfo(AssignerRegularity regularity, int regular, AutoSection section, NetworkToken externalInputs, TextFileFactory soloSlots, bool externalSumSupported, LedColourType baseColour = LedColourType.Green)
			: base(regularity, regular, section, baseColour, false, false)
		{
			// Keep hold of params
			this.externalInputs = externalInputs;
			this.soloSlots = soloSlots;

			// Create monitor section on DSP
			monitorSection = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.MonitorSections.Allocate();

			// All 12 main legs are created whatever the format; UpdateMainFormat later marks the
			// legs beyond the format size invalid.
			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				StoreFunction(main1CalibrateEnable[leg] = new ControlSite("MonitorSectionMain1CalibrateEnable", regularity, regular, leg, this, 0));
				StoreFunction(main2CalibrateEnable[leg] = new ControlSite("MonitorSectionMain2CalibrateEnable", regularity, regular, leg, this, 1));
				StoreFunction(main1Delay[leg] = new ConditionLayout("MonitorSectionMain1Delay", regularity, regular, leg, this, 0));
				StoreFunction(main2Delay[leg] = new ConditionLayout("MonitorSectionMain2Delay", regularity, regular, leg, this, 1));
				StoreFunction(main1LevelTrim[leg] = new FileProvider("MonitorSectionMain1LevelTrim", regularity, regular, leg, this, 0));
				StoreFunction(main2LevelTrim[leg] = new FileProvider("MonitorSectionMain2LevelTrim", regularity, regular, leg, this, 1));
				// Mute controls are registered with an orange base colour; the other per-leg
				// controls use the block's default.
				StoreFunction(mainMute[leg] = new OutlineList("MonitorSectionMainMute", regularity, regular, leg, this), LedColourType.Orange);
				StoreFunction(mainPhase[leg] = new SolutionCollection("MonitorSectionMainPhase", regularity, regular, leg, this));
				StoreFunction(mainSolo[leg] = new RegistryConverter("MonitorSectionMainSolo", regularity, regular, leg, this));
				mainFormatXyzPos[leg] = new ConditionInfo("MonitorSectionMainFormatXyzPos", regularity, regular, leg);
			}

			// Alt controls exist for the two aux legs only; UpdateAltFormat sets their labels and
			// validity from the alt format.
			for (var leg = 0; leg < kMaxNumAuxMonitorSectionLegs; leg++)
			{
				StoreFunction(alt1CalibrateEnable[leg] = new VectorFactory("MonitorSectionAlt1CalibrateEnable", regularity, regular, leg, this, 0));
				StoreFunction(alt2CalibrateEnable[leg] = new VectorFactory("MonitorSectionAlt2CalibrateEnable", regularity, regular, leg, this, 1));
				StoreFunction(alt1LevelTrim[leg] = new ShowAfmFaderAssignerFunction("MonitorSectionAlt1LevelTrim", regularity, regular, leg, this, 0));
				StoreFunction(alt2LevelTrim[leg] = new ShowAfmFaderAssignerFunction("MonitorSectionAlt2LevelTrim", regularity, regular, leg, this, 1));
				StoreFunction(altMute[leg] = new ToolboxResolver("MonitorSectionAltMute", regularity, regular, leg, this), LedColourType.Orange);
			}

			StoreFunction(aflInputGain = new ProcessTree("MonitorSectionAFLInputGain", regularity, regular, 0, this));
			StoreFunction(alt2Active = new TeltanexType("MonitorSectionAlt2Active", regularity, regular, 0, this));
			// alt2Enable wraps alt2Active instead of this block, and the end of the constructor
			// calls its RefreshOutputs once all functions exist. main2Enable below follows the
			// same pattern.
			StoreFunction(alt2Enable = new AssistantSite("MonitorSectionAlt2Enable", regularity, regular, 0, alt2Active));
			StoreFunction(altAflSource = new TreeNodeLayout("MonitorSectionAltAFLSource", regularity, regular, 0, this));
			StoreFunction(altDMix = new OptionsContext("MonitorSectionAltDMix", regularity, regular, 0, this));
			StoreFunction(altFlip = new TextFileCollection("MonitorSectionAltFlip", regularity, regular, 0, this));
			StoreFunction(altIsolateMainLevel = new OutlineLoader("MonitorSectionAltIsolateMainLevel", regularity, regular, 0, this));
			StoreFunction(altIsolateMainMute = new DirectorySerializer("MonitorSectionAltIsolateMainMute", regularity, regular, 0, this));
			StoreFunction(altMonitor = new MethodSerializer("MonitorSectionAltMonitor", regularity, regular, 0, this));
			StoreFunction(altMono = new DeviceList("MonitorSectionAltMono", regularity, regular, 0, this));
			StoreFunction(altPflSource = new ResourceTable("MonitorSectionAltPFLSource", regularity, regular, 0, this));
			StoreFunction(altStereoReturn = new DriveEditor("MonitorSectionAltStereoReturn", regularity, regular, 0, this));

			StoreFunction(altTrim = new GroupStream("MonitorSectionAltTrim", regularity, regular, 0, this));
			// The preset object is stored as a function itself and is also handed to the store and
			// recall functions below. -20.0 is the starting value given to the preset.
			var AltTrimLevelPreset = new ReferenceLayout("MonitorSectionAltTrim.PresetLevel", regularity, regular, 0, altTrim, -20.0, new[] { "ATPr", "Alt Trim Level Preset" });
			StoreFunction(AltTrimLevelPreset);
			StoreAssignerFunction(new StorePresetLevelFunction("MonitorSectionAltTrim.StorePresetLevel", regularity, regular, 0, AltTrimLevelPreset, new[] { "SATP", "Store Alt Trim Level Preset" }));
			StoreAssignerFunction(new RecallPresetLevelFunction("MonitorSectionAltTrim.RecallPresetLevel", regularity, regular, 0, AltTrimLevelPreset, new[] { "RATP", "Recall Alt Trim Level Preset" }));

			StoreFunction(calibrateEnable = new AddinInfo("MonitorSectionCalibrateEnable", regularity, regular, 0, this));
			StoreFunction(calibrateSum = new ActivatorEditor("MonitorSectionCalibrateSum", regularity, regular, 0, this));

			StoreFunction(main2Active = new Database("MonitorSectionMain2Active", regularity, regular, 0, this));
			StoreFunction(main2Enable = new AssistantSite("MonitorSectionMain2Enable", regularity, regular, 0, main2Active));
			StoreFunction(mainAflSource = new ContextStream("MonitorSectionMainAFLSource", regularity, regular, 0, this));
			StoreFunction(mainCutState = new EditorEditor("MonitorSectionMainCutState", regularity, regular, 0, this), LedColourType.Orange);
			StoreFunction(mainDimLevel = new SymbolList("MonitorSectionMainDimLevel", regularity, regular, 0, this));
			StoreFunction(mainDimState = new MenuList("MonitorSectionMainDimState", regularity, regular, 0, this));
			StoreFunction(external1Select = new StoreSerializer("MonitorSectionExternal1Select", regularity, regular, 0, this));
			// Only when summing is supported does a live switch exist. Otherwise a read-only LED
			// function takes the same name, externalSumEnable stays null, IsExternalSumEnabled
			// returns false and the ext 1 sum slots are never routed.
			if (externalSumSupported)
			{
				StoreFunction(externalSumEnable = new ConfigConverter("MonitorSectionExternalSumEnable", regularity, regular, 1, this));
			}
			else
			{
				StoreAssignerFunction(new ReadonlyLedAssignerFunction("MonitorSectionExternalSumEnable", regularity, regular, 1, LedStatus.Off)); // Always off
			}
			StoreFunction(external2Select = new RegistryProvider("MonitorSectionExternal2Select", regularity, regular, 0, this));
			StoreFunction(mainInsertA = new NetworkSite("MonitorSectionMainInsertA", regularity, regular, 0, this));
			StoreFunction(mainInsertB = new DriveSet("MonitorSectionMainInsertB", regularity, regular, 0, this));
			StoreFunction(mainLeftInvert = new MenuEditor("MonitorSectionMainLeftInvert", regularity, regular, 0, this));
			StoreFunction(mainLevel = new ActivityConverter("MonitorSectionMainLevel", regularity, regular, 0, this));
			var MainLevelPreset = new ReferenceLayout("MonitorSectionMainLevel.PresetLevel", regularity, regular, 0, mainLevel, -20.0, new[] { "MPre", "Main Level Preset" });
			StoreFunction(MainLevelPreset);
			StoreAssignerFunction(new StorePresetLevelFunction("MonitorSectionMainLevel.StorePresetLevel", regularity, regular, 0, MainLevelPreset, new[] { "SMLP", "Store Main Level Preset" }));
			StoreAssignerFunction(new RecallPresetLevelFunction("MonitorSectionMainLevel.RecallPresetLevel", regularity, regular, 0, MainLevelPreset, new[] { "RMLP", "Recall Main Level Preset" }));
			StoreFunction(mainLRReverse = new ToolboxTree("MonitorSectionMainLRReverse", regularity, regular, 0, this));
			StoreFunction(mainMonitorMode = new TextFileTable("MonitorSectionMainMonitorMode", regularity, regular, 0, this));
			// The mode switches are built from the mode function's Id, so the function must be
			// created and stored first; the same ordering holds for the source, switch-mode,
			// mono-from and mono-to helpers below.
			CreateMonitorModeSwitches();
			StoreFunction(mainMonitorSource = new PaneDesigner("MonitorSectionMainMonitorSource", regularity, regular, 0, this));
			CreateMonitorSourceSwitches();
			StoreFunction(mainFormatComponentSwitchMode = new StreamCollection("MonitorSectionMainFormatComponentSwitchMode", regularity, regular, 0, this));
			CreateComponentSwitchModeSwitches();
			StoreFunction(mainPflSource = new ConditionEditor("MonitorSectionMainPFLSource", regularity, regular, 0, this));
			StoreFunction(monoFrom = new ResourceOptions("MonitorSectionMonoFrom", regularity, regular, 0, this));
			CreateMonoFromSwitches();
			StoreFunction(monoTo = new CommandOptions("MonitorSectionMonoTo", regularity, regular, 0, this));
			CreateMonoToSwitches();

			StoreFunction(pflAutoDim = new AssistantService("MonitorSectionPFLAutoDim", regularity, regular, 0, this));
			StoreFunction(pflInputGain = new ReferenceInfo("MonitorSectionPFLInputGain", regularity, regular, 0, this));
			StoreFunction(pflLevel = new MenuItemSettings("MonitorSectionPFLLevel", regularity, regular, 0, this));
			StoreFunction(pflMono = new MemoryResolver("MonitorSectionPFLMono", regularity, regular, 0, this));
			StoreFunction(pflPflSource = new ProjectQueue("MonitorSectionPFLPFLSource", regularity, regular, 0, this));
			StoreFunction(pflToMain = new PflToMainFunction("MonitorSectionPFLToMain", regularity, regular, 0, this));

			// RouteName
			StoreAssignerFunction(routeName = new ReadonlyStringAssignerFunction("MonitorSectionRouteName", regularity, regular, 0, string.Empty, new[] { "RouteName" }));

			// Creates one solo-cancel function per InsertReturn enum value, named with the value's
			// description, so a new enum value gets its own switch automatically.
			foreach (ComponentSite.InsertReturn insertReturnPoint in Enum.GetValues(typeof(ComponentSite.InsertReturn)).Cast<ComponentSite.InsertReturn>())
			{
				StoreFunction(soloCancelInserts[insertReturnPoint] = new ComponentSite("MonitorSectionSoloCancelInsert." + insertReturnPoint.ToDescription(), regularity, regular, 0, this, insertReturnPoint));
			}

			// Label registries exist for the Main and Alt categories only; UpdateMainFormat and
			// UpdateAltFormat feed them the current format.
			foreach (var formatCategory in new[] { MonitorSectionFormatCategory.Main, MonitorSectionFormatCategory.Alt })
			{
				formatComponentLabels[formatCategory] = new RegistryDictionary("MonitorSectionFormatComponentLabels." + formatCategory.ToDescription(), regularity, regular, 0);
			}

			// Links the main2Active and alt2Active functions, a new combined id and altFlip's id.
			// The reference is not kept, so anything this object does must be set up by its
			// constructor.
			new TwoToOneSwitch(main2Active.GenericAssignerFunction.Id, alt2Active.GenericAssignerFunction.Id,
							   new FunctionId("MonitorSectionMain2Alt2Active.TwoToOne", Regularity, Regular, 0),
							   altFlip.GenericAssignerFunction.Id);

			// Registers a reset function under the block's identity; the reset behaviour itself
			// lives in the base class.
			AddResetFunction("MonitorSectionReset");

			// The reasonInstance event re-runs AFL routing and the keywords event re-runs PFL
			// routing whenever the solo slot source reports a change.
			soloSlots.reasonInstance += AflSlotsChangedCallback;
			soloSlots.keywords += PflSlotsChangedCallback;

			// Every input starts silent until a caller supplies a real slot through the setter
			// methods.
			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				primaryInputSlots[leg] = FixedRoutes.SILENCE;
				extSlots1[leg] = FixedRoutes.SILENCE;
				extSumSlots[leg] = FixedRoutes.SILENCE;
				extSlots2[leg] = FixedRoutes.SILENCE;
			}

			// Keeps main delays in samples correct at a new sample rate, and refreshes folddown
			// gains when either panner's defaults change; each handler acts only for the panner
			// currently in use.
			SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
			Singleton<DefaultFolddownDefaultXyPanner>.Instance.DefaultGainsChanged += OnDefaultFolddownGainsChanged;
			Singleton<BuilderManager>.Instance.DefaultGainsChanged += OnUserFolddownGainsChanged;
			// Panner lookup is deferred to this callback because the centre section may not exist
			// yet during construction.
			TempestCentreSection.CallWhenCentreSectionFullyCreated(OnCentreSectionFullyCreated);

			// Runs while all formats are still null, so GetNumMainLegs returns 0. Every main input
			// trim is therefore written as 0, all folddown gains are 0 and all main output gains
			// are 0 until CopyAssembly supplies a main format.
			ApplyInitialSettings();
			UpdateRouteName();
			main2Enable.RefreshOutputs();
			alt2Enable.RefreshOutputs();
			UpdateMainLevelColour();
			UpdateAltColour();
		}

		/// <summary>True when AFL or PFL is playing on the main input.</summary>
		private bool MainSoloActive
		{
			get { return mainSoloActive; }
			// Acts only on a real change. The insert A, insert B and alt stereo return states each
			// depend on whether solo is on main, so all three are re-sent to DSP.
			set
			{
				if (mainSoloActive != value)
				{
					mainSoloActive = value;
					DisposeConnection();
					JoinPane();
					SearchDeployment();
				}
			}
		}

		/// <summary>Raised when the active DSP slot of external input 1 has changed</summary>
		public event EventHandler<DspSlotEventArgs> childMessageAndreasonCount;

		/// <summary>Raised when the active DSP slot of external input 2 has changed</summary>
		public event EventHandler<DspSlotEventArgs> variableCollectionAndreasonCount;

		/// <summary>
		/// Chooses the event by external input number. Any number other than 1 or 2 is traced as an
		/// error and leaves handler null, so no event is raised.
		/// </summary>
		private void OnExtActiveInputChanged(int extNum, int leg, int slot)
		{
			EventHandler<DspSlotEventArgs> handler = null;
			if (extNum == 1)
				handler = childMessageAndreasonCount;
			else if (extNum == 2)
				handler = variableCollectionAndreasonCount;
			else
				traceSource.TraceEvent(TraceEventType.Error, 0, "OnExtActiveInputChanged called with invalid Ext num " + extNum);

			handler?.Invoke(this, new DspSlotEventArgs(leg, slot));
		}

		/// <summary>Raised when the Main 1 output DSP slot changes.</summary>
		public event EventHandler<DspSlotEventArgs> valuesListAndreasonCount;

		/// <summary>Raised when the Main 2 output DSP slot changes.</summary>
		public event EventHandler<DspSlotEventArgs> firstColorAndreasonCount;

		/// <summary>
		/// For each of the 12 legs, raises an event for both mains. The inactive main receives
		/// SILENCE, so listeners can disconnect it. For example, with main2Active off, Main 1 gets
		/// the DSP slot and Main 2 gets SILENCE.
		/// </summary>
		private void RaiseMainOutputSlotsChanged()
		{
			for (int leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				int main1Slot = GetMainOutputSlot(1, leg);
				valuesListAndreasonCount?.Invoke(this, new DspSlotEventArgs(leg, main1Slot));

				int main2Slot = GetMainOutputSlot(2, leg);
				firstColorAndreasonCount?.Invoke(this, new DspSlotEventArgs(leg, main2Slot));
			}
		}

		/// <summary>Raised when the Alt 1 output DSP slot changes.</summary>
		public event EventHandler<DspSlotEventArgs> lineInitializedAndreasonCount;

		/// <summary>Raised when the Alt 2 output DSP slot changes.</summary>
		public event EventHandler<DspSlotEventArgs> fontPositionAndreasonCount;

		/// <summary>
		/// Same pattern as the main outputs for the two alt legs, with alt2Active choosing which
		/// alt receives the real slot.
		/// </summary>
		private void RaiseAltOutputSlotsChanged()
		{
			for (int leg = 0; leg < kMaxNumAuxMonitorSectionLegs; leg++)
			{
				int alt1Slot = GetAltOutputSlot(1, leg);
				lineInitializedAndreasonCount?.Invoke(this, new DspSlotEventArgs(leg, alt1Slot));

				int alt2Slot = GetAltOutputSlot(2, leg);
				fontPositionAndreasonCount?.Invoke(this, new DspSlotEventArgs(leg, alt2Slot));
			}
		}

		/// <summary>
		/// Pushes the current value of each control to DSP once, in the order the handlers would.
		/// Input selections and PFL-to-main state are left for OnCentreSectionFullyCreated because
		/// they need the panners.
		/// </summary>
		private void ApplyInitialSettings()
		{
			SetMainInputTrims(kUnityGain);
			CloneStore();
			PrintXmlFile();
			ViewOptions();
			DisposeConnection();
			JoinPane();
			UpdateFolddownGains();
			ExtractSelection();
			UpdateMainCalibrateValidity();
			UpdateAltCalibrateValidity();
		}

		/// <summary>
		/// Re-sends both external source selections to the external input source and refreshes the
		/// route name each time.
		/// </summary>
		public void SplitEmulator()
		{
			External1SelectionChanged();
			External2SelectionChanged();
		}

		/// <summary>
		/// Blue marks Main 2 as the active main and green marks Main 1. UpdateAltColour applies the
		/// same rule to the alt flip and alt trim controls.
		/// </summary>
		private void UpdateMainLevelColour()
		{
			var colour = main2Active.CurrentBoolValue.BoolValue ? LedColourType.Blue : LedColourType.Green;
			mainLevel.GenericAssignerFunction.SetBaseColour(colour, true);
		}

		private void UpdateAltColour()
		{
			var colour = alt2Active.CurrentBoolValue.BoolValue ? LedColourType.Blue : LedColourType.Green;
			altFlip.GenericAssignerFunction.SetBaseColour(colour, true);
			altTrim.GenericAssignerFunction.SetBaseColour(colour, true);
		}

		/// <summary>
		/// Passes the current auto-dim result to mainDimState's ReplaceActivity without changing
		/// the dim switch value itself.
		/// </summary>
		private void UpdateAutoDimIndication()
		{
			mainDimState.ReplaceActivity(UpdateAutoDim());
		}

		/// <summary>
		/// Only external input 1 can be summed, and only when the sum switch was created and is on.
		/// For example, extNum 2 always gives false.
		/// </summary>
		private bool IsExternalSumEnabled(int extNum)
		{
			return extNum == 1 && externalSumEnable != null && externalSumEnable.CurrentBoolValue.BoolValue;
		}

		/// <summary>
		/// Set the format used by a monitoring category
		/// </summary>
		public void CopyAssembly(MonitorSectionFormatCategory category, Format format)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetFormat for category " + category.ToDescription() + ", format=" + format?.DisplayName);

			if (!ReferenceEquals(formats[category], format))
			{
				formats[category] = format;
				switch (category)
				{
					case MonitorSectionFormatCategory.Main:
						UpdateMainFormat();
						break;
					case MonitorSectionFormatCategory.Alt:
						UpdateAltFormat();
						break;
					case MonitorSectionFormatCategory.Pfl:
						UpdatePflFormat();
						break;
					case MonitorSectionFormatCategory.Calibrate:
						UpdateCalibrateFormat();
						break;
				}
			}
		}

		/// <summary>
		/// Rebuilds everything that depends on the main format's size or components, then re-sends
		/// routes, calibrate validity, trims, folddown gains, output levels, delays and AFL/PFL
		/// routing, because each of these reads the leg count or maps legs through the format.
		/// </summary>
		private void UpdateMainFormat()
		{
			var format = formats[MonitorSectionFormatCategory.Main];
			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				// The label is the full label when it is three characters or fewer, otherwise the
				// short Label. For example, a full label of "Left" is four characters, so Label is
				// used.
				var legValid = format != null && leg < format.NumComponents;
				var label = legValid
								? (format.FormatComponents[leg].FullLabel.Length <= 3 ? format.FormatComponents[leg].FullLabel : format.FormatComponents[leg].Label)
								: null;

				main1CalibrateEnable[leg].UnregisterPackage(label);
				main2CalibrateEnable[leg].UnregisterPackage(label);
				main1Delay[leg].UnregisterPackage(label);
				main2Delay[leg].UnregisterPackage(label);
				main1LevelTrim[leg].UnregisterPackage(label);
				main2LevelTrim[leg].UnregisterPackage(label);
				mainMute[leg].UnregisterPackage(label);
				mainPhase[leg].UnregisterPackage(label);
				mainSolo[leg].UnregisterPackage(label);

				// Calibrate enables receive labels above but their validity is left to
				// UpdateMainCalibrateValidity, which also accounts for main2Active.
				main1Delay[leg].GenericAssignerFunction.SetValidity(legValid);
				main2Delay[leg].GenericAssignerFunction.SetValidity(legValid);
				main1LevelTrim[leg].GenericAssignerFunction.SetValidity(legValid);
				main2LevelTrim[leg].GenericAssignerFunction.SetValidity(legValid);
				mainMute[leg].GenericAssignerFunction.SetValidity(legValid);
				mainPhase[leg].GenericAssignerFunction.SetValidity(legValid);
				mainSolo[leg].GenericAssignerFunction.SetValidity(legValid);

				mainFormatXyzPos[leg].RebuildXmlFile(legValid ? format.FormatComponents[leg] : null);
			}

			formatComponentLabels[MonitorSectionFormatCategory.Main].OpenActivity(format);
			// Null format sends a leg count of 0 to DSP.
			monitorSection.SetMainLegCount(format?.NumComponents ?? 0);
			MakeMainInputRoute();
			UpdateMainCalibrateValidity();
			SetMainInputTrims(kUnityGain);
			UpdateFolddownGains();
			ViewOptions();
			UpdateMainDelays();
			UpdateAflRoutes();
			UpdatePflRoutes();
		}

		/// <summary>
		/// Applies the alt format to the two aux legs using the short Label only, then lets
		/// UpdateAltCalibrateValidity set calibrate validity, which also depends on alt2Active.
		/// </summary>
		private void UpdateAltFormat()
		{
			var format = formats[MonitorSectionFormatCategory.Alt];
			for (var leg = 0; leg < kMaxNumAuxMonitorSectionLegs; leg++)
			{
				var legValid = format != null && leg < format.NumComponents;
				var label = legValid ? format.FormatComponents.ElementAt(leg).Label : null;

				alt1CalibrateEnable[leg].UnregisterPackage(label);
				alt2CalibrateEnable[leg].UnregisterPackage(label);
				alt1LevelTrim[leg].UnregisterPackage(label);
				alt2LevelTrim[leg].UnregisterPackage(label);
				altMute[leg].UnregisterPackage(label);

				alt1LevelTrim[leg].GenericAssignerFunction.SetValidity(legValid);
				alt2LevelTrim[leg].GenericAssignerFunction.SetValidity(legValid);
				altMute[leg].GenericAssignerFunction.SetValidity(legValid);
			}

			formatComponentLabels[MonitorSectionFormatCategory.Alt].OpenActivity(format);
			UpdateAltCalibrateValidity();
		}

		private void UpdatePflFormat()
		{
			_ = formats[MonitorSectionFormatCategory.Pfl];
		}

		private void UpdateCalibrateFormat()
		{
			_ = formats[MonitorSectionFormatCategory.Calibrate];
		}

		/// <summary>
		/// Work out where AFL and PFL are routed from the current source selections
		/// </summary>
		private MonitorSelection FindMonitorSelection()
		{
			var aflToMain = mainAflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionAFLSource.AFL1
							|| mainAflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionAFLSource.AFL2;
			var pflToMain = mainPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL1
							|| mainPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL2;
			var aflToAlt = altAflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionAFLSource.AFL1
						   || altAflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionAFLSource.AFL2;
			var pflToAlt = altPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL1
						   || altPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL2;
			var pflToPfl = pflPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL1
						   || pflPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL2;

			if (aflToMain)
			{
				if (pflToMain)
					return MonitorSelection.AflMainPflMain;
				if (pflToAlt)
					return MonitorSelection.AflMainPflAlt;
				if (pflToPfl)
					return MonitorSelection.AflMainPflPfl;
				return MonitorSelection.AflMainPflNone;
			}

			if (aflToAlt)
			{
				if (pflToMain)
					return MonitorSelection.AflAltPflMain;
				if (pflToAlt)
					return MonitorSelection.AflAltPflAlt;
				if (pflToPfl)
					return MonitorSelection.AflAltPflPfl;
				return MonitorSelection.AflAltPflNone;
			}

			if (pflToMain)
				return MonitorSelection.AflNonePflMain;
			if (pflToAlt)
				return MonitorSelection.AflNonePflAlt;
			if (pflToPfl)
				return MonitorSelection.AflNonePflPfl;
			return MonitorSelection.AflNonePflNone;
		}

		/// <summary>
		/// Work out the DSP input selection of the main, alt and PFL outputs
		/// </summary>
		private void FindInputSelections(MonitorSelection selection, bool altFlipOn, bool altMonitorOn, bool pflMonitorOn, bool aflActive, bool pflActive,
										 out InputSelect mainSelect, out InputSelect altSelect, out InputSelect pflSelect)
		{
			var altDefault = altMonitorOn ? InputSelect.MonIp : InputSelect.NoIp;

			switch (selection)
			{
				case MonitorSelection.AflNonePflNone:
					// With no PFL destination, PFL can reach main only through PFL-to-main while a
					// PFL bus is active.
					mainSelect = pflActive & pflMonitorOn ? InputSelect.PflIp : InputSelect.MonIp;
					altSelect = altDefault;
					pflSelect = InputSelect.MonIp;
					break;

				case MonitorSelection.AflNonePflMain:
					// With PFL routed to main, PFL takes over main whenever it is active, whatever
					// the PFL-to-main switch says.
					mainSelect = pflActive ? InputSelect.PflIp : InputSelect.MonIp;
					altSelect = altDefault;
					pflSelect = InputSelect.MonIp;
					break;

				case MonitorSelection.AflNonePflAlt:
					// Flipped: PFL plays on alt and main is silenced while PFL-to-main is on. Not
					// flipped: PFL-to-main sends PFL to main and silences alt.
					if (altFlipOn)
					{
						mainSelect = pflActive & pflMonitorOn ? InputSelect.NoIp : InputSelect.MonIp;
						altSelect = pflActive ? InputSelect.PflIp : altDefault;
					}
					else
					{
						mainSelect = pflActive & pflMonitorOn ? InputSelect.PflIp : InputSelect.MonIp;
						altSelect = !pflActive ? altDefault : pflMonitorOn ? InputSelect.NoIp : InputSelect.PflIp;
					}
					pflSelect = InputSelect.MonIp;
					break;

				case MonitorSelection.AflNonePflPfl:
					// PFL-to-main lands on main, or on alt when flipped. While it does, the PFL
					// output itself is silenced (NoIp).
					mainSelect = !altFlipOn & pflActive & pflMonitorOn ? InputSelect.PflIp : InputSelect.MonIp;
					altSelect = altFlipOn & pflActive & pflMonitorOn ? InputSelect.PflIp : altDefault;
					pflSelect = !pflActive ? InputSelect.MonIp : pflMonitorOn ? InputSelect.NoIp : InputSelect.PflIp;
					break;

				case MonitorSelection.AflMainPflNone:
					// AFL takes main when active. Unflipped, PFL-to-main overrides AFL on main;
					// flipped, that PFL goes to alt instead.
					if (altFlipOn)
					{
						mainSelect = aflActive ? InputSelect.AflIp : InputSelect.MonIp;
					}
					else
					{
						mainSelect = pflActive & pflMonitorOn ? InputSelect.PflIp : aflActive ? InputSelect.AflIp : InputSelect.MonIp;
					}
					altSelect = altFlipOn & pflActive & pflMonitorOn ? InputSelect.PflIp : altDefault;
					pflSelect = InputSelect.MonIp;
					break;

				case MonitorSelection.AflMainPflMain:
					// PFL has priority over AFL on main, and both have priority over the monitor
					// input.
					mainSelect = pflActive ? InputSelect.PflIp : aflActive ? InputSelect.AflIp : InputSelect.MonIp;
					altSelect = altDefault;
					pflSelect = InputSelect.MonIp;
					break;

				case MonitorSelection.AflMainPflAlt:
					// Example: PFL active, not flipped, PFL-to-main on gives main PflIp and alt
					// NoIp. With PFL-to-main off, main keeps AFL or monitor and alt plays PFL.
					if (pflActive)
					{
						if (altFlipOn)
						{
							mainSelect = pflMonitorOn ? InputSelect.NoIp : aflActive ? InputSelect.AflIp : InputSelect.MonIp;
							altSelect = InputSelect.PflIp;
						}
						else
						{
							mainSelect = pflMonitorOn ? InputSelect.PflIp : aflActive ? InputSelect.AflIp : InputSelect.MonIp;
							altSelect = pflMonitorOn ? InputSelect.NoIp : InputSelect.PflIp;
						}
					}
					else
					{
						mainSelect = aflActive ? InputSelect.AflIp : InputSelect.MonIp;
						altSelect = altDefault;
					}
					pflSelect = InputSelect.MonIp;
					break;

				// Main carries AFL. PFL-to-main puts PFL on alt when flipped, or on main when not.
				// The PFL output is silenced whenever PFL-to-main takes PFL elsewhere.
				case MonitorSelection.AflMainPflPfl:
					if (altFlipOn)
					{
						if (pflActive)
						{
							mainSelect = aflActive ? InputSelect.AflIp : InputSelect.MonIp;
							altSelect = pflMonitorOn ? InputSelect.PflIp : altDefault;
						}
						else
						{
							mainSelect = aflActive ? InputSelect.AflIp : InputSelect.MonIp;
							altSelect = altDefault;
						}
					}
					else
					{
						if (pflActive)
						{
							mainSelect = pflMonitorOn ? InputSelect.PflIp : aflActive ? InputSelect.AflIp : InputSelect.MonIp;
						}
						else
						{
							mainSelect = aflActive ? InputSelect.AflIp : InputSelect.MonIp;
						}
						altSelect = altDefault;
					}
					if (pflActive)
					{
						pflSelect = pflMonitorOn ? InputSelect.NoIp : InputSelect.PflIp;
					}
					else
					{
						pflSelect = InputSelect.MonIp;
					}
					break;

				case MonitorSelection.AflAltPflNone:
					// AFL goes to alt. When flipped, PFL-to-main also lands on alt and overrides
					// AFL there, so main stays on the monitor input.
					if (altFlipOn)
					{
						mainSelect = InputSelect.MonIp;
						altSelect = pflActive & pflMonitorOn ? InputSelect.PflIp : aflActive ? InputSelect.AflIp : altDefault;
					}
					else
					{
						mainSelect = pflActive & pflMonitorOn ? InputSelect.PflIp : InputSelect.MonIp;
						altSelect = aflActive ? InputSelect.AflIp : altDefault;
					}
					pflSelect = InputSelect.MonIp;
					break;

				case MonitorSelection.AflAltPflMain:
					// PFL owns main whenever it is active, and AFL owns alt whenever it is active.
					mainSelect = pflActive ? InputSelect.PflIp : InputSelect.MonIp;
					altSelect = aflActive ? InputSelect.AflIp : altDefault;
					pflSelect = InputSelect.MonIp;
					break;

				case MonitorSelection.AflAltPflAlt:
					// Both solos target alt. Flipped: PFL outranks AFL on alt and main goes silent
					// under PFL-to-main. Unflipped: PFL-to-main moves PFL to main and silences
					// alt.
					if (altFlipOn)
					{
						mainSelect = pflActive & pflMonitorOn ? InputSelect.NoIp : InputSelect.MonIp;
						altSelect = pflActive ? InputSelect.PflIp : aflActive ? InputSelect.AflIp : altDefault;
					}
					else
					{
						mainSelect = pflActive & pflMonitorOn ? InputSelect.PflIp : InputSelect.MonIp;
						if (pflActive)
						{
							altSelect = pflMonitorOn ? InputSelect.NoIp : InputSelect.PflIp;
						}
						else
						{
							altSelect = aflActive ? InputSelect.AflIp : altDefault;
						}
					}
					pflSelect = InputSelect.MonIp;
					break;

				case MonitorSelection.AflAltPflPfl:
					// AFL stays on alt. PFL-to-main lands on alt when flipped and on main when
					// not. As in the other PFL-to-PFL cases, the PFL output is silenced when that
					// happens.
					if (altFlipOn)
					{
						mainSelect = InputSelect.MonIp;
						if (pflActive)
						{
							altSelect = pflMonitorOn ? InputSelect.PflIp : aflActive ? InputSelect.AflIp : altDefault;
						}
						else
						{
							altSelect = aflActive ? InputSelect.AflIp : altDefault;
						}
					}
					else if (pflActive)
					{
						mainSelect = pflMonitorOn ? InputSelect.PflIp : InputSelect.MonIp;
						altSelect = aflActive ? InputSelect.AflIp : altDefault;
					}
					else
					{
						mainSelect = InputSelect.MonIp;
						altSelect = aflActive ? InputSelect.AflIp : altDefault;
					}
					if (pflActive)
					{
						pflSelect = pflMonitorOn ? InputSelect.NoIp : InputSelect.PflIp;
					}
					else
					{
						pflSelect = InputSelect.MonIp;
					}
					break;

				default:
					// Reached only for a value outside the twelve listed members; all three
					// outputs are then set to no input.
					traceSource.TraceEvent(TraceEventType.Error, 0, "FindInputSelections [{0}] - mon sel : {1}", Regular, selection);
					mainSelect = InputSelect.NoIp;
					altSelect = InputSelect.NoIp;
					pflSelect = InputSelect.NoIp;
					break;
			}

			traceSource.TraceEvent(TraceEventType.Verbose, 0, "FindInputSelections [{0}] - mon sel : {1}, alt flip {2}, alt mon {3}, pfl mon {4}, afl active {5}, pfl active {6} -> Main : {7}, Alt : {8}, PFL : {9}",
				Regular, selection, altFlipOn, altMonitorOn, pflMonitorOn, aflActive, pflActive, mainSelect.ToString(), altSelect.ToString(), pflSelect.ToString());
		}

		/// <summary>
		/// Tell DSP which inputs the main, alt and PFL outputs listen to
		/// </summary>
		private void UpdateInputSelections()
		{
			var aflSource = FindSelectedAflBus();
			var pflSource = FindSelectedPflBus();

			// The && stops before reading the panner when the bus is not selected, so an unfilled
			// panner entry is read only if its bus is selected.
			var afl1Active = aflSource == AudioProcessingAssignerArgs.MonitorSectionAFLSource.AFL1 && aflPanners[0].GenerateDeployment;
			var afl2Active = aflSource == AudioProcessingAssignerArgs.MonitorSectionAFLSource.AFL2 && aflPanners[1].GenerateDeployment;
			var pfl1Active = pflSource == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL1 && pflPanners[0].GenerateDeployment;
			var pfl2Active = pflSource == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL2 && pflPanners[1].GenerateDeployment;

			var aflActive = afl1Active | afl2Active;
			var pflActive = pfl1Active | pfl2Active;

			FindInputSelections(FindMonitorSelection(), altFlip.CurrentBoolValue.BoolValue, altMonitor.CurrentBoolValue.BoolValue, pflToMain.CurrentBoolValue.BoolValue,
								aflActive, pflActive, out var mainSelect, out var altSelect, out var pflSelect);

			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputSelections [{0}] - Main : {1}, Alt : {2}, PFL : {3}", Regular, mainSelect.ToString(), altSelect.ToString(), pflSelect.ToString());

			monitorSection.SetMainInputSelect = mainSelect;
			monitorSection.SetAltInputSelect = altSelect;
			monitorSection.SetPFLInputSelect = pflSelect;

			MainSoloActive = mainSelect == InputSelect.AflIp || mainSelect == InputSelect.PflIp;
		}

		/// <summary>
		/// Fetches the first two AFL and PFL bus objects, numbered from the regularity minimum,
		/// subscribes to their activity changes, then applies the selection and PFL-to-main states
		/// that needed them.
		/// </summary>
		private void OnCentreSectionFullyCreated(object sender, EventArgs e)
		{
			aflPanners[0] = TempestCentreSection.TheCentreSection.DisableIcon(AssignerRegularity.PerAflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerAflBus));
			aflPanners[0].outputPosition += Afl1ActiveChanged;
			aflPanners[1] = TempestCentreSection.TheCentreSection.DisableIcon(AssignerRegularity.PerAflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerAflBus) + 1);
			aflPanners[1].outputPosition += Afl2ActiveChanged;
			pflPanners[0] = TempestCentreSection.TheCentreSection.DisableIcon(AssignerRegularity.PerPflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerPflBus));
			pflPanners[0].outputPosition += Pfl1ActiveChanged;
			pflPanners[1] = TempestCentreSection.TheCentreSection.DisableIcon(AssignerRegularity.PerPflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerPflBus) + 1);
			pflPanners[1].outputPosition += Pfl2ActiveChanged;

			UpdateInputSelections();
			UpdatePflToMainEnable();
			UpdatePflToMainAlternateAction();
		}

		/// <summary>
		/// AFL activity affects only input selections.
		/// </summary>
		private void Afl1ActiveChanged(object sender, EventArgs e)
		{
			var active = aflPanners[0].GenerateDeployment;
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "Afl1ActiveChanged {0}", active);
			UpdateInputSelections();
		}

		private void Afl2ActiveChanged(object sender, EventArgs e)
		{
			var active = aflPanners[1].GenerateDeployment;
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "Afl2ActiveChanged {0}", active);
			UpdateInputSelections();
		}

		/// <summary>
		/// PFL activity also changes auto-dim, the PFL-to-main enable and stereo-to-alt, so all of
		/// them are refreshed after the selections.
		/// </summary>
		private void Pfl1ActiveChanged(object sender, EventArgs e)
		{
			var active = pflPanners[0].GenerateDeployment;
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "Pfl1ActiveChanged {0}", active);
			UpdateInputSelections();
			UpdateLevelsAndAutoDim();
			UpdatePflToMainEnable();
			UpdateStereoToAlt();
		}

		private void Pfl2ActiveChanged(object sender, EventArgs e)
		{
			var active = pflPanners[1].GenerateDeployment;
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "Pfl2ActiveChanged {0}", active);
			UpdateInputSelections();
			UpdateLevelsAndAutoDim();
			UpdatePflToMainEnable();
			UpdateStereoToAlt();
		}

		/// <summary>
		/// Both switches drive the one mode function. Each pairs its own mode with FiveOne in the
		/// value list and lights only for its own mode. The helpers are not kept, so their effect
		/// comes from construction.
		/// </summary>
		private void CreateMonitorModeSwitches()
		{
			new EnumToSwitch<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>(mainMonitorMode.GenericAssignerFunction.Id,
										mainMonitorMode.GenericAssignerFunction.Id.Name + ".Mono",
										monoModeLegends,
										new List<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>
									 {
										 AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.Mono,
										 AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.FiveOne
									 },
										new Dictionary<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode, LedValueEventArgs> { { AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.Mono, LedValueEventArgs.On } });

			new EnumToSwitch<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>(mainMonitorMode.GenericAssignerFunction.Id,
																			mainMonitorMode.GenericAssignerFunction.Id.Name + ".Stereo",
																			stereoModeLegends,
																			new List<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>
																		 {
																			 AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.Stereo,
																			 AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.FiveOne
																		 },
																			new Dictionary<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode, LedValueEventArgs> { { AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.Stereo, LedValueEventArgs.On } });
		}

		/// <summary>
		/// Same pattern for the monitor source: each external switch pairs its input with Primary
		/// and lights only when its own input is selected.
		/// </summary>
		private void CreateMonitorSourceSwitches()
		{
			new EnumToSwitch<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>(mainMonitorSource.GenericAssignerFunction.Id,
													 mainMonitorSource.GenericAssignerFunction.Id.Name + ".Ext1",
													 ext1Legends,
													 new List<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>
																							{
																								AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Ext1,
																								AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Primary
																							},
													 new Dictionary<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource, LedValueEventArgs>
													 {
														 { AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Ext1, LedValueEventArgs.On }
													 });

			new EnumToSwitch<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>(mainMonitorSource.GenericAssignerFunction.Id,
													mainMonitorSource.GenericAssignerFunction.Id.Name + ".Ext2",
													ext2Legends,
													new List<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>
																							{
																								AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Ext2,
																								AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Primary
																							},
													new Dictionary<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource, LedValueEventArgs>
													{
														{ AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Ext2, LedValueEventArgs.On }
													});
		}

		/// <summary>
		/// One switch per leg choice plus a Cycle switch that is given null legends, values and
		/// colours.
		/// </summary>
		private void CreateMonoFromSwitches()
		{
			new EnumToSwitch<StereoMonitoringLegChoice>(monoFrom.GenericAssignerFunction.Id,
												monoFrom.GenericAssignerFunction.Id.Name + ".Left",
												monoFromLeftLegends,
												StereoMonitoringLegChoice.Left);

			new EnumToSwitch<StereoMonitoringLegChoice>(monoFrom.GenericAssignerFunction.Id,
																 monoFrom.GenericAssignerFunction.Id.Name + ".Right",
																 monoFromRightLegends,
																 StereoMonitoringLegChoice.Right);

			new EnumToSwitch<StereoMonitoringLegChoice>(monoFrom.GenericAssignerFunction.Id,
																 monoFrom.GenericAssignerFunction.Id.Name + ".LeftAndRight",
																 monoFromLeftRightLegends,
																 StereoMonitoringLegChoice.LeftAndRight);

			new EnumToSwitch<StereoMonitoringLegChoice>(monoFrom.GenericAssignerFunction.Id,
												 monoFrom.GenericAssignerFunction.Id.Name + ".Cycle",
																 null,
																 null,
																 null);
		}

		private void CreateMonoToSwitches()
		{
			new EnumToSwitch<StereoMonitoringLegChoice>(monoTo.GenericAssignerFunction.Id,
												monoTo.GenericAssignerFunction.Id.Name + ".Left",
												monoToLeftLegends,
												StereoMonitoringLegChoice.Left);

			new EnumToSwitch<StereoMonitoringLegChoice>(monoTo.GenericAssignerFunction.Id,
																 monoTo.GenericAssignerFunction.Id.Name + ".Right",
																 monoToRightLegends,
																 StereoMonitoringLegChoice.Right);

			new EnumToSwitch<StereoMonitoringLegChoice>(monoTo.GenericAssignerFunction.Id,
																 monoTo.GenericAssignerFunction.Id.Name + ".LeftAndRight",
																 monoToLeftRightLegends,
																 StereoMonitoringLegChoice.LeftAndRight);

			new EnumToSwitch<StereoMonitoringLegChoice>(monoTo.GenericAssignerFunction.Id,
																 monoTo.GenericAssignerFunction.Id.Name + ".Cycle",
																 null,
																 null,
																 null);
		}

		/// <summary>
		/// One switch per switch-mode value. Mute lists only itself; Solo and PhaseInvert each list
		/// themselves with Mute. Each switch lights only for its own mode.
		/// </summary>
		private void CreateComponentSwitchModeSwitches()
		{
			foreach (AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode switchMode in Enum.GetValues(typeof(AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode)).Cast<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode>())
			{
				new EnumToSwitch<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode>(mainFormatComponentSwitchMode.GenericAssignerFunction.Id,
					mainFormatComponentSwitchMode.GenericAssignerFunction.Name + "." + switchMode, switchModeLegends[switchMode],
					switchMode == AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.Mute
						? new List<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode> { switchMode }
						: new List<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode> { switchMode, AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.Mute },
					new Dictionary<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode, LedValueEventArgs> { { switchMode, LedValueEventArgs.On } });
			}
		}

		public StoreSerializer EditAssembly
		{
			get { return external1Select; }
		}

		public RegistryProvider DisconnectControl
		{
			get { return external2Select; }
		}

		/// <summary>
		/// The assert reports legs of 12 or more, and the guard still returns SILENCE and false for
		/// them when asserts do not stop execution. ConnectReference does the same for insert B.
		/// </summary>
		internal bool DeleteNetwork(out int slot, int leg)
		{
			PriroraAssert.Assert(leg < kNumMainMonitorSectionLegs, "leg=" + leg + " out of range");

			if (leg < kNumMainMonitorSectionLegs)
			{
				slot = monitorSection.GetInsertASendSlot(leg); // Connection to DSP slot taken from config
				return true;
			}

			slot = FixedRoutes.SILENCE;
			return false;
		}

		internal bool ConnectReference(out int slot, int leg)
		{
			PriroraAssert.Assert(leg < kNumMainMonitorSectionLegs, "leg=" + leg + " out of range");

			if (leg < kNumMainMonitorSectionLegs)
			{
				slot = monitorSection.GetInsertBSendSlot(leg); // Connection to DSP slot taken from config
				return true;
			}

			slot = FixedRoutes.SILENCE;
			return false;
		}

		/// <summary>
		/// Only the main chosen by main2Active gets the real slot. For example, with Main 2 active,
		/// mainNum 1 gets SILENCE and mainNum 2 gets the DSP main output slot for the leg. Any
		/// mainNum other than 1 or 2 also gets SILENCE.
		/// </summary>
		private int GetMainOutputSlot(int mainNum, int leg)
		{
			// Only the active main output gets the DSP slot
			var activeMainNum = main2Active.CurrentBoolValue.BoolValue ? 2 : 1;

			return mainNum != activeMainNum
					 ? FixedRoutes.SILENCE
					 : monitorSection.GetMainOutputSlot(leg); // Connection to DSP slot taken from config;
		}

		/// <summary>
		/// Goes through GetMainOutputSlot, so the inactive main reports success with a SILENCE
		/// slot.
		/// </summary>
		internal bool DisposeDrive(int mainNum, out int slot, int leg)
		{
			PriroraAssert.Assert(leg < kNumMainMonitorSectionLegs, "Output leg=" + leg + " out of range");
			PriroraAssert.Assert(mainNum >= 1 && mainNum <= 2, "mainNum=" + mainNum + " out of range");

			if (leg < kNumMainMonitorSectionLegs)
			{
				slot = GetMainOutputSlot(mainNum, leg); // Connection to DSP slot taken from config;
				return true;
			}
			slot = FixedRoutes.SILENCE;
			return false;
		}

		private int GetAltOutputSlot(int altNum, int leg)
		{
			// Only the active alt output gets the DSP slot
			var activeAltNum = alt2Active.CurrentBoolValue.BoolValue ? 2 : 1;

			return altNum != activeAltNum
					 ? FixedRoutes.SILENCE
					 : monitorSection.GetAltOutputSlot(leg); // Connection to DSP slot taken from config;
		}

		/// <summary>
		/// Alt counterpart of DisposeDrive, bounded by the two aux legs. An out-of-range altNum
		/// yields SILENCE through GetAltOutputSlot.
		/// </summary>
		internal bool TestPane(int altNum, out int slot, int leg)
		{
			PriroraAssert.Assert(leg < kMaxNumAuxMonitorSectionLegs, "Output leg=" + leg + " out of range");

			if (leg < kMaxNumAuxMonitorSectionLegs)
			{
				slot = GetAltOutputSlot(altNum, leg); // Connection to DSP slot taken from config;
				return true;
			}
			slot = FixedRoutes.SILENCE;
			return false;
		}

		/// <summary>
		/// PFL output slots are queried over all 12 physical legs, while PFL routing and trims
		/// elsewhere cover only the two aux legs.
		/// </summary>
		internal bool RebuildPath(out int slot, int leg)
		{
			PriroraAssert.Assert(leg < kMaxNumPhysicalMonitorSectionLegs, "Output leg=" + leg + " out of range");

			if (leg < kMaxNumPhysicalMonitorSectionLegs)
			{
				slot = monitorSection.GetPFLOutputSlot(leg); // Connection to DSP slot taken from config;
				return true;
			}

			slot = FixedRoutes.SILENCE;
			return false;
		}

		/// <summary>
		/// The assert does not stop execution, so callers must keep leg in 0-11 for the array
		/// write. Every leg is re-routed, not just this one.
		/// </summary>
		internal bool BatchBuildIcon(int leg, int slot)
		{
			if (leg < 0 || leg >= kMaxNumPhysicalMonitorSectionLegs)
			{
				PriroraAssert.Assert(false, "leg=" + leg + " out of range");
			}

			primaryInputSlots[leg] = slot;
			MakeMainInputRoute(); // Set route using current monitor source

			return true;
		}

		/// <summary>
		/// The slot is always stored. While ext 1 summing is on, SortToolbox serves the sum slot
		/// instead, so a new ext 1 slot is neither routed nor announced until summing is turned
		/// off.
		/// </summary>
		internal bool DeployVector(int extNum, int leg, int slot)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetExternalInputRoute called for {0} {1}. extNum {2}, leg {3}, slot {4}", Regularity, Regular, extNum, leg, slot);

			if (leg < 0 || leg >= kMaxNumPhysicalMonitorSectionLegs)
				PriroraAssert.Assert(false, "leg=" + leg + " out of range");

			if (extNum < 1 || extNum > 2)
				PriroraAssert.Assert(false, "extNum=" + extNum + " out of range");

			if (extNum == 1)
				extSlots1[leg] = slot;
			else
				extSlots2[leg] = slot;

			if (!IsExternalSumEnabled(extNum))	// external sum disabled (or invalid extNum)
			{
				MakeMainInputRoute(); // Set route using current monitor source
				OnExtActiveInputChanged(extNum, leg, slot);
			}

			return true;	// success
		}

		/// <summary>
		/// Mirror of DeployVector: the sum slot is stored for ext 1 and routed and announced only
		/// while summing is on. Any other extNum returns false without storing.
		/// </summary>
		internal bool TestDatabase(int extNum, int leg, int slot)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, $"SetExternalSumInputRoute called for {Regularity} {Regular}. extNum {extNum}, leg {leg}, slot {slot}");

			PriroraAssert.Assert(leg >= 0 && leg < kMaxNumPhysicalMonitorSectionLegs, "leg=" + leg + " out of range");

			PriroraAssert.Assert(extNum == 1, $"External summing is not supported for extNum={extNum}");

			if (extNum == 1)
			{
				extSumSlots[leg] = slot;

				if (IsExternalSumEnabled(1))	// external sum enabled
				{
					MakeMainInputRoute(); // Set route using current monitor source
					OnExtActiveInputChanged(1, leg, slot);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Failures leave SILENCE and false. For ext 1 the result follows the current sum switch,
		/// so the same leg can return different slots before and after ToggleDialog.
		/// </summary>
		internal bool SortToolbox(int extNum, int leg, out int slot)
		{
			slot = FixedRoutes.SILENCE;
			bool success = false;

			if (leg < 0 || leg >= kMaxNumPhysicalMonitorSectionLegs)
			{
				PriroraAssert.Assert(false, "GetExternalInputRoute: leg " + leg + " out of range");
			}
			else if (extNum < 1 || extNum > 2)
			{
				PriroraAssert.Assert(false, "GetExternalInputRoute: extNum " + extNum + " out of range");
			}
			else if (extNum == 1)
			{
				slot = IsExternalSumEnabled(1) ? extSumSlots[leg] : extSlots1[leg];
				success = true;
			}
			else
			{
				slot = extSlots2[leg];
				success = true;
			}

			return success;
		}

		/// <summary>
		/// The insert return, calibrate, alt and PFL monitor setters below pass the slot straight
		/// to DSP without storing it, so this block cannot re-send them later.
		/// </summary>
		internal bool CopyXmlFile(int leg, int slot)
		{
			if (leg < 0 || leg >= kMaxNumPhysicalMonitorSectionLegs)
			{
				PriroraAssert.Assert(false, "leg=" + leg + " out of range");
			}

			monitorSection.SetInsertAReturnRoute(leg, slot);
			return true;
		}

		internal bool DisposeAspect(int leg, int slot)
		{
			if (leg < 0 || leg >= kMaxNumPhysicalMonitorSectionLegs)
			{
				PriroraAssert.Assert(false, "leg=" + leg + " out of range");
			}

			monitorSection.SetInsertBReturnRoute(leg, slot);
			return true;
		}

		internal bool AddReference(int slot)
		{
			monitorSection.SetCalibrateSourceRoute(slot);
			return true;
		}

		internal bool ExitDatabase(int leg, int slot)
		{
			if (leg < 0 || leg >= kMaxNumAuxMonitorSectionLegs)
			{
				PriroraAssert.Assert(false, "leg=" + leg + " out of range");
			}

			monitorSection.SetAltStereoReturnRoute(leg, slot);
			return true;
		}

		internal bool AllocateFunction(int leg, int slot)
		{
			if (leg < 0 || leg >= kMaxNumAuxMonitorSectionLegs)
			{
				PriroraAssert.Assert(false, "leg=" + leg + " out of range");
			}

			monitorSection.SetAltInputRoute(leg, slot);
			return true;
		}

		internal bool DisposeDevice(int leg, int slot)
		{
			if (leg < 0 || leg >= kMaxNumAuxMonitorSectionLegs)
			{
				PriroraAssert.Assert(false, "leg=" + leg + " out of range");
			}

			monitorSection.SetPFLMonitorInputRoute(leg, slot);
			return true;
		}

		/// <summary>
		/// Get number of components in the current main format
		/// </summary>
		private int GetNumMainLegs()
		{
			// number of legs in main format
			return formats[MonitorSectionFormatCategory.Main]?.NumComponents ?? 0;
		}

		/// <summary>
		/// Tell DSP about the input routing of each leg of monitoring. Silence if the leg
		/// is beyond the current format size.
		/// <para />
		/// Called 1. When a primary or external input slot changes
		///        2. When the monitor source or external sum changes
		///        3. When a component is added/removed from the monitoring format (via <see cref="CopyAssembly"/>)
		/// </summary>
		private void MakeMainInputRoute()
		{
			var numLegs = GetNumMainLegs();

			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				int slot;
				if (leg < numLegs)
				{
					switch (mainMonitorSource.CurrentEnumValue.EnumValue)
					{
						case AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Primary:
							slot = primaryInputSlots[leg];
							break;
						case AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Ext1:
							SortToolbox(1, leg, out slot);
							break;
						case AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Ext2:
							SortToolbox(2, leg, out slot);
							break;
						default:
							slot = FixedRoutes.SILENCE;
							traceSource.TraceEvent(TraceEventType.Error, 0, "MakeMainInputRoute invalid source {0}", mainMonitorSource.CurrentEnumValue.EnumValueName);
							break;
					}
				}
				else
				{
					slot = FixedRoutes.SILENCE;
				}

				monitorSection.SetMainInputRoute(leg, slot);
			}
		}

		/// <summary>
		/// Legs beyond the format get 0, which mutes them; shrinking the format therefore needs
		/// this call again, which UpdateMainFormat makes.
		/// </summary>
		private void SetMainInputTrims(float gain)
		{
			var numLegs = GetNumMainLegs();

			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				monitorSection.SetMainInputTrim(leg, leg < numLegs ? gain : 0); // gain or mute
			}
		}

		private static double GetSampleRate()
		{
			return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
		}

		private void OnSampleRateChanged(object sender, EventArgs e)
		{
			UpdateMainDelays();
		}

		/// <summary>
		/// Uses only the active main's delay set. Negative delays are shifted so the most negative
		/// becomes zero. For example, at 48000 Hz, delays of -1, 0 and 2 ms give -48, 0 and 96
		/// samples, and after shifting by 48 the DSP receives 0, 48 and 144.
		/// </summary>
		private void UpdateMainDelays()
		{
			// at current sample-rate, 1.0 = x samples (divide by 1000 for ms which the functions take)
			double samplesPerMilli = GetSampleRate() / 1000.0;

			var delaySamples = new int[kMaxNumPhysicalMonitorSectionLegs];
			var numLegs = GetNumMainLegs();
			ConditionLayout[] delays = main2Active.CurrentBoolValue.BoolValue ? main2Delay : main1Delay;
			// Starts at 0, so when no delay is negative nothing is shifted.
			var minDelaySamples = 0;

			// DSP works with positive delays, so we calc delay in samples given requested ±ve delays, and find most -ve...
			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				if (leg < numLegs)
				{
					// The int cast truncates toward zero, so at 48 samples per ms a 0.01 ms delay
					// becomes 0 samples.
					delaySamples[leg] = (int)(delays[leg].CurrentRealValue.RealValue * samplesPerMilli);
					if (delaySamples[leg] < minDelaySamples)
					{
						minDelaySamples = delaySamples[leg];
					}
				}
				else
				{
					delaySamples[leg] = 0;
				}
			}

			traceSource.TraceEvent(TraceEventType.Verbose, 0, "most -ve : {0} samples", minDelaySamples);

			// ...and now add a common value to all to take the most -ve to 0, and convert to uint for DSP
			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				var dspDelaySamples = (uint)(leg < numLegs ? delaySamples[leg] - minDelaySamples : 0);
				monitorSection.SetMainOutputDelay(leg, dspDelaySamples);
				traceSource.TraceEvent(TraceEventType.Verbose, 0, "leg {0} : func {1,6:00.00} ms, {2,4} samples. dsp {3,4} samples", leg, delays[leg].CurrentRealValue.RealValue, delaySamples[leg], dspDelaySamples);
			}
		}

		/// <summary>
		/// A calibrate enable is valid only in the active main set and only for a leg inside the
		/// format. Any enable that becomes invalid is cleared before its validity is withdrawn.
		/// </summary>
		private void UpdateMainCalibrateValidity()
		{
			var useMain2Controls = main2Active.CurrentBoolValue.BoolValue;
			var useMain1Controls = !useMain2Controls;

			var numLegs = GetNumMainLegs();

			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				var physLegValid = leg < numLegs;
				var main1Valid = useMain1Controls && physLegValid;
				if (!main1Valid)
				{
					main1CalibrateEnable[leg].SetValue(BoolValueEventArgs.False, false);
				}
				main1CalibrateEnable[leg].GenericAssignerFunction.SetValidity(main1Valid);

				var main2Valid = useMain2Controls && physLegValid;
				if (!main2Valid)
				{
					main2CalibrateEnable[leg].SetValue(BoolValueEventArgs.False, false);
				}
				main2CalibrateEnable[leg].GenericAssignerFunction.SetValidity(main2Valid);
			}
		}

		/// <summary>
		/// Handle a leg in calibrate enable changing
		/// </summary>
		internal void FreeProject(int mainIndex, int leg)
		{
			var currentSource = mainIndex == 0 ? main1CalibrateEnable : main2CalibrateEnable;
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainCalibrateEnable called for \"{0} {1} main index {2} leg index {3}\". State = {4}", Regularity, Regular, mainIndex, leg, currentSource[leg].CurrentBoolValue.BoolValue);

			// Turning a leg off skips the clearing and only sends that leg's off state below.
			if (currentSource[leg].CurrentBoolValue.BoolValue) // The new user is enabled so...try to have only one enabled
			{
				// Unless the current is multi-leg, go through the other legs and clear them
				if (!calibrateSum.CurrentBoolValue.BoolValue)
				{
					for (var otherLeg = 0; otherLeg < kMaxNumPhysicalMonitorSectionLegs; otherLeg++)
					{
						if (otherLeg != leg)
						{
							currentSource[otherLeg].SetValue(BoolValueEventArgs.False, false);
							monitorSection.SetToneToMainEnable(otherLeg, false);
						}
					}
				}

				// Turn the alt calibrate enables off without their change handlers getting involved
				var currentAuxTopology = alt2Active.CurrentBoolValue.BoolValue ? alt2CalibrateEnable : alt1CalibrateEnable;
				for (var altLeg = 0; altLeg < kMaxNumAuxMonitorSectionLegs; altLeg++)
				{
					currentAuxTopology[altLeg].SetValue(BoolValueEventArgs.False, false);
					monitorSection.SetToneToAltEnable(altLeg, false);
				}
			}

			// This leg's tone enable is sent to DSP; the legs cleared above were sent as cleared.
			monitorSection.SetToneToMainEnable(leg, currentSource[leg].CurrentBoolValue.BoolValue);
		}

		/// <summary>
		/// Alt counterpart of UpdateMainCalibrateValidity; the alt format's size, or 0 when it is
		/// null, bounds the valid legs.
		/// </summary>
		private void UpdateAltCalibrateValidity()
		{
			var useAlt2Controls = alt2Active.CurrentBoolValue.BoolValue;
			var useAlt1Controls = !useAlt2Controls;

			var numLegs = formats[MonitorSectionFormatCategory.Alt]?.NumComponents ?? 0;

			for (var leg = 0; leg < kMaxNumAuxMonitorSectionLegs; leg++)
			{
				var physLegValid = leg < numLegs;
				var aux1Valid = useAlt1Controls && physLegValid;
				if (!aux1Valid)
				{
					alt1CalibrateEnable[leg].SetValue(BoolValueEventArgs.False, false);
				}
				alt1CalibrateEnable[leg].GenericAssignerFunction.SetValidity(aux1Valid);

				var aux2Valid = useAlt2Controls && physLegValid;
				if (!aux2Valid)
				{
					alt2CalibrateEnable[leg].SetValue(BoolValueEventArgs.False, false);
				}
				alt2CalibrateEnable[leg].GenericAssignerFunction.SetValidity(aux2Valid);
			}
		}

		/// <summary>
		/// Handle a leg in calibrate enable changing
		/// </summary>
		internal void UncheckStub(int altIndex, int leg)
		{
			var currentSource = altIndex == 0 ? alt1CalibrateEnable : alt2CalibrateEnable;

			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltCalibrateEnable called for \"{0} {1} alt index {2} leg index {3}\". State = {4}", Regularity, Regular, altIndex, leg, currentSource[leg].CurrentBoolValue.BoolValue);

			if (currentSource[leg].CurrentBoolValue.BoolValue) // The new user is enabled so...try to have only one enabled
			{
				// Unless the current is multi-leg, go through the other legs and clear them
				if (!calibrateSum.CurrentBoolValue.BoolValue)
				{
					for (var otherLeg = 0; otherLeg < kMaxNumAuxMonitorSectionLegs; otherLeg++)
					{
						if (otherLeg != leg)
						{
							currentSource[otherLeg].SetValue(BoolValueEventArgs.False, false);
							monitorSection.SetToneToAltEnable(otherLeg, false);
						}
					}
				}

				// Turn the main calibrate enables off without their change handlers getting involved
				var currentMainTopology = main2Active.CurrentBoolValue.BoolValue ? main2CalibrateEnable : main1CalibrateEnable;
				for (var mainLeg = 0; mainLeg < kMaxNumPhysicalMonitorSectionLegs; mainLeg++)
				{
					currentMainTopology[mainLeg].SetValue(BoolValueEventArgs.False, false);
					monitorSection.SetToneToMainEnable(mainLeg, false);
				}
			}

			monitorSection.SetToneToAltEnable(leg, currentSource[leg].CurrentBoolValue.BoolValue);
		}

		/// <summary>
		/// Based on the current folddown options update all folddown gains
		/// </summary>
		private void UpdateFolddownGains()
		{
			lock (cancelList)
			{
				var leftGains = new float[kMaxNumPhysicalMonitorSectionLegs];
				var rightGains = new float[kMaxNumPhysicalMonitorSectionLegs];

				for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; ++leg)
				{
					leftGains[leg] = 0;
					rightGains[leg] = 0;
				}

				if (formats[MonitorSectionFormatCategory.Main] != null)
				{
					var formatLeft = StandardFormats.StereoFormat.FormatComponents.ElementAt(0);
					var formatRight = StandardFormats.StereoFormat.FormatComponents.ElementAt(1);

					// altDMix chooses the user panner; otherwise the default folddown panner is
					// used. The two change handlers below recalculate only for the panner in use.
					var xyPanner = altDMix.CurrentBoolValue.BoolValue
						? (IDefaultXyPanner)Singleton<BuilderManager>.Instance
						: Singleton<DefaultFolddownDefaultXyPanner>.Instance;

					var nextLeg = 0;
					foreach (var formatComponent in formats[MonitorSectionFormatCategory.Main].FormatComponents)
					{
						leftGains[nextLeg] = (float) xyPanner.GetGain(formatComponent, formatLeft);
						rightGains[nextLeg] = (float) xyPanner.GetGain(formatComponent, formatRight);
						++nextLeg;
					}
				}

				monitorSection.SetFolddownTrims(leftGains, rightGains);
				traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateFolddownGains() called for \"{0} {1}\". Written DSP values L [{2}], R [{3}]", Regularity, Regular, string.Join(" ", leftGains), string.Join(" ", rightGains));
			}
		}

		private void OnDefaultFolddownGainsChanged(object sender, EventArgs e)
		{
			if (!altDMix.CurrentBoolValue.BoolValue) // not using user folddown
			{
				UpdateFolddownGains();
			}
		}

		private void OnUserFolddownGainsChanged(object sender, EventArgs e)
		{
			if (altDMix.CurrentBoolValue.BoolValue) // using user folddown
			{
				UpdateFolddownGains();
			}
		}

		/// <summary>
		/// Handle a change to "Main 1/2 Active" switch
		/// </summary>
		internal void DisposeTextFile()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMain2Active() called for \"{0} {1}\". State = {2}", Regularity, Regular, main2Active.CurrentBoolValue.BoolValue);
			UpdateMainCalibrateValidity();
			UpdateMainOutputTrims();
			UpdateMainDelays();
			RaiseMainOutputSlotsChanged();
			UpdateMainLevelColour();
		}

		/// <summary>
		/// Cut, dim level and dim state all feed both main and alt output gains, so these handlers
		/// refresh both.
		/// </summary>
		internal void CleanEmulator()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainCutState() called for \"{0} {1}\". State = {2}", Regularity, Regular, mainCutState.CurrentBoolValue.BoolValue);
			UpdateMainOutputTrims();
			UpdateAltOutputTrims();
		}

		internal void DetachDisk(int mainIndex, int leg)
		{
			var delay = mainIndex == 0
								? main1Delay[leg]
								: main2Delay[leg];
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainDelay called for \"{0} {1} main index {2} leg index {3}\". ms = {4}", Regularity, Regular, mainIndex, leg, delay.CurrentRealValue.RealValue);
			UpdateMainDelays();
		}

		internal void BuildVector()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainDimLevel() called for \"{0} {1}\". Value = {2}", Regularity, Regular, mainDimLevel.CurrentRealValue.RealValue);
			UpdateMainOutputTrims();
			UpdateAltOutputTrims();
		}

		internal void ConnectFile()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainDimState() called for \"{0} {1}\". State = {2}", Regularity, Regular, mainDimState.CurrentBoolValue.BoolValue);
			UpdateMainOutputTrims();
			UpdateAltOutputTrims();
		}

		/// <summary>
		/// Handle change to "ExternalSumEnable" switch
		/// </summary>
		/// <param name="extNum">extNum as in external monitor input n, where n = 1 or 2</param>
		public void ToggleDialog(int extNum)
		{
			PriroraAssert.Assert(extNum == 1, $"External summing is not supported for extNum={extNum}");

			traceSource.TraceEvent(TraceEventType.Verbose, 0, $"UpdateExternalSumEnable() called for \"{Regularity} {Regular}\", ext {extNum}. SumIsEnabled={IsExternalSumEnabled(extNum)}");
			if (extNum == 1)
			{
				MakeMainInputRoute(); // Set routes to use/not use the sum for Ext 1
				UpdateRouteName(); // Update the label
				for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
				{
					SortToolbox(1, leg, out var routingSlot);
					OnExtActiveInputChanged(1, leg, routingSlot);
				}
			}
		}

		private void External1SelectionChanged()
		{
			ExternalInputSelectionChanged(1, external1Select.CurrentIntValue);
			UpdateRouteName();
		}

		private void External2SelectionChanged()
		{
			ExternalInputSelectionChanged(2, external2Select.CurrentIntValue);
			UpdateRouteName();
		}

		internal void DisconnectImage()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateExternal1SourceSelect() called for \"{0} {1}\". Value = {2}", Regularity, Regular, external1Select.CurrentIntValue);
			External1SelectionChanged();
		}

		internal void OpenActivator()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateExternal2SourceSelect() called for \"{0} {1}\". Value = {2}", Regularity, Regular, external2Select.CurrentIntValue);
			External2SelectionChanged();
		}

		/// <summary>
		/// Insert A is in when its switch is on, unless solo is playing on main and the matching
		/// solo-cancel switch is on. Example: insert on, main soloed, cancel on gives out.
		/// </summary>
		internal void DisposeConnection()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainInsertA() called for \"{0} {1}\". State = {2}", Regularity, Regular, mainInsertA.CurrentBoolValue.BoolValue);
			var cancelInsertA = MainSoloActive && soloCancelInserts[ComponentSite.InsertReturn.InsertA].CurrentBoolValue.BoolValue;
			monitorSection.SetInsertAIn = mainInsertA.CurrentBoolValue.BoolValue && !cancelInsertA;
		}

		internal void JoinPane()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainInsertB() called for \"{0} {1}\". State = {2}", Regularity, Regular, mainInsertB.CurrentBoolValue.BoolValue);
			var cancelInsertB = MainSoloActive && soloCancelInserts[ComponentSite.InsertReturn.InsertB].CurrentBoolValue.BoolValue;
			monitorSection.SetInsertBIn = mainInsertB.CurrentBoolValue.BoolValue && !cancelInsertB;
		}

		internal void CloneDevice()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainLeftInvert() called for \"{0} {1}\". State = {2}", Regularity, Regular, mainLeftInvert.CurrentBoolValue.BoolValue);
			monitorSection.SetStereoInvertLeft = mainLeftInvert.CurrentBoolValue.BoolValue; // Tell dsp
		}

		/// <summary>
		/// Main level also feeds alt while alt is not isolated from it, so both output gain sets
		/// are refreshed.
		/// </summary>
		internal void ViewOptions()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainLevel() called for \"{0} {1}\". Value = {2}", Regularity, Regular, mainLevel.CurrentRealValue.RealValue);
			UpdateMainOutputTrims();
			UpdateAltOutputTrims();
		}

		internal void CopyPath(int mainIndex, int leg)
		{
			var trim = mainIndex == 0 ? main1LevelTrim[leg] : main2LevelTrim[leg];
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainLevelTrim() called for \"{0} {1} main index {2} leg index {3}\". Value = {4}", Regularity, Regular, mainIndex, leg, trim.CurrentRealValue.RealValue);
			UpdateMainOutputTrims();
		}

		internal void FormatStub()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainLRReverse() called for \"{0} {1}\". State = {2}", Regularity, Regular, mainLRReverse.CurrentBoolValue.BoolValue);
			monitorSection.SetStereoLRReverse = mainLRReverse.CurrentBoolValue.BoolValue; // Tell dsp
		}

		internal void ClearServer(int leg)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainMute() called for \"{0} {1} index {2}\". State = {3}", Regularity, Regular, leg, mainMute[leg].CurrentBoolValue.BoolValue);
			UpdateMainOutputTrims();
		}

		internal void SearchFile(int leg)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainPhase() called for \"{0} {1} index {2}\". State = {3}", Regularity, Regular, leg, mainPhase[leg].CurrentBoolValue.BoolValue);
			UpdateMainOutputTrims();
		}

		internal void DeployReference(int leg)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainSolo() called for \"{0} {1} index {2}\". State = {3}", Regularity, Regular, leg, mainSolo[leg].CurrentBoolValue.BoolValue);
			UpdateMainOutputTrims();
		}

		/// <summary>
		/// Only the controls of the selected mode accept input. The others are cleared and made
		/// invalid. For example, choosing Solo clears and disables every mute and phase control, so
		/// no stale mute survives into solo mode.
		/// </summary>
		internal void ExtractSelection()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainFormatComponentSwitchMode() called for \"{0} {1}\". Value = {2}", Regularity, Regular, mainFormatComponentSwitchMode.CurrentEnumValue.EnumValue.ToDescription());

			var formatCompSwitchMode = mainFormatComponentSwitchMode.CurrentEnumValue.EnumValue;

			var soloAny = formatCompSwitchMode == AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.Solo;
			var mute = formatCompSwitchMode == AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.Mute;
			var phase = formatCompSwitchMode == AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.PhaseInvert;

			foreach (var component in mainMute)
			{
				if (!mute)
				{
					component.SetValue(BoolValueEventArgs.False, false);
				}

				component.GenericAssignerFunction.SetInputValidity(mute ? InputValidity.InputValid : InputValidity.InputInvalid, true);
			}

			foreach (var componentSolo in mainSolo)
			{
				if (!soloAny)
				{
					componentSolo.SetValue(BoolValueEventArgs.False, false);
				}

				componentSolo.GenericAssignerFunction.SetInputValidity(soloAny ? InputValidity.InputValid : InputValidity.InputInvalid, true);
			}

			foreach (var phaseFlip in mainPhase)
			{
				if (!phase)
				{
					phaseFlip.SetValue(BoolValueEventArgs.False, false);
				}

				phaseFlip.GenericAssignerFunction.SetInputValidity(phase ? InputValidity.InputValid : InputValidity.InputInvalid, true);
			}

			UpdateMainOutputTrims();
		}

		internal void DisableOutline()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAlt2Active() called for \"{0} {1}\". State = {2}", Regularity, Regular, alt2Active.CurrentBoolValue.BoolValue);
			UpdateAltCalibrateValidity();
			UpdateAltOutputTrims();
			RaiseAltOutputSlotsChanged();
			UpdateAltColour();
		}

		internal void CloseComponent(int altIndex, int leg)
		{
			UpdateAltOutputTrims();
		}

		internal void CloneVector()
		{
			UpdateAltOutputTrims();
		}

		/// <summary>
		/// Sends the alt flip state to DSP. EnableView also refreshes stereo-to-alt, input
		/// selections and levels, since each reads the flip.
		/// </summary>
		internal void SaveNetwork()
		{
			monitorSection.SetAltToMainOn = altFlip.CurrentBoolValue.BoolValue;
		}

		/// <summary>
		/// Stereo goes to alt only while flip is on and the selected PFL bus is active. For
		/// example, flip on with no PFL active gives false.
		/// </summary>
		private void UpdateStereoToAlt()
		{
			FindPflPlaysToMain(out var pfl1Active, out var pfl2Active);
			var doFlip = altFlip.CurrentBoolValue.BoolValue && (pfl1Active || pfl2Active);
			monitorSection.SetStereoToAlt = doFlip;
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateStereoToAlt [{0}] : {1}. flip {2}", Regular, doFlip, altFlip.CurrentBoolValue.BoolValue);
		}

		internal void EnableView()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltFlip() called for \"{0} {1}\". State = {2}", Regularity, Regular, altFlip.CurrentBoolValue.BoolValue);
			SaveNetwork();
			UpdateStereoToAlt();
			UpdateInputSelections();
			UpdateLevelsAndAutoDim();
		}

		/// <summary>
		/// Same cancel rule as the inserts, using the Alt solo-cancel switch.
		/// </summary>
		internal void SearchDeployment()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltReturn() called for \"{0} {1}\". State = {2}", Regularity, Regular, altStereoReturn.CurrentBoolValue.BoolValue);

			var cancelStereoReturn = MainSoloActive && soloCancelInserts[ComponentSite.InsertReturn.Alt].CurrentBoolValue.BoolValue;
			monitorSection.SetAltStereoReturnEnable = altStereoReturn.CurrentBoolValue.BoolValue && !cancelStereoReturn;
		}

		internal void BatchBuildRegistry()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltDMix() called for \"{0} {1}\". State = {2}", Regularity, Regular, altDMix.CurrentBoolValue.BoolValue);
			UpdateFolddownGains();
		}

		internal void InsertGroup(int leg)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltMute() called for \"{0} {1} index {2}\". State = {3}", Regularity, Regular, leg, altMute[leg].CurrentBoolValue.BoolValue);
			UpdateAltOutputTrims();
		}

		internal void NavigateDockingPane()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltMono() called for \"{0} {1}\". State = {2}", Regularity, Regular, altMono.CurrentBoolValue.BoolValue);
			monitorSection.SetAltMono = altMono.CurrentBoolValue.BoolValue; // Tell dsp
		}

		internal void PrintReference()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltMonitor() called for \"{0} {1}\". State = {2}", Regularity, Regular, altMonitor.CurrentBoolValue.BoolValue);
			UpdateInputSelections(); // for alt source
		}

		/// <summary>
		/// Builds the main gain in dB from level plus dim level when dim or main auto-dim is on;
		/// cut then forces 0. Example: level -10 dB and dim level -20 dB with dim on gives -30 dB
		/// before conversion.
		/// </summary>
		private void UpdateMainOutputTrims()
		{
			var numPhysLegs = GetNumMainLegs();
			var trims = main2Active.CurrentBoolValue.BoolValue ? main2LevelTrim : main1LevelTrim;

			var mainTrim = mainLevel.CurrentRealValue.RealValue;
			if (mainDimState.CurrentBoolValue.BoolValue || AutoDimMain()) // dim or auto-dim?
				mainTrim += mainDimLevel.CurrentRealValue.RealValue;
			var mainGain = (float)(mainCutState.CurrentBoolValue.BoolValue ? 0 : ProcessingBlockUtils.DBToGain(mainTrim)); // Cut overrides dim and auto-dim

			// Any soloed component
			var anySoloed = false;
			// Only legs inside the format count when deciding whether anything is soloed.
			for (var leg = 0; leg < numPhysLegs; leg++)
			{
				anySoloed |= mainSolo[leg].CurrentBoolValue.BoolValue;
			}

			var mainGains = new float[kMaxNumPhysicalMonitorSectionLegs];
			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				mainGains[leg] = 0;
				if (leg < numPhysLegs)
				{
					mainGains[leg] = mainGain;
					// Phase invert is applied as a negative gain.
					if (mainPhase[leg].CurrentBoolValue.BoolValue) // polarity switch?
						mainGains[leg] *= -1;

					// In Solo mode, a leg is silenced when some other leg is soloed and it is not.
					// In the other modes the leg's mute decides. A silenced leg gets 0; otherwise
					// its per-leg trim of the active set multiplies the gain.
					var componentSwitch = mainFormatComponentSwitchMode.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode.Solo
										? anySoloed && !mainSolo[leg].CurrentBoolValue.BoolValue
										: mainMute[leg].CurrentBoolValue.BoolValue;

					mainGains[leg] *= (float)(componentSwitch ? 0 : ProcessingBlockUtils.DBToGain(trims[leg].CurrentRealValue.RealValue));
				}
			}

			monitorSection.SetMainOutputTrims(mainGains);
		}

		/// <summary>
		/// Alt gain is the alt trim plus main level when alt is not isolated from the main level.
		/// Example: alt trim -5 dB and main level -10 dB give -15 dB, and main dim of -20 dB makes
		/// it -35 dB.
		/// </summary>
		private void UpdateAltOutputTrims()
		{
			var trims = alt2Active.CurrentBoolValue.BoolValue ? alt2LevelTrim : alt1LevelTrim;

			var altTrimLevel = altTrim.CurrentRealValue.RealValue;
			if (!altIsolateMainLevel.CurrentBoolValue.BoolValue) // follow main level?
				altTrimLevel += mainLevel.CurrentRealValue.RealValue;

			// && binds tighter than ||, so alt auto-dim applies even when alt is isolated from
			// main mute, while manual dim follows only when alt is not isolated.
			if (!altIsolateMainMute.CurrentBoolValue.BoolValue && mainDimState.CurrentBoolValue.BoolValue || AutoDimAlt())
				altTrimLevel += mainDimLevel.CurrentRealValue.RealValue;

			var altMasterGain = ProcessingBlockUtils.DBToGain(altTrimLevel);
			// Main cut silences alt only when alt is not isolated from main mute.
			if (!altIsolateMainMute.CurrentBoolValue.BoolValue && mainCutState.CurrentBoolValue.BoolValue)	// follow main cut?
				altMasterGain = 0;

			var gainVal = new float[kMaxNumAuxMonitorSectionLegs];
			for (var leg = 0; leg < kMaxNumAuxMonitorSectionLegs; leg++)
			{
				var altGain = altMasterGain;
				altGain *= altMute[leg].CurrentBoolValue.BoolValue ? 0 : ProcessingBlockUtils.DBToGain(trims[leg].CurrentRealValue.RealValue);
				gainVal[leg] = (float)altGain;
			}

			monitorSection.SetAltOutputTrims(gainVal); // Send to Aux outs
		}

		/// <summary>
		/// Switching isolation changes the alt trim's range, off value and legends, then rewrites
		/// its value. Turning isolation on sets alt trim to main plus alt, keeping the combined
		/// level. Example: main -10 and alt -5 becomes alt -15. Turning it off sets 0, so alt then
		/// matches main.
		/// </summary>
		internal void TestDeployment()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltIsolateMainLevel() called for \"{0} {1}\". State = {2}", Regularity, Regular, altIsolateMainLevel.CurrentBoolValue.BoolValue);
			var mainTrim = mainLevel.CurrentRealValue.RealValue;
			var altTrimLevel = altTrim.CurrentRealValue.RealValue;
			var isolateMainLevel = altIsolateMainLevel.CurrentBoolValue.BoolValue;
			var isoMin = isolateMainLevel ? -10000.0 : -20.0;
			var isoOff = isolateMainLevel ? -85.0 : double.NaN;
			var isoMax = isolateMainLevel ? 0.0 : 20.0;
			var textTrim = isolateMainLevel ? mainTrim + altTrimLevel : 0;
			var legends = isolateMainLevel
									? GroupStream.Alts
									: GroupStream.Legends;
			altTrim.SetGroupedMinMax(isoMin, isoMax, isoOff);
			altTrim.GenericAssignerFunction.ReplaceLegends(legends, true);
			altTrim.SetValue(new RealValueEventArgs(textTrim), false);
		}

		internal void ListGroup()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltIsolateMainMute() called for \"{0} {1}\". State = {2}", Regularity, Regular, altIsolateMainMute.CurrentBoolValue.BoolValue);
			UpdateAltOutputTrims();
		}

		/// <summary>
		/// The same PFL level gain is written to both aux legs.
		/// </summary>
		internal void CloneIcon()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLLevel() called for \"{0} {1}\". Value = {2}", Regularity, Regular, pflLevel.CurrentRealValue.RealValue);
			for (var leg = 0; leg < kMaxNumAuxMonitorSectionLegs; leg++)
			{
				monitorSection.SetPFLOutputLevel(leg, (float)ProcessingBlockUtils.DBToGain(pflLevel.CurrentRealValue.RealValue));
			}
		}

		/// <summary>
		/// AFL input trim is written to all 12 legs, while the PFL input trim below covers only the
		/// two aux legs.
		/// </summary>
		internal void CloneStore()
		{
			// AFL trim
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAFLInputGain() called for \"{0} {1}\". Value = {2}", Regularity, Regular, aflInputGain.CurrentRealValue.RealValue);
			var gain = (float)ProcessingBlockUtils.DBToGain(aflInputGain.CurrentRealValue.RealValue);
			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				monitorSection.SetAFLInputTrim(leg, gain);
			}
		}

		internal void PrintXmlFile()
		{
			// PFL Trim
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLInputGain() called for \"{0} {1}\". Value = {2}", Regularity, Regular, pflInputGain.CurrentRealValue.RealValue);
			var gain = (float)ProcessingBlockUtils.DBToGain(pflInputGain.CurrentRealValue.RealValue);
			for (var leg = 0; leg < kMaxNumAuxMonitorSectionLegs; leg++)
			{
				monitorSection.SetPFLInputTrim(leg, gain);
			}
		}

		/// <summary>
		/// Despite its name this only computes the result. It is true when PFL auto-dim is on,
		/// PFL-to-main is off and the active PFL bus is selected through the alt or PFL source; a
		/// PFL selected through the main source does not count.
		/// </summary>
		private bool UpdateAutoDim()
		{
			FindPflPlaysToMain(out var pf1PlaysToMain, out var pf2PlaysToMain);

			// Check combinations that play to main
			var altPflPlaysToMain =
				(altPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL1 && pf1PlaysToMain) ||
				(altPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL2 && pf2PlaysToMain);

			var pflPflPlaysToMain =
				(pflPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL1 && pf1PlaysToMain) ||
				(pflPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL2 && pf2PlaysToMain);

			var anyBusPlaysToMain = altPflPlaysToMain || pflPflPlaysToMain;

			var autoDimOn = pflAutoDim.CurrentBoolValue.BoolValue && anyBusPlaysToMain && !pflToMain.CurrentBoolValue.BoolValue;

			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAutoDim [{0}]. Active : {1}", Regular, autoDimOn);
			return autoDimOn;
		}

		/// <summary>
		/// Auto-dim lands on main unless alt flip is on, in which case AutoDimAlt reports it for
		/// alt instead.
		/// </summary>
		private bool AutoDimMain()
		{
			var autoDimOnMain = UpdateAutoDim() && !altFlip.CurrentBoolValue.BoolValue;
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoDimMain   [{0}]. Active : {1}", Regular, autoDimOnMain);
			return autoDimOnMain;
		}

		private bool AutoDimAlt()
		{
			var autoDimOnAlt = UpdateAutoDim() && altFlip.CurrentBoolValue.BoolValue;
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoDimAlt    [{0}]. Active : {1}", Regular, autoDimOnAlt);
			return autoDimOnAlt;
		}

		/// <summary>
		/// Level changes go out first, then the dim indication is updated from the same auto-dim
		/// result.
		/// </summary>
		private void UpdateLevelsAndAutoDim()
		{
			ViewOptions();
			UpdateAutoDimIndication();
		}

		internal void DeleteTemplate()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLAutoDim() called for \"{0} {1}\". State = {2}", Regularity, Regular, pflAutoDim.CurrentBoolValue.BoolValue);

			UpdateLevelsAndAutoDim();
		}

		internal void CloneReference()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLMono() called for \"{0} {1}\". State = {2}", Regularity, Regular, pflMono.CurrentBoolValue.BoolValue);
			monitorSection.SetPFLMono = pflMono.CurrentBoolValue.BoolValue; // Tell dsp
		}

		/// <summary>
		/// Routing goes before levels because the input selections depend on PFL-to-main as well.
		/// </summary>
		internal void DetachActivator()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLToMain() called for \"{0} {1}\". State = {2}", Regularity, Regular, pflToMain.CurrentBoolValue.BoolValue);
			UpdatePflToMainRouting();
			UpdateLevelsAndAutoDim();
		}

		/// <summary>
		/// Enable/disable the PFL to main switch depending on PFL playing to main.
		/// </summary>
		private void UpdatePflToMainEnable()
		{
			FindPflPlaysToMain(out var pf1PlaysToMain, out var pf2PlaysToMain);

			var pflPlaysToMain = pf1PlaysToMain || pf2PlaysToMain;

			pflToMain.ToggleAssembly(pflPlaysToMain, pflPlaysToMain ? InputValidity.InputValid : InputValidity.InputInvalid);
		}

		/// <summary>
		/// The alternate action is offered whenever the main PFL source is not None, whether or not
		/// that bus is active.
		/// </summary>
		private void UpdatePflToMainAlternateAction()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePflToMainAlternateAction called for \"{0} {1}\". ActivePflAssignedToMain = {2}", Regularity, Regular, ActivePflAssignedToMain());

			var pflOutputAssignable = mainPflSource.CurrentEnumValue.EnumValue !=
															AudioProcessingAssignerArgs.MonitorSectionPFLSource.None;

			pflToMain.PrintBitmap(pflOutputAssignable);
		}

		private void UpdatePflToMainRouting()
		{
			UpdateInputSelections();
		}

		/// <summary>
		/// Null checks let this run before the panners exist; both results are then false. At most
		/// one can be true, because only one PFL source value is selected.
		/// </summary>
		private void FindPflPlaysToMain(out bool pf1PlaysToMain, out bool pf2PlaysToMain)
		{
			var pflSource = FindSelectedPflBus();
			pf1PlaysToMain = pflPanners[0] != null
							 && pflSource == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL1
							 && pflPanners[0].GenerateDeployment;
			pf2PlaysToMain = pflPanners[1] != null
							 && pflSource == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL2
							 && pflPanners[1].GenerateDeployment;
		}

		/// <summary>
		/// Narrows the active PFL bus to the case where it was selected through the main PFL
		/// source.
		/// </summary>
		private void FindMainPflComponents(out bool pflComp1, out bool pflComp2)
		{
			FindPflPlaysToMain(out var pflFromBus1, out var pflFromBus2);

			var activeToPflBus1 = mainPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL1;
			var activeToPflBus2 = mainPflSource.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL2;

			pflComp1 = pflFromBus1 && activeToPflBus1;
			pflComp2 = pflFromBus2 && activeToPflBus2;
		}

		private bool ActivePflAssignedToMain()
		{
			FindMainPflComponents(out var pflComp1, out var pflComp2);

			return pflComp1 || pflComp2;
		}

		/// <summary>
		/// On release of the PFL-to-main alternate action, passes null to the active main-selected
		/// bus's BatchBuildAddin.
		/// </summary>
		private void ClearPflBusPanning()
		{
			FindMainPflComponents(out var pflComp1, out var pflComp2);

			if (pflComp1 && pflPanners[0] != null)
			{
				pflPanners[0].BatchBuildAddin(null);
			}
			if (pflComp2 && pflPanners[1] != null)
			{
				pflPanners[1].BatchBuildAddin(null);
			}
		}

		private void OnPflToMainAlternateReleased()
		{
			ClearPflBusPanning();
		}

		/// <summary>
		/// Only a Release value acts; other switch values are traced and ignored.
		/// </summary>
		internal void PrintPackage(SwitchValueEventArgs switchValue)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLToMainAlternate() called for \"{0} {1}\". swVal = {2}", Regularity, Regular, switchValue);
			if (switchValue.SwitchValue == SwitchEventType.Release)
			{
				OnPflToMainAlternateReleased();
			}
		}

		/// <summary>
		/// Main tone switching covers only legs inside the main format, while both alt legs follow
		/// the calibrate enable directly.
		/// </summary>
		internal void SortIcon()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateCalibrateEnable called for \"{0} {1}\". State = {2}", Regularity, Regular, calibrateEnable.CurrentBoolValue.BoolValue);

			var numLegs = GetNumMainLegs();
			for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
			{
				monitorSection.SetSwitchToneToMain(leg, leg < numLegs && calibrateEnable.CurrentBoolValue.BoolValue);
			}
			for (var leg = 0; leg < kMaxNumAuxMonitorSectionLegs; leg++)
			{
				monitorSection.SetSwitchToneToAlt(leg, calibrateEnable.CurrentBoolValue.BoolValue);
			}
		}

		/// <summary>
		/// Handle change to CalibrateSum
		/// </summary>
		internal void OpenContext()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateCalibrateSum called for \"{0} {1}\". State = {2}", Regularity, Regular, calibrateSum.CurrentBoolValue.BoolValue);
			if (!calibrateSum.CurrentBoolValue.BoolValue)
			{
				// calibrate sum is turned off - turn off all the calibrate enables
				var currentMainTopology = main2Active.CurrentBoolValue.BoolValue ? main2CalibrateEnable : main1CalibrateEnable;
				for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; leg++)
				{
					currentMainTopology[leg].SetValue(BoolValueEventArgs.False, false);
					monitorSection.SetToneToMainEnable(leg, false);
				}

				var currentAuxTopology = alt2Active.CurrentBoolValue.BoolValue ? alt2CalibrateEnable : alt1CalibrateEnable;
				for (var leg = 0; leg < kMaxNumAuxMonitorSectionLegs; leg++)
				{
					currentAuxTopology[leg].SetValue(BoolValueEventArgs.False, false);
					monitorSection.SetToneToAltEnable(leg, false);
				}
			}
		}

		/// <summary>
		/// Handler for changes to MonitorSection.MonitorSource control
		/// </summary>
		internal void ExtractNetwork()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainMonitorSourceSelect() called for \"{0} {1}\". State = {2}", Regularity, Regular, mainMonitorSource.CurrentEnumValue.EnumValueName);

			MakeMainInputRoute(); // Set route using current monitor source

			UpdateRouteName();
		}

		/// <summary>
		/// Mono and Stereo both enable stereo to main and only Mono enables the mono stage. FiveOne
		/// turns both off.
		/// </summary>
		internal void ReplaceStore()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainMonitorModeSelect() called for \"{0} {1}\". State = {2}", Regularity, Regular, mainMonitorMode.CurrentEnumValue.EnumValueName);
			monitorSection.StereoToMainOn = mainMonitorMode.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.Mono || mainMonitorMode.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.Stereo;
			monitorSection.SetStereoMonoEnable = mainMonitorMode.CurrentEnumValue.EnumValue == AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.Mono;
		}

		/// <summary>
		/// Convert the mono from control to the DSP mono from setting
		/// </summary>
		internal void CopyOptions()
		{
			MonitorSectionProcess.StereoLegChoice monoFromVal;
			switch (monoFrom.CurrentEnumValue.EnumValue)
			{
				case StereoMonitoringLegChoice.Left:
					monoFromVal = MonitorSectionProcess.StereoLegChoice.L;
					break;
				case StereoMonitoringLegChoice.Right:
					monoFromVal = MonitorSectionProcess.StereoLegChoice.R;
					break;
				case StereoMonitoringLegChoice.LeftAndRight:
					monoFromVal = MonitorSectionProcess.StereoLegChoice.LR;
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMonoFrom called for {0} {1}. value = {2}, monoFrom {3}",
				Regularity, Regular, monoFrom.CurrentEnumValue.EnumValueName, monoFromVal);
			monitorSection.SetStereoMonoFrom = monoFromVal;
		}

		/// <summary>
		/// Convert the mono to control to the DSP mono to setting
		/// </summary>
		internal void NavigateEditor()
		{
			MonitorSectionProcess.StereoLegChoice monoToVal;
			switch (monoTo.CurrentEnumValue.EnumValue)
			{
				case StereoMonitoringLegChoice.Left:
					monoToVal = MonitorSectionProcess.StereoLegChoice.L;
					break;
				case StereoMonitoringLegChoice.Right:
					monoToVal = MonitorSectionProcess.StereoLegChoice.R;
					break;
				case StereoMonitoringLegChoice.LeftAndRight:
					monoToVal = MonitorSectionProcess.StereoLegChoice.LR;
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMonoTo called for \"{0} {1}\". value = {2}, monoTo {3}", Regularity, Regular, monoTo.CurrentEnumValue.EnumValueName, monoToVal);
			monitorSection.SetStereoMonoTo = monoToVal;
		}

		/// <summary>
		/// If both main and alt name a bus, alt wins because it is assigned last, and an error is
		/// traced. The AFL source handlers clear the other selector, so normally only one is set.
		/// </summary>
		private AudioProcessingAssignerArgs.MonitorSectionAFLSource FindSelectedAflBus()
		{
			// afl source - whichever of main or alt has been selected (ignoring the "off" states)
			var selectedAflSource = AudioProcessingAssignerArgs.MonitorSectionAFLSource.None;

			// Check main source
			if (mainAflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionAFLSource.None)
			{
				if (selectedAflSource != AudioProcessingAssignerArgs.MonitorSectionAFLSource.None)
				{
					// More than one AFL has been selected (which is an error at this point)
					traceSource.TraceEvent(TraceEventType.Error, 0, "FindSelectedAFLBus {0} already selected.", selectedAflSource.ToString());
				}

				selectedAflSource = mainAflSource.CurrentEnumValue.EnumValue;
			}

			// Check alt source
			if (altAflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionAFLSource.None)
			{
				if (selectedAflSource != AudioProcessingAssignerArgs.MonitorSectionAFLSource.None)
				{
					// More than one AFL has been selected (which is an error at this point)
					traceSource.TraceEvent(TraceEventType.Error, 0, "FindSelectedAFLBus {0} already selected.", selectedAflSource.ToString());
				}

				selectedAflSource = altAflSource.CurrentEnumValue.EnumValue;
			}

			return selectedAflSource;
		}

		/// <summary>
		/// Gets the selected AFL bus's slots and port format, then maps them onto main format legs.
		/// An index of -1, or a leg past the route list, gets SILENCE. Example: routes [1, 0] give
		/// leg 0 slots[1], leg 1 slots[0] and legs 2-11 SILENCE.
		/// </summary>
		private void UpdateAflRoutes()
		{
			if (monitorSection != null) // Too soon to route?
			{
				// Update DSP afl routing using current afl source
				var selectedAflSource = FindSelectedAflBus();
				Format outPortFormat;
				var slots = soloSlots.BatchBuildEmulator(selectedAflSource, out outPortFormat);

				var orderedLegs = Singleton<DefaultXyPannerPanRoutes>.Instance.GetRoutes(outPortFormat, formats[MonitorSectionFormatCategory.Main]);
				for (var leg = 0; leg < kMaxNumPhysicalMonitorSectionLegs; ++leg)
				{
					var orderedLeg = (leg < orderedLegs.Count) ? orderedLegs[leg] : -1;
					var dspSlot = (orderedLeg == -1)
												? FixedRoutes.SILENCE
												: slots[orderedLeg];

					monitorSection.SetAFLInputRoute(leg, dspSlot);
					traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAflRoutes() AFL: {0} leg {1} : slot {2,5}", selectedAflSource, leg, dspSlot);
				}
			}
		}

		/// <summary>
		/// SetValue is issued only when the value differs, so an already cleared selector is left
		/// untouched.
		/// </summary>
		private void ClearMainAflSource()
		{
			if (mainAflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionAFLSource.None)
				mainAflSource.SetValue(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionAFLSource.None), false);
		}

		private void ClearAltAflSource()
		{
			if (altAflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionAFLSource.None)
				altAflSource.SetValue(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionAFLSource.None), false);
		}

		/// <summary>
		/// Handler for changes to MonitorSection.AFLSource
		/// </summary>
		internal void TestEmulator()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainAFLSourceSelect() called for \"{0} {1}\". State = {2}",
																 Regularity, Regular, mainAflSource.CurrentEnumValue.EnumValueName);

			if (mainAflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionAFLSource.None)
				ClearAltAflSource();

			UpdateAflRoutes();

			UpdateInputSelections();  // For afl source
		}

		/// <summary>
		/// Handler for changes to MonitorSection.AltAFLSource
		/// </summary>
		internal void FindMenuItem()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltAFLSourceSelect() called for \"{0} {1}\". State = {2}",
				Regularity, Regular, altAflSource.CurrentEnumValue.EnumValueName);

			if (altAflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionAFLSource.None)
			{
				ClearMainAflSource();
			}

			UpdateAflRoutes();

			UpdateInputSelections();  // For afl source
		}

		private void AflSlotsChangedCallback(object sender, EventArgs e)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "AFLSlotsChangedCallback");
			UpdateAflRoutes();
		}

		/// <summary>
		/// Priority by last assignment is PFL source, then alt, then main. Each extra selection is
		/// traced as an error.
		/// </summary>
		private AudioProcessingAssignerArgs.MonitorSectionPFLSource FindSelectedPflBus()
		{
			// pfl source - whichever of main, alt or pfl has been selected (ignoring the "off" states)
			var selectedPflSource = AudioProcessingAssignerArgs.MonitorSectionPFLSource.None;

			// Check main source
			if (mainPflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
			{
				if (selectedPflSource != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
				{
					// More than one PFL has been selected (which is an error at this point)
					traceSource.TraceEvent(TraceEventType.Error, 0, "FindSelectedPFLBus {0} already selected.", selectedPflSource.ToString());
				}
				selectedPflSource = mainPflSource.CurrentEnumValue.EnumValue;
			}

			// Check alt source
			if (altPflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
			{
				if (selectedPflSource != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
				{
					// More than one PFL has been selected (which is an error at this point)
					traceSource.TraceEvent(TraceEventType.Error, 0, "FindSelectedPFLBus {0} already selected.", selectedPflSource.ToString());
				}

				selectedPflSource = altPflSource.CurrentEnumValue.EnumValue;
			}

			// Check pfl source
			if (pflPflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
			{
				if (selectedPflSource != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
				{
					// More than one PFL has been selected (which is an error at this point)
					traceSource.TraceEvent(TraceEventType.Error, 0, "FindSelectedPFLBus {0} already selected.", selectedPflSource.ToString());
				}

				selectedPflSource = pflPflSource.CurrentEnumValue.EnumValue;
			}

			return selectedPflSource;
		}

		/// <summary>
		/// Like UpdateAflRoutes but for the two aux legs. The routes are still computed against the
		/// main format, so a main format change also re-runs this.
		/// </summary>
		private void UpdatePflRoutes()
		{
			if (monitorSection != null) // Too soon to route?
			{
				// Update DSP pfl routing using current pfl source
				var selectedPflSource = FindSelectedPflBus();

				Format outPortFormat;
				var dspSlots = soloSlots.DeployCommand(selectedPflSource, out outPortFormat);

				var orderedLegs = Singleton<DefaultXyPannerPanRoutes>.Instance.GetRoutes(outPortFormat, formats[MonitorSectionFormatCategory.Main]);
				for (var leg = 0; leg < kMaxNumAuxMonitorSectionLegs; ++leg)
				{
					var orderedLeg = (leg < orderedLegs.Count) ? orderedLegs[leg] : -1;
					var dspSlot = (orderedLeg == -1)
												? FixedRoutes.SILENCE
												: dspSlots[orderedLeg];

					monitorSection.SetPFLInputRoute(leg, dspSlot);
					traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePflRoutes() PFL: {0} leg {1} : slot {2,5}", selectedPflSource, leg, dspSlot);
				}
			}
		}

		private void ClearMainPflSource()
		{
			if (mainPflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
				mainPflSource.SetValue(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionPFLSource.None), false);
		}

		private void ClearAltPflSource()
		{
			if (altPflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
				altPflSource.SetValue(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionPFLSource.None), false);
		}

		private void ClearPflPflSource()
		{
			if (pflPflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
				pflPflSource.SetValue(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionPFLSource.None), false);
		}

		private void UpdatePflToMain()
		{
			// PFL to Main enable follows whether a PFL plays to main
			UpdatePflToMainEnable();
		}

		/// <summary>
		/// Handler for changes to MonitorSection.PFLSource
		/// </summary>
		internal void BuildForm()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainPFLSourceSelect() called for \"{0} {1}\". State = {2}",
																 Regularity, Regular, mainPflSource.CurrentEnumValue.EnumValueName);

			// Only one PFL source at a time
			if (mainPflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
			{
				ClearAltPflSource();

				ClearPflPflSource();
			}

			UpdatePflRoutes();

			UpdateInputSelections();

			UpdatePflToMain();

			UpdatePflToMainAlternateAction();
		}

		/// <summary>
		/// Handler for changes to MonitorSection.AltPFLSource
		/// </summary>
		internal void OrderNetwork()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltPFLSourceSelect() called for \"{0} {1}\". State = {2}",
				Regularity, Regular, altPflSource.CurrentEnumValue.EnumValueName);

			if (altPflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
			{
				ClearMainPflSource();

				ClearPflPflSource();
			}

			UpdatePflRoutes();

			UpdateInputSelections();  // for pfl monitor source

			UpdateLevelsAndAutoDim();
			UpdatePflToMain();
		}

		/// <summary>
		/// Handler for changes to MonitorSection.PFLPFLSource
		/// </summary>
		internal void EditNetwork()
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLPFLSourceSelect() called for \"{0} {1}\". State = {2}",
				Regularity, Regular, pflPflSource.CurrentEnumValue.EnumValueName);

			if (pflPflSource.CurrentEnumValue.EnumValue != AudioProcessingAssignerArgs.MonitorSectionPFLSource.None)
			{
				ClearMainPflSource();
				ClearAltPflSource();
			}

			UpdatePflRoutes();

			UpdateInputSelections(); // For PFL signals sourced from PFL1 or PFL2
			UpdateLevelsAndAutoDim();
			UpdatePflToMain();
		}

		private void PflSlotsChangedCallback(object sender, EventArgs e)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "PFLSlotsChangedCallback");
			UpdatePflRoutes();
		}

		/// <summary>
		/// Update the route name when the selected source of the current external input changes.
		/// </summary>
		public void SaveDisk(int extNum, int sourceNum)
		{
			var currentExtNum = MonitorSourceToExtNum(mainMonitorSource.CurrentEnumValue.EnumValue);
			if (extNum == currentExtNum)
			{
				var sourceNumGenericFunction = GetExternalSelectFunction(extNum);
				if (sourceNumGenericFunction != null && sourceNumGenericFunction.CurrentIntValue == sourceNum)
				{
					UpdateRouteName();
				}
			}
		}

		/// <summary>
		/// Examples: Primary gives "Primary Input"; ext 1 with summing gives "Ex1 SUM"; ext 2 with
		/// source 3 gives "Ex2,3: " followed by the name returned by externalInputs.ExtractControl.
		/// Any case left without a string sends an empty name and asserts.
		/// </summary>
		private void UpdateRouteName()
		{
			var mode = mainMonitorSource.CurrentEnumValue.EnumValue;
			string str = null;

			if (mode == AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Primary)
			{
				str = "Primary Input";
			}
			else
			{
				var extNum = MonitorSourceToExtNum(mode);
				if (extNum != null)
				{
					if (IsExternalSumEnabled(extNum.Value))
					{
						str = "Ex" + extNum.Value + " SUM";
					}
					else
					{
						var sourceNumGenericFunction = GetExternalSelectFunction(extNum.Value);
						if (sourceNumGenericFunction != null)
						{
							var sourceSelect = sourceNumGenericFunction.CurrentIntValue;
							str = string.Format("Ex{0},{1}: {2}", extNum, sourceSelect, externalInputs.ExtractControl(extNum.Value, sourceSelect));
						}
					}
				}

				if (str == null)
				{
					str = string.Empty;
					PriroraAssert.Assert(false);
				}
			}

			routeName.SendValue(str);
		}

		/// <summary>
		/// Convert a monitor source to an external monitor input number (null meaning not an external input)
		/// </summary>
		private int? MonitorSourceToExtNum(AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource source)
		{
			switch (source)
			{
				case AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Primary:
					return null;
				case AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Ext1:
					return 1;
				case AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Ext2:
					return 2;
				default:
					PriroraAssert.Assert(false);
					return null;
			}
		}

		private IntRealGenericFunction GetExternalSelectFunction(int extNum)
		{
			switch (extNum)
			{
				case 1:
					return external1Select;
				case 2:
					return external2Select;
				default:
					PriroraAssert.Assert(false); // should never get here
					return null;
			}
		}

		/// <summary>
		/// Re-sends the selection to the external input source only when sourceNum is the one
		/// currently chosen for that input.
		/// </summary>
		public void DisconnectDisk(int extNum, int sourceNum)
		{
			var genericFunc = GetExternalSelectFunction(extNum);
			if (genericFunc != null && genericFunc.CurrentIntValue == sourceNum)
			{
				externalInputs.FormatStream(extNum, sourceNum);
			}
		}

		/// <summary>
		/// Process External Monitor input changed for matching ext
		/// </summary>
		private void ExternalInputSelectionChanged(int extNum, int sourceNum)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "ExternalInputSelectionChanged called for {0} {1} - extNum {2} sourceNum {3}", Regularity, Regular, extNum, sourceNum);
			externalInputs.FormatStream(extNum, sourceNum);
		}

		/// <summary>
		/// While constrained, the monitor source control rejects input; its current value is left
		/// as it is.
		/// </summary>
		public void ToggleLine(bool constrained)
		{
			if (monitorSourceConstrained != constrained)
			{
				monitorSourceConstrained = constrained;

				mainMonitorSource.GenericAssignerFunction.SetInputValidity(monitorSourceConstrained ? InputValidity.InputInvalid : InputValidity.InputValid, true);
			}
		}

		public bool DisconnectResource()
		{
			return mainCutState.CurrentBoolValue.BoolValue;
		}

		/// <summary>
		/// The setters below change the control's value directly. Whether the matching change
		/// handler runs depends on SetValue's second argument, so callers needing the DSP update
		/// should not assume it happened.
		/// </summary>
		public void CheckDialog(bool cut)
		{
			mainCutState.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(cut), false);
		}

		public bool TestDrive()
		{
			return mainDimState.CurrentBoolValue.BoolValue;
		}

		public void CleanProcess(bool dim)
		{
			mainDimState.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(dim), false);
		}

		public void ShowRegistry(AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource source)
		{
			mainMonitorSource.SetValue(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>.GetEnumValueEventArgs(source), false);
		}

		/// <summary>
		/// Produced by FindMonitorSelection and switched on by FindInputSelections. Any new member
		/// needs a case there, or it falls into the default, which sets all three outputs to no
		/// input.
		/// </summary>
		private enum MonitorSelection
		{
			[Description("AFL to None, PFL to None")]
			AflNonePflNone,

			[Description("AFL to None, PFL to Main")]
			AflNonePflMain,

			[Description("AFL to None, PFL to Alt")]
			AflNonePflAlt,

			[Description("AFL to None, PFL to PFL")]
			AflNonePflPfl,

			[Description("AFL to Main, PFL to None")]
			AflMainPflNone,

			[Description("AFL to Main, PFL to Main")]
			AflMainPflMain,

			[Description("AFL to Main, PFL to Alt")]
			AflMainPflAlt,

			[Description("AFL to Main, PFL to PFL")]
			AflMainPflPfl,

			[Description("AFL to Alt, PFL to None")]
			AflAltPflNone,

			[Description("AFL to Alt, PFL to Main")]
			AflAltPflMain,

			[Description("AFL to Alt, PFL to Alt")]
			AflAltPflAlt,

			[Description("AFL to Alt, PFL to PFL")]
			AflAltPflPfl,
		}
	}
}
