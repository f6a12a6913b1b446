/*
 * Shows and sets the gain of one ADC card input as a decibel number, with the input's gain offset
 * folded in both ways. Assigning Adc moves the event subscriptions from the old input to the new
 * one, then refreshes the range data, the displayed value and the validity flags. Gain value
 * updates only resend the displayed value, while range or offset changes also call
 * PrepareAgainNoDisplay first. A value entered by the user has the offset subtracted before it is
 * requested on the gain parameter.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RouterCard.GenericControl
{
    internal class AdcGainAssignerFunction : AssignerFunction
    {
        private const double DefaultGain = 0.0;
        /// <summary>
        /// Upper range used only while no input is attached, so the range runs from 0 to 0.1
        /// instead of collapsing to 0 to 0.
        /// </summary>
        private const double DefaultMaximum = 0.1;
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");

        private PRIRORA.IOCard.Adc.CardInput adc;
        /// <summary>
        /// Static instance passed to the base constructor as the starting value of 0 dB.
        /// </summary>
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(DefaultGain);
        private static readonly string[] Legends = new string[] { "Gain" };

        public AdcGainAssignerFunction(FunctionId Id)
            : base(Id, DisplayAs.Number, DefaultValue, InputValidity.SetOnlyOnce, OutputValidity.SetOnlyOnce, DisplayUnits.Decibels, LedColourType.Green, true)
        {
            AddLegends(Legends);
        }

        public PRIRORA.IOCard.Adc.CardInput Adc
        {
            get
            {
                return adc;
            }
            set
            {
                // Reassigning the same input returns here, so handlers are never subscribed twice
                // and no refresh is sent.
                if (adc == value)
                {
                    return;
                }

                // Unhook the previous input first so its parameter events stop driving this
                // function.
                if (adc != null)
                {
                    adc.GainParameter.ValueUpdated -= GainParameterValueUpdated;
                    adc.GainParameter.RangeChanged -= GainParameterRangeChanged;
                    adc.GainOffsetParameter.ValueUpdated -= GainOffsetParameterValueUpdated;
                }

                adc = value;

                if (adc != null)
                {
                    adc.GainParameter.ValueUpdated += GainParameterValueUpdated;
                    adc.GainParameter.RangeChanged += GainParameterRangeChanged;
                    adc.GainOffsetParameter.ValueUpdated += GainOffsetParameterValueUpdated;
                }

                // Called for null too, so detaching shows 0 and marks the function not settable
                // and not an output.
                PrepareAgainNoDisplay();
                SendGainToDisplays();
                UpdateValidity();
            }
        }

        private PRIRORA.IOCard.Adc.GainParameter gainParameter
        {
            get
            {
                PRIRORA.IOCard.Adc.CardInput input =
                    Adc;

                // Null while no input is attached; Input treats that as nothing to set.
                return input == null ? (PRIRORA.IOCard.Adc.GainParameter) null : input.GainParameter;
            }
        }

        private double DisplayedGain
        {
            get
            {
                PRIRORA.IOCard.Adc.CardInput input =
                    Adc;

                if (input == null)
                {
                    return 0.0;
                }

                // Shown value is gain plus offset, for example gain 10 and offset 2 display 12.
                return input.GainParameter.FormattedValue + input.GainOffsetParameter.FormattedValue;
            }
        }

        private double MinimumGain
        {
            get
            {
                PRIRORA.IOCard.Adc.CardInput input =
                    Adc;
                if (input == null)
                {
                    return 0.0;
                }
                // Both range limits carry the same offset as the shown value, so the slider range
                // and the displayed number stay on one scale.
                return input.GainParameter.LowerLimitDecibels + input.GainOffsetParameter.FormattedValue;
            }
        }

        private double MaximumGain
        {
            get
            {
                PRIRORA.IOCard.Adc.CardInput input =
                    Adc;
                if (input == null)
                {
                    return DefaultMaximum;
                }
                return input.GainParameter.UpperLimitDecibels + input.GainOffsetParameter.FormattedValue;
            }
        }

        private double GainOffset
        {
            get
            {
                PRIRORA.IOCard.Adc.CardInput input =
                    Adc;
                if (input == null)
                {
                    return 0.0;
                }
                return input.GainOffsetParameter.FormattedValue;
            }
        }

        private InputValidity CurrentInputValidity
        {
            get
            {
                PRIRORA.IOCard.Adc.CardInput input =
                    Adc;
                if (input == null)
                {
                    return InputValidity.NotSettable;
                }
                // An attached input whose gain cannot be set from the host is reported as not
                // settable.
                if (!input.GainParameter.CanSetValueInHost)
                {
                    return InputValidity.NotSettable;
                }
                return InputValidity.SetOnlyOnce;

            }
        }

        private OutputValidity CurrentOutputValidity
        {
            get
            {
                if (Adc == null)
                {
                    return OutputValidity.NotOutput;
                }
                return OutputValidity.SetOnlyOnce;
            }
        }

        private void GainParameterValueUpdated(object sender,
                                               ParameterValueUpdatedEventArgs<double> e)
        {
            SendGainToDisplays();
        }

        private void GainParameterRangeChanged(object sender, EventArgs e)
        {
            // New limits change the range built in CollatePrepareData, so preparation is called
            // before the value is resent.
            PrepareAgainNoDisplay();
            SendGainToDisplays();
        }

        private void GainOffsetParameterValueUpdated(object sender,
                                                     ParameterValueUpdatedEventArgs<double> e)
        {
            // The offset shifts the shown value and both limits, so it needs the same refresh as a
            // range change.
            PrepareAgainNoDisplay();
            SendGainToDisplays();
        }

        private void SendGainToDisplays()
        {
            SendToDisplays(new RealValueEventArgs(DisplayedGain));
        }

        /// <summary>
        /// Only real values are accepted; other argument types are traced as errors and ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var e1 = e as RealValueEventArgs;
            if (e1 == null)
            {
                // unknown value type - we can't display this
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error,
                                       0,
                                       "Unexpected event args: " + e);
                var isOnConsole = ProcessUtil.IsOnAConsole;
                return;
            }
            // get the gain parameter
            
            PRIRORA.IOCard.Adc.GainParameter gain = gainParameter;
            if (gain == null)
            {
                return;
            }
            


            // Undo the display offset, for example entering 15 with offset 2 requests a raw gain
            // of 13.
            double set = RemoveOffset(e1.RealValue);

            // set the gain
            gain.RequestSet(set);
        }

        private double RemoveOffset(double value)
        {
            return value - GainOffset;
        }

        protected override void CollatePrepareData()
        {
            // Created before the base call so the base works on a real-valued prepare object.
            if (PrepareData == null)
            {
                PrepareData = new RealPrepareEventArgs();
            }
            base.CollatePrepareData();
            var prepareEventArgs = PrepareData as RealPrepareEventArgs;
            if (prepareEventArgs == null)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error,
                                       0,
                                       "Unexpected prepare event args {0}",
                                       this);
                return;
            }

            // Scaled and travel limits are set to the same values, so the control's travel maps
            // one-to-one onto the decibel range.
            double min = MinimumGain;
            prepareEventArgs.ScaledMin = min;
            prepareEventArgs.TravelMin = min;
            double max = MaximumGain;
            prepareEventArgs.ScaledMax = max;
            prepareEventArgs.TravelMax = max;
        }

        private void UpdateValidity()
        {
            // Both flags are recomputed from the current input each time the input changes.
            SetInputValidity(CurrentInputValidity, true);
            SetOutputValidity(CurrentOutputValidity, true);
        }
    }
}
