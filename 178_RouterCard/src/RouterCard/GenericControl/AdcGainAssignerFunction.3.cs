#region

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

#endregion

namespace RouterCard.GenericControl
{
    /// <summary>
    ///     Assigner function controlling the gain of an ADC card input.
    /// </summary>
    internal sealed class AdcGainAssignerFunction : AssignerFunction
    {
        #region 静态字段

        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");

        private static readonly RealValueEventArgs InitialValue =
            new RealValueEventArgs(0);

        private static readonly string[] Legends = {
            "Gain"
        };

        #endregion

        #region 常量

        private const double DefaultMinimum = 0.0;

        /// <summary>
        /// With no input bound, the display range is 0 to 0.1 rather than empty, so the prepare
        /// data never carries equal minimum and maximum.
        /// </summary>
        private const double DefaultMaximum = 0.1;

        #endregion

        #region 成员数据

        private CardInput cardInput;

        #endregion
        #region  构建参数 

        /// <summary>
        ///     Initializes a new instance of the <see cref="AdcGainAssignerFunction" /> class.
        /// </summary>
        /// <param name="functionId">
        ///     The function id.
        /// </param>
        public AdcGainAssignerFunction(FunctionId functionId)
            : base(functionId, DisplayAs.Bar | DisplayAs.IndicatorDot, InitialValue, InputValidity.ValueAccepted,
                OutputValidity.ValueOutput, DisplayUnits.Db, LedColourType.None, true)
        {
            AddLegends(Legends);
        }
        #endregion
        #region  属性布局 

        /// <summary>
        ///     Gets or sets the card input used to set the gain.
        /// </summary>
        public CardInput GainInput
        {
            get
            {
                return cardInput;
            }

            set
            {
                // Assigning the same input again does nothing, which avoids subscribing the
                // handlers twice.
                if (cardInput == value)
                {
                    return;
                }

                // The handlers are unsubscribed from the old input before switching, so its events
                // no longer drive this function.
                if (cardInput != null)
                {
                    cardInput.GainParameter.ValueUpdated -=
                        OnGainValueUpdated;
                    cardInput.GainParameter.RangeChanged -=
                        OnGainRangeChanged;
                    cardInput.GainOffsetParameter.ValueUpdated -=
                        OnGainOffsetValueUpdated;
                }

                cardInput = value;

                if (cardInput != null)
                {
                    cardInput.GainParameter.ValueUpdated +=
                        OnGainValueUpdated;
                    cardInput.GainParameter.RangeChanged +=
                        OnGainRangeChanged;
                    cardInput.GainOffsetParameter.ValueUpdated +=
                        OnGainOffsetValueUpdated;
                }

                // Preparing first means the range carries the new input's limits and offset before
                // the value is sent to the displays.
                PrepareAgainNoDisplay();
                UpdateDisplays();
                UpdateValidity();
            }
        }

        /// <summary>
        ///     Gets the gain parameter of the card input.
        /// </summary>
        private GainParameter CurrentGainParameter
        {
            get
            {
                if (cardInput == null)
                {
                    return null;
                }

                return cardInput.GainParameter;
            }
        }

        /// <summary>
        ///     Gets the formatted value.
        /// </summary>
        private double DisplayValue
        {
            get
            {
                if (cardInput == null)
                {
                    return 0;
                }

                // The displayed gain includes the offset. For example, a gain of 20 dB with an
                // offset of 6 dB shows as 26 dB.
                return cardInput.GainParameter.FormattedValue +
                       cardInput.GainOffsetParameter.FormattedValue;
            }
        }

        /// <summary>
        ///     Gets the scaled minimum.
        /// </summary>
        private double ScaledMinimum
        {
            get
            {
                if (cardInput == null)
                {
                    return 0;
                }

                // The control range moves by the same offset as the value, so the fader travel and
                // the display stay in step.
                return cardInput.GainParameter.LowerLimitDecibels +
                       cardInput.GainOffsetParameter.FormattedValue;
            }
        }

        /// <summary>
        ///     Gets the scaled maximum.
        /// </summary>
        private double ScaledMaximum
        {
            get
            {
                if (cardInput == null)
                {
                    return DefaultMaximum;
                }

                return cardInput.GainParameter.UpperLimitDecibels +
                       cardInput.GainOffsetParameter.FormattedValue;
            }
        }

