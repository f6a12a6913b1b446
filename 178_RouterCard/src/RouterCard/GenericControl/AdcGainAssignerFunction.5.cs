/*
 * Exposes one ADC channel's gain as an assigner function. Displays are sent the total gain, which
 * is the gain parameter's value plus the gain offset. Incoming real values have the offset removed
 * before they are requested on the gain parameter. Setting Channel moves the event subscriptions
 * from the old channel to the new one, then prepares the displays again, sends the current value
 * and updates validity. With no channel the advertised range is 0 to DefaultMaximumGain and the
 * sent value is 0.
 */
namespace RouterCard.GenericControl
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     A gain assigner for an adc output.
    /// </summary>
    internal sealed class AdcGainAssignerFunction : AssignerFunction
    {
        #region Public Methods and Operators

        /// <summary>
        ///     Gets or sets the channel.
        /// </summary>
        public CardInput Channel
        {
            get
            {
                return this.channel;
            }

            set
            {
                // Assigning the same channel again returns here, so handlers are never subscribed
                // twice and displays are not prepared or sent again for no change.
                if (object.ReferenceEquals(this.channel, value))
                {
                    return;
                }

                // Unsubscribe from the old channel first, so its parameter events stop driving
                // this function once it is replaced or cleared.
                if (this.channel != null)
                {
                    this.channel.GainParameter.ValueUpdated -= this.OnGainValueUpdated;
                    this.channel.GainParameter.RangeChanged -= this.OnGainRangeChanged;
                    this.channel.GainOffsetParameter.ValueUpdated -= this.OnGainOffsetValueUpdated;
                }

                this.channel = value;
                if (this.channel != null)
                {
                    this.channel.GainParameter.ValueUpdated += this.OnGainValueUpdated;
                    this.channel.GainParameter.RangeChanged += this.OnGainRangeChanged;
                    this.channel.GainOffsetParameter.ValueUpdated += this.OnGainOffsetValueUpdated;
                }

                // Prepare the displays again.
                this.PrepareAgainNoDisplay();

                // Send out current data.
                this.SendCurrentValue();

                // Validity follows the channel just set, so clearing Channel to null disables both
                // input and output.
                this.UpdateValidity();
            }
        }

        private GainParameter ChannelGainParameter
        {
            get
            {
                var input = this.channel;
                return input == null ? null : input.GainParameter;
            }
        }

        private double TotalGain
        {
            get
            {
                var source = this.channel;
                // Example: a gain value of 6 dB with an offset of -2 dB sends 4 to the displays.
                return source == null ? 0 : source.GainParameter.FormattedValue + source.GainOffsetParameter.FormattedValue;
            }
        }

        private double MinimumGain
        {
            get
            {
                var input = this.channel;
                // The limits are shifted by the same offset as TotalGain, so the range matches the
                // sent values; for example, a lower limit of -10 with an offset of 3 gives a
                // minimum of -7.
                return input == null ? 0 : input.GainParameter.LowerLimitDecibels + input.GainOffsetParameter.FormattedValue;
            }
        }

        private double MaximumGain
        {
            get
            {
                var input = this.channel;
                // Without a channel the prepared range is 0 (MinimumGain) to DefaultMaximumGain.
                return input == null ? DefaultMaximumGain : input.GainParameter.UpperLimitDecibels + input.GainOffsetParameter.FormattedValue;
            }
        }

        private double GainOffset
        {
            get
            {
                var input = this.channel;
                return input == null ? 0 : input.GainOffsetParameter.FormattedValue;
            }
        }

        private InputValidity CurrentInputValidity
        {
            get
            {
                var owner = this.Channel;
                // Input is disabled when there is no channel or when the host may not set the
                // gain, while output stays enabled whenever a channel exists.
                if (owner == null || !owner.GainParameter.CanSetValueInHost)
                {
                    return InputValidity.Disabled;
                }

                return InputValidity.Enabled;
            }
        }

        private OutputValidity CurrentOutputValidity
        {
            get
            {
                if (this.Channel == null)
                {
                    return OutputValidity.Disabled;
                }
                else
                {
                    return OutputValidity.Enabled;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A value change leaves the range alone, so only the new total is sent.
        /// </summary>
        private void OnGainValueUpdated(object sender, ParameterValueEventArgs<double> e)
        {
            this.SendCurrentValue();
        }

        /// <summary>
        /// The limits feed MinimumGain and MaximumGain, so the displays are prepared again before
        /// the value is resent.
        /// </summary>
        private void OnGainRangeChanged(object sender, EventArgs e)
        {
            this.PrepareAgainNoDisplay();
            this.SendCurrentValue();
        }

        /// <summary>
        /// The offset shifts the total, the minimum and the maximum, so the range is prepared again
        /// and the value is resent.
        /// </summary>
        private void OnGainOffsetValueUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<double> e)
        {
            this.PrepareAgainNoDisplay();
            this.SendCurrentValue();
        }

        private void SendCurrentValue()
        {
            this.SendToDisplays(new RealValueEventArgs(this.TotalGain));
        }

        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// The function starts with no channel and shows DefaultValue (0) until Channel is
        /// assigned.
        /// </summary>
        public AdcGainAssignerFunction(FunctionId functionId)
            : base(functionId, DisplayAs.Discrete, DefaultValue, InputValidity.Enabled, OutputValidity.Enabled, DisplayUnits.Decibels, LedColourType.Green, true)
        {
            this.AddLegends(Legends);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Arguments that are not real values are logged and ignored, and input is dropped while no
        /// channel is set.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var realValue = e as RealValueEventArgs;
            if (realValue == null)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unexpected event args: " + e);
                return;
            }

            var parameter = this.ChannelGainParameter;
            if (parameter == null)
            {
                return;
            }

            // Set a new value in the parameter and it will sort out min max for us.
            double gain = this.RemoveOffset(realValue.RealValue);
            parameter.RequestSet(gain);
        }

        private double RemoveOffset(double value)
        {
            return value - this.GainOffset;
        }

        /// <summary>
        /// Creating RealPrepareEventArgs before calling base means base fills this instance. If
        /// PrepareData already holds another type, the error is logged and no gain range is set.
        /// </summary>
        protected override void CollatePrepareData()
        {
            if (this.PrepareData == null)
            {
                this.PrepareData = new RealPrepareEventArgs();
            }

            // base sets ExtendedMax and ExtendedMin but these are not used.
            base.CollatePrepareData();

            var owner = this.PrepareData as RealPrepareEventArgs;
            if (owner == null)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
                return;
            }

            // The scaled range and the travel range are both set to the offset-adjusted gain
            // limits.
            var q = this.MinimumGain;
            owner.ScaledMin = q;
            owner.TravelMin = q;

            var w = this.MaximumGain;
            owner.ScaledMax = w;
            owner.TravelMax = w;
        }

        private void UpdateValidity()
        {
            this.SetInputValidity(this.CurrentInputValidity, true);
            this.SetOutputValidity(this.CurrentOutputValidity, true);
        }

        #endregion
        #region Fields

        private const double DefaultGain = 0;
        private const double DefaultMaximumGain = 0.1;

        /// <summary>
        /// Used to log event args of an unexpected type.
        /// </summary>
        private static readonly SeverityTraceSource Trace 
            = new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction", true);

        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(DefaultGain);

        private static readonly string[] Legends = { "Gain" };

        #endregion
        #region Properties

        /// <summary>
        /// These functions listen to the parameter events. Iff they cause a parameter to 
        /// change, they'll be called again. 
        /// </summary>
        private CardInput channel;

        #endregion
    }
}
