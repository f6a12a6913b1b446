/*
 * Presents one ADC's gain as an assigner function in absolute decibels, which is the sum of the
 * gain parameter and its offset parameter. Setting InputAdc moves the event subscriptions to the
 * new ADC and refreshes the prepare data, the displayed value and the validity. After that, gain,
 * range and offset events keep the displays current. Incoming values are turned back into a gain
 * parameter value by subtracting the offset before a set is requested, and CollatePrepareData
 * reports the offset-adjusted gain limits as the control range.
 */
namespace RouterCard.GenericControl
{
    using System;
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal sealed class AdcGainAssignerFunction : AssignerFunction
    {
        private const double DefaultValue = 0;
        /// <summary>
        /// Without an ADC the reported range is 0 to this value.
        /// </summary>
        private const double DefaultMaximum = 0.1;
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(0);
        private static readonly string[] Legends = new[] { "Gain" };

        private CardInput inputAdc;

        public AdcGainAssignerFunction(FunctionId functionId) : base(functionId, DisplayAs.Line, InitialValue, InputValidity.Settable, OutputValidity.PassThrough, DisplayUnits.Decibels, LedColourType.RatioBipolar, true)
        {
            AddLegends(Legends);
        }

        /// <summary>
        /// Gets or sets the input ADC.
        /// </summary>
        /// <value>The input ADC.</value>
        public CardInput InputAdc
        {
            get => inputAdc;
            set
            {
                // Reassigning the same ADC returns early, so handlers are never added twice to one
                // ADC.
                if (inputAdc == value)
                {
                    return;
                }
                // The old ADC's handlers are removed before switching, so its events no longer
                // drive this function.
                if (inputAdc != null)
                {
                    inputAdc.GainParameter.ValueUpdated -= OnGainValueUpdated;
                    inputAdc.GainParameter.RangeChanged -= OnGainRangeChanged;
                    inputAdc.GainOffsetParameter.ValueUpdated -= OnGainOffsetValueUpdated;
                }
                inputAdc = value;
                if (inputAdc != null)
                {
                    inputAdc.GainParameter.ValueUpdated += OnGainValueUpdated;
                    inputAdc.GainParameter.RangeChanged += OnGainRangeChanged;
                    inputAdc.GainOffsetParameter.ValueUpdated += OnGainOffsetValueUpdated;
                }
                PrepareAgainNoDisplay();
                SendGainToDisplays();
                UpdateValidity();
            }
        }

        private GainParameter InputGainParameter => inputAdc?.GainParameter;

        /// <summary>
        /// The + binds tighter than ??, so the sum is null, and 0 is used, only when there is no
        /// ADC. For example, a gain of 20 with an offset of 10 displays as 30.
        /// </summary>
        private double CurrentGain => inputAdc?.GainParameter.FormattedValue + inputAdc?.GainOffsetParameter.FormattedValue ?? DefaultValue;

        private double MinimumGain => inputAdc?.GainParameter.LowerLimitDecibels + inputAdc?.GainOffsetParameter.FormattedValue ?? DefaultValue;

        private double MaximumGain => inputAdc?.GainParameter.UpperLimitDecibels + inputAdc?.GainOffsetParameter.FormattedValue ?? DefaultMaximum;

        private double GainOffset => inputAdc?.GainOffsetParameter.FormattedValue ?? DefaultValue;

        private InputValidity CurrentInputValidity
        {
            get
            {
                var adc = InputAdc;
                if (adc == null) { return InputValidity.NotSettable; }
                // Input is settable only when there is an ADC whose gain parameter can be set in
                // the host.
                if (!adc.GainParameter.CanSetValueInHost) { return InputValidity.NotSettable; }
                return InputValidity.Settable;
            }
        }

        private OutputValidity CurrentOutputValidity => InputAdc == null ? OutputValidity.Invalid : OutputValidity.PassThrough;

        /// <summary>
        /// A change to the gain value leaves the limits and the offset untouched, so only the
        /// displayed value is resent.
        /// </summary>
        private void OnGainValueUpdated(object _, ParameterValueEventArgs<double> __)
        {
            SendGainToDisplays();
        }

        private void OnGainRangeChanged(object _, EventArgs __)
        {
            PrepareAgainNoDisplay();
            SendGainToDisplays();
        }

        /// <summary>
        /// The offset shifts both the displayed gain and the reported limits, so both are
        /// refreshed.
        /// </summary>
        private void OnGainOffsetValueUpdated(object _, ParameterValueEventArgs<double> __)
        {
            PrepareAgainNoDisplay();
            SendGainToDisplays();
        }

        private void SendGainToDisplays()
        {
            SendToDisplays(new RealValueEventArgs(CurrentGain));
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only real values are handled; anything else is traced as an error and ignored.
            if (!(e is RealValueEventArgs realValueEventArgs))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Unexpected event args: " + e);
                _ = ProcessUtil.IsOnAConsole;
                return;
            }

            var gainParameter = InputGainParameter;
            // With no ADC attached, the input is dropped.
            if (gainParameter == null)
            {
                return;
            }

            var gainValue = ToGainParameterValue(realValueEventArgs.RealValue);
            gainParameter.RequestSet(gainValue);
        }

        private double ToGainParameterValue(double dBAbsolute)
        {
            // This is the inverse of CurrentGain: with an offset of 10, an input of 35 dB requests
            // a gain parameter value of 25.
            return dBAbsolute - GainOffset;
        }

        protected override void CollatePrepareData()
        {
            // A real-valued prepare object is created if none exists yet. After the base call the
            // type is checked again, and if it is not real-valued the range is not written.
            if (PrepareData == null)
            {
                PrepareData = new RealPrepareEventArgs();
            }

            base.CollatePrepareData();

            if (!(PrepareData is RealPrepareEventArgs prepareEventData))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
                return;
            }

            var min = MinimumGain;
            // Scaled and travel limits are set alike, so the travel covers the whole
            // offset-adjusted gain range.
            prepareEventData.ScaledMin = min;
            prepareEventData.TravelMin = min;

            var max = MaximumGain;
            prepareEventData.ScaledMax = max;
            prepareEventData.TravelMax = max;
        }

        private void UpdateValidity()
        {
            SetInputValidity(CurrentInputValidity, true);
            SetOutputValidity(CurrentOutputValidity, true);
        }
    }
}
