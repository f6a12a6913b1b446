using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.IOCard.Adc;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.RouterCard.GenericControl
{
    /// <summary>
    /// Gain assigner module. Connects to the gain of an adc input.
    /// </summary>
    class AdcGainAssignerFunction : AssignerFunction
    {
        #region Types
        //
        //  Constants used in computation
        //
        private const double gainMin = 0.0;
        /// <summary>
        /// With no ADC attached, the display range falls back to gainMin through gainMax, that is
        /// 0.0 to 0.1.
        /// </summary>
        private const double gainMax = 0.1;

        //
        // Traces connection and control events from the Net to this instance.
        //
        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");

        /// <summary>
        /// One shared instance is used as the initial value passed to the base class before any ADC
        /// is attached.
        /// </summary>
        private static readonly RealValueEventArgs noSignal = new RealValueEventArgs(gainMin);

        private static readonly string[] legends = new string[] { "Gain" };
        #endregion

        #region Constructors
        //--------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="AdcGainAssignerFunction" /> class.
        /// </summary>
        //--------------------------------------------------------------------
        public AdcGainAssignerFunction(FunctionId instanceId)
            : base(instanceId, DisplayAs.NarrowBargraph, noSignal, InputValidity.RealOrInteger, OutputValidity.RealOrInteger, NetworkTypes.DisplayUnits.Decibel, LedColourType.GreenAmber, true)
        {
            AddLegends(legends);
        }
        #endregion

        #region Non-Published Properties
        //--------------------------------------------------------------------
        /// <summary>
        /// The adc which we're mimicing.
        /// </summary>
        /// <value>The adc which we're mimicing.</value>
        //--------------------------------------------------------------------
        public CardInput GainAdc
        {
            get
            {
                return gainAdc;
            }
            set
            {
                // Reassigning the same ADC returns early, which prevents duplicate subscriptions
                // and redundant refreshes.
                if (gainAdc == value)
                {
                    return;
                }

                // Unsubscribing from the old ADC first means events from a previously attached
                // input can no longer drive this function.
                if (gainAdc != null)
                {
                    gainAdc.GainParameter.ValueUpdated -= new EventHandler<ParameterValueUpdatedEventArgs<double>>(OurNominalValueUpdated);
                    gainAdc.GainParameter.RangeChanged -= new EventHandler(OurRangeChanged);
                    gainAdc.GainOffsetParameter.ValueUpdated -= new EventHandler<ParameterValueUpdatedEventArgs<double>>(OffsetParameter_ValueUpdated);
                }

                gainAdc = value;

                if (gainAdc != null)
                {
                    gainAdc.GainParameter.ValueUpdated += new EventHandler<ParameterValueUpdatedEventArgs<double>>(OurNominalValueUpdated);
                    gainAdc.GainParameter.RangeChanged += new EventHandler(OurRangeChanged);
                    gainAdc.GainOffsetParameter.ValueUpdated += new EventHandler<ParameterValueUpdatedEventArgs<double>>(OffsetParameter_ValueUpdated);
                }

                //
                //  Make sure when we reassign an adc we re-evaluate our ranges in case we've
                //  picked up a different device.
                //
                PrepareAgainNoDisplay();

                //
                //  Send a status to any displays which is an update of current gain to flag up any 
                //  change in nominal gains.
                //
                SendOutputLevel();

                //
                //  Also reevaluate accepted input and output formats.
                //
                SetPortMasks();
            }
        }

        private GainParameter CurrentGainParameter
        {
            get
            {
                var tmp = GainAdc;

                return tmp == null ? null : tmp.GainParameter;
            }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the current output level.
        /// </summary>
        /// <value>The current output level.</value>
        //--------------------------------------------------------------------
        private double OutputLevel
        {
            get
            {
                CardInput mimic = GainAdc;
                // The displayed level is the nominal gain plus the offset. For example, a gain of
                // 20 with an offset of -6 shows 14.
                return mimic == null ? 0.0 : mimic.GainParameter.FormattedValue + mimic.GainOffsetParameter.FormattedValue;
            }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the minimum value, used when generating prepare message data, scaling the output
        /// to the full length of the display range.
        /// </summary>
        /// <value>The minimum value used when building prepare message data.</value>
        //--------------------------------------------------------------------
        private double ScaledMinimum
        {
            get
            {
                var tmp = GainAdc;
                // The lower and upper limits are both shifted by the same offset as the displayed
                // level, which keeps the level inside the shown range.
                return tmp == null ? 0.0 : tmp.GainParameter.LowerLimitDecibels + tmp.GainOffsetParameter.FormattedValue; 
            }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the maximum value, used when generating prepare message data and scaling
        /// the output to the full length of the display range.
        /// </summary>
        /// <value>The maximum value used when building prepare message data.</value>
        //--------------------------------------------------------------------
        private double ScaledMaximum
        {
            get
            {
                var tmp = GainAdc;
                return tmp == null ? gainMax : tmp.GainParameter.UpperLimitDecibels + tmp.GainOffsetParameter.FormattedValue; 
            }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the gain offset applied to the adc.
        /// </summary>
        /// <value>The gain offset.</value>
        //--------------------------------------------------------------------
        private double GainOffset
        {
            get
            {
                var tmp = GainAdc;

                return tmp == null ? 0.0 : tmp.GainOffsetParameter.FormattedValue; 
            }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the input validity. Validity is given to describe what
        /// type of messages we expect to input to this object. 
        /// 
        /// Only integers are accepted unless the gain can be set in the host.
        /// </summary>
        /// <value>The input validity.</value>
        //--------------------------------------------------------------------
        private InputValidity AcceptedInputValidity
        {
            get
            {
                CardInput tmp = GainAdc;

                // Real values are accepted only when the host can set the gain. Otherwise, or with
                // no ADC attached, input is limited to integers.
                return tmp == null ? InputValidity.Integer : (tmp.GainParameter.CanSetValueInHost) ? InputValidity.RealOrInteger : InputValidity.Integer;
            }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the output validity.
        /// 
        /// We can generate both floats and integers on our output while an adc is attached.
        /// </summary>
        /// <value>The output validity.</value>
        //--------------------------------------------------------------------
        private OutputValidity AcceptedOutputValidity
        {
            get
            {
                return GainAdc == null ? OutputValidity.Integer : OutputValidity.RealOrInteger;
            }
        }
        #endregion

        #region Non-Published Methods
        //--------------------------------------------------------------------
        /// <summary>
        /// Called when our network adcs nominal or gain value had been updated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PRIRORA.SolraLor.ParameterValueUpdatedEventArgs&lt;System.Double&gt;" /> instance containing the event data.</param>
        //--------------------------------------------------------------------
        private void OurNominalValueUpdated(object sender, ParameterValueUpdatedEventArgs<double> e)
        {
            SendOutputLevel();  
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Our range had changed, so the prepare data and displays are refreshed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        //--------------------------------------------------------------------
        private void OurRangeChanged(object sender, EventArgs e)
        {
            // A range change can move the display limits, so the prepare data is rebuilt before
            // the level is resent.
            PrepareAgainNoDisplay();
            SendOutputLevel();            
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Called when our offsets value has been updated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PRIRORA.SolraLor.ParameterValueUpdatedEventArgs&lt;System.Double&gt;" /> instance containing the event data.</param>
        //--------------------------------------------------------------------
        private void OffsetParameter_ValueUpdated(object sender, ParameterValueUpdatedEventArgs<double> e)
        {
            //
            //  The offset shifts our ranges, so re-evaluate them.
            //
            PrepareAgainNoDisplay();

            //
            //  Send a status to any displays which is an update of current gain to flag up any 
            //  change in nominal gains.
            //
            SendOutputLevel();       
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Sends the current parameter (which we are monitoring) as a message to our displays.
        /// </summary>
        //--------------------------------------------------------------------
        private void SendOutputLevel()
        {
            SendToDisplays(new RealValueEventArgs(OutputLevel));
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Sets the adc gain from a value received on the input.
        /// </summary>
        /// <param name="e">The received value.</param>
        //--------------------------------------------------------------------
        protected override
        void Input(ValueEventArgs e)
        {
            RealValueEventArgs real = e as RealValueEventArgs;
            // Input that is not a real value is traced and dropped without changing the gain.
            if (real == null)
            {
                tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unexpected event args: " + e);
                return;
            }

            var gainParameter = CurrentGainParameter;

            // With no ADC attached, input is silently ignored.
            if (gainParameter == null)
            {
                return;
            }

            // The input is in displayed units, which include the offset, so the offset is removed.
            // For example, an input of 14 with an offset of -6 requests a nominal gain of 20.
            double newValue = ResolveGainOffsetValue(real.RealValue);

            //
            //  Set nominal gain parameter
            //
            gainParameter.RequestSet(newValue);
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Resolves the nominal value from the gain offset. The gain offset
        /// is subtracted from the nominal value before we apply it.
        /// </summary>
        /// <param name="inputValue">Input value.</param>
        /// <returns>The value adjusted by the channel offset.</returns>
        //--------------------------------------------------------------------
        private double ResolveGainOffsetValue(double inputValue)
        {
            // GainOffset is 0 when no ADC is attached, so in that case the input passes through
            // unchanged.
            return inputValue - GainOffset;
        }
        //--------------------------------------------------------------------
        /// <summary>
        ///  Collates the prepare data for our current range. Expects to be called
        ///  when our scale has changed.
        /// </summary>
        //--------------------------------------------------------------------
        protected override
        void CollatePrepareData()
        {
            // The prepare data is created as the real-valued kind before the base class fills it
            // in, so that the cast below succeeds.
            if (PrepareData == null)
            {
                PrepareData = new RealPrepareEventArgs();
            }

            base.CollatePrepareData();

            RealPrepareEventArgs real = PrepareData as RealPrepareEventArgs;
            if (real == null)
            {
                tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
                return;
            }

            //
            //  Update our prepare data and of course do it for both our
            //  scaled and travel limits.
            //
            double scaledMin = ScaledMinimum;
            // Travel limits are set equal to the scaled limits, so controls can move across the
            // whole displayed range and no further.
            real.ScaledMin = scaledMin;
            real.TravelMin = scaledMin;

            double scaledMax = ScaledMaximum;
            real.ScaledMax = scaledMax;
            real.TravelMax = scaledMax;
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Updates the validity of our input and output ports.
        /// </summary>
        //--------------------------------------------------------------------
        private void SetPortMasks()
        {
            // Both validities are recalculated whenever the ADC changes, because they depend on
            // whether an ADC is attached and on whether it can be set in the host.
            SetInputValidity(AcceptedInputValidity, true);
            SetOutputValidity(AcceptedOutputValidity, true);
        }
        #endregion

        #region Non-Published Fields
        private CardInput gainAdc;
        #endregion
    }
}