        /// <summary>
        ///     Gets the gain offset.
        /// </summary>
        private double GainOffset
        {
            get
            {
                if (cardInput == null)
                {
                    return 0;
                }

                return cardInput.GainOffsetParameter.FormattedValue;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this function can be used to set
        ///     values on the host.
        /// </summary>
        private InputValidity CurrentInputValidity
        {
            get
            {
                CardInput input = GainInput;
                if (input == null)
                {
                    return InputValidity.InterlockError;
                }

                // Input is refused when the host may not set the gain, even though an input is
                // bound.
                if (!input.GainParameter.CanSetValueInHost)
                {
                    return InputValidity.InterlockError;
                }

                return InputValidity.ValueAccepted;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this function can output values
        ///     derived from other functions.
        /// </summary>
        private OutputValidity CurrentOutputValidity
        {
            get
            {
                if (GainInput == null)
                {
                    return OutputValidity.InterlockError;
                }

                return OutputValidity.ValueOutput;
            }
        }

        #endregion
        #region  私有方法 

        /// <summary>
        ///     Handles gain parameter value changed.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The event args - not used.
        /// </param>
        private void OnGainValueUpdated(object sender, ParameterValueEventArgs<double> e)
        {
            UpdateDisplays();
        }

        /// <summary>
        ///     Handles range changed by calling prepare again - required to update the LED shade colour.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The event args.
        /// </param>
        private void OnGainRangeChanged(object sender, System.EventArgs e)
        {
            PrepareAgainNoDisplay();
            UpdateDisplays();
        }

        /// <summary>
        ///     Handles offset changed by calling prepre again - required since the offset can
        ///     affect the writability of the function.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The event args.
        /// </param>
        private void OnGainOffsetValueUpdated(object sender, ParameterValueEventArgs<double> e)
        {
            // A new offset moves the scaled limits, so the range is prepared again and the value
            // is redisplayed.
            PrepareAgainNoDisplay();
            UpdateDisplays();
        }

        /// <summary>
        ///     Updates displays when the gain value has changed.
        /// </summary>
        private void UpdateDisplays()
        {
            SendToDisplays(new RealValueEventArgs(DisplayValue));
        }

        #endregion
        #region 保护方法

        /// <summary>
        ///     Sets the new value.
        /// </summary>
        /// <param name="e">
        ///     The event args.
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            RealValueEventArgs args;

            // Only real values set the gain; touch events are accepted and ignored, and any other
            // type is traced as an error.
            if ((args = e as RealValueEventArgs) != null)
            {
                GainParameter parameter = CurrentGainParameter;
                if (parameter == null)
                {
                    return;
                }

                double valueToSet = ToParameterValue(args.RealValue);
                // Only a request is made here; the display updates when the parameter reports
                // ValueUpdated.
                parameter.RequestSet(valueToSet);
                return;
            }

            if (!(e is TouchValueEventArgs))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Unexpected event args: " + e);
            }
        }

        /// <summary>
        ///     Translates the control data into the parameter value.
        /// </summary>
        /// <param name="controlValue">
        ///     The control data from the event args.
        /// </param>
        /// <returns>
        ///     The parameter value.
        /// </returns>
        private double ToParameterValue(double controlValue)
        {
            // This is the inverse of DisplayValue. For example, a control value of 26 dB with an
            // offset of 6 dB requests a gain of 20 dB.
            return controlValue - GainOffset;
        }

        /// <summary>
        ///     Collates the prepare event args.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // The prepare args are created before the base call so that the base class fills in
            // this RealPrepareEventArgs object.
            if (PrepareData == null)
            {
                PrepareData = new RealPrepareEventArgs();
            }

            base.CollatePrepareData();

            RealPrepareEventArgs args = PrepareData as RealPrepareEventArgs;
            if (args == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
                return;
            }

            double scaledMin = ScaledMinimum;
            args.ScaledMin = scaledMin;
            // Travel matches the scaled range, so the full fader travel covers the whole gain
            // range including the offset.
            args.TravelMin = scaledMin;

            double scaledMax = ScaledMaximum;
            args.ScaledMax = scaledMax;
            args.TravelMax = scaledMax;
        }

        /// <summary>
        ///     Sets the validity of control functions
        /// </summary>
        private void UpdateValidity()
        {
            // The true argument is passed on both calls, so the validity is applied after every
            // change of input.
            SetInputValidity(CurrentInputValidity, true);
            SetOutputValidity(CurrentOutputValidity, true);
        }

        #endregion
    }
}
