/*
 * Builds one ambisonics decoder processing block with twelve inputs and outputs. It creates and
 * stores nine parameter functions, generates switch assigners for every enum value, and adds a
 * reset function. A decoder process is allocated from the DSP engine in DisposeMenu and freed in
 * SaveFunction. Each public setter copies one parameter into that process under the cancelList
 * lock and skips the write when no process is allocated. Some setters first refresh which switches
 * or knobs are valid, because decode order, speaker format, near-field enable and mode constrain
 * one another.
 */
namespace AudioServer
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;

  using PRIRORA.AssignerLib;
  using PRIRORA.AudioEngineLib;
  using PRIRORA.AudioServer.AudioUtilsLib;
  using PRIRORA.AudioServer.Common.ProcessingBlockLib;
  using PRIRORA.DisplayUtils;
  using PRIRORA.NetworkTypes;
  using PRIRORA.Severity;
  using PRIRORA.UtilsLib;

  using AmbisonicsDecoder2InputNorm = PRIRORA.NetworkTypes.AmbisonicsNormalisation;
  using AmbisonicsDecoder2MultiSpkFormat = PRIRORA.NetworkTypes.AmbisonicsDecoderMultiSpeakerFormat;
  using AmbisonicsDecoderMode = PRIRORA.NetworkTypes.AmbisonicsDecoderMode;
  using AmbisonicsDecoderOrder = PRIRORA.NetworkTypes.AmbisonicsOrder;
  using AmbisonicsInputOrder = PRIRORA.NetworkTypes.AmbisonicsComponentOrdering;

  internal class MenuItemContext : BitmapSettings, RegistryEventArgs
  {
    //--------------------------------------------------------------------------

    static readonly SeverityTraceSource Trace = new SeverityTraceSource("AmbisonicsDec2Block");

    //--------------------------------------------------------------------------

    readonly StreamLoader inputOrder;
    readonly FunctionCollection inputNormalisation;
    readonly AmbisonicsDecoder2OrderFunction order;
    readonly DockingPaneSerializer nfcEnable;
    readonly TextFileStack nfcDistanceM;
    readonly DialogAttribute mode;
    readonly ProjectFactory dualBandCrossoverFreqHz;
    readonly FileLoader dualBandHfBalanceDB;
    readonly AssemblyInvoker multiSpeakerFormat;

    /// <summary>
    /// Switch assigner for the Second decode order, captured in InitializeParameters; its validity
    /// follows the speaker format.
    /// </summary>
    AssignerFunction orderO2SwitchAssignerFunction;
    /// <summary>
    /// Switch assigner for the Standard40 speaker format, captured in InitializeParameters; its
    /// validity follows the decode order.
    /// </summary>
    AssignerFunction multiSpkBasicSwitchAssignerFunction;

    //--------------------------------------------------------------------------

    public MenuItemContext(AssignerRegularity regularity, int regular, AutoSection autoSection) : base(regularity, regular, autoSection, LedColourType.NotSet, false, false)
    {
      // Each function gets this block as owner and is registered through StoreFunction; only the
      // first two also receive the AutoSection.
      this.StoreFunction(this.inputOrder = new StreamLoader("AmbisonicsDecoder2InputOrder", regularity, regular, 0, this, AutoSection), null);
      this.StoreFunction(this.inputNormalisation = new FunctionCollection("AmbisonicsDecoder2InputNorm", regularity, regular, 0, this, AutoSection), null);
      this.StoreFunction(this.order = new AmbisonicsDecoder2OrderFunction("AmbisonicsDecoder2Order", regularity, regular, 0, this), null);
      this.StoreFunction(this.nfcEnable = new DockingPaneSerializer("AmbisonicsDecoder2NfcEnable", regularity, regular, 0, this), null);
      this.StoreFunction(this.nfcDistanceM = new TextFileStack("AmbisonicsDecoder2NfcDistance", regularity, regular, 0, this), null);
      this.StoreFunction(this.mode = new DialogAttribute("AmbisonicsDecoder2Mode", regularity, regular, 0, this), null);
      this.StoreFunction(this.dualBandCrossoverFreqHz = new ProjectFactory("AmbisonicsDecoder2DualBandFreq", regularity, regular, 0, this), null);
      this.StoreFunction(this.dualBandHfBalanceDB = new FileLoader("AmbisonicsDecoder2DualBandHfBal", regularity, regular, 0, this), null);
      this.StoreFunction(this.multiSpeakerFormat = new AssemblyInvoker("AmbisonicsDecoder2MultiSpkFormat", regularity, regular, 0, this), null);
      // Has to come after every function exists, since it reads their assigners, and before the
      // Update calls, which dereference the two switch assigners it captures.
      this.InitializeParameters();

	  var i = PathLoader.OptionsHelper.reasonCount;
      // Registers the block's input using the value read just above together with the FX input
      // legends.
      this.SelectDrive("AmbisonicsDecoder2In", true, i, StandardLegends.FxInLegends);
      this.AddResetFunction("AmbisonicsDecoder2Reset");
      // Seeds the validity of the cross-linked switches and knobs from the initial values before
      // any change arrives.
      this.UpdateInputValidity();
      this.UpdateMultiSpeakerFormat();

      this.UpdateNfcEnable();
      this.UpdateMode();
    }

    /// <summary>
    /// Views the base messageList as the decoder process; the cast yields null when messageList is
    /// empty or of another type, and every setter then skips its write.
    /// </summary>
    AmbisonicsDecoder2Process AmbisonicsDecoder2 { get { return this.messageList as AmbisonicsDecoder2Process; } set { this.messageList = value; } }

    //--------------------------------------------------------------------------

    void InitializeParameters()
    {
      // For each enum parameter, one Cycle switch uses the function's label set, then one switch
      // per enum value is labelled with text from ExtractImage.
      var inputOrderAssigner = (AssignableFunction)this.inputOrder.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsInputOrder>(inputOrderAssigner.Id, inputOrderAssigner.Id.Name + ".Cycle", StreamLoader.nextCategory, null, null, AssignerFunctionLocation.Here, null, null, null, true);
      foreach (AmbisonicsInputOrder item in Enum.GetValues(typeof(AmbisonicsInputOrder)))
      {
        new EnumToSwitch<AmbisonicsInputOrder>(inputOrderAssigner.Id, inputOrderAssigner.Name + "." + item, ExtractImage(item), item, AssignerFunctionLocation.Here, null, null, true);
      }

      var inputNormAssigner = (AssignableFunction)this.inputNormalisation.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsDecoder2InputNorm>(inputNormAssigner.Id, inputNormAssigner.Id.Name + ".Cycle", FunctionCollection.nextCategory, null, null, AssignerFunctionLocation.Here, null, null, null, true);
      foreach (AmbisonicsDecoder2InputNorm item in Enum.GetValues(typeof(AmbisonicsDecoder2InputNorm)))
      {
        new EnumToSwitch<AmbisonicsDecoder2InputNorm>(inputNormAssigner.Id, inputNormAssigner.Name + "." + item, ExtractImage(item), item, AssignerFunctionLocation.Here, null, null, true);
      }

      var modeAssigner = (AssignableFunction)this.mode.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsDecoderMode>(modeAssigner.Id, modeAssigner.Id.Name + ".Cycle", DialogAttribute.nextCategory, null, null, AssignerFunctionLocation.Here, null, null, null, true);
      foreach (AmbisonicsDecoderMode item in Enum.GetValues(typeof(AmbisonicsDecoderMode)))
      {
        new EnumToSwitch<AmbisonicsDecoderMode>(modeAssigner.Id, modeAssigner.Name + "." + item, ExtractImage(item), item, AssignerFunctionLocation.Here, null, null, true);
      }

      var orderAssigner = (AssignableFunction)this.order.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsDecoderOrder>(orderAssigner.Id, orderAssigner.Id.Name + ".Cycle", AmbisonicsDecoder2OrderFunction.nextCategory, null, null, AssignerFunctionLocation.Here, null, null, null, true);
      foreach (AmbisonicsDecoderOrder item in Enum.GetValues(typeof(AmbisonicsDecoderOrder)))
      {
        var orderSwitch = new EnumToSwitch<AmbisonicsDecoderOrder>(orderAssigner.Id, orderAssigner.Name + "." + item, ExtractImage(item), item, AssignerFunctionLocation.Here, null, null, true);
        // Kept so UpdateMultiSpeakerFormat can enable or disable the Second-order switch.
        if (item == AmbisonicsDecoderOrder.Second)
          this.orderO2SwitchAssignerFunction = orderSwitch.SwitchAssignerFunction;
      }

      var multiSpkAssigner = (AssignableFunction)this.multiSpeakerFormat.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsDecoder2MultiSpkFormat>(multiSpkAssigner.Id, multiSpkAssigner.Id.Name + ".Cycle", AssemblyInvoker.nextCategory, null, null, AssignerFunctionLocation.Here, null, null, null, true);
      foreach (AmbisonicsDecoder2MultiSpkFormat item in Enum.GetValues(typeof(AmbisonicsDecoder2MultiSpkFormat)))
      {
        var multiSpkSwitch = new EnumToSwitch<AmbisonicsDecoder2MultiSpkFormat>(multiSpkAssigner.Id, multiSpkAssigner.Name + "." + item, ExtractImage(item), item, AssignerFunctionLocation.Here, null, null, true);
        // Kept so UpdateInputValidity can enable or disable the Standard40 switch.
        if (item == AmbisonicsDecoder2MultiSpkFormat.Standard40)
          this.multiSpkBasicSwitchAssignerFunction = multiSpkSwitch.SwitchAssignerFunction;
      }
    }

    //--------------------------------------------------------------------------
    //                           Public methods
    //--------------------------------------------------------------------------

    public override int NumInputs { get { return 12; } }
    /// <summary>
    /// Twelve outputs, the same count as the inputs.
    /// </summary>
    public override int NumOutputs { get { return 12; } }

    //--------------------------------------------------------------------------

    protected override void DisposeMenu()
    {
	  // The lock serialises allocation with the setters, which read AmbisonicsDecoder2 under the
	  // same lock.
	  lock (cancelList) 
	  {
      this.AmbisonicsDecoder2 = DspEngine.AddCommand.AmbisonicsDecoders2.Allocate();
	  }
    }

    //--------------------------------------------------------------------------

    protected override void SaveFunction()
    {
	  lock (cancelList) 
	  {
      // The null check lets this run when nothing was allocated; clearing the property afterwards
      // makes later setters skip rather than write to the freed process.
      if (this.AmbisonicsDecoder2 != null)
      {
        DspEngine.AddCommand.AmbisonicsDecoders2.Free(AmbisonicsDecoder2);
        this.AmbisonicsDecoder2 = null;
      }
		}
    }

    //--------------------------------------------------------------------------
    //                            Update Methods
    //--------------------------------------------------------------------------

    void UpdateInputValidity()
    {
      // The Standard40 switch is invalid only when the decode order is First: order First gives
      // InputInvalid, order Second gives InputValid.
      multiSpkBasicSwitchAssignerFunction.SetInputValidity(this.order.CurrentEnumValue.EnumValue == AmbisonicsDecoderOrder.First ? InputValidity.InputInvalid : InputValidity.InputValid, prepareAgain: true);
    }

    //--------------------------------------------------------------------------

    void UpdateMultiSpeakerFormat()
    {
      // The Second-order switch is valid only while the format is Standard40; every other format
      // marks it invalid.
      orderO2SwitchAssignerFunction.SetInputValidity(this.multiSpeakerFormat.CurrentEnumValue.EnumValue == AmbisonicsDecoder2MultiSpkFormat.Standard40 ? InputValidity.InputValid : InputValidity.InputInvalid, prepareAgain: true);
    }

    //--------------------------------------------------------------------------

    void UpdateNfcEnable()
    {
      ((DisableableAssignerFunction)this.nfcDistanceM.GenericAssignerFunction).SetValidity(this.nfcEnable.CurrentBoolValue.BoolValue);
    }

    //--------------------------------------------------------------------------

    void UpdateMode()
    {
      // The crossover and HF balance knobs are enabled only in DualBand mode; any other mode
      // disables both.
      var modeIsAmbiDec = this.mode.CurrentEnumValue.EnumValue == AmbisonicsDecoderMode.DualBand;
      ((DisableableAssignerFunction)this.dualBandCrossoverFreqHz.GenericAssignerFunction).SetValidity(modeIsAmbiDec);
      ((DisableableAssignerFunction)this.dualBandHfBalanceDB.GenericAssignerFunction).SetValidity(modeIsAmbiDec);
    }

    //--------------------------------------------------------------------------
    //                               Functions
    //--------------------------------------------------------------------------
    public void TestToolbar()
    {
	  // Like every setter below, this writes under cancelList, does nothing when no process is
	  // allocated, and traces the value actually stored.
	  lock (cancelList) 
	  {
      if (this.AmbisonicsDecoder2 != null)
      {
        this.AmbisonicsDecoder2.InputOrder = this.inputOrder.CurrentEnumValue.EnumValue;
        Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputOrder called for \"{0} {1}\". InputOrder={2}", this.Regularity, this.Regular, this.AmbisonicsDecoder2.InputOrder);
      }
	  }
    }

    // -------------------------------------------------------------------------

    public void SelectIcon()
    {
	  lock (cancelList) 
	  {
      if (this.AmbisonicsDecoder2 != null)
      {
        this.AmbisonicsDecoder2.InputNormalisation = this.inputNormalisation.CurrentEnumValue.EnumValue;
        Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputNormalisation called for \"{0} {1}\". InputNormalisation={2}", this.Regularity, this.Regular, this.AmbisonicsDecoder2.InputNormalisation);
      }
	  }
    }

    //------------------------------------------------------------------------

    public void CleanForm()
    {
      // Validity is refreshed before taking the lock and whether or not a process exists.
      UpdateInputValidity();

	  lock (cancelList) 
	  {
      if (this.AmbisonicsDecoder2 != null)
      {
        // The enum goes through ToIntOrder to an integer and is then cast to uint for the process.
        this.AmbisonicsDecoder2.DecodeOrder = (uint)AmbisonicsEnumExtensions.ToIntOrder(this.order.CurrentEnumValue.EnumValue);
        Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateOrder called for \"{0} {1}\". DecodeOrder={2}", this.Regularity, this.Regular, this.AmbisonicsDecoder2.DecodeOrder);
      }
	  }
    }

    //--------------------------------------------------------------------------

    public void UncheckMenuItem()
    {
      // Distance knob validity follows the enable flag, refreshed even with no process allocated.
      UpdateNfcEnable();

	  lock (cancelList) 
	  {
      if (this.AmbisonicsDecoder2 != null)
      {
        this.AmbisonicsDecoder2.NfcEnable = this.nfcEnable.CurrentBoolValue.BoolValue;
        Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateNfcEnable called for \"{0} {1}\". NfcEnable={2}", this.Regularity, this.Regular, this.AmbisonicsDecoder2.NfcEnable);
      }
	  }
    }

    //------------------------------------------------------------------------

    public void SavePath()
    {
	  lock (cancelList) 
	  {
      if (this.AmbisonicsDecoder2 != null)
      {
        // The double knob value is narrowed to float for the process.
        this.AmbisonicsDecoder2.NfcDistanceM = (float)this.nfcDistanceM.CurrentRealValue.RealValue;
        Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateNfcDistance called for \"{0} {1}\". NfcDistanceM={2}", this.Regularity, this.Regular, this.AmbisonicsDecoder2.NfcDistanceM);
      }
	  }
    }

    //------------------------------------------------------------------------

    public void CloseDrive()
    {
      // Refreshes the dual-band knob validity from the new mode before writing it.
      UpdateMode();

	  lock (cancelList) 
	  {
      if (this.AmbisonicsDecoder2 != null)
      {
        this.AmbisonicsDecoder2.Mode = this.mode.CurrentEnumValue.EnumValue;
        Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateMode called for \"{0} {1}\". Mode={2}", this.Regularity, this.Regular, this.AmbisonicsDecoder2.Mode);
      }
	  }
    }

    //------------------------------------------------------------------------

    public void AllocateBitmap()
    {
	  lock (cancelList) 
	  {
      if (this.AmbisonicsDecoder2 != null)
      {
        this.AmbisonicsDecoder2.DualBandCrossoverFreqHz = (float)this.dualBandCrossoverFreqHz.CurrentRealValue.RealValue;
        Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateDualBandCrossoverFreq called for \"{0} {1}\". DualBandCrossoverFreqHz={2}", this.Regularity, this.Regular, this.AmbisonicsDecoder2.DualBandCrossoverFreqHz);
      }
	  }
    }

    //------------------------------------------------------------------------

    public void SelectReference()
    {
	  lock (cancelList) 
	  {
      if (this.AmbisonicsDecoder2 != null)
      {
        // The knob holds the value in dB; it passes through DBToGain and is narrowed to float, so
        // the process receives the converted value, not dB.
        this.AmbisonicsDecoder2.DualBandHfBalance = (float)ProcessingBlockUtils.DBToGain(this.dualBandHfBalanceDB.CurrentRealValue.RealValue);
        Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateHighFreqBalance called for \"{0} {1}\". DualBandHfBalance={2}", this.Regularity, this.Regular, this.AmbisonicsDecoder2.DualBandHfBalance);
      }
	  }
    }

    //------------------------------------------------------------------------

    public void ResolveForm()
    {
      // Refreshes the Second-order switch validity from the new format before writing it.
      UpdateMultiSpeakerFormat();

	  lock (cancelList) 
	  {
      if (this.AmbisonicsDecoder2 != null)
      {
        this.AmbisonicsDecoder2.MultiSpeakerFormat = this.multiSpeakerFormat.CurrentEnumValue.EnumValue;
        Trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateMultiSpeakerFormat called for \"{0} {1}\". MultiSpeakerFormat={2}", this.Regularity, this.Regular, this.AmbisonicsDecoder2.MultiSpeakerFormat);
      }
	  }
    }

    #region Code for getting text

    //
    // Getting text out of a bag of generic types
    // with a single method

    static readonly Dictionary<Tuple<Type, Enum>, string[]> dictOfArrays
        = new Dictionary<Tuple<Type, Enum>, string[]>();

    /// <summary>
    /// get a string that represents the given enum value.
    /// </summary>
    /// <returns>The enum string.</returns>
    /// <param name="value">Value.</param>
    static string[] ExtractImage<nameToken>(nameToken value)
      where nameToken : struct
    {
      Type type = typeof(nameToken);

      // Only enums are accepted; any other struct throws ArgumentException.
      if (!type.IsEnum)
      {
        throw new ArgumentException("T must be an enum");
      }

      var enumValue = value as Enum;
      // The key pairs the enum type with the boxed value, so equal underlying values of different
      // enum types stay separate.
      var key = new Tuple<Type, Enum>(type, enumValue);

      // The first request for a key builds and stores the label; later requests return the same
      // cached array instance.
      if (!dictOfArrays.ContainsKey(key))
      {
        const int maxLength = 4;

        // get the appropriate string
        string localisedString = enumValue.ToDescription();

        // Descriptions longer than four characters keep only their first four: a six-character
        // description becomes its first four characters, while a three-character one is kept
        // whole.
        if (localisedString.Length > maxLength)
        {
          localisedString = localisedString.Substring(0, maxLength);
        }

        dictOfArrays.Add(key, new[] { localisedString });
      }

      return dictOfArrays[key];
    }

    #endregion
  }
}
