using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using GainParameter = PRIRORA.IOCard.Adc.GainParameter;

namespace PRIRORA.RouterCard.GenericControl
{
  #region Assigner Function

  /// <summary>
  /// Function to control the gain of an ADC card input
  /// </summary>
  class AdcGainAssignerFunction : AssignerFunction
  {
    #region Static Members

    /// <summary>
    /// Trace class for this class
    /// </summary>
    private static readonly SeverityTraceSource classLogger =
      new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");
    /// <summary>
    /// Gain shown while no input is attached, and the lower end of the range in that state.
    /// </summary>
    private const double DefaultGain = 0;
    /// <summary>
    /// Upper range limit while no input is attached. It is kept above DefaultGain so the bar never
    /// gets a zero-width range of 0 to 0.
    /// </summary>
    private const double DefaultUpperLimit = 0.1;

    /// <summary>
    /// One shared value model for every instance. It is only passed to the base constructor as the
    /// initial value.
    /// </summary>
    private static readonly RealValueEventArgs valueModel =
      new RealValueEventArgs(DefaultGain);

    private static readonly string[] legends = new[] {"Gain"};

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="functionId"></param>
    public AdcGainAssignerFunction(FunctionId functionId)
      : base(functionId, DisplayAs.DisplayAsGain, valueModel, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
    {
      // Set up the fixed titles
      AddLegends(legends);
    }

    #endregion

    #region Card Input

    /// <summary>
    /// The (physical) ADC input being controlled
    /// </summary>
    private CardInput cardInput;

    public CardInput AdcInput
    {
      get { return cardInput; }
      set
      {
        // Assigning the same input again returns before any handler is touched, so its handlers
        // are never added twice.
        if (cardInput == value)
          return;

        // Unhook from the old input before replacing it. Otherwise a detached input would keep
        // driving this function's displays.
        if (cardInput != null)
        {
          cardInput.GainParameter.ValueUpdated -= OnGainValueUpdated;
          cardInput.GainParameter.RangeChanged -= OnGainRangeChanged;
          cardInput.GainOffsetParameter.ValueUpdated -= OnGainOffsetUpdated;
        }

        // Every handler below re-reads cardInput. The field must therefore be updated before the
        // new handlers can fire.
        cardInput = value;

        if (cardInput != null)
        {
          cardInput.GainParameter.ValueUpdated += OnGainValueUpdated;
          cardInput.GainParameter.RangeChanged += OnGainRangeChanged;
          cardInput.GainOffsetParameter.ValueUpdated += OnGainOffsetUpdated;
        }

        // Re-initialise the parameters
        PrepareAgainNoDisplay();

        // Update the displays
        UpdateDisplays();

        // Refresh the availability.
        EnableAsAppropriate();
      }
    }

    #endregion

    #region Assignment Functions

    /// <summary>
    /// Gets the parameter to read and set
    /// </summary>
    private GainParameter CurrentGainParameter
    {
      get
      {
        // The field is copied once so a concurrent reassignment cannot null it between the check
        // and the use. The same pattern is used in the getters below.
        CardInput input = cardInput;

        if (input == null)
          return null;

        return input.GainParameter;
      }
    }

    /// <summary>
    /// Gets the current value of the parameter and converts it to a double
    /// </summary>
    private double CurrentGain
    {
      get
      {
        CardInput input = cardInput;

        if (input == null)
          return DefaultGain;

        // The displayed gain is the device gain plus the offset. For example, a gain of 20 dB with
        // a 6 dB offset displays as 26 dB.
        return input.GainParameter.FormattedValue + input.GainOffsetParameter.FormattedValue;
      }
    }

    /// <summary>
    /// Gets the minimum gain including the gain offset
    /// </summary>
    private double MinimumGain
    {
      get
      {
        CardInput input = cardInput;

        if (input == null)
          return DefaultGain;

        // The range is shifted by the same offset as the value, so the displayed value stays
        // within the displayed limits.
        return input.GainParameter.LowerLimitDecibels + input.GainOffsetParameter.FormattedValue;
      }
    }

    /// <summary>
    /// Gets the maximum gain including the gain offset
    /// </summary>
    private double MaximumGain
    {
      get
      {
        CardInput input = cardInput;

        if (input == null)
          return DefaultUpperLimit;

        return input.GainParameter.UpperLimitDecibels + input.GainOffsetParameter.FormattedValue;
      }
    }

    /// <summary>
    /// Gets the current gain offset
    /// </summary>
    private double GainOffset
    {
      get
      {
        CardInput input = cardInput;

        if (input == null)
          return DefaultGain;

        return input.GainOffsetParameter.FormattedValue;
      }
    }

    /// <summary>
    /// Gets whether the input of the function should be enabled
    /// </summary>
    private InputValidity RequiredInputValidity
    {
      get
      {
        // With no input, or an input the host may not set, the control is read-only.
        CardInput input = AdcInput;

        if (input == null)
          return InputValidity.InputInvalid;

        // Can we rx?
        if (!input.GainParameter.CanSetValueInHost)
          return InputValidity.InputInvalid;

        return InputValidity.InputValid;
      }
    }

    /// <summary>
    /// Gets whether the output of the function should be enabled
    /// </summary>
    private OutputValidity RequiredOutputValidity
    {
      get
      {
        // Output stays enabled whenever an input is attached, even if setting it from the host is
        // not allowed.
        if (AdcInput == null)
          return OutputValidity.OutputInvalid;

        return OutputValidity.OutputValid;
      }
    }

    /// <summary>
    /// Handler for value updates from within the device
    /// </summary>
    /// <param name="sender">The device parameter that called the method</param>
    /// <param name="e">Description of the parameter that has updated</param>
    private void OnGainValueUpdated(object sender, ParameterValueEventArgs<double> e) // Parameter callback
    {
      UpdateDisplays();
    }

    /// <summary>
    /// Handler for updated ranges within the device
    /// </summary>
    /// <param name="sender">The device parameter that called the method</param>
    /// <param name="e">Description of the parameter that has updated</param>
    private void OnGainRangeChanged(object sender, EventArgs e) // Parameter callback
    {
      // A new range changes the prepare limits, so the function is prepared again before the
      // displays are refreshed.
      PrepareAgainNoDisplay();
      UpdateDisplays();
    }

    /// <summary>
    /// Handler for updates to the gain offset
    /// </summary>
    /// <param name="sender">The gain offset parameter that called the method</param>
    /// <param name="e">Description of the gain offset parameter that has updated</param>
    private void OnGainOffsetUpdated(object sender, ParameterValueEventArgs<double> e) // Parameter callback
    {
      // The offset shifts both the limits and the displayed value, so both are recomputed.
      PrepareAgainNoDisplay();
      UpdateDisplays();
    }

    /// <summary>
    /// Update the displays with the current value
    /// </summary>
    private void UpdateDisplays()
    {
      // A new event object is sent on each refresh, so the shared valueModel is never changed.
      SendToDisplays(new RealValueEventArgs(CurrentGain));
    }

    /// <summary>
    /// An event has been received by the Assigner Function
    /// </summary>
    /// <param name="e"></param>
    protected override void Input(ValueEventArgs e)
    {
      // The display sends values that include the offset. The offset must be removed before the
      // value reaches the device.
      if (e is RealValueEventArgs)
      {
        var val = (RealValueEventArgs) e;
        // Real number events are generated when editing on a display
        var gainParameter = CurrentGainParameter;

        if (gainParameter == null)
          return;

        // Compensate for the offset
        double newValue = RemoveGainOffset(val.RealValue);

        // This only requests the change. The displays update when the device reports the value
        // through OnGainValueUpdated.
        gainParameter.RequestSet(newValue);

        return;
      }

      if (e is TouchValueEventArgs)
      {
        // Ignore any global resource events
        return;
      }

      // Don't know what to do with this
      classLogger.TraceEvent(TraceEventType.Error, 0, "Unexpected event args: " + e);
    }

    /// <summary>
    /// Compensate the actual operating curve by subtracting an offset
    /// </summary>
    /// <param name="gain"></param>
    private double RemoveGainOffset(double gain)
    {
      // This is the inverse of CurrentGain. For example, 26 dB shown with a 6 dB offset is sent to
      // the device as 20 dB.
      return gain - GainOffset;
    }

    #endregion

    #region Prepare

    /// <summary>
    /// Complete preparation of the function data
    /// </summary>
    protected override void CollatePrepareData()
    {
      // The prepare data is created before the base call so that the base class fills in a
      // real-valued instance.
      if (PrepareData == null)
        PrepareData = new RealPrepareEventArgs();

      // Call the base functionality setup
      base.CollatePrepareData();

      // Set the gain values
      var gainEventArgs = PrepareData as RealPrepareEventArgs;

      if (gainEventArgs == null)
      {
        classLogger.TraceEvent(TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
        return;
      }

      // Scaled and travel limits are kept identical, so control travel maps one to one onto
      // decibels.
      double lowerLimitDecibels = MinimumGain;

      gainEventArgs.ScaledMin = lowerLimitDecibels;
      gainEventArgs.TravelMin = lowerLimitDecibels;

      double upperLimitDecibels = MaximumGain;

      gainEventArgs.ScaledMax = upperLimitDecibels;
      gainEventArgs.TravelMax = upperLimitDecibels;
    }

    #endregion

    #region Enable if appropriate

    /// <summary>
    /// Enable the function as appropriate.
    /// </summary>
    private void EnableAsAppropriate()
    {
      // Enable/Disable
      SetInputValidity(RequiredInputValidity, true);

      SetOutputValidity(RequiredOutputValidity, true);
    }

    #endregion Enable if appropriate
  }

  #endregion
}
