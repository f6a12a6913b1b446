namespace AudioServer
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Linq;
  using PRIRORA.AssignerLib;
  using PRIRORA.AssignerLib.Adaptors;
  using PRIRORA.AudioEngineLib;
  using PRIRORA.AudioServer;
  using PRIRORA.AudioServer.AudioUtilsLib;
  using PRIRORA.AudioServer.Common;
  using PRIRORA.AudioServer.Common.ProcessingBlockLib;
  using PRIRORA.AudioServer.Common.AudioUtils;
  using PRIRORA.AudioServer.CentreSectionLib;
  using PRIRORA.DspIO;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;
  using PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;
  using PRIRORA.UtilsLib;
  using PRIRORA.Severity;
  using PRIRORA.RalneRen.Platform.SettingsViewer;
  using InputSelect = PRIRORA.AudioEngineLib.MonitorSectionProcess.InputSelect;
  using StereoLegChoice = PRIRORA.AudioEngineLib.MonitorSectionProcess.StereoLegChoice;

  // Functional Block : F2 - Monitor Section

  class VectorType
    : ProcessingBlock
  {
    /// <summary>
    /// Public constants exposed by this block; their meaning is not set by the code shown here.
    /// </summary>
    public const int timerListAndcurrentKeywords = 12;
    public const int queryTokenAndcurrentKeywords = 2;
    public const int versionInstanceAndcurrentKeywords = 12;
    public const int reasonAvailableAndcurrentKeywords = 2;
    public const int userDataTokenAndcurrentKeywords = 2;
    public const int timerAvailableAndcurrentKeywords = 2;
    /// <summary>
    /// Array sizes for this block. Mains and legs share the count of 12, alts and PFL inputs have
    /// 2. Every loop over the main legs uses one of these bounds, not the format's component count.
    /// </summary>
    private const int NumMains = 12, NumAlts = 2, NumLegs = 12, NumAflInputs = 12, NumPflInputs = 2;
    /// <summary>
    /// External summing exists only for Ext1. IsExternalSumEnabled returns false for any other
    /// number, so Ext2 always uses its own routes.
    /// </summary>
    private const int SumExtNum = 1;
    private const float UnityGain = 1f;
    private static SeverityTraceSource ts = new SeverityTraceSource("MonitorSectionBlock");
    private readonly BookmarkProvider externalInputs;

    /// <summary>
    /// All four categories are present from the start, holding null, so the indexer in
    /// DisposeTeltanex and the Apply methods never throws KeyNotFoundException. A null format means
    /// no format, and every reader treats it as zero components.
    /// </summary>
    private readonly Dictionary<MonitorSectionFormatCategory, Format> formats = new Dictionary<MonitorSectionFormatCategory, Format>
                                                                               {
                                                                                 { MonitorSectionFormatCategory.Main, null },
                                                                                 { MonitorSectionFormatCategory.Alt, null },
                                                                                 { MonitorSectionFormatCategory.Pfl, null },
                                                                                 { MonitorSectionFormatCategory.Calibrate, null }
                                                                               };

    private readonly MonitorSectionProcess dsp;
    /// <summary>
    /// Lock object for UpdateFolddownGains. The default and alternative folddown gain events can
    /// call in from outside the usual assigner callbacks.
    /// </summary>
    protected readonly object previousSession = new object();
    private bool monitorSourceRestricted;
    /// <summary>
    /// Filled only in OnCentreSectionFullyCreated. Until then both entries are null, and code that
    /// can run earlier has to check for null, as FindActivePflInputs does.
    /// </summary>
    private readonly StoreInvoker[] aflActiveFunctions = new StoreInvoker[2];
    private readonly StoreInvoker[] pflActiveFunctions = new StoreInvoker[2];
    private readonly FileContext aflInputGain;
    private readonly ContextScope alt2Active;
    private readonly WindowAttribute alt2Enable;
    private readonly AspectEventArgs altAflSource;
    private readonly VectorFactory[] alt1CalibrateEnables = new VectorFactory[NumAlts];
    private readonly VectorFactory[] alt2CalibrateEnables = new VectorFactory[NumAlts];
    private readonly DiskSet altDMix;
    private readonly AspectDesigner altFlip;
    private readonly PathDesigner altIsolateMainLevel;
    private readonly DomainEditor altIsolateMainMute;
    private readonly OutlineLayout[] alt1LevelTrims = new OutlineLayout[NumAlts];
    private readonly OutlineLayout[] alt2LevelTrims = new OutlineLayout[NumAlts];
    private readonly ConfigScope altMonitor;
    private readonly TreeNodeLoader altMono;
    private readonly TeltanexInvoker[] altMutes = new TeltanexInvoker[NumAlts];
    private readonly EditorFactory altPflSource;
    private readonly XmlFileScope altStereoReturn;
    private readonly PageSet altTrim;
    private readonly WindowHelper calibrateEnable;
    private readonly PageQueue calibrateSum;
    private readonly WindowStack main2Active;
    private readonly WindowAttribute main2Enable;
    private readonly Partition mainAflSource;
    private readonly ConnectionSet[] main1CalibrateEnables = new ConnectionSet[NumMains];
    private readonly ConnectionSet[] main2CalibrateEnables = new ConnectionSet[NumMains];
    private readonly ContextSet mainCutState;
    private readonly TeltanexHelper[] main1Delays = new TeltanexHelper[NumMains];
    private readonly TeltanexHelper[] main2Delays = new TeltanexHelper[NumMains];
    private readonly VectorList mainDimLevel;
    private readonly DockingPaneLoader mainDimState;
    private readonly NetworkManager external1Select;
    private readonly DatabaseList externalSumEnable;
    private readonly ProjectTree external2Select;
    private readonly TreeNodeEditor mainInsertA;
    private readonly ConditionEventArgs mainInsertB;
    private readonly ContextTable mainLeftInvert;
    private readonly QueueService mainLevel;
    private readonly ActivatorScope[] main1LevelTrims = new ActivatorScope[NumMains];
    private readonly ActivatorScope[] main2LevelTrims = new ActivatorScope[NumMains];
    private readonly ResourceEditor mainLRReverse;
    private readonly AssemblyResolver mainMonitorMode;
    private readonly SelectionAttribute mainMonitorSource;
    private readonly DomainService[] mainMutes = new DomainService[NumMains];
    private readonly DriveTree mainFormatComponentSwitchMode;
    private readonly MethodAttribute mainPflSource;
    private readonly ConditionTable[] mainPhases = new ConditionTable[NumMains];
    private readonly MenuItemContext[] mainSolos = new MenuItemContext[NumMains];
    private readonly EmulatorInfo monoFromSelect;
    private readonly ProjectList monoToSelect;
    private readonly MenuItemScope pflAutoDim;
    private readonly DeploymentInvoker pflInputGain;
    private readonly EditorScope pflLevel;
    private readonly BookmarkService pflMono;
    private readonly ProjectSite pflPflSource;
    private readonly DialogInvoker pflToMain;
    private readonly ReadonlyStringAssignerFunction routeName;
    /// <summary>
    /// One assigner per insert return mode, keyed by mode. FormatImage, PublishTreeNode and
    /// CloneActivity index it with InsertA, InsertB and Alt, so all three enum values must stay
    /// present.
    /// </summary>
    private readonly Dictionary<SelectionOptions.InsertReturn, SelectionOptions> soloCancelInserts = new Dictionary<SelectionOptions.InsertReturn, SelectionOptions>();
    private readonly Dictionary<MonitorSectionFormatCategory, ImageSettings> formatComponentLabels = new Dictionary<MonitorSectionFormatCategory, ImageSettings>();
    private readonly CommandList[] mainFormatXyzPositions = new CommandList[NumMains];
    /// <summary>
    /// Backing field for SoloOnMainInput. Write it through the property so that the inserts and the
    /// alt return get re-applied.
    /// </summary>
    private bool soloOnMainInput;
    private readonly IconStack externalSlots;
    /// <summary>
    /// Routes last received for each leg. They are kept separately so the DSP can be re-routed
    /// whenever the monitor source or the sum state changes, without the handlers sending them
    /// again.
    /// </summary>
    private readonly int[] mainInputRoutes = new int[NumLegs];
    private readonly int[] external1Routes = new int[NumLegs];
    private readonly int[] externalSumRoutes = new int[NumLegs];
    private readonly int[] external2Routes = new int[NumLegs];

    public VectorType(
        AssignerRegularity regularity,
        int regular,
        AutoSection autoSection,
        BookmarkProvider externalInputs,
        IconStack externalSlots,
        bool externalSumSupported,
        LedColourType baseColour = LedColourType.Yellow)
      : base(regularity, regular, autoSection, baseColour, false, false)
    {
      this.externalInputs = externalInputs;
      this.externalSlots = externalSlots;
      // A DSP monitor section is allocated for each block, and every dsp call below addresses that
      // one instance.
      this.dsp = DspEngine.AddCommand.MonitorSections.Allocate();
      MemoryAttribute altTrimPreset, mainLevelPreset;

      for (int i = 0; i < NumMains; ++i)
      {
        // The final argument, 0 or 1, tells the function whether it belongs to Main1 or Main2. The
        // callbacks get it back as mainIndex, for example in BuildPage and DeployBookmark.
        this.StoreFunction(this.main1CalibrateEnables[i] = new ConnectionSet("MonitorSectionMain1CalibrateEnable", regularity, regular, i, this, 0));
        this.StoreFunction(this.main2CalibrateEnables[i] = new ConnectionSet("MonitorSectionMain2CalibrateEnable", regularity, regular, i, this, 1));

        this.StoreFunction(this.main1Delays[i] = new TeltanexHelper("MonitorSectionMain1Delay", regularity, regular, i, this, 0));
        this.StoreFunction(this.main2Delays[i] = new TeltanexHelper("MonitorSectionMain2Delay", regularity, regular, i, this, 1));

        this.StoreFunction(this.main1LevelTrims[i] = new ActivatorScope("MonitorSectionMain1LevelTrim", regularity, regular, i, this, 0));
        this.StoreFunction(this.main2LevelTrims[i] = new ActivatorScope("MonitorSectionMain2LevelTrim", regularity, regular, i, this, 1));

        this.StoreFunction(this.mainMutes[i] = new DomainService("MonitorSectionMainMute", regularity, regular, i, this), LedColourType.Red);

        this.StoreFunction(this.mainPhases[i] = new ConditionTable("MonitorSectionMainPhase", regularity, regular, i, this));
        this.StoreFunction(this.mainSolos[i] = new MenuItemContext("MonitorSectionMainSolo", regularity, regular, i, this));

        // These position holders are not stored as functions. ApplyMainFormat fills them with the
        // format component, or with null.
        this.mainFormatXyzPositions[i] = new CommandList("MonitorSectionMainFormatXyzPos", regularity, regular, i);
      }

      for (int i = 0; i < NumAlts; ++i)
      {
        // Same 0/1 split for Alt1 and Alt2. InsertContext receives it as altIndex.
        this.StoreFunction(this.alt1CalibrateEnables[i] = new VectorFactory("MonitorSectionAlt1CalibrateEnable", regularity, regular, i, this, 0));
        this.StoreFunction(this.alt2CalibrateEnables[i] = new VectorFactory("MonitorSectionAlt2CalibrateEnable", regularity, regular, i, this, 1));

        this.StoreFunction(this.alt1LevelTrims[i] = new OutlineLayout("MonitorSectionAlt1LevelTrim", regularity, regular, i, this, 0));
        this.StoreFunction(this.alt2LevelTrims[i] = new OutlineLayout("MonitorSectionAlt2LevelTrim", regularity, regular, i, this, 1));

        this.StoreFunction(this.altMutes[i] = new TeltanexInvoker("MonitorSectionAltMute", regularity, regular, i, this), LedColourType.Red);
      }

      this.StoreFunction(this.aflInputGain = new FileContext("MonitorSectionAFLInputGain", regularity, regular, 0, this));

      this.StoreFunction(this.alt2Active = new ContextScope("MonitorSectionAlt2Active", regularity, regular, 0, this));
      // The enable functions are built on the active functions, not on this block. They stay tied
      // to main2Active and alt2Active, and they are refreshed at the end of the constructor.
      this.StoreFunction(this.alt2Enable = new WindowAttribute("MonitorSectionAlt2Enable", regularity, regular, 0, this.alt2Active));

      this.StoreFunction(this.altAflSource = new AspectEventArgs("MonitorSectionAltAFLSource", regularity, regular, 0, this));
      this.StoreFunction(this.altDMix = new DiskSet("MonitorSectionAltDMix", regularity, regular, 0, this));
      this.StoreFunction(this.altFlip = new AspectDesigner("MonitorSectionAltFlip", regularity, regular, 0, this));
      this.StoreFunction(this.altIsolateMainLevel = new PathDesigner("MonitorSectionAltIsolateMainLevel", regularity, regular, 0, this));
      this.StoreFunction(this.altIsolateMainMute = new DomainEditor("MonitorSectionAltIsolateMainMute", regularity, regular, 0, this));
      this.StoreFunction(this.altMonitor = new ConfigScope("MonitorSectionAltMonitor", regularity, regular, 0, this));
      this.StoreFunction(this.altMono = new TreeNodeLoader("MonitorSectionAltMono", regularity, regular, 0, this));
      this.StoreFunction(this.altPflSource = new EditorFactory("MonitorSectionAltPFLSource", regularity, regular, 0, this));
      this.StoreFunction(this.altStereoReturn = new XmlFileScope("MonitorSectionAltStereoReturn", regularity, regular, 0, this));

      this.StoreFunction(this.altTrim = new PageSet("MonitorSectionAltTrim", regularity, regular, 0, this));
      // The preset starts at -20 dB. The store and recall functions act on this preset object, not
      // on altTrim directly.
      this.StoreFunction(altTrimPreset = new MemoryAttribute("MonitorSectionAltTrim.PresetLevel", regularity, regular, 0, this.altTrim, -20d, "ATPr", "Alt Trim Level Preset"));
      this.StoreAssignerFunction(new TeltanexContext("MonitorSectionAltTrim.StorePresetLevel", regularity, regular, 0, altTrimPreset, "SATP", "Store Alt Trim Level Preset"));
      this.StoreAssignerFunction(new TemplateSet("MonitorSectionAltTrim.RecallPresetLevel", regularity, regular, 0, altTrimPreset, "RATP", "Recall Alt Trim Level Preset"));

      this.StoreFunction(this.calibrateEnable = new WindowHelper("MonitorSectionCalibrateEnable", regularity, regular, 0, this));
      this.StoreFunction(this.calibrateSum = new PageQueue("MonitorSectionCalibrateSum", regularity, regular, 0, this));

      this.StoreFunction(this.main2Active = new WindowStack("MonitorSectionMain2Active", regularity, regular, 0, this));
      this.StoreFunction(this.main2Enable = new WindowAttribute("MonitorSectionMain2Enable", regularity, regular, 0, this.main2Active));
      this.StoreFunction(this.mainAflSource = new Partition("MonitorSectionMainAFLSource", regularity, regular, 0, this));
      this.StoreFunction(this.mainCutState = new ContextSet("MonitorSectionMainCutState", regularity, regular, 0, this), LedColourType.Red);
      this.StoreFunction(this.mainDimLevel = new VectorList("MonitorSectionMainDimLevel", regularity, regular, 0, this));
      this.StoreFunction(this.mainDimState = new DockingPaneLoader("MonitorSectionMainDimState", regularity, regular, 0, this));

      this.StoreFunction(this.external1Select = new NetworkManager("MonitorSectionExternal1Select", regularity, regular, 0, this));
      // When summing is not supported, externalSumEnable stays null and a read-only grey LED takes
      // its name. IsExternalSumEnabled checks for null, so sum routes are then never used.
      if (externalSumSupported)
      {
        this.StoreFunction(this.externalSumEnable = new DatabaseList("MonitorSectionExternalSumEnable", regularity, regular, 1, this));
      }
      else
      {
        // Stored under the same name as the real function, so the control surface still finds an
        // entry whether or not summing exists.
        this.StoreAssignerFunction(new ReadonlyLedAssignerFunction("MonitorSectionExternalSumEnable", regularity, regular, 1, LedStatus.OnSteady, null, LedColourType.Grey));
      }

      this.StoreFunction(this.external2Select = new ProjectTree("MonitorSectionExternal2Select", regularity, regular, 0, this));

      this.StoreFunction(this.mainInsertA = new TreeNodeEditor("MonitorSectionMainInsertA", regularity, regular, 0, this));
      this.StoreFunction(this.mainInsertB = new ConditionEventArgs("MonitorSectionMainInsertB", regularity, regular, 0, this));
      this.StoreFunction(this.mainLeftInvert = new ContextTable("MonitorSectionMainLeftInvert", regularity, regular, 0, this));
      this.StoreFunction(this.mainLevel = new QueueService("MonitorSectionMainLevel", regularity, regular, 0, this));

      // Same preset pattern as the alt trim, with a -20 dB starting value.
      this.StoreFunction(mainLevelPreset = new MemoryAttribute("MonitorSectionMainLevel.PresetLevel", regularity, regular, 0, this.mainLevel, -20d, "MPre", "Main Level Preset"));
      this.StoreAssignerFunction(new TeltanexContext("MonitorSectionMainLevel.StorePresetLevel", regularity, regular, 0, mainLevelPreset, "SMLP", "Store Main Level Preset"));
      this.StoreAssignerFunction(new TemplateSet("MonitorSectionMainLevel.RecallPresetLevel", regularity, regular, 0, mainLevelPreset, "RMLP", "Recall Main Level Preset"));

      this.StoreFunction(this.mainLRReverse = new ResourceEditor("MonitorSectionMainLRReverse", regularity, regular, 0, this));
      this.StoreFunction(this.mainMonitorMode = new AssemblyResolver("MonitorSectionMainMonitorMode", regularity, regular, 0, this));
      // Each Create...Switches call reads the Id of the function stored just before it, so the
      // function must be stored first.
      this.CreateMonitorModeSwitches();
      this.StoreFunction(this.mainMonitorSource = new SelectionAttribute("MonitorSectionMainMonitorSource", regularity, regular, 0, this));
      this.CreateMonitorSourceSwitches();
      this.StoreFunction(this.mainFormatComponentSwitchMode = new DriveTree("MonitorSectionMainFormatComponentSwitchMode", regularity, regular, 0, this));
      this.CreateFormatComponentSwitchModeSwitches();
      this.StoreFunction(this.mainPflSource = new MethodAttribute("MonitorSectionMainPFLSource", regularity, regular, 0, this));
      this.StoreFunction(this.monoFromSelect = new EmulatorInfo("MonitorSectionMonoFrom", regularity, regular, 0, this));
      this.CreateMonoFromSwitches();
      this.StoreFunction(this.monoToSelect = new ProjectList("MonitorSectionMonoTo", regularity, regular, 0, this));
      this.CreateMonoToSwitches();
      this.StoreFunction(this.pflAutoDim = new MenuItemScope("MonitorSectionPFLAutoDim", regularity, regular, 0, this));
      this.StoreFunction(this.pflInputGain = new DeploymentInvoker("MonitorSectionPFLInputGain", regularity, regular, 0, this));
      this.StoreFunction(this.pflLevel = new EditorScope("MonitorSectionPFLLevel", regularity, regular, 0, this));
      this.StoreFunction(this.pflMono = new BookmarkService("MonitorSectionPFLMono", regularity, regular, 0, this));
      this.StoreFunction(this.pflPflSource = new ProjectSite("MonitorSectionPFLPFLSource", regularity, regular, 0, this));
      this.StoreFunction(this.pflToMain = new DialogInvoker("MonitorSectionPFLToMain", regularity, regular, 0, this));
      // The read-only route name starts empty. UpdateRouteName at the end of the constructor sets
      // the real caption.
      this.StoreAssignerFunction(this.routeName = new ReadonlyStringAssignerFunction("MonitorSectionRouteName", regularity, regular, 0, string.Empty, new[] { "RouteName" }));

      // Map insert return modes to solo modes
      foreach (SelectionOptions.InsertReturn insertReturn in Enum.GetValues(typeof(SelectionOptions.InsertReturn)).Cast<SelectionOptions.InsertReturn>())
      {
        // The function name takes the mode's description as a suffix, so each insert return mode
        // gets its own uniquely named assigner.
        this.StoreFunction(this.soloCancelInserts[insertReturn] = new SelectionOptions("MonitorSectionSoloCancelInsert." + insertReturn.ToDescription(), regularity, regular, 0, this, insertReturn));
      }

      foreach (var category in new[] { MonitorSectionFormatCategory.Main, MonitorSectionFormatCategory.Alt })
      {
        // Only Main and Alt get component labels. ApplyPflFormat and ApplyCalibrateFormat never
        // update labels.
        this.formatComponentLabels[category] = new ImageSettings("MonitorSectionFormatComponentLabels." + category.ToDescription(), regularity, regular, 0);
      }

      // Flip inputs for Stereo to Alt paths to outputs when PFL is active
      new TwoToOneSwitch(
        this.main2Active.GenericAssignerFunction.Id,
        this.alt2Active.GenericAssignerFunction.Id,
        new FunctionId("MonitorSectionMain2Alt2Active.TwoToOne", this.Regularity, this.Regular),
        this.altFlip.GenericAssignerFunction.Id);

      // Registers the reset function under this name. What a reset does is handled by the base
      // class.
      this.AddResetFunction("MonitorSectionReset");

      // Update the slots
      this.externalSlots.parentQuery += this.OnAflSlotsChanged;
      this.externalSlots.previousOutput += this.OnPflSlotsChanged;

      // Every leg starts on silence, so nothing is routed until a route is set through the
      // handlers below.
      for (int i = 0; i < NumLegs; ++i)
      {
        this.mainInputRoutes[i] = FixedRoutes.SILENCE;
        this.external1Routes[i] = FixedRoutes.SILENCE;
        this.externalSumRoutes[i] = FixedRoutes.SILENCE;
        this.external2Routes[i] = FixedRoutes.SILENCE;
      }

      // These subscriptions are never removed in the code shown, so the singletons and the
      // settings viewer keep this block alive.
      SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += this.OnSampleRateChanged;
      Singleton<DefaultFolddownDefaultXyPanner>.Instance.DefaultGainsChanged += this.OnDefaultFolddownGainsChanged;
      Singleton<DriveQueue>.Instance.DefaultGainsChanged += this.OnAlternativeFolddownGainsChanged;
      // The AFL and PFL active functions belong to the centre section, which may not exist yet.
      // Their lookup is therefore deferred to that callback.
      TempestCentreSection.CallWhenCentreSectionFullyCreated(this.OnCentreSectionFullyCreated);

      // Pushes the initial state to the DSP. It must run after all functions and switch mappings
      // exist, because it reads their current values.
      this.InitialiseOutputs();
      this.UpdateRouteName();
      // Makes the enable outputs reflect the current active state, which may come from restored
      // values.
      this.main2Enable.RefreshOutputs(); // MakeOutputsReflectInternalState
      this.alt2Enable.RefreshOutputs();
      this.UpdateMainLevelColour();
      this.UpdateAltColours();
    }

    #region Ephemeral Variables that need not be preserved over power cycles
    /// <summary>
    /// Label sets for the switches, from short to long. The mono from and mono to sets share their
    /// short labels and differ only in the long text.
    /// </summary>
    private static readonly string[] Ext1Labels = { "Ext1", "Ext Mon 1" };
    private static readonly string[] Ext2Labels = { "Ext2", "Ext Mon 2" };
    private static readonly string[] MonoModeLabels = { "M", "Mono Mode" };
    private static readonly string[] StereoModeLabels = { "St", "Stereo Mode" };
    private static readonly string[] MonoFromLeftLabels = { "L", "Left", "Mono from Left" };
    private static readonly string[] MonoFromRightLabels = { "R", "Right", "Mono from Right" };
    private static readonly string[] MonoFromLeftAndRightLabels = { "L+R", "Left + Right", "Mono from Left + Right" };
    private static readonly string[] MonoToLeftLabels = { "L", "Left", "Mono to Left" };
    private static readonly string[] MonoToRightLabels = { "R", "Right", "Mono to Right" };
    private static readonly string[] MonoToLeftAndRightLabels = { "L+R", "Left + Right", "Mono to Left + Right" };

    /// <summary>
    /// Every value of the switch mode enum needs an entry. CreateFormatComponentSwitchModeSwitches
    /// indexes this table for each value and would throw on a missing one.
    /// </summary>
    private static readonly Dictionary<MonitorSectionFormatComponentSwitchMode, string[]> SwitchModeLabels = new Dictionary<MonitorSectionFormatComponentSwitchMode, string[]>
                                                                                                                                           {
                                                                                                                                             {
                                                                                                                                               MonitorSectionFormatComponentSwitchMode.Mute,
                                                                                                                                               new[] { "Mute" }
                                                                                                                                             },
                                                                                                                                             {
                                                                                                                                               MonitorSectionFormatComponentSwitchMode.Solo,
                                                                                                                                               new[] { "Solo" }
                                                                                                                                             },
                                                                                                                                             {
                                                                                                                                               MonitorSectionFormatComponentSwitchMode.Invert,
                                                                                                                                               new[] { "Ø", "Ø Invert" }
                                                                                                                                             }
                                                                                                                                           };
    #endregion

    /// <summary>
    /// True when the main input selection is taken from an AFL or PFL bus. Inserts
    /// configured to be cancelled on solo are then bypassed.
    /// </summary>
    private bool SoloOnMainInput
    {
      get
      {
        return this.soloOnMainInput;
      }

      set
      {
        // Only a real change re-applies the inserts, so repeated input selection updates with the
        // same result send nothing more to the DSP.
        if (this.soloOnMainInput != value)
        {
          this.soloOnMainInput = value;
          // All three solo-cancellable paths depend on this flag and are refreshed together.
          this.FormatImage();
          this.PublishTreeNode();
          this.CloneActivity();
        }
      }
    }

    #region SlotChangedCallbacks
    /// <summary>
    /// Called whenever the Ext1 slot changes and if it's currently
    /// selected for UI display
    /// </summary>
    public event EventHandler<DspSlotEventArgs> fontCountAndcurrentKeywords;

    /// <summary>
    /// Called whenever the Ext2 slot changes and if it's currently
    /// selected for UI display
    /// </summary>
    public event EventHandler<DspSlotEventArgs> lockSetAndcurrentKeywords;

    /// <summary>
    /// Notifies observers that the slot of an external input leg has changed
    /// </summary>
    /// <param name="extNum">Ext1 = 1, Ext2 = 2</param>
    /// <param name="leg">The index of the leg</param>
    /// <param name="slot">The slot number</param>
    private void RaiseExtSlotChanged(int extNum, int leg, int slot)
    {
      EventHandler<DspSlotEventArgs> slotChangedEvent = null;

      // Ext1 and Ext2 have separate events. Any other number is traced as an error and no event is
      // raised.
      if (extNum == 1)
      {
        slotChangedEvent = this.fontCountAndcurrentKeywords;
      }
      else if (extNum == 2)
      {
        slotChangedEvent = this.lockSetAndcurrentKeywords;
      }
      else
      {
        ts.TraceEvent(
          TraceEventType.Error,
          0,
          "OnExtActiveInputChanged called with invalid Ext num " + extNum);
      }

      if (slotChangedEvent != null)
      {
        slotChangedEvent(this, new DspSlotEventArgs(leg, slot));
      }
    }
    #endregion

    #region Query Messages
    /// <summary>
    /// Called whenever the main 1 output slot may have changed. The callback is not
    /// an indication that there has been a change, just an indication that we can't
    /// guarantee that a change has not occurred
    /// </summary>
    public event EventHandler<DspSlotEventArgs> variableHeaderAndcurrentKeywords;

    /// <summary>
    /// Called whenever the main 2 output slot may have changed. The callback is not
    /// an indication that there has been a change, just an indication that we can't
    /// guarantee that a change has not occurred
    /// </summary>
    public event EventHandler<DspSlotEventArgs> previousAddressAndcurrentKeywords;

    /// <summary>
    /// Raises both main events for every leg. The inactive main always reports SILENCE, because
    /// GetMainOutputSlot returns that for the main that is not active.
    /// </summary>
    private void RaiseMainSlotsChanged()
    {
      for (int legIdx = 0; legIdx < NumLegs; ++legIdx)
      {
        int mainSlot = this.GetMainOutputSlot(1, legIdx);
        this.variableHeaderAndcurrentKeywords?.Invoke(this, new DspSlotEventArgs(legIdx, mainSlot));

        int altSlot = this.GetMainOutputSlot(2, legIdx);
        this.previousAddressAndcurrentKeywords?.Invoke(this, new DspSlotEventArgs(legIdx, altSlot));
      }
    }
    #endregion

    #region SumSlotUpdated Events
    /// <summary>
    /// Called whenever the alt 1 output slot may have changed. The callback is not
    /// an indication that there has been a change, just an indication that we can't
    /// guarantee that a change has not occurred
    /// </summary>
    public event EventHandler<DspSlotEventArgs> keywordsMapAndcurrentKeywords;

    /// <summary>
    /// Called whenever the alt 2 output slot may have changed. The callback is not
    /// an indication that there has been a change, just an indication that we can't
    /// guarantee that a change has not occurred
    /// </summary>
    public event EventHandler<DspSlotEventArgs> nextOptionsAndcurrentKeywords;

    /// <summary>
    /// The loop runs over NumAlts, which is 2, because the alt outputs have two legs.
    /// </summary>
    private void RaiseAltSlotsChanged()
    {
      for (int legIdx = 0; legIdx < NumAlts; ++legIdx)
      {
        int alt1Slot = this.GetAltOutputSlot(1, legIdx);
        this.keywordsMapAndcurrentKeywords?.Invoke(this, new DspSlotEventArgs(legIdx, alt1Slot));

        int alt2Slot = this.GetAltOutputSlot(2, legIdx);
        this.nextOptionsAndcurrentKeywords?.Invoke(this, new DspSlotEventArgs(legIdx, alt2Slot));
      }
    }
    #endregion

    /// <summary>
    /// The order follows dependencies. Input trims first, then levels, inserts, folddown, switch
    /// mode and calibrate validity. SortClient sets both main and alt gains.
    /// </summary>
    private void InitialiseOutputs()
    {
      // Unity gain on the legs the main format uses. The other legs get 0 from SetMainInputTrims.
      this.SetMainInputTrims(UnityGain); // Set the main input trims to 0dB
      this.BuildTreeNode(); // AFL input trims
      this.RemoveActivity(); // PFL input trims

      this.SortClient();
      this.FormatImage();
      this.PublishTreeNode();
      this.UpdateFolddownGains();
      this.BuildImage();
      this.UpdateMainCalibrateEnableValidity(); // Main1 calibrate enable

      this.UpdateAltCalibrateEnableValidity(); // Alt1 calibrate enable
    }

    /// <summary>
    /// Publishes both external selections and refreshes the route name. It is kept out of the
    /// constructor and called from outside.
    /// </summary>
    public void ProcessDrive()
    {
      // Initialise external summing
      this.UpdateExternal1Selection();
      this.UpdateExternal2Selection();
    }

    private void UpdateMainLevelColour()
    {
      // BrightRed marks that the second main is active; Yellow is the default.
      LedColourType ledColour = this.main2Active.CurrentBoolValue.BoolValue ? LedColourType.BrightRed : LedColourType.Yellow;
      this.mainLevel.GenericAssignerFunction.SetBaseColour(ledColour);
    }

    private void UpdateAltColours()
    {
      LedColourType ledColour = this.alt2Active.CurrentBoolValue.BoolValue ? LedColourType.BrightRed : LedColourType.Yellow;
      this.altFlip.GenericAssignerFunction.SetBaseColour(ledColour);
      this.altTrim.GenericAssignerFunction.SetBaseColour(ledColour);
    }

    private void UpdateAutoDim()
    {
      this.mainDimState.UpdateSolution(this.IsAutoDimActive());
    }

    private bool IsExternalSumEnabled(int extNum)
    {
      // True only for Ext1, only when summing is supported, and only when the enable is on.
      return extNum == SumExtNum && this.externalSumEnable != null && this.externalSumEnable.CurrentBoolValue.BoolValue;
    }

    #region Functional Interface

    #region Setup the format functions (EnableCenterAssign)
    /// <summary>
    /// This is called when a format changes.
    /// </summary>
    public void DisposeTeltanex(MonitorSectionFormatCategory category, Format format)
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "SetFormat for category " + category.ToDescription() + ", format=" + format?.DisplayName);
      // Compares by reference, so setting the same Format object again does nothing, while an
      // equal but distinct object re-applies the whole format.
      if (this.formats[category] != format)
      {
        this.formats[category] = format;
        switch (category)
        {
          case MonitorSectionFormatCategory.Main:
            this.ApplyMainFormat();
            break;

          case MonitorSectionFormatCategory.Alt:
            this.ApplyAltFormat();
            break;

          case MonitorSectionFormatCategory.Pfl:
            this.ApplyPflFormat();
            break;

          case MonitorSectionFormatCategory.Calibrate:
            this.ApplyCalibrateFormat();
            break;
        }
      }
    }

    /// <summary>
    /// Configure the calibrate enables, delays, trims, mutes, phases and solos
    /// based on the current main format
    /// </summary>
    private void ApplyMainFormat()
    {
      Format format = this.formats[MonitorSectionFormatCategory.Main];
      for (int i = 0; i < NumMains; i++)
      {
        // A component exists only when a format is set and the index is below its component count.
        // Every control for a higher index is relabelled to null and made invalid.
        bool allowMuteControls = (format != null) && i < format.NumComponents;
        // Full labels of up to 3 characters are shown as they are. Longer ones fall back to the
        // short Label.
        string label = allowMuteControls ? 
          (format.FormatComponents[i].FullLabel.Length <= 3 ? 
            format.FormatComponents[i].FullLabel : format.FormatComponents[i].Label) :
          null;
        this.main1CalibrateEnables[i].ReplaceBookmark(label);
        this.main2CalibrateEnables[i].ReplaceBookmark(label);

        this.main1Delays[i].ReplaceBookmark(label);
        this.main2Delays[i].ReplaceBookmark(label);

        this.main1LevelTrims[i].ReplaceBookmark(label);
        this.main2LevelTrims[i].ReplaceBookmark(label);

        this.mainMutes[i].ReplaceBookmark(label);
        this.mainPhases[i].ReplaceBookmark(label);
        this.mainSolos[i].ReplaceBookmark(label);

        this.main1Delays[i].GenericAssignerFunction.SetValidity(allowMuteControls);
        this.main2Delays[i].GenericAssignerFunction.SetValidity(allowMuteControls);

        this.main1LevelTrims[i].GenericAssignerFunction.SetValidity(allowMuteControls);
        this.main2LevelTrims[i].GenericAssignerFunction.SetValidity(allowMuteControls);

        this.mainMutes[i].GenericAssignerFunction.SetValidity(allowMuteControls);
        this.mainPhases[i].GenericAssignerFunction.SetValidity(allowMuteControls);
        this.mainSolos[i].GenericAssignerFunction.SetValidity(allowMuteControls);

        // Receives the component, or null once the leg is no longer in the format.
        this.mainFormatXyzPositions[i].HideRegistry(allowMuteControls ? format.FormatComponents[i] : null);
      }

      this.formatComponentLabels[MonitorSectionFormatCategory.Main].ProcessVector(format);

      // A null format gives 0 legs on the DSP.
      this.dsp.SetMainLegCount(((format == null) ? 0 : format.NumComponents));
      this.UpdateMainCalibrateEnableValidity();

      // Trims, folddown, gains and AFL/PFL routes all depend on the component count or layout, so
      // all of them are re-applied after a main format change.
      this.SetMainInputTrims(UnityGain); // Main input trims
      this.UpdateFolddownGains(); // Folddown Level
      this.SortClient(); // Main Level
      this.UpdateMainInputRoutes(); // Main input routes
      this.UpdateMainDelays(); // Main output delays

      // AFL and PFL routes are ordered against the main format through the pan routes, so they
      // must follow it.
      this.UpdateAflRoutes();

      this.UpdatePflRoutes();
    }

    /// <summary>
    /// Configure the calibrate enables, trims and mutes
    /// based on the current alt format
    /// </summary>
    private void ApplyAltFormat()
    {
      Format format = this.formats[MonitorSectionFormatCategory.Alt];
      // The alt has at most NumAlts legs. Components of the alt format above that count are
      // ignored.
      for (int i = 0; i < NumAlts; i++)
      {
        bool allowMuteControls = (format != null) && i < format.NumComponents;
        // Unlike the main, the alt always uses the short Label.
        string label = allowMuteControls ? format.FormatComponents.ElementAt(i).Label : null;
        this.alt1CalibrateEnables[i].ReplaceBookmark(label);
        this.alt2CalibrateEnables[i].ReplaceBookmark(label);

        this.alt1LevelTrims[i].ReplaceBookmark(label);
        this.alt2LevelTrims[i].ReplaceBookmark(label);

        this.altMutes[i].ReplaceBookmark(label);

        // Disable buttons for non existent components
        this.alt1LevelTrims[i].GenericAssignerFunction.SetValidity(allowMuteControls);
        this.alt2LevelTrims[i].GenericAssignerFunction.SetValidity(allowMuteControls);

        this.altMutes[i].GenericAssignerFunction.SetValidity(allowMuteControls);
      }

      this.formatComponentLabels[MonitorSectionFormatCategory.Alt].ProcessVector(format);

      // Called last so that calibrate validity sees the new format.
      this.UpdateAltCalibrateEnableValidity();
    }

    /// <summary>
    /// Only stores the format. Nothing on the DSP depends on the PFL format.
    /// </summary>
    private void ApplyPflFormat()
    {
      Format format = this.formats[MonitorSectionFormatCategory.Pfl];
      // PFL always uses all of the DSP slots internally so there's nothing to re-set
    }

    private void ApplyCalibrateFormat()
    {
      // Calibrate always uses all functions
      Format format = this.formats[MonitorSectionFormatCategory.Calibrate];
    }

    /// <summary>
    /// Determines from the AFL and PFL source selections where the AFL and PFL
    /// buses are being monitored
    /// </summary>
    private MonitorSelection FindMonitorSelection()
    {
      // Only Ext1 and Ext2 count as monitored. Any other AFL or PFL value contributes nothing
      // here.
      bool afl1Enabled = this.mainAflSource.CurrentEnumValue.EnumValue == MonitorSectionAFLSource.Ext1;
      bool afl2Enabled = this.mainAflSource.CurrentEnumValue.EnumValue == MonitorSectionAFLSource.Ext2;

      bool pfl1Enabled = this.mainPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext1;
      bool pfl2Enabled = this.mainPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext2;

      bool alt1Enabled = this.altAflSource.CurrentEnumValue.EnumValue == MonitorSectionAFLSource.Ext1;
      bool alt2Enabled = this.altAflSource.CurrentEnumValue.EnumValue == MonitorSectionAFLSource.Ext2;

      bool main1Enabled = this.altPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext1;
      bool main2Enabled = this.altPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext2;

      bool main = this.pflPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext1;
      bool main3 = this.pflPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext2;

      // The main AFL source is tested before the alt AFL source, and for PFL the order is main,
      // then alt, then PFL. If both are set, the first one in this order decides the selection.
      if (afl1Enabled | afl2Enabled)
      {
        if (pfl1Enabled | pfl2Enabled)
        {
          return MonitorSelection.AflMainPflMain;
        }
        if (main1Enabled | main2Enabled)
        {
          return MonitorSelection.AflMainPflAlt;
        }
        if (main | main3)
        {
          return MonitorSelection.AflMainPflPfl;
        }
        return MonitorSelection.AflMainPflNone;
      }
      if (alt1Enabled | alt2Enabled)
      {
        if (pfl1Enabled | pfl2Enabled)
        {
          return MonitorSelection.AflAltPflMain;
        }
        if (main1Enabled | main2Enabled)
        {
          return MonitorSelection.AflAltPflAlt;
        }
        if (main | main3)
        {
          return MonitorSelection.AflAltPflPfl;
        }
        return MonitorSelection.AflAltPflNone;
      }
      // afl doen't contribute
      if (pfl1Enabled | pfl2Enabled)
      {
        return MonitorSelection.AflNonePflMain;
      }
      if (main1Enabled | main2Enabled)
      {
        return MonitorSelection.AflNonePflAlt;
      }
      if (main | main3)
      {
        return MonitorSelection.AflNonePflPfl;
      }
      return MonitorSelection.AflNonePflNone;
    }

    private void FindInputSelections(
      MonitorSelection selection,
      bool altFlip,
      bool altMon,
      bool pflToMain,
      bool aflActive,
      bool pflActive,
      out InputSelect mainInputSel,
      out InputSelect altInputSel,
      out InputSelect pflInputSel)
    {
      // The alt output follows the main inputs when alt monitor is on, otherwise it uses the alt inputs
      InputSelect mainAltInputSel = altMon ? InputSelect.Main : InputSelect.Alt;

      switch (selection)
      {
        // Even with no PFL source, PFL to main can put the PFL bus on the main while PFL is
        // active. pflInputSel stays on Main whenever the PFL output is not the PFL destination.
        case MonitorSelection.AflNonePflNone:
          mainInputSel = (pflActive && pflToMain) ? InputSelect.PFL : InputSelect.Main;
          altInputSel = mainAltInputSel;
          pflInputSel = InputSelect.Main;
          break;

        // PFL has priority over Main. AFL is not selected in this case.
        case MonitorSelection.AflNonePflMain:
          mainInputSel = pflActive ? InputSelect.PFL : InputSelect.Main;
          altInputSel = mainAltInputSel;
          pflInputSel = InputSelect.Main;
          break;

        // With flip on, the alt carries the PFL and PFL to main moves the alt inputs onto the
        // main. With flip off, PFL to main puts PFL on the main and alt inputs on the alt.
        case MonitorSelection.AflNonePflAlt:
          if (altFlip)
          {
            mainInputSel = (pflActive && pflToMain) ? InputSelect.Alt : InputSelect.Main;
            altInputSel = pflActive ? InputSelect.PFL : mainAltInputSel;
          }
          else
          {
            mainInputSel = (pflActive && pflToMain) ? InputSelect.PFL : InputSelect.Main;
            altInputSel = !pflActive ? mainAltInputSel : (pflToMain ? InputSelect.Alt : InputSelect.PFL);
          }
          pflInputSel = InputSelect.Main;
          break;

        // Flip decides whether PFL to main lands on the main or on the alt. The PFL output swaps
        // to the alt inputs when its PFL is sent to the main.
        case MonitorSelection.AflNonePflPfl:
          mainInputSel = (!altFlip && pflActive && pflToMain) ? InputSelect.PFL : InputSelect.Main;
          altInputSel = (altFlip && pflActive && pflToMain) ? InputSelect.PFL : mainAltInputSel;
          pflInputSel = !pflActive ? InputSelect.Main : (pflToMain ? InputSelect.Alt : InputSelect.PFL);
          break;

        // With flip on, PFL to main moves to the alt and the main keeps only AFL. With flip off,
        // PFL to main takes priority over AFL on the main.
        case MonitorSelection.AflMainPflNone:
          if (altFlip)
          {
            mainInputSel = aflActive ? InputSelect.AFL : InputSelect.Main;
          }
          else
          {
            mainInputSel = (pflActive && pflToMain) ? InputSelect.PFL : (aflActive ? InputSelect.AFL : InputSelect.Main);
          }
          altInputSel = (altFlip && pflActive && pflToMain) ? InputSelect.PFL : mainAltInputSel;
          pflInputSel = InputSelect.Main;
          break;

        // Priority on the main is PFL first, then AFL, then the main inputs.
        case MonitorSelection.AflMainPflMain:
          mainInputSel = pflActive ? InputSelect.PFL : (aflActive ? InputSelect.AFL : InputSelect.Main);
          altInputSel = mainAltInputSel;
          pflInputSel = InputSelect.Main;
          break;

        // An inactive PFL leaves AFL on the main and the default on the alt.
        case MonitorSelection.AflMainPflAlt:
          if (pflActive)
          {
            if (altFlip)
            {
              mainInputSel = pflToMain ? InputSelect.Alt : (aflActive ? InputSelect.AFL : InputSelect.Main);
              altInputSel = InputSelect.PFL;
            }
            else
            {
              mainInputSel = pflToMain ? InputSelect.PFL : (aflActive ? InputSelect.AFL : InputSelect.Main);
              altInputSel = pflToMain ? InputSelect.Alt : InputSelect.PFL;
            }
          }
          else
          {
            mainInputSel = aflActive ? InputSelect.AFL : InputSelect.Main;
            altInputSel = mainAltInputSel;
          }
          pflInputSel = InputSelect.Main;
          break;

        // AFL keeps the main while flip is on. PFL to main then goes to the alt instead.
        case MonitorSelection.AflMainPflPfl:
          if (altFlip)
          {
            if (pflActive)
            {
              mainInputSel = aflActive ? InputSelect.AFL : InputSelect.Main;
              altInputSel = pflToMain ? InputSelect.PFL : mainAltInputSel;
            }
            else
            {
              mainInputSel = aflActive ? InputSelect.AFL : InputSelect.Main;
              altInputSel = mainAltInputSel;
            }
          }
          else
          {
            if (pflActive)
            {
              mainInputSel = pflToMain ? InputSelect.PFL : (aflActive ? InputSelect.AFL : InputSelect.Main);
            }
            else
            {
              mainInputSel = aflActive ? InputSelect.AFL : InputSelect.Main;
            }
            altInputSel = mainAltInputSel;
          }
          // The PFL output carries the alt inputs when its PFL is sent to the main, its own PFL
          // bus otherwise, and the main inputs when PFL is off.
          pflInputSel = pflActive ? (pflToMain ? InputSelect.Alt : InputSelect.PFL) : InputSelect.Main;
          break;

        // AFL goes to the alt. Flip moves PFL to main onto the alt too, where it has priority over
        // AFL.
        case MonitorSelection.AflAltPflNone:
          if (altFlip)
          {
            mainInputSel = InputSelect.Main;
            altInputSel = pflActive && pflToMain ? InputSelect.PFL : (aflActive ? InputSelect.AFL : mainAltInputSel);
          }
          else
          {
            mainInputSel = pflActive && pflToMain ? InputSelect.PFL : InputSelect.Main;
            altInputSel = aflActive ? InputSelect.AFL : mainAltInputSel;
          } 
          pflInputSel = InputSelect.Main;
          break;

        case MonitorSelection.AflAltPflMain:
          mainInputSel = pflActive ? InputSelect.PFL : InputSelect.Main;
          altInputSel = aflActive ? InputSelect.AFL : mainAltInputSel;
          pflInputSel = InputSelect.Main;
          break;

        // With flip on, the alt gives priority to PFL over AFL. With flip off, an active PFL
        // replaces AFL on the alt.
        case MonitorSelection.AflAltPflAlt:
          if (altFlip)
          {
            mainInputSel = pflActive && pflToMain ? InputSelect.Alt : InputSelect.Main;
            altInputSel = pflActive ? InputSelect.PFL : (aflActive ? InputSelect.AFL : mainAltInputSel);
          }
          else
          {
            mainInputSel = pflActive && pflToMain ? InputSelect.PFL : InputSelect.Main;
            if (pflActive)
            {
              altInputSel = pflToMain ? InputSelect.Alt : InputSelect.PFL;
            }
            else
            {
              altInputSel = aflActive ? InputSelect.AFL : mainAltInputSel;
            }
          }
          pflInputSel = InputSelect.Main;
          break;

        // The main never carries AFL here. It gets PFL only when PFL to main is on and flip is
        // off.
        case MonitorSelection.AflAltPflPfl:
          if (altFlip)
          {
            mainInputSel = InputSelect.Main;
            if (pflActive)
            {
              altInputSel = pflToMain ? InputSelect.PFL : (aflActive ? InputSelect.AFL : mainAltInputSel);
            }
            else
            {
              altInputSel = aflActive ? InputSelect.AFL : mainAltInputSel;
            }
          }
          else if (pflActive)
          {
            mainInputSel = pflToMain ? InputSelect.PFL : InputSelect.Main;
            altInputSel = aflActive ? InputSelect.AFL : mainAltInputSel;
          }
          else
          {
            mainInputSel = InputSelect.Main;
            altInputSel = aflActive ? InputSelect.AFL : mainAltInputSel;
          }
          pflInputSel = pflActive ? (pflToMain ? InputSelect.Alt : InputSelect.PFL) : InputSelect.Main;
          break;

        default:
          // Unreachable while every MonitorSelection value has a case. The fallback selects Alt on
          // all three paths.
          ts.TraceEvent(TraceEventType.Error, 0, "FindInputSelections [{0}] - mon sel : {1}", Regular, selection);
          mainInputSel = InputSelect.Alt;
          altInputSel = InputSelect.Alt;
          pflInputSel = InputSelect.Alt;
          break;
      }
      ts.TraceEvent(
        TraceEventType.Verbose,
        0,
        "FindInputSelections [{0}] - mon sel : {1}, alt flip {2}, alt mon {3}, pfl mon {4}, afl active {5}, pfl active {6} -> Main : {7}, Alt : {8}, PFL : {9}",
        Regular,
        selection,
        altFlip,
        altMon,
        pflToMain,
        aflActive,
        pflActive,
        mainInputSel.ToString(),
        altInputSel.ToString(),
        pflInputSel.ToString());
    }

    #endregion

    #region UI Callback Handers
    /// <summary>
    /// This function reconfigures the three internal input selection assigners to
    /// direct the correct audio through the monitor section
    /// </summary>
    private void UpdateInputSelections()
    {
      // The sources are read twice: here for the active gating, and again in FindMonitorSelection
      // for the raw placement.
      MonitorSectionAFLSource afl = this.FindSelectedAflSource();
      MonitorSectionPFLSource pfl = this.FindSelectedPflSource();
      // A source only counts as selected while its active function is on
      bool afl1Enabled = (afl == MonitorSectionAFLSource.Ext1) && this.aflActiveFunctions[0].ToggleReference;
      bool afl2Enabled = (afl == MonitorSectionAFLSource.Ext2) && this.aflActiveFunctions[1].ToggleReference;
      bool pfl1Enabled = (pfl == MonitorSectionPFLSource.Ext1) && this.pflActiveFunctions[0].ToggleReference;
      bool pfl2Enabled = (pfl == MonitorSectionPFLSource.Ext2) && this.pflActiveFunctions[1].ToggleReference;

      bool aflEnabled = afl1Enabled || afl2Enabled;
      bool pflEnabled = pfl1Enabled || pfl2Enabled;
      InputSelect hardwareMainInputSel, hardwareAltInputSel, hardwarePFLInputSel;

      this.FindInputSelections(this.FindMonitorSelection(),
        this.altFlip.CurrentBoolValue.BoolValue, // Alt Flip
        this.altMonitor.CurrentBoolValue.BoolValue, // Alt Mon
        this.pflToMain.CurrentBoolValue.BoolValue, // PFL To Main
        aflEnabled, // AFL Active
        pflEnabled, // PFL Active
        out hardwareMainInputSel, out hardwareAltInputSel, out hardwarePFLInputSel);

      ts.TraceEvent(
        TraceEventType.Verbose,
        0,
        "UpdateInputSelections [{0}] - Main : {1}, Alt : {2}, PFL : {3}",
        this.Regular,
        hardwareMainInputSel.ToString(),
        hardwareAltInputSel.ToString(),
        hardwarePFLInputSel.ToString());

      // All three selects are written every time. The DSP receives the full set even when only one
      // value changed.
      this.dsp.SetMainInputSelect = hardwareMainInputSel;
      this.dsp.SetAltInputSelect = hardwareAltInputSel;
      this.dsp.SetPFLInputSelect = hardwarePFLInputSel;

      // PFL or AFL on the main input is treated as soloing, which may cancel inserts through the
      // SoloOnMainInput setter.
      this.SoloOnMainInput = hardwareMainInputSel == InputSelect.AFL || hardwareMainInputSel == InputSelect.PFL;
    }

    /// <summary>
    /// Once the centre section is fully constructed the AFL and PFL active functions
    /// can be looked up and the input selections brought up to date.
    /// </summary>
    private void OnCentreSectionFullyCreated(object sender, EventArgs e)
    {
      // 2 AFL active functions
      this.aflActiveFunctions[0] = TempestCentreSection.TheCentreSection.FreeNetwork(
        AssignerRegularity.Store,
        AssignerRegularityHelper.Min(AssignerRegularity.Store));
      this.aflActiveFunctions[0].filterCollection += this.OnAfl1ActiveChanged;

      this.aflActiveFunctions[1] = TempestCentreSection.TheCentreSection.FreeNetwork(
        AssignerRegularity.Store,
        AssignerRegularityHelper.Min(AssignerRegularity.Store) + 1);
      this.aflActiveFunctions[1].filterCollection += this.OnAfl2ActiveChanged;

      // 2 PFL active functions
      this.pflActiveFunctions[0] = TempestCentreSection.TheCentreSection.FreeNetwork(
        AssignerRegularity.Read,
        AssignerRegularityHelper.Min(AssignerRegularity.Read));
      this.pflActiveFunctions[0].filterCollection += this.OnPfl1ActiveChanged;

      this.pflActiveFunctions[1] = TempestCentreSection.TheCentreSection.FreeNetwork(
        AssignerRegularity.Read,
        AssignerRegularityHelper.Min(AssignerRegularity.Read) + 1);
      this.pflActiveFunctions[1].filterCollection += this.OnPfl2ActiveChanged;

      // The input selections are first set here, once the active functions exist.
      this.UpdateInputSelections(); // MonitorSectionType

      this.UpdatePflToMainAvailability();
      this.UpdatePflToMainOptions();
    }

    /// <summary>
    /// Called when the AFL 1 active state changes
    /// </summary>
    private void OnAfl1ActiveChanged(object sender, EventArgs e)
    {
      bool afl1Enabled = this.aflActiveFunctions[0].ToggleReference;
      ts.TraceEvent(
        TraceEventType.Verbose,
        0,
        "Afl1ActiveChanged {0}",
        afl1Enabled);
      this.UpdateInputSelections();
    }

    /// <summary>
    /// Called when the AFL 2 active state changes
    /// </summary>
    private void OnAfl2ActiveChanged(object sender, EventArgs e)
    {
      bool afl2Enabled = this.aflActiveFunctions[1].ToggleReference;
      ts.TraceEvent(
        TraceEventType.Verbose,
        0,
        "Afl2ActiveChanged {0}",
        afl2Enabled);
      this.UpdateInputSelections();
    }

    /// <summary>
    /// Called when the PFL 1 active state changes
    /// </summary>
    private void OnPfl1ActiveChanged(object sender, EventArgs e)
    {
      bool pfl1Enabled = this.pflActiveFunctions[0].ToggleReference;
      ts.TraceEvent(
        TraceEventType.Verbose,
        0,
        "Pfl1ActiveChanged {0}",
        pfl1Enabled);
      // A PFL change also affects auto dim, the availability of PFL to main and stereo to alt,
      // which an AFL change does not.
      this.UpdateInputSelections();
      this.UpdateLevelsAndAutoDim();
      this.UpdatePflToMainAvailability();
      this.UpdateStereoToAlt();
    }

    /// <summary>
    /// Called when the PFL 2 active state changes
    /// </summary>
    private void OnPfl2ActiveChanged(object sender, EventArgs e)
    {
      bool pfl2Enabled = this.pflActiveFunctions[1].ToggleReference;
      ts.TraceEvent(
        TraceEventType.Verbose,
        0,
        "Pfl2ActiveChanged {0}",
        pfl2Enabled);
      this.UpdateInputSelections();
      this.UpdateLevelsAndAutoDim();
      this.UpdatePflToMainAvailability();
      this.UpdateStereoToAlt();
    }

    #endregion
    #endregion

    private void CreateMonitorModeSwitches()
    {
      // MonitorModeSelect
      new EnumToSwitch<MonitorSectionMainMonitorMode>(
        this.mainMonitorMode.GenericAssignerFunction.Id,
        this.mainMonitorMode.GenericAssignerFunction.Id.Name + ".Mono",
        MonoModeLabels,
        new List<MonitorSectionMainMonitorMode> { MonitorSectionMainMonitorMode.Mono, MonitorSectionMainMonitorMode.DoubleMono },
        new Dictionary<MonitorSectionMainMonitorMode, LedValueEventArgs> { { MonitorSectionMainMonitorMode.Mono, LedValueEventArgs.On } });
      // The Stereo switch shares DoubleMono with the Mono switch. Its LED is on only for Stereo.
      new EnumToSwitch<MonitorSectionMainMonitorMode>(
        this.mainMonitorMode.GenericAssignerFunction.Id,
        this.mainMonitorMode.GenericAssignerFunction.Id.Name + ".Stereo",
        StereoModeLabels,
        new List<MonitorSectionMainMonitorMode> { MonitorSectionMainMonitorMode.Stereo, MonitorSectionMainMonitorMode.DoubleMono },
        new Dictionary<MonitorSectionMainMonitorMode, LedValueEventArgs> { { MonitorSectionMainMonitorMode.Stereo, LedValueEventArgs.On } });
    }

    private void CreateMonitorSourceSwitches()
    {
      // MonitorSourceSelect
      new EnumToSwitch<MonitorSectionMainMonitorSource>(
        this.mainMonitorSource.GenericAssignerFunction.Id, 
        this.mainMonitorSource.GenericAssignerFunction.Id.Name + ".Ext1",
        Ext1Labels,
        new List<MonitorSectionMainMonitorSource> { MonitorSectionMainMonitorSource.Ext1, MonitorSectionMainMonitorSource.Main },
        new Dictionary<MonitorSectionMainMonitorSource, LedValueEventArgs> { { MonitorSectionMainMonitorSource.Ext1, LedValueEventArgs.On } });
      new EnumToSwitch<MonitorSectionMainMonitorSource>(
        this.mainMonitorSource.GenericAssignerFunction.Id, 
        this.mainMonitorSource.GenericAssignerFunction.Id.Name + ".Ext2",
        Ext2Labels,
        new List<MonitorSectionMainMonitorSource> { MonitorSectionMainMonitorSource.Ext2, MonitorSectionMainMonitorSource.Main },
        new Dictionary<MonitorSectionMainMonitorSource, LedValueEventArgs> { { MonitorSectionMainMonitorSource.Ext2, LedValueEventArgs.On } });
    }

    private void CreateMonoFromSwitches()
    {
      // MonoFromSelect
      new EnumToSwitch<StereoMonitoringLegChoice>(
        this.monoFromSelect.GenericAssignerFunction.Id, 
        this.monoFromSelect.GenericAssignerFunction.Id.Name + ".Left",
        MonoFromLeftLabels,
        StereoMonitoringLegChoice.Left);
      new EnumToSwitch<StereoMonitoringLegChoice>(
        this.monoFromSelect.GenericAssignerFunction.Id, 
        this.monoFromSelect.GenericAssignerFunction.Id.Name + ".Right",
        MonoFromRightLabels,
        StereoMonitoringLegChoice.Right);
      new EnumToSwitch<StereoMonitoringLegChoice>(
        this.monoFromSelect.GenericAssignerFunction.Id, 
        this.monoFromSelect.GenericAssignerFunction.Id.Name + ".LeftAndRight",
        MonoFromLeftAndRightLabels,
        StereoMonitoringLegChoice.LeftAndRight);
      // The Cycle switch has no labels or value. It is used to step through the mono from choices.
      new EnumToSwitch<StereoMonitoringLegChoice>(
        this.monoFromSelect.GenericAssignerFunction.Id, 
        this.monoFromSelect.GenericAssignerFunction.Id.Name + ".Cycle");
    }

    private void CreateMonoToSwitches()
    {
      // MonoToPresentation
      new EnumToSwitch<StereoMonitoringLegChoice>(
        this.monoToSelect.GenericAssignerFunction.Id,
        this.monoToSelect.GenericAssignerFunction.Id.Name + ".Left",
        MonoToLeftLabels,
        StereoMonitoringLegChoice.Left);
      new EnumToSwitch<StereoMonitoringLegChoice>(
        this.monoToSelect.GenericAssignerFunction.Id,
        this.monoToSelect.GenericAssignerFunction.Id.Name + ".Right",
        MonoToRightLabels,
        StereoMonitoringLegChoice.Right);
      new EnumToSwitch<StereoMonitoringLegChoice>(
        this.monoToSelect.GenericAssignerFunction.Id,
        this.monoToSelect.GenericAssignerFunction.Id.Name + ".LeftAndRight",
        MonoToLeftAndRightLabels,
        StereoMonitoringLegChoice.LeftAndRight);
      new EnumToSwitch<StereoMonitoringLegChoice>(
        this.monoToSelect.GenericAssignerFunction.Id, 
        this.monoToSelect.GenericAssignerFunction.Id.Name + ".Cycle");
    }

    private void CreateFormatComponentSwitchModeSwitches()
    {
      // FormatComponentSwitchMode
      foreach (MonitorSectionFormatComponentSwitchMode mode in Enum.GetValues(typeof(MonitorSectionFormatComponentSwitchMode)).Cast<MonitorSectionFormatComponentSwitchMode>())
      {
        FunctionId functionId = this.mainFormatComponentSwitchMode.GenericAssignerFunction.Id;
        string functionName = this.mainFormatComponentSwitchMode.GenericAssignerFunction.Name + "." + mode.ToString();
        string[] functionLabelContent = SwitchModeLabels[mode];
        List<MonitorSectionFormatComponentSwitchMode> triggerValues;
        // Every mode other than Mute also lists Mute as a trigger value. Mute lists only itself.
        // Each switch lights only for its own mode.
        if (mode != MonitorSectionFormatComponentSwitchMode.Mute)
        {
          triggerValues = new List<MonitorSectionFormatComponentSwitchMode>();
          triggerValues.Add(mode);
          triggerValues.Add(MonitorSectionFormatComponentSwitchMode.Mute);
        }
        else
        {
          triggerValues = new List<MonitorSectionFormatComponentSwitchMode>();
          triggerValues.Add(mode);
        }
        new EnumToSwitch<MonitorSectionFormatComponentSwitchMode>(
          functionId,
          functionName,
          functionLabelContent,
          triggerValues,
          new Dictionary<MonitorSectionFormatComponentSwitchMode, LedValueEventArgs> { { mode, LedValueEventArgs.On } });
      }
    }

    #region Generic Function Access Methods
    /// <summary>
    /// The function that selects the external 1 source
    /// </summary>
    public NetworkManager AllocateStream
    {
      get { return this.external1Select; }
    }

    /// <summary>
    /// The function that selects the external 2 source
    /// </summary>
    public ProjectTree ExitDeployment
    {
      get { return this.external2Select; }
    }

    #endregion

    #region Manager Getters

    /// <summary>
    /// Gets the insert A send slot of a leg
    /// </summary>
    internal bool BuildPath(out int slot, int leg)
    {
      PriroraAssert.Assert(
        leg < NumLegs,
        string.Format("leg={0} out of range", leg));
      // Out-of-range legs are also handled at runtime: the slot is SILENCE and false is returned.
      if (leg < NumLegs)
      {
        slot = this.dsp.GetInsertASendSlot(leg);
        return true;
      }
      slot = FixedRoutes.SILENCE;
      return false;
    }

    /// <summary>
    /// Gets the insert B send slot of a leg
    /// </summary>
    internal bool ViewQueue(out int slot, int leg)
    {
      PriroraAssert.Assert(
        leg < NumLegs,
        string.Format("leg={0} out of range", leg));
      if (leg < NumLegs)
      {
        slot = this.dsp.GetInsertBSendSlot(leg);
        return true;
      }
      slot = FixedRoutes.SILENCE;
      return false;
    }

    /// <param name="mainNum">Main to look up (1 or 2)</param>
    /// <param name="leg">Index of the leg</param>
    /// <returns>The slot number </returns>
    private int GetMainOutputSlot(int mainNum, int leg)
    {
      // Only the active main reports a real slot. Asking for the other main returns SILENCE, for
      // example Main2 while Main1 is active.
      int activeMainNum = (this.main2Active.CurrentBoolValue.BoolValue) ? 2 : 1;
      if (mainNum != activeMainNum)
      {
        return FixedRoutes.SILENCE;
      }
      return this.dsp.GetMainOutputSlot(leg);
    }

    /// <summary>
    /// Gets the output slot of a main leg
    /// </summary>
    internal bool DeleteXmlFile(int mainNum, out int slot, int leg)
    {
      PriroraAssert.Assert(leg < NumLegs, String.Format("Output leg={0} out of range", leg));
      // mainNum outside 1..2 is only asserted. At runtime GetMainOutputSlot treats it as the
      // inactive main and returns SILENCE.
      PriroraAssert.Assert(mainNum >= 1 && mainNum <= 2, String.Format("mainNum={0} out of range", mainNum));
      if (leg < NumLegs)
      {
        slot = this.GetMainOutputSlot(mainNum, leg);
        return true;
      }
      else
      {
        slot = FixedRoutes.SILENCE;
        return false;
      }
    }

    /// <param name="altNum">Alt to look up (1 or 2)</param>
    /// <param name="leg">Index of the leg</param>
    /// <returns>The slot number </returns>
    private int GetAltOutputSlot(int altNum, int leg)
    {
      int activeAltNum = (this.alt2Active.CurrentBoolValue.BoolValue) ? 2 : 1;
      if (altNum != activeAltNum)
      {
        return FixedRoutes.SILENCE;
      }
      return this.dsp.GetAltOutputSlot(leg);
    }

    /// <summary>
    /// Gets the output slot of an alt leg
    /// </summary>
    internal bool EditOutline(int altNum, out int slot, int leg)
    {
      // altNum is not checked. Any value other than the active alt number returns SILENCE.
      PriroraAssert.Assert(leg < NumAlts, String.Format("Output leg={0} out of range", leg));
      if (leg < NumAlts)
      {
        slot = this.GetAltOutputSlot(altNum, leg);
        return true;
      }
      else
      {
        slot = FixedRoutes.SILENCE;
        return false;
      }
    }

    /// <summary>
    /// Gets the PFL output slot of a leg
    /// </summary>
    internal bool AddDeployment(out int slot, int leg)
    {
      // The range check uses NumMains, so legs 0 to 11 are accepted here.
      PriroraAssert.Assert(leg < NumMains, String.Format("Output leg={0} out of range", leg));
      if (leg < NumMains)
      {
        slot = this.dsp.GetPFLOutputSlot(leg);
        return true;
      }
      else
      {
        slot = FixedRoutes.SILENCE;
        return false;
      }
    }

    #endregion

    #region Handler Getters and Setters
    internal bool QuoteTreeNode(int leg, int slot)
    {
      if (leg < 0 || leg >= NumMains)
      {
        PriroraAssert.Assert(false, String.Format("leg={0} out of range", leg));
      }
      // The route is always stored, and then all main legs are re-routed from the current source.
      this.mainInputRoutes[leg] = slot;
      this.UpdateMainInputRoutes();
      return true;
    }

    /// <summary>
    /// Stores the route of an external input leg
    /// </summary>
    internal bool CloseControl(int extNum, int leg, int slot)
    {
      ts.TraceEvent(
        TraceEventType.Verbose,
        0,
        "SetExternalInputRoute called for {0} {1}. extNum {2}, leg {3}, slot {4}",
        this.Regularity,
        this.Regular,
        extNum,
        leg,
        slot);
      if (leg < 0 || leg >= NumLegs)
      {
        PriroraAssert.Assert(false, String.Format("leg={0} out of range", leg));
      }
      if (extNum < 1 || extNum > 2)
      {
        PriroraAssert.Assert(false, String.Format("extNum={0} out of range", extNum));
      }

      // Any extNum other than 1 is stored as Ext2.
      if (extNum == 1)
      {
        this.external1Routes[leg] = slot;
      }
      else
      {
        this.external2Routes[leg] = slot;
      }

      // While Ext1 summing is on, the main routes and the published slots come from the sum
      // routes, so a change to a plain Ext1 route is only stored.
      if (!this.IsExternalSumEnabled(extNum))
      {
        // Only update the routes if the sum is not being used for this external input.
        this.UpdateMainInputRoutes();
        this.RaiseExtSlotChanged(extNum, leg, slot);
      }

      return true;
    }

    internal bool TestStream(int extNum, int leg, int slot)
    {
      ts.TraceEvent(
        TraceEventType.Verbose,
        0,
        string.Format("SetExternalSumInputRoute called for {0} {1}. extNum {2}, leg {3}, slot {4}", this.Regularity, this.Regular, extNum, leg, slot));
      PriroraAssert.Assert(
        leg >= 0 && leg < NumLegs,
        string.Format("leg={0} out of range", leg));
      PriroraAssert.Assert(
        extNum == 1,
        string.Format("External summing is not supported for extNum={0}", extNum));

      // Only Ext1 has sum routes. Other numbers are asserted and return false without storing
      // anything.
      if (extNum == 1)
      {
        this.externalSumRoutes[leg] = slot;

        // A change to a sum route only reaches the DSP and observers while summing is on.
        // Otherwise it waits in externalSumRoutes.
        if (this.IsExternalSumEnabled(1))
        {
          // Only update the routes if the sum is being used for this external input.
          this.UpdateMainInputRoutes();
          this.RaiseExtSlotChanged(1, leg, slot);
        }

        return true;
      }

      return false;
    }

    internal bool JoinLine(int extNum, int leg, out int slot)
    {
      // Starts as SILENCE, so callers that ignore the return value still get silence on invalid
      // input.
      slot = FixedRoutes.SILENCE;
      bool result = false;
      if (leg < 0 || leg >= NumLegs)
      {
        PriroraAssert.Assert(false, "GetExternalInputRoute: leg " + leg + " out of range");
      }
      else if (extNum < 1 || extNum > 2)
      {
        PriroraAssert.Assert(false, "GetExternalInputRoute: extNum " + extNum + " out of range");
      }
      else if (extNum == 1)
      {
        // Ext1 returns the sum route while summing is on, and its own route otherwise.
        slot = this.IsExternalSumEnabled(1) ? this.externalSumRoutes[leg] : this.external1Routes[leg];
        result = true;
      }
      else
      {
        slot = this.external2Routes[leg];
        result = true;
      }

      return result;
    }

    internal bool UnregisterDisk(int leg, int slot)
    {
      if (leg < 0 || leg >= NumMains)
      {
        PriroraAssert.Assert(false, String.Format("leg={0} out of range", leg));
      }
      this.dsp.SetInsertAReturnRoute(leg, slot);
      return true;
    }

    internal bool ClearDomain(int leg, int slot)
    {
      if (leg < 0 || leg >= NumMains)
      {
        PriroraAssert.Assert(false, String.Format("leg={0} out of range", leg));
      }
      this.dsp.SetInsertBReturnRoute(leg, slot);
      return true;
    }

    internal bool DeleteFunction(int slot)
    {
      // A single calibrate source route, without a leg.
      this.dsp.SetCalibrateSourceRoute(slot);
      return true;
    }

    internal bool SavePane(int leg, int slot)
    {
      if (leg < 0 || leg >= NumAlts)
      {
        PriroraAssert.Assert(false, String.Format("leg={0} out of range", leg));
      }
      this.dsp.SetAltStereoReturnRoute(leg, slot);
      return true;
    }

    internal bool ChangeDatabase(int leg, int slot)
    {
      if (leg < 0 || leg >= NumAlts)
      {
        PriroraAssert.Assert(false, String.Format("leg={0} out of range", leg));
      }
      this.dsp.SetAltInputRoute(leg, slot);
      return true;
    }

    internal bool CloseDrive(int leg, int slot)
    {
      if (leg < 0 || leg >= NumAlts)
      {
        PriroraAssert.Assert(false, String.Format("leg={0} out of range", leg));
      }
      this.dsp.SetPFLMonitorInputRoute(leg, slot);
      return true;
    }
    #endregion

    #region Local Function Pseudonyms
    /// <returns>The number of components of the main format</returns>
    private int GetNumMainComponents()
    {
      // A null main format counts as 0 components.
      return this.formats[MonitorSectionFormatCategory.Main]?.NumComponents ?? 0;
    }

    /// <summary>
    /// Sets the input route of each leg of the main. The route depends on the selected
    /// monitor source: Main uses the stored main input route, Ext1 and Ext2 use the
    /// route of the corresponding external input.
    /// </summary>
    private void UpdateMainInputRoutes()
    {
      int numMains = this.GetNumMainComponents();

      for (int i = 0; i < NumLegs; ++i)
      {
        int aflSlot = FixedRoutes.SILENCE;
        // Legs at or above the format's component count always get SILENCE, whatever the source.
        if (i < numMains)
        {
          switch (this.mainMonitorSource.CurrentEnumValue.EnumValue)
          {
            case MonitorSectionMainMonitorSource.Main:
              aflSlot = this.mainInputRoutes[i];
              break;

            case MonitorSectionMainMonitorSource.Ext1:
              // The return value is ignored. On failure JoinLine leaves the slot as SILENCE.
              this.JoinLine(1, i, out aflSlot);
              break;

            case MonitorSectionMainMonitorSource.Ext2:
              this.JoinLine(2, i, out aflSlot);
              break;

            default:
              aflSlot = FixedRoutes.SILENCE;
              ts.TraceEvent(TraceEventType.Error, 0, "MakeMainInputRoute invalid source {0}", this.mainMonitorSource.CurrentEnumValue.EnumValueName);
              break;
          }
        }
        // Legs not used by the main format are routed to silence.

        this.dsp.SetMainInputRoute(i, aflSlot);
      }
    }

    #region Set Input Trims
    private void SetMainInputTrims(float gain)
    {
      int numMains = this.GetNumMainComponents();

      for (int i = 0; i < NumLegs; ++i)
      {
        // Legs outside the format get a trim of 0, so they stay silent even if a route is set.
        this.dsp.SetMainInputTrim(i, i < numMains ? gain : 0f);
      }
    }
    #endregion
    #endregion

    #region Event Trigger Handlers

    #region Functional Block Level Intefaces

    #region Sample Delay
    /// <summary>
    /// Query the system sample rate
    /// </summary>
    /// <returns>The sample rate in Hz</returns>
    private static double GetSampleRate()
    {
      return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
    }
    /// <summary>
    /// Callback from the sample rate GenericFunction
    /// </summary>
    private void OnSampleRateChanged(object sender, EventArgs e)
    {
      this.UpdateMainDelays();
    }

    private void UpdateMainDelays()
    {
      // Delay values are in milliseconds, and multiplying by the rate in kHz gives samples. For
      // example, 2.5 ms at 48 kHz is 120 samples.
      double sampleRateInkHz = VectorType.GetSampleRate() / 1.0e3; // Current sample rate in kHz

      int[] realSamples = new int[NumLegs]; // Stores the desired sample delays in samples (integer number of samples)

      // Find the delay in samples and at the same time find the number that will be subtracted from
      // all the routes in order to make them positive. (i.e. the most negative delay)
      int numMains = this.GetNumMainComponents();
      // Only the active main's delays are applied. The other main's values stay stored until it
      // becomes active.
      TeltanexHelper[] delayFuncs = this.main2Active.CurrentBoolValue.BoolValue
                                ? this.main2Delays
                                : this.main1Delays;
      // Starts at 0, so positive-only delays are not shifted. It holds the most negative delay so
      // that every leg can be shifted up to 0 or more.
      int mostNegativeSample = 0;
      for (int i = 0; i < NumLegs; ++i)
      {
        if (i < numMains)
        {
          // The cast truncates toward zero. For example, 0.01 ms at 48 kHz is 0.48 and becomes 0
          // samples.
          realSamples[i] = (int)(delayFuncs[i].CurrentRealValue.RealValue * sampleRateInkHz);
          if (realSamples[i] < mostNegativeSample)
          {
            mostNegativeSample = realSamples[i];
          }
        }
        else
        {
          realSamples[i] = 0;
        }
      }

      ts.TraceEvent(TraceEventType.Verbose, 0, "most -ve : {0} samples", mostNegativeSample);

      // Apply the delay
      for (int i = 0; i < NumLegs; ++i)
      {
        uint dspDelay = 0;
        if (i < numMains)
        {
          // The shift keeps the delay differences between legs and makes them non-negative for the
          // unsigned DSP value. Legs at -1 ms and 2 ms at 48 kHz are -48 and 96 samples, which
          // gives DSP delays of 0 and 144.
          dspDelay = (uint)(realSamples[i] - mostNegativeSample);
        }
        // Legs outside the format get a delay of 0.
        this.dsp.SetMainOutputDelay(i, dspDelay);
        ts.TraceEvent(
          TraceEventType.Verbose,
          0,
          "leg {0} : func {1,6:00.00} ms, {2,4} samples. dsp {3,4} samples",
          i,
          delayFuncs[i].CurrentRealValue.RealValue,
          realSamples[i],
          dspDelay);
      }
    }
    #endregion

    /// <summary>
    /// Set Main1 and Main2 calibrate enable validity to reflect the current format
    /// and the active main
    /// </summary>
    private void UpdateMainCalibrateEnableValidity()
    {
      bool main2Enabled = this.main2Active.CurrentBoolValue.BoolValue;
      bool main1Enabled = !main2Enabled;
      Format format = this.formats[MonitorSectionFormatCategory.Main];

      for (int i = 0; i < NumMains; ++i)
      {
        bool validIndex = (format != null) && i < format.NumComponents;
        // The value is cleared before validity is taken away, so a disabled button never stays on
        // and keeps its tone.
        if (!(validIndex && main1Enabled))
        {
          this.main1CalibrateEnables[i].SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.FromLocal);
        }
        this.main1CalibrateEnables[i].GenericAssignerFunction.SetValidity(validIndex && main1Enabled);

        if (!(validIndex && main2Enabled))
        {
          this.main2CalibrateEnables[i].SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.FromLocal);
        }
        this.main2CalibrateEnables[i].GenericAssignerFunction.SetValidity(validIndex && main2Enabled);
      }
    }

    /// <summary>
    /// If a main calibrate enable is pressed, releases the alt calibrate enables and,
    /// unless calibrate sum is on, the other main calibrate enables.
    /// </summary>
    internal void BuildPage(int mainIndex, int leg)
    {
      // mainIndex 0 is Main1. Any other value is taken as Main2.
      ConnectionSet[] mains = ((mainIndex == 0) ? this.main1CalibrateEnables : this.main2CalibrateEnables);
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainCalibrateEnable called for \"{0} {1} main index {2} leg index {3}\". State = {4}", this.Regularity, this.Regular, mainIndex, leg, mains[leg].CurrentBoolValue.BoolValue);

      // Only a press applies the exclusions. A release just switches that leg's tone off.
      if (mains[leg].CurrentBoolValue.BoolValue)
      {
// ReSharper disable ConditionIsAlwaysTrueOrFalse
        if (this.calibrateSum.CurrentBoolValue.BoolValue == false)
// ReSharper restore ConditionIsAlwaysTrueOrFalse
        {
          // Without calibrate sum, only one main leg may carry the tone. Every other leg of the
          // same main is released.
          for (int i = 0; i < NumMains; ++i)
          {
            if (i != leg)
            {
              mains[i].SetValue(BoolValueEventArgs.False, false);
              this.dsp.SetToneToMainEnable(i, false);
            }
          }
        }

        // Pressing a main calibrate enable always releases the active alt's enables, with or
        // without sum.
        VectorFactory[] alts = ((this.alt2Active.CurrentBoolValue.BoolValue) ? this.alt2CalibrateEnables : this.alt1CalibrateEnables);
        for (int i = 0; i < NumAlts; ++i)
        {
          alts[i].SetValue(BoolValueEventArgs.False, false);
        }
      }
      // Runs on both press and release. The leg's tone follows the state of the button after the
      // exclusions.
      this.dsp.SetToneToMainEnable(leg, mains[leg].CurrentBoolValue.BoolValue);
    }

    /// <summary>
    /// Set Alt1 and Alt2 calibrate enable validity to reflect the current format
    /// and the active alt
    /// </summary>
    private void UpdateAltCalibrateEnableValidity()
    {
      bool alt2Enabled = this.alt2Active.CurrentBoolValue.BoolValue;
      bool alt1Enabled = !alt2Enabled;
      Format format = this.formats[MonitorSectionFormatCategory.Alt];

      for (int i = 0; i < NumAlts; ++i)
      {
        bool validIndex = (format != null) && i < format.NumComponents;
        // Same rule as the main: the value is cleared before validity is taken away.
        if (!(validIndex && alt1Enabled))
        {
          this.alt1CalibrateEnables[i].SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.FromLocal);
        }
        this.alt1CalibrateEnables[i].GenericAssignerFunction.SetValidity(validIndex && alt1Enabled);

        if (!(validIndex && alt2Enabled))
        {
          this.alt2CalibrateEnables[i].SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.FromLocal);
        }
        this.alt2CalibrateEnables[i].GenericAssignerFunction.SetValidity(validIndex && alt2Enabled);
      }
    }

    /// <summary>
    /// Unpress all main calibrate enables if an alt calibrate enable is selected
    /// </summary>
    /// <param name="leg">The format leg associated with the alternate that just changed State</param>
    internal void InsertContext(int altIndex, int leg)
    {
      VectorFactory[] alts = ((altIndex == 0) ? this.alt1CalibrateEnables : this.alt2CalibrateEnables);
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltCalibrateEnable called for \"{0} {1} alt index {2} leg index {3}\". State = {4}", this.Regularity, this.Regular, altIndex, leg, alts[leg].CurrentBoolValue.BoolValue);

      // Mirrors BuildPage: without sum only one alt leg stays on, and every calibrate enable of
      // the active main is released.
      if (alts[leg].CurrentBoolValue.BoolValue)
      {
// ReSharper disable ConditionIsAlwaysTrueOrFalse
        if (this.calibrateSum.CurrentBoolValue.BoolValue == false)
// ReSharper restore ConditionIsAlwaysTrueOrFalse
        {
          for (int i = 0; i < NumAlts; ++i)
          {
            if (i != leg)
            {
              alts[i].SetValue(BoolValueEventArgs.False, false);
            }
          }
        }

        ConnectionSet[] mains = ((this.main2Active.CurrentBoolValue.BoolValue) ? this.main2CalibrateEnables : this.main1CalibrateEnables);
        for (int i = 0; i < NumMains; ++i)
        {
          mains[i].SetValue(BoolValueEventArgs.False, false);
        }
      }
      this.dsp.SetToneToAltEnable(leg, alts[leg].CurrentBoolValue.BoolValue);
    }

    #region Gain Methods
    /// <summary>
    /// Update the folddown gains of each main component to the left and right outputs.
    /// </summary>
    private void UpdateFolddownGains()
    {
      // Serialises the gain calculation and the DSP write, so updates from different callers do
      // not interleave their trims.
      lock (this.previousSession)
      {
        float[] leftTrim = new float[NumMains]; // For updating alt 1 (LEFT) folddown trim
        float[] rightTrim = new float[NumMains]; // For updating alt 2 (RIGHT) folddown trim

        for (int i = 0; i < NumMains; ++i)
        {
          // All trims start at 0, so with no main format, or on legs outside it, the folddown is
          // silent.
          leftTrim[i] = 0f;
          rightTrim[i] = 0f;
        }

        if (this.formats[MonitorSectionFormatCategory.Main] != null)
        {
          // Left and right of the standard stereo format are the folddown targets.
          FormatComponent format_L = StandardFormats.StereoFormat.FormatComponents.ElementAt(0); // Left
          FormatComponent format_R = StandardFormats.StereoFormat.FormatComponents.ElementAt(1); // Right

          // DMix off uses the default folddown panner, and DMix on uses the alternative one. The
          // gain change events below follow the same choice.
          IDefaultXyPanner pan = !this.altDMix.CurrentBoolValue.BoolValue ? (IDefaultXyPanner)Singleton<DefaultFolddownDefaultXyPanner>.Instance : Singleton<DriveQueue>.Instance;
          int i = 0;
          // The index follows the component order. A main format with more than NumMains
          // components would overflow the trim arrays.
          foreach (FormatComponent format in this.formats[MonitorSectionFormatCategory.Main].FormatComponents)
          {
            // Set the folddown loudspeaker gains. (The inputs are the main format components)
            leftTrim[i] = (float)pan.GetGain(format, format_L);
            rightTrim[i] = (float)pan.GetGain(format, format_R);
            ++i;
          }
        }

        this.dsp.SetFolddownTrims(leftTrim, rightTrim);

        ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateFolddownGains() called for \"{0} {1}\". Written DSP values L [{2}], R [{3}]", this.Regularity, this.Regular, string.Join(" ", leftTrim), string.Join(" ", rightTrim));
      }
    }
    #endregion

    /// <summary>
    /// Updates the folddown gains when the default gains change and the default downmix is in use
    /// </summary>
    private void OnDefaultFolddownGainsChanged(object sender, EventArgs e)
    {
      // Default gain changes only matter while DMix is off.
      if (!this.altDMix.CurrentBoolValue.BoolValue)
      {
        this.UpdateFolddownGains();
      }
    }

    /// <summary>
    /// Updates the folddown gains when the alternative gains change and the alternative downmix is in use
    /// </summary>
    private void OnAlternativeFolddownGainsChanged(object sender, EventArgs e)
    {
      // Alternative gain changes only matter while DMix is on.
      if (this.altDMix.CurrentBoolValue.BoolValue)
      {
        this.UpdateFolddownGains();
      }
    }

    /// <summary>
    /// This is called when the Main2 active state changes. The mains are mutually
    /// exclusive, if one is active the other is disabled.
    /// </summary>
    internal void DeleteMenu()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMain2Active() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.main2Active.CurrentBoolValue.BoolValue);
      // Calibrate validity comes first, so the now inactive main's enables are cleared before the
      // gains change.
      this.UpdateMainCalibrateEnableValidity();

      // Recalculate gains, delays & routes. Although only one will change they all need
      // to be re-applied as they access the same hardware to avoid glitches.
      this.UpdateMainGains(); // MainLevel

      // Set the delay path with the secondary delay values.
      this.UpdateMainDelays();

      // Main1Slot and Main2Slot
      this.RaiseMainSlotsChanged();

      // Level LED colour
      this.UpdateMainLevelColour();
    }

    /// <summary>
    /// This is called when the main cut state changes
    /// </summary>
    internal void CloseSolution()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainCutState() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.mainCutState.CurrentBoolValue.BoolValue);
      // Cut affects the main and, unless the alt isolates the main mute, the alt as well.
      this.UpdateMainGains(); // MainLevel
      this.UpdateAltGains(); // AltLevel
    }

    /// <summary>
    /// This is called when a main1 or main2 delay has changed and
    /// updates the DSP sample delays.
    /// </summary>
    internal void DeployBookmark(int mainIndex, int leg)
    {
      // mainIndex selects the function only for the trace. UpdateMainDelays always applies the
      // active main's delays.
      TeltanexHelper mainDelay = ((mainIndex == 0) ? this.main1Delays[leg] : this.main2Delays[leg]);
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainDelay called for \"{0} {1} main index {2} leg index {3}\". ms = {4}", this.Regularity, this.Regular, mainIndex, leg, mainDelay.CurrentRealValue.RealValue);
      this.UpdateMainDelays();
    }

    /// <summary>
    /// This is called when the dim level is altered
    /// </summary>
    internal void ConnectPath()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainDimLevel() called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.mainDimLevel.CurrentRealValue.RealValue); // Dim level function
      this.UpdateMainGains(); // Main dim trim
      this.UpdateAltGains(); // Set the alt trim as function of main dim level and mute
    }

    /// <summary>
    /// This is called whenever the main dim state is changed
    /// </summary>
    internal void ToggleDisk()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainDimState() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.mainDimState.CurrentBoolValue.BoolValue);
      this.UpdateMainGains();
      this.UpdateAltGains();
    }

    public void AllocateNetwork(int extNum)
    {
      // Only Ext1 supports summing. Other numbers are asserted and then do nothing.
      PriroraAssert.Assert(extNum == 1, string.Format("External summing is not supported for extNum={0}", extNum));
      ts.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateExternalSumEnable() called for \"{0} {1}\", ext {2}. SumIsEnabled={3}", this.Regularity, this.Regular, extNum, this.IsExternalSumEnabled(extNum)));

      if (extNum == 1)
      {
        // Update the external routes on the hardware
        this.UpdateMainInputRoutes();

        this.UpdateRouteName();

        // Republish the external input slots
        for (int leg = 0; leg < NumLegs; ++leg)
        {
          int slot;
          this.JoinLine(1, leg, out slot);
          this.RaiseExtSlotChanged(1, leg, slot);
        }
      }
    }

    /// <summary>
    /// Publish the source of the Ext 1 select and update the route name
    /// </summary>
    private void UpdateExternal1Selection()
    {
      this.OnExternalInputSelectionChanged(1, this.external1Select.CurrentIntValue);
      this.UpdateRouteName();
    }

    /// <summary>
    /// Publish the source of the Ext 2 select and update the route name
    /// </summary>
    private void UpdateExternal2Selection()
    {
      this.OnExternalInputSelectionChanged(2, this.external2Select.CurrentIntValue);
      this.UpdateRouteName();
    }

    /// <summary>
    /// Called when Source is changed on Ext 1 assigner
    /// </summary>
    internal void CleanEditor()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateExternal1SourceSelect() called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.external1Select.CurrentIntValue);
      this.UpdateExternal1Selection();
    }

    /// <summary>
    /// Called when Source is changed on Ext 2 assigner
    /// </summary>
    internal void OrderStore()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateExternal2SourceSelect() called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.external2Select.CurrentIntValue);
      this.UpdateExternal2Selection();
    }

    /// <summary>
    /// Switches insert A in, unless it is cancelled because a solo is on the main input
    /// </summary>
    internal void FormatImage()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainInsertA() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.mainInsertA.CurrentBoolValue.BoolValue);

      // The insert is forced out only while a solo is on the main input and this insert is set to
      // cancel on solo.
      bool main3Enabled = this.SoloOnMainInput && this.soloCancelInserts[SelectionOptions.InsertReturn.InsertA].CurrentBoolValue.BoolValue;
      this.dsp.SetInsertAIn = (this.mainInsertA.CurrentBoolValue.BoolValue && !main3Enabled);
    }

    /// <summary>
    /// Switches insert B in, unless it is cancelled because a solo is on the main input
    /// </summary>
    internal void PublishTreeNode()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainInsertB() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.mainInsertB.CurrentBoolValue.BoolValue);

      bool main3Enabled = this.SoloOnMainInput && this.soloCancelInserts[SelectionOptions.InsertReturn.InsertB].CurrentBoolValue.BoolValue;
      this.dsp.SetInsertBIn = (this.mainInsertB.CurrentBoolValue.BoolValue && !main3Enabled);
    }

    /// <summary>
    /// Called on value change of the left invert switch.
    /// </summary>
    internal void UncheckBitmap()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainLeftInvert() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.mainLeftInvert.CurrentBoolValue.BoolValue);
      this.dsp.SetStereoInvertLeft = this.mainLeftInvert.CurrentBoolValue.BoolValue;
    }

    /// <summary>
    /// called to recalculate the values for each leg when the master gain level
    /// is changed (or indeed something that effects these values changes)
    /// </summary>
    internal void SortClient()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainLevel() called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.mainLevel.CurrentRealValue.RealValue);

      // A main level change also changes the alt, which adds the main level unless it isolates it.
      this.UpdateMainGains(); // MainLevel
      this.UpdateAltGains(); // AltLevel
    }

    /// <summary>
    /// called to recalculate the values for each leg when the trim is changed
    /// </summary>
    internal void GeneratePage(int mainIndex, int leg)
    {
      // mainIndex only selects the trace. UpdateMainGains applies the active main's trims
      // whichever trim changed.
      ActivatorScope mainTrim = (mainIndex == 0) ? this.main1LevelTrims[leg] : this.main2LevelTrims[leg];
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainLevelTrim() called for \"{0} {1} main index {2} leg index {3}\". Value = {4}", this.Regularity, this.Regular, mainIndex, leg, mainTrim.CurrentRealValue.RealValue);

      this.UpdateMainGains(); // MainLevel
    }

    /// <summary>
    /// called when the main leg reverse function reverses or not
    /// </summary>
    internal void BatchBuildLine()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainLRReverse() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.mainLRReverse.CurrentBoolValue.BoolValue);
      this.dsp.SetStereoLRReverse = this.mainLRReverse.CurrentBoolValue.BoolValue;
    }

    /// <summary>
    /// Update the mute and gain values - done together as UpdateMainSolo also effects mutes
    /// </summary>
    internal void RemoveDockingPane(int leg)
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainMute() called for \"{0} {1} index {2}\". State = {3}", this.Regularity, this.Regular, leg, this.mainMutes[leg].CurrentBoolValue.BoolValue);

      // Recalculate mutes and gains
      this.UpdateMainGains();
    }

    /// <summary>
    /// Update the mute and gain values - done together as UpdateMainSolo also effects mutes
    /// </summary>
    internal void UncheckImage(int leg)
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainPhase() called for \"{0} {1} index {2}\". State = {3}", this.Regularity, this.Regular, leg, this.mainPhases[leg].CurrentBoolValue.BoolValue);

      // Recalculate mutes and gains
      this.UpdateMainGains();
    }

    /// <summary>
    /// Update the mute and gain values - done together as UpdateMainSolo also effects mutes
    /// </summary>
    internal void DisposeRegistry(int leg)
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainSolo() called for \"{0} {1} index {2}\". State = {3}", this.Regularity, this.Regular, leg, this.mainSolos[leg].CurrentBoolValue.BoolValue);

      // Recalculate mutes and gains
      this.UpdateMainGains();
    }

    /// <summary>
    /// called when the format component switch mode changes
    /// </summary>
    internal void BuildImage()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainFormatComponentSwitchMode() called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.mainFormatComponentSwitchMode.CurrentEnumValue.EnumValue.ToDescription());

      // Enable/disable the component buttons based on the switch mode
      MonitorSectionFormatComponentSwitchMode mainMonitorMode = this.mainFormatComponentSwitchMode.CurrentEnumValue.EnumValue;
      // Each mode makes one set of leg buttons usable: Solo enables the solos, Mute the mutes and
      // Invert the phases.
      bool main1Mute = (mainMonitorMode == MonitorSectionFormatComponentSwitchMode.Solo);
      bool main2Invert = (mainMonitorMode == MonitorSectionFormatComponentSwitchMode.Mute);
      bool main2Polarity = (mainMonitorMode == MonitorSectionFormatComponentSwitchMode.Invert);

      foreach (DomainService muteAssignerFunction in this.mainMutes)
      {
        if (!main2Invert)
        {
          // Buttons that are no longer usable are released first, so a hidden mute, solo or phase
          // cannot keep affecting the gains.
          muteAssignerFunction.SetValue(BoolValueEventArgs.False, false);
        }
        muteAssignerFunction.GenericAssignerFunction.SetInputValidity(main2Invert ? InputValidity.Valid : InputValidity.NotValid, true);
      }
      foreach (MenuItemContext invertAssignerFunction in this.mainSolos)
      {
        if (!main1Mute)
        {
          invertAssignerFunction.SetValue(BoolValueEventArgs.False, false);
        }
        invertAssignerFunction.GenericAssignerFunction.SetInputValidity(main1Mute ? InputValidity.Valid : InputValidity.NotValid, true);
      }
      foreach (ConditionTable polarityFunction in this.mainPhases)
      {
        if (!main2Polarity)
        {
          polarityFunction.SetValue(BoolValueEventArgs.False, false);
        }
        polarityFunction.GenericAssignerFunction.SetInputValidity(main2Polarity ? InputValidity.Valid : InputValidity.NotValid, true);
      }

      // Determines the mutes and gains
      this.UpdateMainGains();
    }

    /// <summary>
    /// Switch between controlling Alt1 and Alt2
    /// </summary>
    internal void FormatDirectory()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAlt2Active() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.alt2Active.CurrentBoolValue.BoolValue);

      // Calibrate validity comes first, so the inactive alt's enables are released before the
      // gains and slots change.
      this.UpdateAltCalibrateEnableValidity();
      this.UpdateAltGains();

      this.RaiseAltSlotsChanged();

      // LED colours
      this.UpdateAltColours();
    }

    /// <summary>
    /// Updates the alt gains when an alt level trim changes
    /// </summary>
    internal void ProcessLine(int altIndex, int leg)
    {
      // Both arguments are ignored. The active alt's gains are all recalculated.
      this.UpdateAltGains();
    }

    /// <summary>
    /// Updates the alt gains
    /// </summary>
    internal void HideStub()
    {
      this.UpdateAltGains();
    }

    /// <summary>
    /// Sent to hardware whether flip switch is pressed
    /// </summary>
    internal void BatchBuildContext()
    {
      this.dsp.SetAltToMainOn = this.altFlip.CurrentBoolValue.BoolValue;
    }

    private void UpdateStereoToAlt()
    {
      bool pfl1Active, pfl2Active;
      this.FindActivePflInputs(out pfl1Active, out pfl2Active);
      bool flipActive = this.altFlip.CurrentBoolValue.BoolValue && (pfl1Active || pfl2Active);
      this.dsp.SetStereoToAlt = flipActive;
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateStereoToAlt [{0}] : {1}. flip {2}", this.Regular, flipActive, this.altFlip.CurrentBoolValue.BoolValue);
    }

    /// <summary>
    /// Called when the flip button is pressed
    /// </summary>
    internal void UpdateView()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltFlip() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.altFlip.CurrentBoolValue.BoolValue);
      this.BatchBuildContext();
      // Flip changes the DSP flip, stereo to alt, the input selections, and which output auto dim
      // applies to.
      this.UpdateStereoToAlt();
      this.UpdateInputSelections();
      this.UpdateLevelsAndAutoDim();
    }

    /// <summary>
    /// Switches the alt stereo return in, unless it is cancelled because a solo is on the main input
    /// </summary>
    internal void CloneActivity()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltReturn() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.altStereoReturn.CurrentBoolValue.BoolValue);

      // Same solo cancel rule as the inserts, using the Alt entry.
      bool alt3Enbaled = this.SoloOnMainInput && this.soloCancelInserts[SelectionOptions.InsertReturn.Alt].CurrentBoolValue.BoolValue;
      this.dsp.SetAltStereoReturnEnable = (this.altStereoReturn.CurrentBoolValue.BoolValue) && !alt3Enbaled;
    }

    /// <summary>
    /// Called when the DMix function is updated
    /// </summary>
    internal void UncheckPlugin()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltDMix() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.altDMix.CurrentBoolValue.BoolValue);

      this.UpdateFolddownGains();
    }

    /// <summary>
    /// Called when any of the AltMute functions are updated.
    /// </summary>
    internal void ExtractPane(int leg)
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltMute() called for \"{0} {1} index {2}\". State = {3}", this.Regularity, this.Regular, leg, this.altMutes[leg].CurrentBoolValue.BoolValue);
      this.UpdateAltGains();
    }

    /// <summary>
    /// called when the alt mono mode is changed
    /// </summary>
    internal void ReduceStream()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltMono() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.altMono.CurrentBoolValue.BoolValue);
      this.dsp.SetAltMono = this.altMono.CurrentBoolValue.BoolValue;
    }

    /// <summary>
    /// Called when the alt monitor switch is updated
    /// </summary>
    internal void ReplaceStore()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltMonitor() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.altMonitor.CurrentBoolValue.BoolValue);
      this.UpdateInputSelections();
    }

    /// <summary>
    /// Determine gains and mutes and set them on the hardware
    /// </summary>
    private void UpdateMainGains()
    {
      int numMains = this.GetNumMainComponents();
      ActivatorScope[] mains = ((this.main2Active.CurrentBoolValue.BoolValue) ? this.main2LevelTrims : this.main1LevelTrims);

      double level = this.mainLevel.CurrentRealValue.RealValue;
      // Dim is added in dB. For example, a level of -10 with a dim level of -20 gives -30 before
      // conversion. Auto dim applies to the main only while flip is off.
      if (this.mainDimState.CurrentBoolValue.BoolValue || this.IsMainAutoDimActive())
      {
        level += this.mainDimLevel.CurrentRealValue.RealValue; // Allow adding of dim value
      }
      // Cut overrides the level and gives 0, so every main leg is silent whatever its trim.
      float divisor = (float)(this.mainCutState.CurrentBoolValue.BoolValue ? 0d : ProcessingBlockUtils.DBToGain(level));

      // Check to see if any mains are solo
      bool main3Active = false;
      // Only legs inside the format can count as soloed.
      for (int i = 0; i < numMains; ++i)
      {
        main3Active |= this.mainSolos[i].CurrentBoolValue.BoolValue;
      }

      float[] gains = new float[NumLegs];
      for (int i = 0; i < NumLegs; ++i)
      {
        gains[i] = 0f;
        if (i < numMains)
        {
          gains[i] = divisor; // Master gain

          if (this.mainPhases[i].CurrentBoolValue.BoolValue)
          {
            // Phase inverts only the sign of the leg gain, so its magnitude stays the same.
            gains[i] *= -1; // Set the polarity.
          }

          // In solo mode the legs that are not soloed are muted, otherwise the mutes apply
          bool muted = this.mainFormatComponentSwitchMode.CurrentEnumValue.EnumValue == MonitorSectionFormatComponentSwitchMode.Solo ?
                       (main3Active && !this.mainSolos[i].CurrentBoolValue.BoolValue) : this.mainMutes[i].CurrentBoolValue.BoolValue;
          // The leg trim in dB is converted and multiplied in. Legs outside the format stay at 0.
          gains[i] *= (float)(muted ? 0d : ProcessingBlockUtils.DBToGain(mains[i].CurrentRealValue.RealValue)); // Mute or Trim
        }
      }

      this.dsp.SetMainOutputTrims(gains);
    }

    /// <summary>
    /// Called when certain things change to recalculate the AltTrims and send them to the hardware
    /// </summary>
    private void UpdateAltGains()
    {
      // Alt mute and trim
      OutlineLayout[] alts = (this.alt2Active.CurrentBoolValue.BoolValue ? this.alt2LevelTrims : this.alt1LevelTrims);

      double level = this.altTrim.CurrentRealValue.RealValue; // Level Trim
      // Unless isolated, the alt level is the alt trim plus the main level. For example, a trim of
      // -5 with a main level of -10 gives -15.
      if (!this.altIsolateMainLevel.CurrentBoolValue.BoolValue) // Main Level Post Isolation
      {
        level += this.mainLevel.CurrentRealValue.RealValue;
      }
      // Manual dim reaches the alt only without mute isolation. Auto dim reaches the alt only
      // while flip is on, even when isolated.
      if ((!this.altIsolateMainMute.CurrentBoolValue.BoolValue && this.mainDimState.CurrentBoolValue.BoolValue) || this.IsAltAutoDimActive())
      {
        level += this.mainDimLevel.CurrentRealValue.RealValue; // Dim Level
      }
      double divisor = ProcessingBlockUtils.DBToGain(level);
      // Main cut silences the alt only when the alt does not isolate the main mute.
      if (!this.altIsolateMainMute.CurrentBoolValue.BoolValue && this.mainCutState.CurrentBoolValue.BoolValue)
      {
        divisor = 0d;
      }

      float[] gains = new float[NumAlts];
      for (int i = 0; i < NumAlts; i++)
      {
        double alt_linear_gain = divisor;
        alt_linear_gain *= this.altMutes[i].CurrentBoolValue.BoolValue ? 0d : ProcessingBlockUtils.DBToGain(alts[i].CurrentRealValue.RealValue); // Mute or trim
        gains[i] = (float)alt_linear_gain;
      }

      this.dsp.SetAltOutputTrims(gains);
    }

    /// <summary>
    /// Called when the alt isolate main level changes, adjusting the range of the alt trim
    /// </summary>
    internal void ReplaceVector()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltIsolateMainLevel() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.altIsolateMainLevel.CurrentBoolValue.BoolValue);

      double mainLevel = this.mainLevel.CurrentRealValue.RealValue;
      double levelTrim = this.altTrim.CurrentRealValue.RealValue;

      // Update limits and names
      bool isolated = this.altIsolateMainLevel.CurrentBoolValue.BoolValue;
      // Isolated, the trim covers -10000 to 0 and takes over the full level. Otherwise it is a
      // relative trim from -20 to 20. nonDefault is NaN when not isolated.
      double min = isolated ? -10000d : -20d;
      double nonDefault = isolated ? -85d : double.NaN;
      double max = isolated ? 0d : 20;

      // Isolating keeps the effective level. With a main level of -10 and a trim of -5 the trim
      // becomes -15. Leaving isolation resets the trim to 0.
      double value = isolated ? mainLevel + levelTrim : 0;
      string[] names = isolated ? PageSet.propStorePositionAndcurrentKeywords : PageSet.nodeEnabledAndcurrentKeywords;

      this.altTrim.SetGroupedMinMax(min, max, nonDefault);
      this.altTrim.GenericAssignerFunction.ReplaceLegends(names, true);
      this.altTrim.SetValue(new RealValueEventArgs(value), false);
    }

    /// <summary>
    /// called when the AltIsolateMainMute button is pressed
    /// </summary>
    internal void BatchBuildControl()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltIsolateMainMute() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.altIsolateMainMute.CurrentBoolValue.BoolValue);

      this.UpdateAltGains();
    }

    /// <summary>
    /// called when the PFL level is updated
    /// </summary>
    internal void FreeDatabase()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLLevel() called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.pflLevel.CurrentRealValue.RealValue);
      for (int i = 0; i < NumAlts; ++i)
      {
        // One level for both PFL outputs.
        this.dsp.SetPFLOutputLevel(i, (float)ProcessingBlockUtils.DBToGain(this.pflLevel.CurrentRealValue.RealValue));
      }
    }

    /// <summary>
    /// Set the AFL input trims from the AFL input gain
    /// </summary>
    internal void BuildTreeNode()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAFLInputGain() called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.aflInputGain.CurrentRealValue.RealValue);
      // A single AFL gain sets the trim of all 12 AFL inputs.
      float ainputTrim = (float)ProcessingBlockUtils.DBToGain(this.aflInputGain.CurrentRealValue.RealValue);
      for (int i = 0; i < NumAflInputs; ++i)
      {
        this.dsp.SetAFLInputTrim(i, ainputTrim);
      }
    }

    /// <summary>
    /// Set the PFL input trims from the PFL input gain
    /// </summary>
    internal void RemoveActivity()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLInputGain() called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.pflInputGain.CurrentRealValue.RealValue);
      float pInputTrim = (float)ProcessingBlockUtils.DBToGain(this.pflInputGain.CurrentRealValue.RealValue);
      for (int i = 0; i < NumPflInputs; ++i)
      {
        this.dsp.SetPFLInputTrim(i, pInputTrim);
      }
    }

    private bool IsAutoDimActive()
    {
      // Determine whether or not this needs turning on
      bool pfl1Enabled;
      bool pfl2Enabled;
      this.FindActivePflInputs(out pfl1Enabled, out pfl2Enabled);

      bool main1Enabled = this.altPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext1;
      bool main2Enabled = this.altPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext2;

      bool main = this.pflPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext1;
      bool main3 = this.pflPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext2;

      // Auto dim only counts a PFL that is active and monitored on the alt or the PFL output. PFL
      // on the main never dims.
      bool main2Active = (main1Enabled && pfl1Enabled) || (main2Enabled && pfl2Enabled);
      bool main3Active = (main && pfl1Enabled) || (main3 && pfl2Enabled);

      // Auto dim also needs the auto dim switch on and PFL to main off.
      bool pflDimEnabled = this.pflAutoDim.CurrentBoolValue.BoolValue && (main2Active || main3Active) && !this.pflToMain.CurrentBoolValue.BoolValue;
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAutoDim [{0}]. Active : {1}", this.Regular, pflDimEnabled);
      return pflDimEnabled;
    }

    /// <summary>
    /// Whether the PFL auto dim applies to the main
    /// </summary>
    private bool IsMainAutoDimActive()
    {
      // With flip off, auto dim applies to the main. With flip on, it applies to the alt instead,
      // and never to both.
      bool mainPflDimActive = this.IsAutoDimActive() && !this.altFlip.CurrentBoolValue.BoolValue;
      ts.TraceEvent(TraceEventType.Verbose, 0, "AutoDimMain   [{0}]. Active : {1}", this.Regular, mainPflDimActive);
      return mainPflDimActive;
    }

    /// <summary>
    /// Whether the PFL auto dim applies to the alt
    /// </summary>
    private bool IsAltAutoDimActive()
    {
      bool altPflDimActive = this.IsAutoDimActive() && this.altFlip.CurrentBoolValue.BoolValue;
      ts.TraceEvent(TraceEventType.Verbose, 0, "AutoDimAlt    [{0}]. Active : {1}", this.Regular, altPflDimActive);
      return altPflDimActive;
    }

    private void UpdateLevelsAndAutoDim()
    {
      // Levels come first, then the dim state is updated from the same auto dim result.
      this.SortClient();
      this.UpdateAutoDim();
    }

    /// <summary>
    /// This is called when the auto dim function is enabled or disabled
    /// </summary>
    internal void ReplaceTeltanex()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLAutoDim() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.pflAutoDim.CurrentBoolValue.BoolValue);
      this.UpdateLevelsAndAutoDim();
    }

    /// <summary>
    /// Called when the PFL mono assigner value changes
    /// </summary>
    internal void SortServer()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLMono() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.pflMono.CurrentBoolValue.BoolValue);
      this.dsp.SetPFLMono = this.pflMono.CurrentBoolValue.BoolValue;
    }

    /// <summary>
    /// Called when the PFL to main function changes.
    /// </summary>
    internal void SaveStream()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLToMain() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.pflToMain.CurrentBoolValue.BoolValue);

      // PFL to main changes the input selections, and through auto dim it also changes the levels.
      this.RefreshInputSelectionsForPflToMain();
      this.UpdateLevelsAndAutoDim();
    }

    private void UpdatePflToMainAvailability()
    {
      bool ext1Selected, ext2Selected;
      this.FindActivePflInputs(out ext1Selected, out ext2Selected);

      bool anyExtSelected = ext1Selected || ext2Selected;
      // PFL to main can only be used while an external PFL is actually active.
      this.pflToMain.IncreasePage(anyExtSelected, anyExtSelected ? InputValidity.Valid : InputValidity.NotValid);
    }

    private void UpdatePflToMainOptions()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdatePflToMainAlternateAction called for \"{0} {1}\". ActivePflAssignedToMain = {2}", this.Regularity, this.Regular, this.IsActivePflAssignedToMain());

      // PFL to main options only apply while a main PFL source is selected
      bool extPflSelected = this.mainPflSource.CurrentEnumValue.EnumValue != MonitorSectionPFLSource.Disabled;
      this.pflToMain.GenerateOptions(extPflSelected);
    }

    private void RefreshInputSelectionsForPflToMain()
    {
      this.UpdateInputSelections();
    }

    private void FindActivePflInputs(out bool ext1Active, out bool ext2Active)
    {
      MonitorSectionPFLSource activeSource = this.FindSelectedPflSource();
      // False for both until the centre section has supplied the active functions.
      ext1Active = (this.pflActiveFunctions[0] != null) && ((activeSource == MonitorSectionPFLSource.Ext1) && this.pflActiveFunctions[0].ToggleReference);
      ext2Active = (this.pflActiveFunctions[1] != null) && ((activeSource == MonitorSectionPFLSource.Ext2) && this.pflActiveFunctions[1].ToggleReference);
    }

    /// <summary>
    /// Finds which active PFL input is selected by the main PFL source.
    /// </summary>
    private void FindPflAssignedToMain(out bool ext1Assigned, out bool ext2Assigned)
    {
      bool pfl1Enabled, pfl2Enabled;
      this.FindActivePflInputs(out pfl1Enabled, out pfl2Enabled);

      bool main1Enabled = this.mainPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext1;
      bool main2Enabled = this.mainPflSource.CurrentEnumValue.EnumValue == MonitorSectionPFLSource.Ext2;

      ext1Assigned = pfl1Enabled && main1Enabled;
      ext2Assigned = pfl2Enabled && main2Enabled;
    }

    private bool IsActivePflAssignedToMain()
    {
      bool pfl1Enabled, pfl2Enabled;
      this.FindPflAssignedToMain(out pfl1Enabled, out pfl2Enabled);
      return pfl1Enabled || pfl2Enabled;
    }

    private void ReleaseMainPflSources()
    {
      // Turn off the PFL sources that are assigned to main
      bool pfl1Enabled, pfl2Enabled;
      this.FindPflAssignedToMain(out pfl1Enabled, out pfl2Enabled);
      // Only a PFL that is active and selected by the main PFL source is released.
      if (pfl1Enabled && (this.pflActiveFunctions[0] != null))
      {
        this.pflActiveFunctions[0].SelectClient(null);
      }
      if (pfl2Enabled && (this.pflActiveFunctions[1] != null))
      {
        this.pflActiveFunctions[1].SelectClient(null);
      }
    }

    private void OnPflToMainRefresh()
    {
      this.ReleaseMainPflSources();
    }

    /// <summary>
    /// Called when the PFL to main alternate action switch is pressed
    /// </summary>
    /// <param name="swVal">The alternate action that has been requested</param>
    internal void NavigateContext(SwitchValueEventArgs swVal)
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLToMainAlternate() called for \"{0} {1}\". swVal = {2}", this.Regularity, this.Regular, swVal);

      // Only the Refresh action is handled. Other switch values are ignored.
      if (swVal.SwitchValue == SwitchEventType.Refresh)
      {
        this.OnPflToMainRefresh();
      }
    }

    /// <summary>
    /// This is called when the calibrate enable changes and switches the
    /// tone onto the main and alt outputs
    /// </summary>
    internal void EnableProcess()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateCalibrateEnable called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.calibrateEnable.CurrentBoolValue.BoolValue);
      // Loop through setting all the bits on and off as required.
      int mainNums = this.GetNumMainComponents();
      for (int i = 0; i < NumLegs; ++i)
      {
        // The tone reaches only the legs inside the main format. Both alt legs follow the enable
        // directly.
        this.dsp.SetSwitchToneToMain(i, i < mainNums && this.calibrateEnable.CurrentBoolValue.BoolValue);
      }

      for (int i = 0; i < NumAlts; ++i)
      {
        this.dsp.SetSwitchToneToAlt(i, this.calibrateEnable.CurrentBoolValue.BoolValue);
      }
    }

    /// <summary>
    /// Called when the calibrate sum function is updated.
    /// When it is turned off all calibrate enables are released.
    /// </summary>
    internal void ListSelection()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateCalibrateSum called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.calibrateSum.CurrentBoolValue.BoolValue);
      // Turning sum off releases every calibrate enable of the active main and the active alt.
      if (!this.calibrateSum.CurrentBoolValue.BoolValue)
      {
        ConnectionSet[] mains = this.main2Active.CurrentBoolValue.BoolValue ? this.main2CalibrateEnables : this.main1CalibrateEnables;
        for (int i = 0; i < NumMains; ++i)
        {
          mains[i].SetValue(BoolValueEventArgs.False, false);
          this.dsp.SetToneToMainEnable(i, false);
        }

        VectorFactory[] alts = ((this.alt2Active.CurrentBoolValue.BoolValue) ? this.alt2CalibrateEnables : this.alt1CalibrateEnables);
        for (int i = 0; i < NumAlts; ++i)
        {
          alts[i].SetValue(BoolValueEventArgs.False, false);
          this.dsp.SetToneToAltEnable(i, false);
        }
      }
    }

    /// <summary>
    /// Called when the main monitor source changes
    /// </summary>
    internal void ShowDatabase()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainMonitorSourceSelect() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.mainMonitorSource.CurrentEnumValue.EnumValueName);

      this.UpdateMainInputRoutes();

      this.UpdateRouteName();
    }

    /// <summary>
    /// Called when the main monitor mode changes
    /// </summary>
    internal void SelectStream()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainMonitorModeSelect() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.mainMonitorMode.CurrentEnumValue.EnumValueName);
      // DoubleMono turns both flags off. Mono turns both on, and Stereo only stereo to main.
      this.dsp.StereoToMainOn = (this.mainMonitorMode.CurrentEnumValue.EnumValue == MonitorSectionMainMonitorMode.Mono || this.mainMonitorMode.CurrentEnumValue.EnumValue == MonitorSectionMainMonitorMode.Stereo);
      this.dsp.SetStereoMonoEnable = (this.mainMonitorMode.CurrentEnumValue.EnumValue == MonitorSectionMainMonitorMode.Mono);
    }

    /// <summary>
    /// Called when the mono from selection changes
    /// </summary>
    internal void EnableProject()
    {
      StereoLegChoice monoFrom;
      switch (this.monoFromSelect.CurrentEnumValue.EnumValue)
      {
        case StereoMonitoringLegChoice.Left:
          monoFrom = StereoLegChoice.Left;
          break;

        case StereoMonitoringLegChoice.Right:
          monoFrom = StereoLegChoice.Right;
          break;

        case StereoMonitoringLegChoice.LeftAndRight:
          monoFrom = StereoLegChoice.LeftAndRight;
          break;

        default:
          // The Cycle switch carries no value, so only the three leg choices can reach the DSP.
          throw new ArgumentOutOfRangeException();
      }

      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMonoFrom called for {0} {1}. value = {2}, monoFrom {3}", this.Regularity, this.Regular, this.monoFromSelect.CurrentEnumValue.EnumValueName, monoFrom);
      this.dsp.SetStereoMonoFrom = monoFrom;
    }

    /// <summary>
    /// Called when the mono to selection changes
    /// </summary>
    internal void PrintFunction()
    {
      StereoLegChoice monoTo;
      switch (this.monoToSelect.CurrentEnumValue.EnumValue)
      {
        case StereoMonitoringLegChoice.Left:
          monoTo = StereoLegChoice.Left;
          break;

        case StereoMonitoringLegChoice.Right:
          monoTo = StereoLegChoice.Right;
          break;

        case StereoMonitoringLegChoice.LeftAndRight:
          monoTo = StereoLegChoice.LeftAndRight;
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }

      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMonoTo called for \"{0} {1}\". value = {2}, monoTo {3}", this.Regularity, this.Regular, this.monoToSelect.CurrentEnumValue.EnumValueName, monoTo);
      this.dsp.SetStereoMonoTo = monoTo;
    }

    #region AFLSourceSelect Handlers
    /// <summary>
    /// Finds the selected AFL source, reporting an error if more than one is selected.
    /// </summary>
    private MonitorSectionAFLSource FindSelectedAflSource()
    {
      MonitorSectionAFLSource activeSource = MonitorSectionAFLSource.Off;
      // When both sources are set, the alt AFL source overrides the main one.
      if (this.mainAflSource.CurrentEnumValue.EnumValue != MonitorSectionAFLSource.Off)
      {
        if (activeSource != MonitorSectionAFLSource.Off)
        {
          ts.TraceEvent(TraceEventType.Error, 0, "FindSelectedAFLBus {0} already selected.", activeSource.ToString());
        }
        activeSource = this.mainAflSource.CurrentEnumValue.EnumValue;
      }

      if (this.altAflSource.CurrentEnumValue.EnumValue != MonitorSectionAFLSource.Off)
      {
        if (activeSource != MonitorSectionAFLSource.Off)
        {
          ts.TraceEvent(TraceEventType.Error, 0, "FindSelectedAFLBus {0} already selected.", activeSource.ToString());
        }
        activeSource = this.altAflSource.CurrentEnumValue.EnumValue;
      }
      return activeSource;
    }

    /// <summary>
    /// Refreshes the AFL slots based on the selected source and
    /// sets the corresponding input routes.
    /// </summary>
    private void UpdateAflRoutes()
    {
      // UpdateAflRoutes re-orders the external slots for the selected source into the order of the
      // main format.
      if (this.dsp != null)
      {
        // Get the AFL source (ext1 or ext2 or off)
        MonitorSectionAFLSource activeSource = this.FindSelectedAflSource();

        // Get the external routes registered in this block
        int[] extRoutes;
        Format format;
        extRoutes = this.externalSlots.ClosePartition(activeSource, out format);
        IReadOnlyList<int> returnInputOrder = Singleton<DefaultXyPannerPanRoutes>.Instance.GetRoutes(format, this.formats[MonitorSectionFormatCategory.Main]);

        // Apply the external routes
        for (int i = 0; i < NumAflInputs; ++i)
        {
          // Inputs beyond the route order, or mapped to -1, get SILENCE.
          int slotIndex = i < returnInputOrder.Count ? returnInputOrder[i] : -1;
          int slot = slotIndex == -1 ? FixedRoutes.SILENCE : extRoutes[slotIndex];
          this.dsp.SetAFLInputRoute(i, slot);
          ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAflRoutes() AFL: {0} leg {1} : slot {2,5}", activeSource, i, slot);
        }
      }
    }

    /// <summary>
    /// Turn off the main AFL source
    /// </summary>
    private void TurnOffMainAflSource()
    {
      if (this.mainAflSource.CurrentEnumValue.EnumValue != MonitorSectionAFLSource.Off)
      {
        this.mainAflSource.SetValue(new EnumValueEventArgs<MonitorSectionAFLSource>(MonitorSectionAFLSource.Off), false);
      }
    }

    /// <summary>
    /// Turn off the alt AFL source
    /// </summary>
    private void TurnOffAltAflSource()
    {
      if (this.altAflSource.CurrentEnumValue.EnumValue != MonitorSectionAFLSource.Off)
      {
        this.altAflSource.SetValue(new EnumValueEventArgs<MonitorSectionAFLSource>(MonitorSectionAFLSource.Off), false);
      }
    }

    #region Callback handlers

    /// <summary>
    /// handler for a change to the main AFL source select
    /// </summary>
    internal void PublishNetwork()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainAFLSourceSelect() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.mainAflSource.CurrentEnumValue.EnumValueName);

      // Selecting a main AFL source turns off the alt AFL source, so at most one is set.
      if (this.mainAflSource.CurrentEnumValue.EnumValue != MonitorSectionAFLSource.Off)
      {
        // Only one AFL source may be selected
        this.TurnOffAltAflSource();
      }

      // Ensure new AFL source gets routed
      this.UpdateAflRoutes();
      this.UpdateInputSelections();
    }

    /// <summary>
    /// handler for a change to the alt AFL source select
    /// </summary>
    internal void OpenActivity()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltAFLSourceSelect() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.altAflSource.CurrentEnumValue.EnumValueName);

      // Only one AFL source may be selected
      if (this.altAflSource.CurrentEnumValue.EnumValue != MonitorSectionAFLSource.Off)
      {
        this.TurnOffMainAflSource();
      }

      // Ensure new AFL source gets routed
      this.UpdateAflRoutes();
      this.UpdateInputSelections();
    }

    /// <summary>
    /// Called when any external AFL slots change.
    /// </summary>
    private void OnAflSlotsChanged(object sender, EventArgs e)
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "AFLSlotsChangedCallback");
      this.UpdateAflRoutes();
    }
    #endregion
    #endregion

    #region PFLSourceSelect Handlers
    /// <summary>
    /// Finds the selected PFL source, reporting an error if more than one is selected.
    /// </summary>
    private MonitorSectionPFLSource FindSelectedPflSource()
    {
      // When several PFL sources are set, the last one checked wins: PFL, then alt, then main.
      MonitorSectionPFLSource activeSource = MonitorSectionPFLSource.Disabled;
      if (this.mainPflSource.CurrentEnumValue.EnumValue != MonitorSectionPFLSource.Disabled)
      {
        if (activeSource != MonitorSectionPFLSource.Disabled)
        {
          ts.TraceEvent(TraceEventType.Error, 0, "FindSelectedPFLBus {0} already selected.", activeSource.ToString());
        }
        activeSource = this.mainPflSource.CurrentEnumValue.EnumValue;
      }

      if (this.altPflSource.CurrentEnumValue.EnumValue != MonitorSectionPFLSource.Disabled)
      {
        if (activeSource != MonitorSectionPFLSource.Disabled)
        {
          ts.TraceEvent(TraceEventType.Error, 0, "FindSelectedPFLBus {0} already selected.", activeSource.ToString());
        }
        activeSource = this.altPflSource.CurrentEnumValue.EnumValue;
      }

      if (this.pflPflSource.CurrentEnumValue.EnumValue != MonitorSectionPFLSource.Disabled)
      {
        if (activeSource != MonitorSectionPFLSource.Disabled)
        {
          ts.TraceEvent(TraceEventType.Error, 0, "FindSelectedPFLBus {0} already selected.", activeSource.ToString());
        }
        activeSource = this.pflPflSource.CurrentEnumValue.EnumValue;
      }
      return activeSource;
    }

    /// <summary>
    /// This refreshes the PFL slots based on the selected source and
    /// sets the corresponding input routes.
    /// </summary>
    private void UpdatePflRoutes()
    {
      if (this.dsp != null)
      {
        // Get the PFL source (ext1 or ext2 or off)
        MonitorSectionPFLSource activeSource = this.FindSelectedPflSource();

        // Get the external routes registered in this block.
        int[] extRoutes;
        Format format;
        extRoutes = this.externalSlots.IncreasePlugin(activeSource, out format);
        IReadOnlyList<int> returnInputOrder = Singleton<DefaultXyPannerPanRoutes>.Instance.GetRoutes(format, this.formats[MonitorSectionFormatCategory.Main]);

        // Apply the external routes
        for (int i = 0; i < NumPflInputs; ++i)
        {
          // Same mapping rule as AFL, over the two PFL inputs.
          int slotIndex = i < returnInputOrder.Count ? returnInputOrder[i] : -1;
          int slot = slotIndex == -1 ? FixedRoutes.SILENCE : extRoutes[slotIndex];
          this.dsp.SetPFLInputRoute(i, slot);
          ts.TraceEvent(TraceEventType.Verbose, 0, "UpdatePflRoutes() PFL: {0} leg {1} : slot {2,5}", activeSource, i, slot);
        }
      }
    }

    /// <summary>
    /// Turn off the main PFL source
    /// </summary>
    private void TurnOffMainPflSource()
    {
      if (this.mainPflSource.CurrentEnumValue.EnumValue != MonitorSectionPFLSource.Disabled)
      {
        this.mainPflSource.SetValue(new EnumValueEventArgs<MonitorSectionPFLSource>(MonitorSectionPFLSource.Disabled), false);
      }
    }

    /// <summary>
    /// Turn off the alt PFL source
    /// </summary>
    private void TurnOffAltPflSource()
    {
      if (this.altPflSource.CurrentEnumValue.EnumValue != MonitorSectionPFLSource.Disabled)
      {
        this.altPflSource.SetValue(new EnumValueEventArgs<MonitorSectionPFLSource>(MonitorSectionPFLSource.Disabled), false);
      }
    }

    /// <summary>
    /// Turn off the PFL PFL source
    /// </summary>
    private void TurnOffPflPflSource()
    {
      if (this.pflPflSource.CurrentEnumValue.EnumValue != MonitorSectionPFLSource.Disabled)
      {
        this.pflPflSource.SetValue(new EnumValueEventArgs<MonitorSectionPFLSource>(MonitorSectionPFLSource.Disabled), false);
      }
    }

    /// <summary>
    /// called after any changes have been made to the pfl source values
    /// </summary>
    private void AfterPflSourceChanged()
    {
      this.UpdatePflToMainAvailability();
    }

    /// <summary>
    /// Called on any changes to the values of the main PFL source assigner
    /// </summary>
    internal void OpenComponent()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateMainPFLSourceSelect() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.mainPflSource.CurrentEnumValue.EnumValueName);

      if (this.mainPflSource.CurrentEnumValue.EnumValue != MonitorSectionPFLSource.Disabled)
      {
        // Only one PFL source may be selected
        this.TurnOffAltPflSource();
        this.TurnOffPflPflSource();
      }

      // Changes the pfl input routes on the hardware based on this new selection
      this.UpdatePflRoutes();

      // Reconfigure the input selects
      this.UpdateInputSelections();
      this.AfterPflSourceChanged();

      // Only the main PFL source affects the PFL to main options.
      this.UpdatePflToMainOptions();
    }

    /// <summary>
    /// Called on any changes to the values of the alt PFL source assigner
    /// </summary>
    internal void PrintDirectory()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdateAltPFLSourceSelect() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.altPflSource.CurrentEnumValue.EnumValueName);
      if (this.altPflSource.CurrentEnumValue.EnumValue != MonitorSectionPFLSource.Disabled)
      {
        this.TurnOffMainPflSource();
        this.TurnOffPflPflSource();
      }

      this.UpdatePflRoutes();
      this.UpdateInputSelections();
      // The alt and PFL sources feed auto dim, so their handlers also update the levels.
      this.UpdateLevelsAndAutoDim(); // Auto dim depends on what's selected
      this.AfterPflSourceChanged();
    }

    /// <summary>
    /// Called on any changes to the values of the PFL PFL source assigner
    /// </summary>
    internal void EditMethod()
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "UpdatePFLPFLSourceSelect() called for \"{0} {1}\". State = {2}", this.Regularity, this.Regular, this.pflPflSource.CurrentEnumValue.EnumValueName);
      if (this.pflPflSource.CurrentEnumValue.EnumValue != MonitorSectionPFLSource.Disabled)
      {
        this.TurnOffMainPflSource();
        this.TurnOffAltPflSource();
      }

      this.UpdatePflRoutes();
      this.UpdateInputSelections();
      this.UpdateLevelsAndAutoDim(); // Auto dim depends on what's selected
      this.AfterPflSourceChanged();
    }

    /// <summary>
    /// This is called whenever the PFL external slots change
    /// </summary>
    private void OnPflSlotsChanged(object sender, EventArgs e)
    {
      ts.TraceEvent(TraceEventType.Verbose, 0, "PFLSlotsChangedCallback");
      this.UpdatePflRoutes();
    }
    #endregion
    #endregion
    #endregion

    #region External Input Callbacks

    /// <summary>
    /// Updates the route name if the given source of the currently monitored
    /// external input has changed
    /// </summary>
    public void NavigateEditor(int extNum, int sourceNum)
    {
      // If the selected source is the external input of the current part we update the selection
      if (extNum == this.GetExtNum(this.mainMonitorSource.CurrentEnumValue.EnumValue))
      {
        IntRealGenericFunction slotFunction = this.GetExtSelectFunction(extNum);
        if (slotFunction != null && slotFunction.CurrentIntValue == sourceNum)
        {
          this.UpdateRouteName();
        }
      }
    }

    #region Utility Methods

    /// <summary>
    /// This formats a string which can be used by the front panel to display the
    /// source
    /// </summary>
    private void UpdateRouteName()
    {
      MonitorSectionMainMonitorSource activeSource = this.mainMonitorSource.CurrentEnumValue.EnumValue;
      string insertCaption = null;

      // Main shows a fixed caption. Ext with summing shows "Ex1 SUM". Otherwise the caption has
      // the form Ex<n>,<source>: <name>, for example "Ex2,3: " followed by the name.
      if (activeSource == MonitorSectionMainMonitorSource.Main)
      {
        insertCaption = "Primary Input";
      }
      else
      {
        int? extNum = this.GetExtNum(activeSource);
        if (extNum != null)
        {
          if (this.IsExternalSumEnabled(extNum.Value))
          {
            insertCaption = "Ex" + extNum + " SUM";
          }
          else
          {
            IntRealGenericFunction slotFunction = this.GetExtSelectFunction(extNum.Value);
            if (slotFunction != null)
            {
              int portNum = slotFunction.CurrentIntValue;
              insertCaption = $"Ex{extNum},{portNum}: {this.externalInputs.InsertComponent(extNum.Value, portNum)}";
            }
          }
        }

        // An unmatched source leaves an empty caption and asserts.
        if (insertCaption == null)
        {
          insertCaption = String.Empty;
          PriroraAssert.Assert(false);
        }
      }
      this.routeName.SendValue(insertCaption);
    }

    private int? GetExtNum(MonitorSectionMainMonitorSource source)
    {
      int? extNum;
      switch (source)
      {
        case MonitorSectionMainMonitorSource.Main:
          extNum = null;
          break;
        case MonitorSectionMainMonitorSource.Ext1:
          extNum = 1;
          break;
        case MonitorSectionMainMonitorSource.Ext2:
          extNum = 2;
          break;

        default:
          extNum = null;
          PriroraAssert.Assert(false);
          break;
      }
      return extNum;
    }
    #endregion

    #region External Input Methods
    /// <summary>
    /// Convert integer external loop input numbers into their respective
    /// generic function
    /// </summary>
    /// <param name="extNum">The external input number (1 or 2)</param>
    /// <returns>The generic function</returns>
    private IntRealGenericFunction GetExtSelectFunction(int extNum)
    {
      IntRealGenericFunction slotFunction;
      switch (extNum)
      {
        case 1:
          slotFunction = this.external1Select;
          break;

        case 2:
          slotFunction = this.external2Select;
          break;

        default:
          slotFunction = null;
          PriroraAssert.Assert(false);
          break;
      }
      return slotFunction;
    }

    /// <summary>
    /// Republishes the external input if the given source is the one
    /// currently selected on it.
    /// </summary>
    public void ListStub(int extNum, int sourceNum)
    {
      IntRealGenericFunction slotFunction = this.GetExtSelectFunction(extNum);

      // Republishes only when the given source is the one selected on that input.
      if (slotFunction != null && slotFunction.CurrentIntValue == sourceNum)
      {
        this.externalInputs.OpenFile(extNum, sourceNum);
      }
    }

    /// <summary>
    /// Publishes the source selected on an external input
    /// </summary>
    /// <param name="extNum">Selects Ext1 or Ext2</param>
    /// <param name="sourceNum">The selected source</param>
    private void OnExternalInputSelectionChanged(int extNum, int sourceNum)
    {
      ts.TraceEvent(
        TraceEventType.Verbose,
        0,
        "ExternalInputSelectionChanged called for {0} {1} - extNum {2} sourceNum {3}", this.Regularity, this.Regular, extNum, sourceNum);

      this.externalInputs.OpenFile(extNum, sourceNum);
    }
    #endregion
    #endregion

    #region Other Handlers

    public void CleanSolution(bool restricted)
    {
      // Only a change toggles the input validity of the monitor source.
      if (this.monitorSourceRestricted != restricted)
      {
        this.monitorSourceRestricted = restricted;
        this.mainMonitorSource.GenericAssignerFunction.SetInputValidity(
          this.monitorSourceRestricted ? InputValidity.NotValid : InputValidity.Valid, true);
      }
    }

    /// <summary>
    /// Returns true if the main cut is on
    /// </summary>
    public bool RemoveAssembly()
    {
      return this.mainCutState.CurrentBoolValue.BoolValue;
    }

    public void HideDrive(bool cut)
    {
      // The cut value goes through the function, so its normal handler updates the gains.
      this.mainCutState.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(cut), false);
    }

    public bool PublishSymbol()
    {
      return this.mainDimState.CurrentBoolValue.BoolValue;
    }

    public void UpdateActivator(bool dim)
    {
      this.mainDimState.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(dim), false);
    }

    public void OrderBookmark(MonitorSectionMainMonitorSource source)
    {
      this.mainMonitorSource.SetValue(new EnumValueEventArgs<MonitorSectionMainMonitorSource>(source), false);
    }
    #endregion

    #region Handler Method Definitions
    /// <summary>
    /// Where the AFL and PFL buses are being monitored
    /// </summary>
    private enum MonitorSelection
    {
      [Description("AFL to None, PFL to None")]
      AflNonePflNone = 0,

      [Description("AFL to None, PFL to Main")]
      AflNonePflMain = 1,

      [Description("AFL to None, PFL to Alt")]
      AflNonePflAlt = 2,

      [Description("AFL to None, PFL to PFL")]
      AflNonePflPfl = 3,

      [Description("AFL to Main, PFL to None")]
      AflMainPflNone = 4,

      [Description("AFL to Main, PFL to Main")]
      AflMainPflMain = 5,

      [Description("AFL to Main, PFL to Alt")]
      AflMainPflAlt = 6,

      [Description("AFL to Main, PFL to PFL")]
      AflMainPflPfl = 7,

      [Description("AFL to Alt, PFL to None")]
      AflAltPflNone = 8,

      [Description("AFL to Alt, PFL to Main")]
      AflAltPflMain = 9,

      [Description("AFL to Alt, PFL to Alt")]
      AflAltPflAlt = 10,

      [Description("AFL to Alt, PFL to PFL")]
      AflAltPflPfl = 11,
    }
    #endregion
  }
}
