/*
 * Chorus block whose five parameter functions (mix, modulation rate, modulation depth, width,
 * voice count) are turned into values on a DSP chorus process; the two function classes shown here
 * call back into the block when their value reaches hardware. The chorus process is taken from the
 * engine's vocal chorus pool by DisposeMenu and handed back by SaveFunction, and every writer
 * takes the same lock and skips its work while no process is held. A colour block keeps a path
 * colour function and an LED in step and pushes the colour to the first fader, DAW channel or OSC
 * control block found on its path. The remaining classes are dynamics parameters (auto make-up
 * gain, attack, tube, hold, knee), each of which forwards its value change to a
 * DynamicsProcessingBlock update method.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal class ImageTree : BitmapSettings
  {
    /// <summary>
    /// Modulation rate passed as the default when the rate function is built in the constructor.
    /// </summary>
    private const double DefaultModRate = 1.0;
    /// <summary>
    /// Upper limit of the LFO depth written to the DSP; a depth control at 100 gives exactly this
    /// value.
    /// </summary>
    private const double MaxLfoDepth = 0.5;
    /// <summary>
    /// Wet gain for each voice setting; more voices give a smaller wet gain, and Quote multiplies
    /// the chosen one by GainComp before writing it.
    /// </summary>
    private const double TwoVoiceWetVol = 1.4125375446227544;
    private const double FourVoiceWetVol = 1.0;
    private const double SixVoiceWetVol = 0.7079457843841379;
    private const double EightVoiceWetVol = 0.5011872336272722;
    /// <summary>
    /// Extra factor applied to every wet gain in Quote, so two voices end up near 0.708 and eight
    /// voices near 0.251.
    /// </summary>
    private const double GainComp = 0.5011872336272722;

    /// <summary>
    /// Parameter functions registered with StoreFunction in the constructor; the block reads their
    /// current values when it writes to the DSP.
    /// </summary>
    private readonly ChorusVocalMixFunction rateFunction;
    private readonly ChorusVocalModRateFunction modRateFunction;
    private readonly ChorusVocalModDepthFunction depthFunction;
    private readonly DiskInfo widthFunction;
    private readonly DialogLoader voicesFunction;

    /// <summary>
    /// Builds and stores the five parameter functions and the voice switches, then sets up the in
    /// switch and finally the reset function.
    /// </summary>
    public ImageTree(AssignerRegularity regularity, int regular, AutoSection section,
      LedColourType backgroundLed = LedColourType.NotSet)
      : base(regularity, regular, section, backgroundLed, false, false)
    {
      StoreFunction(rateFunction = new ChorusVocalMixFunction("ChorusVocalMix", regular, regularity, 0, this));
      StoreFunction(modRateFunction = new ChorusVocalModRateFunction("ChorusVocalModRate", regular, regularity, 0, this, DefaultModRate));
      StoreFunction(depthFunction = new ChorusVocalModDepthFunction("ChorusVocalModDepth", regular, regularity, 0, this));
      StoreFunction(widthFunction = new DiskInfo("ChorusVocalWidth", regular, regularity, 0, this));
      StoreFunction(voicesFunction = new DialogLoader("ChorusVocalVoices", regular, regularity, 0, this));
      // Runs after voicesFunction is stored, because every switch refers to the
      // "ChorusVocalVoices" id that the voices function also uses.
      AddVoiceSwitches(regularity, regular);

      SelectDrive("ChorusVocalIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

      // This must be last
      AddResetFunction("ChorusVocalReset");
    }

    /// <summary>
    /// Trace source shared by this block and by its function classes, which log through it when
    /// they write to hardware.
    /// </summary>
    public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("ChorusVocalBlock");

    /// <summary>
    /// Typed view of the inherited messageList; the "as" cast yields null when that object is
    /// missing or of another type, and every update method then does nothing.
    /// </summary>
    private ChorusVocalProcess ChorusProcess
    {
      get => messageList as ChorusVocalProcess;
      set => messageList = value;
    }

    /// <summary>
    /// Creates five switches that all target the voices function: four map a legend to a fixed
    /// voice count, and the fifth passes the voice legends with null value arguments; none of the
    /// created objects is kept in a field.
    /// </summary>
    void AddVoiceSwitches(AssignerRegularity regularity, int regular)
    {
      new EnumToSwitch<ChorusVoices>(
        // This has to match buttonid
        "ChorusVocalVoices",
        regularity, regular, 0,
        "ChorusVocalVoicesTwo",
        new[] { "2" }, ChorusVoices.Two);
      new EnumToSwitch<ChorusVoices>(
        // This has to match buttonid
        "ChorusVocalVoices",
        regularity, regular, 0,
        "ChorusVocalVoicesFour",
        new[] { "4" }, ChorusVoices.Four);
      new EnumToSwitch<ChorusVoices>(
        // This has to match buttonid
        "ChorusVocalVoices",
        regularity, regular, 0,
        "ChorusVocalVoicesSix",
        new[] { "6" }, ChorusVoices.Six);
      new EnumToSwitch<ChorusVoices>(
        // This has to match buttonid
        "ChorusVocalVoices",
        regularity, regular, 0,
        "ChorusVocalVoicesEight",
        new[] { "8" }, ChorusVoices.Eight);
      new EnumToSwitch<ChorusVoices>(
        // This has to match buttonid
        "ChorusVocalVoices",
        regularity, regular, 0,
        "ChorusVocalVoicesCycle",
        StandardLegends.ChorusVoicesLegends, null, null);
    }

    /// <summary>
    /// Takes a chorus process from the engine's vocal chorus pool under the lock, so no update
    /// method can run while the process is being swapped.
    /// </summary>
    protected override void DisposeMenu()
    {
      lock (cancelList)
      {
        ChorusProcess = DspEngine.AddCommand.ChorusesVocal.Allocate();
      }
    }

    /// <summary>
    /// Hands the held process back to the pool and clears the reference, both under the lock, so
    /// later updates see null and skip instead of writing to a freed process.
    /// </summary>
    protected override void SaveFunction()
    {
      lock (cancelList)
      {
        // With no process held, nothing is freed and the reference just stays null.
        if (ChorusProcess != null)
        {
          DspEngine.AddCommand.ChorusesVocal.Free(ChorusProcess);
        }

        ChorusProcess = null;
      }
    }

    /// <summary>
    /// Declared as a stereo block: two inputs and two outputs.
    /// </summary>
    public override int NumOutputs => 2;

    public override int NumInputs => 2;

    /// <summary>
    /// Reads the current system sample rate each time it is called, so a rate change is taken into
    /// account on the next modulation rate update.
    /// </summary>
    protected double GetSampleRate()
    {
      return PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
    }

    /// <summary>
    /// Turns the mix function's 0 to 100 value into a 0 to 1 DSP mix; 75 becomes 0.75.
    /// </summary>
    public void RebuildPartition()
    {
      // Every DSP writer locks cancelList, the same object DisposeMenu and SaveFunction lock, so
      // the process cannot be freed halfway through a write.
      lock (cancelList)
      {
        if (ChorusProcess != null)
        {

          var guiDryLvlVal = rateFunction.CurrentRealValue.RealValue;

          var mix = guiDryLvlVal / 100.0;

          ChorusProcess.Mix = mix;

          sessionPosition.TraceEvent(
            System.Diagnostics.TraceEventType.Verbose,
            0,
              "ChorusVocalProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values mix={3}",
              Regularity, Regular, guiDryLvlVal, mix);
        }
      }
    }

    /// <summary>
    /// Writes the modulation rate as a per-sample LFO step, because the DSP advances its LFO once
    /// per sample.
    /// </summary>
    public void AttachToolbox()
    {
      lock (cancelList)
      {
        if (ChorusProcess != null)
        {
          var guiModRateVal = modRateFunction.CurrentRealValue.RealValue;

          // The rate value is divided by the sample rate to give the per-sample LFO step.
          var lfoDelta = guiModRateVal / GetSampleRate();
          // For a rate of 1.0 at 48000 samples per second the step is 1 / 48000, about 0.0000208.
          ChorusProcess.LfoDelta = lfoDelta;

          sessionPosition.TraceEvent(
            System.Diagnostics.TraceEventType.Verbose,
            0,
              "ChorusVocalProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, written DSP values lfoDelta={3}",
              Regularity, Regular, guiModRateVal, lfoDelta);
        }
      }
    }

    /// <summary>
    /// Scales the depth function's 0 to 100 value onto 0 to MaxLfoDepth; 50 gives 0.5 × 0.5 = 0.25
    /// and 100 gives 0.5.
    /// </summary>
    public void InsertAction()
    {
      lock (cancelList)
      {
        if (ChorusProcess != null)
        {

          var guiPreLvlVal = depthFunction.CurrentRealValue.RealValue;

          var lfoDepth = (guiPreLvlVal / 100.0) * MaxLfoDepth;
          ChorusProcess.LfoDepth = lfoDepth;

          sessionPosition.TraceEvent(
            System.Diagnostics.TraceEventType.Verbose,
            0,
              "ChorusVocalProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values lfoDepth={3}",
              Regularity, Regular, guiPreLvlVal, lfoDepth);
        }
      }
    }

    /// <summary>
    /// Called from DiskInfo.UpdateHardware; maps the width function's 0 to 100 range onto 0 to 1,
    /// so the default of 100 writes 1.0.
    /// </summary>
    public void SearchRegistry()
    {
      lock (cancelList)
      {
        if (ChorusProcess != null)
        {
          var guiWidthVal = widthFunction.CurrentRealValue.RealValue;

          var width = guiWidthVal / 100.0;
          ChorusProcess.Width = width;

          sessionPosition.TraceEvent(
            System.Diagnostics.TraceEventType.Verbose,
            0,
              "ChorusVocalProcessingBlock.UpdateWidth() called for \"{0} {1}\". GUI value {2}, written DSP values width={3}",
              Regularity, Regular, guiWidthVal, width);
        }
      }
    }

    /// <summary>
    /// Called from DialogLoader.UpdateHardware; the voice count picks a wet gain and decides which
    /// of voice volumes two to four are switched on.
    /// </summary>
    public void Quote()
    {
      lock (cancelList)
      {
        if (ChorusProcess != null)
        {

          var guiVoices = voicesFunction.CurrentEnumValue.EnumValue;

          // The voice volume array has four entries; voice one is always 1.0, and each step from
          // two up to eight voices turns on one more entry.
          double wetVol, v2Vol, v3Vol, v4Vol;
          switch (guiVoices)
          {
            case ChorusVoices.Two:
              wetVol = TwoVoiceWetVol;
              v2Vol = 0.0;
              v3Vol = 0.0;
              v4Vol = 0.0;
              break;

            case ChorusVoices.Four:
              wetVol = FourVoiceWetVol;
              v2Vol = 1.0;
              v3Vol = 0.0;
              v4Vol = 0.0;
              break;

            case ChorusVoices.Six:
              wetVol = SixVoiceWetVol;
              v2Vol = 1.0;
              v3Vol = 1.0;
              v4Vol = 0.0;
              break;

            case ChorusVoices.Eight:
              wetVol = EightVoiceWetVol;
              v2Vol = 1.0;
              v3Vol = 1.0;
              v4Vol = 1.0;
              break;

            // Any value other than the four voice counts sets the wet gain and voices two to four
            // to zero and logs an error, but voice one is still written as 1.0.
            default:
              wetVol = 0.0;
              v2Vol = 0.0;
              v3Vol = 0.0;
              v4Vol = 0.0;

              sessionPosition.TraceEvent(
                System.Diagnostics.TraceEventType.Error,
                0,
                  "ChorusVocalProcessingBlock.UpdateVoices(): ERROR: Invalid guiVoices {0}", guiVoices);
              break;
          }

          // Apply gain comp
          wetVol *= GainComp;

          // Example for four voices: 1.0 × 0.5012 gives a wet gain of about 0.501, written
          // together with voice volumes [1, 1, 0, 0].
          ChorusProcess.WetVol = wetVol;
          ChorusProcess.SetVoiceVol(new[] {1.0, v2Vol, v3Vol, v4Vol});

          sessionPosition.TraceEvent(
            System.Diagnostics.TraceEventType.Verbose,
            0,
              "ChorusVocalProcessingBlock.UpdateVoices() called for \"{0} {1}\". GUI value {2}, written DSP values wetVol={3}, voiceVol=[1.0,{4},{5},{6}]",
              Regularity, Regular, guiVoices, wetVol, v2Vol, v3Vol, v4Vol);
        }
      }
    }
  }

  /// <summary>
  /// Enum parameter for the chorus voice count, starting at eight voices; it is shown as a string
  /// and stored in snapshots for the block's section, and each hardware update logs the value and
  /// then calls the block's Quote.
  /// </summary>
  internal class DialogLoader : EnumGenericFunction<ChorusVoices>
  {
    public DialogLoader(string id, int regular, AssignerRegularity regularity, int index,
      ImageTree block)
        : base(defaultVoices, null, false)
    {
      this.block = block;

      SetFunctions(
          new EnumGenericAssignerFunction<ChorusVoices>(
              id,
              regularity,
              regular,
              index,
              StandardLegends.ChorusVoicesLegends,
              this,
              DisplayAs.DisplayAsString),
          new SnapshotStorageGenericStorage(this, block.AutoSection),
          new LinkToMasterSlaveGenericGrouping(this));
    }

    protected override void UpdateHardware()
    {
      // Log the value, as it is written to hardware
      ImageTree.sessionPosition.TraceEvent(
        System.Diagnostics.TraceEventType.Verbose,
        0,
          "ChorusVocalVoicesFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);

      // Do something to the hardware
      block.Quote();
    }

    // This is private because it should be set up in the call to SetFunctions
    private readonly ImageTree block;

    private static readonly EnumValueEventArgs<ChorusVoices> defaultVoices = EnumValueEventArgs<ChorusVoices>.GetEnumValueEventArgs(
        ChorusVoices.Eight);
  }

  /// <summary>
  /// Real parameter for chorus width, limited to 0 to 100 with a default of 100 and no knob value
  /// shown; snapshot storage and master/slave grouping are offset-based, and each hardware update
  /// logs the value and calls the block's SearchRegistry.
  /// </summary>
  internal class DiskInfo : RealGenericFunction
  {
    public DiskInfo(string id, int regular, AssignerRegularity regularity, int index, ImageTree block)
        : base(defaultWidth, 0.0, 100.0, double.NaN, double.NaN, false)
    {
      this.block = block;

      SetFunctions(
          new KnobGenericAssignerFunction(
              id, regularity, regular, index, DisplayAs.DisplayAsNothing,
              StandardLegends.FxWidthLegends, this),
          new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
          new OffsetRelativeMasterSlaveGenericGrouping(this, null));
    }

    protected override void UpdateHardware()
    {
      // Log the value, as it is written to hardware
      ImageTree.sessionPosition.TraceEvent(
        System.Diagnostics.TraceEventType.Verbose,
        0,
           "ChorusVocalWidthFunction: Update Hardware called with value {0}", CurrentRealValue);

      // Do something to the hardware
      block.SearchRegistry();
    }

    private readonly ImageTree block;

    private static readonly RealValueEventArgs defaultWidth = new RealValueEventArgs(100);
  }

  /// <summary>
  /// Enum parameter for the path colour, starting at the colour the owning block passes in and
  /// limited to validColours; its hardware update asks the colour block to push the colour to the
  /// LED and to the path.
  /// </summary>
  internal class ResourceType : EnumGenericFunction<LedColourType>
  {
    public ResourceType(string id, AssignerRegularity regularity, int regular, int index,
      LedColourType backgroundLed, ComponentSettings colourBlock)
        : base(EnumValueEventArgs<LedColourType>.GetEnumValueEventArgs(backgroundLed), validColours, false)
    {
      SetFunctions(
          new EnumGenericAssignerFunction<LedColourType>(
              id,
              regularity,
              regular,
              index,
              ColourTags,
              this,
              DisplayAs.DisplayAsString),
          new SnapshotStorageGenericStorage(this, colourBlock.AutoSection),
          new LinkToMasterSlaveGenericGrouping(this)
      );

      // The colour block is assigned after SetFunctions, so UpdateHardware only reaches it once
      // construction has got this far.
      this.colourBlock = colourBlock;
    }

    protected override void UpdateHardware()
    {
      colourBlock.EnableNode();
    }

    private static readonly string[] ColourTags =
    {
      "Col",
      "Colour"
    };
    private static readonly LedColourType[] validColours =
    {
      LedColourType.Red,
      LedColourType.Magenta,
      LedColourType.Cyan,
      LedColourType.LightBlue,
      LedColourType.Blue,
      LedColourType.Green,
      LedColourType.Orange,
      LedColourType.NotSet,
      LedColourType.LightGreen,
      LedColourType.Red,
      LedColourType.Yellow,
      LedColourType.White
    };
    private readonly ComponentSettings colourBlock;
  }

  /// <summary>
  /// Switch-style LED assigner that shows a colour and does not accept input; the base is built
  /// with input marked invalid, and the constructor then marks it valid and adds the colour
  /// legends.
  /// </summary>
  internal class NetworkOptions : DisableableAssignerFunction
  {
    public NetworkOptions(string id, AssignerRegularity regularity, int regular, int index,
      LedColourType backgroundLed)
        : base(
            id, regularity, regular, index, DisplayAs.DisplayAsSwitch,
            CreateLedValue(backgroundLed), InputValidity.InputInvalid, OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
    {
      SetInputValidity(InputValidity.InputValid, true);
      AddLegends(new[] { "Col", "Colour" });
    }

    /// <summary>
    /// Any input is ignored; the call is only logged as an error on the colour block's trace
    /// source.
    /// </summary>
    protected override void Input(ValueEventArgs e)
    {
      ComponentSettings.nameToken.TraceEvent(
        System.Diagnostics.TraceEventType.Error,
        0,
        "ColourLedAssignerFunction.Input called, but doesn't expect input");
    }

    /// <summary>
    /// Builds an LED value that is on, in the given colour, with NotSet as its second colour.
    /// </summary>
    private static LedValueEventArgs CreateLedValue(LedColourType colour)
    {
      return LedValueEventArgs.Create(LedStatus.On, colour, LedColourType.NotSet);
    }

    /// <summary>
    /// Sends the given colour straight to the displays, with no storage or grouping involved.
    /// </summary>
    public void Deploy(LedColourType nameToken)
    {
      SendToDisplays(CreateLedValue(nameToken));
    }
  }

  /// <summary>
  /// Block that owns a path's colour: it stores the colour function and the LED assigner and
  /// reaches the path's fader, DAW channel or OSC control block through the stored parent path.
  /// </summary>
  internal class ComponentSettings : ProcessingBlock
  {
    public ComponentSettings(AssignerRegularity regularity, int regular, PRIRORA.AudioServer.PathLib.Path parentPath,
      AutoSection section)
        : base(regularity, regular, section, LedColourType.NotSet, false, false)
    {
      path = parentPath;

      // A slave regularity looks up its default colour under its master, so master and slave start
      // with the same colour.
      var unprocName = (AssignerRegularityHelper.IsSlaveRegularity(regularity)
          ? AssignerRegularityHelper.GetMasterRegularity(regularity)
          : regularity);

        // Falls back to NotSet when the regularity has no entry in the default colour table.
        var guiDefaultColour =
        DictionaryHelperFunctions.TryGetValueOrDefault(
          ColourConstants.MasterRegularityDefaultColours,
          unprocName,
          LedColourType.NotSet);

      // Per-DSP dry channels and stems always default to magenta, whatever the table says.
      if ((unprocName == AssignerRegularity.PerDspDryChan) ||
          (unprocName == AssignerRegularity.PerDspDryStem))
      {
        guiDefaultColour = LedColourType.Magenta;
      }

      StoreFunction(colourFunction = new ResourceType("PathColour", regularity, regular, 0, guiDefaultColour,
        this));
      StoreAssignerFunction(colourLed = new NetworkOptions("PathColourLed", regularity,
        regular, 0, guiDefaultColour));

      // Make sure it's on the controller
      EnableNode();
    }

    // The traceSrc of this BlockProccessingBlock, static so all units can see it
    public static readonly SeverityTraceSource nameToken =
      new SeverityTraceSource("ColourProcessingBlock");

    // Send to Display and DSP
    public void EnableNode()
    {
      // Reads the colour from the colour function and shows it on the LED before passing it to the
      // path.
      var selectionType = colourFunction.CurrentEnumValue.EnumValue;

      colourLed.Deploy(selectionType);

      // The search order is fader block, then DAW channel block, then OSC control block; only the
      // first one found on the path that is a ReferenceSite gets the colour.
      var nextItem = path.GetProcessingBlock(PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType.FaderBlock) as ReferenceSite;

      if (nextItem == null)
      {
        nextItem = path.GetProcessingBlock(PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType.DawChanBlock) as ReferenceSite;
      }

      if (nextItem == null)
      {
        nextItem = path.GetProcessingBlock(PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType.OscControlBlock) as ReferenceSite;
      }

      // If found, update colour
      if (nextItem != null)
      {
        nextItem.CopyView(selectionType);
      }
    }

    private readonly NetworkOptions colourLed;
    private readonly ResourceType colourFunction;
    private readonly PRIRORA.AudioServer.PathLib.Path path;
  }

  /// <summary>
  /// Boolean parameter for auto make-up gain that starts off; it is stored in the dynamics block's
  /// snapshots and grouped as a relative master/slave boolean, and each hardware update calls
  /// ManageAutoMakeupGain.
  /// </summary>
  internal class AssistantLayout : BoolGenericFunction
  {
    public AssistantLayout(string id, AssignerRegularity regularity, int regular, int index,
      DynamicsProcessingBlock block)
        : base(defaultValue, false)
    {
      this.block = block;

      SetFunctions(
          new SwitchGenericAssignerFunction(id, regularity, regular, index,
              StandardLegends.DynAutoMakeUpGainLegends, this),
          new SnapshotStorageGenericStorage(this, block.AutoSection),
          new BoolRelativeMasterSlaveGenericGrouping(this));
    }

    protected override void UpdateHardware()
    {
      block.ManageAutoMakeupGain();
    }

    private readonly DynamicsProcessingBlock block;

    private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
  }

  /// <summary>
  /// Attack time parameter, limited to 0.03 to 100 with a default of 1, shown as a time on a
  /// logarithmic knob; each hardware update calls the dynamics block's UpdateAttack.
  /// </summary>
  internal class FormList : RealGenericFunction
  {
    public FormList(string id, AssignerRegularity regularity, int regular, int index,
      DynamicsProcessingBlock block)
        : base(defaultAttack, 0.03, 100.0, double.NaN, double.NaN, false)
    {
      this.block = block;

      // Set up
      SetFunctions(
          new KnobGenericAssignerFunction(
              id,
              regularity,
              regular,
              index,
              DisplayAs.DisplayAsTime,
              StandardLegends.DynAttackLegends,
              this,
              false,
              ScaleType.Logarithmic),
          new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
          new OffsetRelativeMasterSlaveGenericGrouping(this, null));
    }

    protected override void UpdateHardware()
    {
      block.UpdateAttack();
    }

    private readonly DynamicsProcessingBlock block;

    private static readonly RealValueEventArgs defaultAttack = new RealValueEventArgs(1);
  }

  /// <summary>
  /// Boolean "Tube" switch that starts off; each hardware update calls the dynamics block's
  /// UpdateEnableWarmth.
  /// </summary>
  internal class TemplateLoader : BoolGenericFunction
  {
    public TemplateLoader(string id, AssignerRegularity regularity, int regular, int index,
      DynamicsProcessingBlock block)
      : base(defaultTube, false)
    {
      SetFunctions(
          new SwitchGenericAssignerFunction(id, regularity, regular, index, TubeLegends,
              this),
          new SnapshotStorageGenericStorage(this, block.AutoSection),
          new BoolRelativeMasterSlaveGenericGrouping(this));
      // The block is assigned after SetFunctions, so it is set only once the assigner, storage and
      // grouping objects have been created.
      this.block = block;
    }

    protected override void UpdateHardware()
    {
      block.UpdateEnableWarmth();
    }

    private readonly DynamicsProcessingBlock block;

    private static readonly BoolValueEventArgs defaultTube = BoolValueEventArgs.False;

    private static readonly string[] TubeLegends =
    {
      "Tube"
    };
  }

  /// <summary>
  /// Hold time parameter, limited to 0 to 1000 with a default of 0, shown as a time on a
  /// logarithmic knob; each hardware update calls the dynamics block's UpdateHoldoff.
  /// </summary>
  internal class DomainService : RealGenericFunction
  {
    public DomainService(string id, AssignerRegularity regularity, int regular, int index,
      DynamicsProcessingBlock block)
        : base(defaultHold, 0.0, 1000.0, 1.0, double.NaN, false)
    {
      this.block = block;

      SetFunctions(
          new KnobGenericAssignerFunction(
              id,
              regularity,
              regular,
              index,
              DisplayAs.DisplayAsTime,
              StandardLegends.DynHoldLegends,
              this,
              false,
              ScaleType.Logarithmic),
          new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
          new OffsetRelativeMasterSlaveGenericGrouping(this, null));
    }

    protected override void UpdateHardware()
    {
      block.UpdateHoldoff();
    }

    private readonly DynamicsProcessingBlock block;

    private static readonly RealValueEventArgs defaultHold = new RealValueEventArgs(0.0);
  }

  /// <summary>
  /// Knee parameter, limited to 0 to 24 with a default of 0, shown as a gain on a linear knob; each
  /// hardware update calls the dynamics block's UpdateKnee.
  /// </summary>
  internal class ToolboxCollection : RealGenericFunction
  {
    public ToolboxCollection(string id, AssignerRegularity regularity, int regular, int index,
      DynamicsProcessingBlock block)
        : base(defaultKnee, 0.0, 24.0, double.NaN, double.NaN, false)
    {
      this.block = block;

      SetFunctions(
          new KnobGenericAssignerFunction(
              id,
              regularity,
              regular,
              index,
              DisplayAs.DisplayAsGain,
              StandardLegends.DynKneeLegends,
              this,
              false,
              ScaleType.Linear),
          new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
          new OffsetRelativeMasterSlaveGenericGrouping(this, null));
    }

    protected override void UpdateHardware()
    {
      block.UpdateKnee();
    }

    private readonly DynamicsProcessingBlock block;

    private static readonly RealValueEventArgs defaultKnee = new RealValueEventArgs(0);
  }
}
