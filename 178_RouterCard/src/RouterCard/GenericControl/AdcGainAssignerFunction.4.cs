/*
 * Exposes an ADC's gain as a read-write numeric assigner function shown in decibels. Setting Adc
 * moves the event subscriptions from the old input's gain, gain-range and gain-offset parameters
 * to the new one. It then re-prepares the function, pushes the current value to the displays and
 * recomputes validity. The displayed value and the limits are the gain parameter's value plus the
 * offset, and incoming values have the offset subtracted before they are requested on the gain
 * parameter. Range and offset changes re-run preparation because the prepared limits depend on
 * both.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace RouterCard.GenericControl
{
    /// <summary>An assigner function that controls the gain of an ADC.</summary>
    internal sealed class AdcGainAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Used as the initial value, and as the gain, lower limit and offset whenever no ADC is
        /// attached.
        /// </summary>
        private const double DefaultValue = 0d;
        /// <summary>
        /// With no ADC the prepared range is DefaultValue to this value, that is 0 to 0.1.
        /// </summary>
        private const double DefaultUpperLimit = 0.1;

        private static readonly SeverityTraceSource Tracer
            = new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");

        /// <summary>
        /// One shared instance is passed to every function's base constructor as its starting
        /// value.
        /// </summary>
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(DefaultValue);

        private static readonly string[] Legends = new[]
        {
            "Gain",
        };

        /// <summary>
        /// Null while detached. Each getter reads it once into a local, so its null check and its
        /// use see the same input.
        /// </summary>
        private CardInput adc;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdcGainAssignerFunction" /> class.
        /// </summary>
        public AdcGainAssignerFunction(FunctionId functionId)
            : base(functionId, DisplayAs.Number, InitialValue, InputValidity.ReadWriteable,
                  OutputValidity.Dynamic, DisplayUnits.Decibels, LedColourType.None, true)
        {
            this.AddLegends(Legends);
        }

        /// <summary>Gets or sets the ADC whose gain is controlled.</summary>
        public CardInput Adc
        {
            get { return adc; }
            set
            {
                // Assigning the same input again skips the unsubscribe, resubscribe and re-prepare
                // work.
                if (adc == value)
                {
                    return;
                }

                // Handlers are removed from the old input before it is replaced, so its parameter
                // changes stop driving this function.
                if (adc != null)
                {
                    ((DeviceParameter<ushort, double>)adc.GainParameter).ValueUpdated -= OnGainValueUpdated;
                    ((GainDeviceParameter)adc.GainParameter).RangeChanged -= this.OnGainRangeChanged;
                    ((DeviceParameter<ushort, double>)adc.GainOffsetParameter).ValueUpdated -= this.OnGainOffsetValueUpdated;
                }

                adc = value;

                if (adc != null)
                {
                    ((DeviceParameter<ushort, double>)adc.GainParameter).ValueUpdated += OnGainValueUpdated;
                    ((GainDeviceParameter)adc.GainParameter).RangeChanged += this.OnGainRangeChanged;
                    ((DeviceParameter<ushort, double>)adc.GainOffsetParameter).ValueUpdated += this.OnGainOffsetValueUpdated;
                }
                // Preparation comes first so the displays get the new limits before the value.
                // Validity is updated last, from the new input.
                this.PrepareAgainNoDisplay();
                SendGainToDisplays();
                UpdateValidity();
            }
        }

        private GainParameter AdcGainParameter
        {
            get
            {
                CardInput currentAdc = adc;
                if (currentAdc == null)
                {
                    return null;
                }
                return currentAdc.GainParameter;
            }
        }

        /// <summary>Gets the ADC gain including the gain offset.</summary>
        private double Gain
        {
            get
            {
                CardInput currentAdc = adc;
                if (currentAdc == null)
                {
                    return DefaultValue;
                }
                // Worked example: a gain value of 10 and an offset of -2 display as 8.
                return ((DeviceParameter<ushort, double>)currentAdc.GainParameter).FormattedValue + ((DeviceParameter<ushort, double>)currentAdc.GainOffsetParameter).FormattedValue;
            }
        }

        /// <summary>Gets the lower gain limit including the gain offset.</summary>
        private double MinimumGain
        {
            get
            {
                CardInput currentAdc = adc;
                if (currentAdc == null)
                {
                    return DefaultValue;
                }
                // Worked example: a lower limit of -10 with an offset of 3 gives a minimum of -7.
                return ((GainDeviceParameter)currentAdc.GainParameter).LowerLimitDecibels + ((DeviceParameter<ushort, double>)currentAdc.GainOffsetParameter).FormattedValue;
            }
        }

        /// <summary>Gets the upper gain limit including the gain offset.</summary>
        private double MaximumGain
        {
            get
            {
                CardInput currentAdc = adc;
                if (currentAdc == null)
                {
                    return DefaultUpperLimit;
                }
                // With an ADC attached, the fallback of 0.1 is no longer used. The upper limit is
                // shifted by the same offset as the value.
                return ((GainDeviceParameter)currentAdc.GainParameter).UpperLimitDecibels + ((DeviceParameter<ushort, double>)currentAdc.GainOffsetParameter).FormattedValue;
            }
        }

        /// <summary>Gets the ADC gain offset.</summary>
        private double GainOffset
        {
            get
            {
                CardInput currentAdc = adc;
                if (currentAdc == null)
                {
                    return DefaultValue;
                }
                return ((DeviceParameter<ushort, double>)currentAdc.GainOffsetParameter).FormattedValue;
            }
        }

        /// <summary>
        /// Gets the input validity.
        /// </summary>
        private InputValidity CurrentInputValidity
        {
            get
            {
                // The function is passive when no ADC is attached or when the host may not set the
                // gain parameter.
                CardInput currentAdc = Adc;
                if (currentAdc == null)
                {
                    return InputValidity.Passive;
                }
                if (!((DeviceParameter)currentAdc.GainParameter).CanSetValueInHost)
                {
                    return InputValidity.Passive;
                }
                return InputValidity.ReadWriteable;
            }
        }

        /// <summary>
        /// Gets the output validity.
        /// </summary>
        private OutputValidity CurrentOutputValidity
        {
            get
            {
                // An attached ADC always gives dynamic output, even when its input is passive.
                if (Adc == null)
                {
                    return OutputValidity.None;
                }
                return OutputValidity.Dynamic;
            }
        }

        private void OnGainValueUpdated(object sender, ParameterValueEventArgs<double> e)
        {
            // A plain value change leaves the limits alone, so no re-prepare is needed.
            SendGainToDisplays();
        }

        private void OnGainRangeChanged(object sender, EventArgs e)
        {
            // New gain limits change the prepared scaled and travel range, so preparation runs
            // again before the value is resent.
            this.PrepareAgainNoDisplay();
            SendGainToDisplays();
        }

        private void OnGainOffsetValueUpdated(object sender, ParameterValueEventArgs<double> e)
        {
            // The offset shifts both the displayed value and both limits, so it needs the full
            // re-prepare.
            this.PrepareAgainNoDisplay();
            SendGainToDisplays();
        }

        /// <summary>
        /// Sends the current ADC gain to the displays.
        /// </summary>
        private void SendGainToDisplays()
        {
            this.SendToDisplays(new RealValueEventArgs(Gain));
        }

        /// <summary>Provides handling for input to the function.</summary>
        protected override void Input(ValueEventArgs e)
        {
            RealValueEventArgs realValue = e as RealValueEventArgs;

            if (realValue != null)
            {
                GainParameter gainParameter = AdcGainParameter;

                if (gainParameter == null)
                {
                    // Values that arrive while no ADC is attached are dropped.
                    return;
                }

                // This is the inverse of Gain. Worked example: a request of 8 with an offset of -2
                // sets 10 on the parameter.
                double gainValue = ToGainParameterValue(realValue.RealValue);
                gainParameter.RequestSet(gainValue);

                return;
            }

            if (e is TouchValueEventArgs)
            {
                // Touch events are accepted and ignored. Any other argument type is traced as an
                // error.
                return;
            }

            Tracer.TraceEvent(TraceEventType.Error, 0, "Unexpected event args: " + e);
        }
        private double ToGainParameterValue(double gain)
        {
            return gain - GainOffset;
        }

        /// <summary>Collates prepare data for the dynamic function.</summary>
        protected override void CollatePrepareData()
        {
            if (PrepareData == null)
            {
                // The prepare data is created before the base call, so the base collation fills in
                // this real-valued instance.
                PrepareData = new RealPrepareEventArgs();
            }

            base.CollatePrepareData();

            RealPrepareEventArgs prepareData = this.PrepareData as RealPrepareEventArgs;
            if (prepareData == null)
            {
                // If PrepareData already holds another type, the limits are left unset.
                Tracer.TraceEvent(TraceEventType.Error, 0,
                    "Unexpected prepare event args {0}", this);
                return;
            }

            double scaledMin = MinimumGain;
            prepareData.ScaledMin = scaledMin;
            // Travel is set to the same range as scaling, so the full gain range maps onto the
            // control's whole travel.
            prepareData.TravelMin = scaledMin;

            double scaledMax = MaximumGain;
            prepareData.ScaledMax = scaledMax;
            prepareData.TravelMax = scaledMax;
        }
        /// <summary>Updates the input and output validity.</summary>
        private void UpdateValidity()
        {
            SetInputValidity(CurrentInputValidity, true);
            SetOutputValidity(CurrentOutputValidity, true);
        }
    }
}
