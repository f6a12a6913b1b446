/*
 * Links a card input's gain to an assigner function in decibels, and shows the sum of the hardware
 * gain and a separate gain offset. Assigning CardInput moves the parameter subscriptions from the
 * old input to the new one. It then re-prepares the range, resends the displayed value and
 * recomputes validity. Parameter events for gain, range and offset feed back through the same
 * steps. Values coming from a control have the offset subtracted before RequestSet, so the
 * hardware receives the raw gain.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace RouterCard.GenericControl
{
  internal sealed class AdcGainAssignerFunction : AssignerFunction
  {
    private const double DefaultMinimumGain = 0d;
    private const double DefaultMaximumGain = 0.1;
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");
    private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
    private static readonly string[] Legends = new[] { "Gain" };
    /// <summary>
    /// Current input, or null when none is assigned; the derived properties below fall back to
    /// defaults when it is null.
    /// </summary>
    private CardInput cardInput;

    public AdcGainAssignerFunction(FunctionId functionId)
      : base(functionId,
        DisplayAs.Value,
        DefaultValue,
        InputValidity.FullControl,
        OutputValidity.FullControl,
        DisplayUnits.Decibel,
        LedColourType.NoColour,
        true)
    {
      AddLegends(Legends);
    }

    public CardInput CardInput
    {
      get
      {
        return cardInput;
      }

      set
      {
        // Returning early on the same input stops the handlers from being subscribed twice to one
        // set of parameters.
        if (cardInput == value)
        {
          return;
        }

        if (cardInput != null)
        {
          cardInput.GainParameter.ValueUpdated -= OnGainValueUpdated;
          cardInput.GainParameter.RangeChanged -= OnGainRangeChanged;
          cardInput.GainOffsetParameter.ValueUpdated -= OnGainOffsetValueUpdated;
        }

        cardInput = value;

        if (cardInput != null)
        {
          cardInput.GainParameter.ValueUpdated += OnGainValueUpdated;
          cardInput.GainParameter.RangeChanged += OnGainRangeChanged;
          cardInput.GainOffsetParameter.ValueUpdated += OnGainOffsetValueUpdated;
        }

        // This runs even when the new input is null. The range then resets to
        // 0..DefaultMaximumGain, the display to 0 and both validities to NoControl.
        PrepareAgainNoDisplay();
        SendValueToDisplays();
        UpdateValidity();
      }
    }

    private GainParameter CurrentGainParameter
    {
      get
      {
        return cardInput?.GainParameter;
      }
    }

    private double DisplayedGain
    {
      get
      {
        var input = cardInput;
        if (input == null)
        {
          return 0;
        }
        // The shown gain includes the offset: a raw gain of 10 dB with an offset of -6 dB displays
        // as 4 dB.
        return input.GainParameter.FormattedValue + input.GainOffsetParameter.FormattedValue;
      }
    }
    private double MinimumGain
    {
      get
      {
        var input = cardInput;
        if (input == null)
        {
          return 0;
        }
        // The limits are shifted by the same offset as the value, so a change of offset moves the
        // whole range and needs a re-prepare.
        return input.GainParameter.LowerLimitDecibels + input.GainOffsetParameter.FormattedValue;
      }
    }

    private double MaximumGain
    {
      get
      {
        var input = cardInput;
        if (input == null)
        {
          return DefaultMaximumGain;
        }
        return input.GainParameter.UpperLimitDecibels + input.GainOffsetParameter.FormattedValue;
      }
    }

    private double GainOffset
    {
      get
      {
        var input = cardInput;
        if (input == null)
        {
          return 0;
        }
        return input.GainOffsetParameter.FormattedValue;
      }
    }

    private InputValidity CurrentInputValidity
    {
      get
      {
        var input = CardInput;
        if (input == null)
        {
          return InputValidity.NoControl;
        }

        // Control is offered only when the host may set the gain; output validity does not depend
        // on this.
        if (!input.GainParameter.CanSetValueInHost)
        {
          return InputValidity.NoControl;
        }

        return InputValidity.FullControl;
      }
    }

    private OutputValidity CurrentOutputValidity
    {
      get
      {
        if (CardInput == null)
        {
          return OutputValidity.NoControl;
        }

        return OutputValidity.FullControl;
      }
    }

    protected override void Input(ValueEventArgs e)
    {
      if (e is RealValueEventArgs realValueEventArgs)
      {
        var gainParameter = CurrentGainParameter;
        if (gainParameter == null)
        {
          return;
        }

        // This is the inverse of DisplayedGain: a control value of 4 dB with a -6 dB offset
        // requests 4 - (-6) = 10 dB raw.
        var newValue = RemoveGainOffset(realValueEventArgs.RealValue);
        gainParameter.RequestSet(newValue);
      }
      else if (!(e is TouchValueEventArgs))
      {
        // Touch events fall through without action; only other argument types reach this trace.
        Trace.TraceEvent(TraceEventType.Error, 0, "Unexpected event args: " + e);
      }
    }

    protected override void CollatePrepareData()
    {
      // Created before the base call so the base collates into a real-valued instance; the type
      // check after it covers PrepareData already holding another kind of arguments.
      if (PrepareData == null)
      {
        PrepareData = new RealPrepareEventArgs();
      }

      base.CollatePrepareData();

      if (!(PrepareData is RealPrepareEventArgs realPrepareEventArgs))
      {
        Trace.TraceEvent(TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
        return;
      }

      var number = MinimumGain;
      // The scaled and travel ranges get identical offset-adjusted bounds.
      realPrepareEventArgs.ScaledMin = number;
      realPrepareEventArgs.TravelMin = number;

      var maximumGain = MaximumGain;
      realPrepareEventArgs.ScaledMax = maximumGain;
      realPrepareEventArgs.TravelMax = maximumGain;
    }

    private void OnGainValueUpdated(object sender, ParameterValueEventArgs<double> e)
    {
      // A value change leaves the limits untouched, so no re-prepare is done here, unlike in the
      // range and offset handlers.
      SendValueToDisplays();
    }

    private void OnGainRangeChanged(object sender, System.EventArgs e)
    {
      PrepareAgainNoDisplay();
      SendValueToDisplays();
    }

    private void OnGainOffsetValueUpdated(object sender, ParameterValueEventArgs<double> e)
    {
      PrepareAgainNoDisplay();
      SendValueToDisplays();
    }

    private void SendValueToDisplays()
    {
      SendToDisplays(new RealValueEventArgs(DisplayedGain));
    }

    private double RemoveGainOffset(double value)
    {
      return value - GainOffset;
    }

    private void UpdateValidity()
    {
      SetInputValidity(CurrentInputValidity, true);
      SetOutputValidity(CurrentOutputValidity, true);
    }
  }
}
