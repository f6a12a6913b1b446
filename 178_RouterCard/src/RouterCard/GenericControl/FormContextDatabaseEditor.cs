using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice.Parameter;

namespace RouterCard.GenericControl
{
    #region InputGainAssignerFunction
    /// <summary>
    /// Function that mediates how assigners behave when and where they are assigned to BB card ADCs.
    /// </summary>
    internal sealed class FormContextDatabaseEditor : AssignerFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");

        /// <summary>
        /// With no ADC selected the function prepares from 0.0 up to DefaultRange 0.1, which keeps
        /// the range non-empty.
        /// </summary>
        private static readonly RealValueEventArgs DefaultPrepare = new RealValueEventArgs(DefaultMin);
        private static readonly string[] Legends = { "Gain" };

        const double DefaultMin = 0.0;
        const double DefaultRange = 0.1;

        private CardInput _adc;

        /// <summary>
        /// Initialise function with a specified function.
        /// </summary>
        /// <param name="functionId">Function identifier of this function on the host.</param>
        public FormContextDatabaseEditor(FunctionId functionId) : base(functionId, DisplayAs.ReadingMainValue, DefaultPrepare, InputValidity.InputIsEditable, OutputValidity.OutputCanBeAssigned, DisplayUnits.Dec, default(LedColourType), true)
        {
            AddLegends(Legends);
        }
        #region Parameters

        /// <summary>
        /// ADC to assign gain change to.
        /// </summary>
        public CardInput SelectSolution
        {
            get { return this._adc; }
            set
            {
                // Setting the same ADC again is a no-op, so handlers are never subscribed twice.
                if (this._adc == value)
                    return;

                // The old ADC's handlers are removed before switching, otherwise its events would
                // keep updating this function.
                if (this._adc != null)
                {
                    this._adc.GainParameter.ValueUpdated -= this.OnGainUpdated;
                    ((GainDeviceParameter)this._adc.GainParameter).RangeChanged -= this.OnGainRangeChanged;
                    this._adc.GainOffsetParameter.ValueUpdated -= this.OnGainOffsetUpdated;
                }

                this._adc = value;

                if (this._adc != null)
                {
                    this._adc.GainParameter.ValueUpdated += this.OnGainUpdated;
                    ((GainDeviceParameter)this._adc.GainParameter).RangeChanged += this.OnGainRangeChanged;
                    this._adc.GainOffsetParameter.ValueUpdated += this.OnGainOffsetUpdated;
                }

                // Range, value and validity must all be refreshed, since limits and editability
                // depend on the ADC now selected.
                base.PrepareAgainNoDisplay();
                this.SendValue();
                this.UpdateValidity();
            }
        }

        private GainParameter AdcGain { get { return this._adc == null ? null : this._adc.GainParameter; } }

        /// <summary>
        /// The gain in Decibels of the specified ADC including gain slot offset
        /// </summary>
        private double Gain
        {
            get
            {
                // Displays show gain plus slot offset; for example 20 dB gain with a -6 dB offset
                // shows 14 dB.
                return this._adc == null
                    ? DefaultMin
                    : this._adc.GainParameter.FormattedValue + this._adc.GainOffsetParameter.FormattedValue;
            }
        }

        /// <summary>
        /// The minimum gain limit in Decibels of the specified ADC including gain slot offset
        /// </summary>
        private double MinimumGain { get { return this._adc == null ? DefaultMin : this._adc.GainParameter.LowerLimitDecibels + this._adc.GainOffsetParameter.FormattedValue; } }

        /// <summary>
        /// The maximum input gain limit in Decibels of the specified ADC including gain slot offset.
        /// </summary>
        private double MaximumGain { get { return this._adc == null ? DefaultRange : this._adc.GainParameter.UpperLimitDecibels + this._adc.GainOffsetParameter.FormattedValue; } }

        /// <summary>
        /// Offset to ADC gain due to gain slot.
        /// </summary>
        private double GainOffset { get { return this._adc == null ? DefaultMin : this._adc.GainOffsetParameter.FormattedValue; } }

        /// <summary>
        /// Input is editable only when an ADC is selected and its gain can be set in the host.
        /// </summary>
        private InputValidity CurrentInputValidity { get { var adc = this.SelectSolution; return adc == null ? InputValidity.InputNotEditable : !adc.GainParameter.CanSetValueInHost ? InputValidity.InputNotEditable : InputValidity.InputIsEditable; } }

        private OutputValidity CurrentOutputValidity { get { return SelectSolution == null ? OutputValidity.OutputCannotBeAssigned : OutputValidity.OutputCanBeAssigned; } }
        #endregion

        #region Configuration
        /// <summary>
        /// Handle the <em>ValueUpdated</em> event of the <see cref="CardInput.GainParameter">GainParameter</see> of the function's 
        /// <see cref="SelectSolution">ADC</see>. Used only to retransmit the information to subscribed displays.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">Details of the event.</param>
        private void OnGainUpdated(object sender, ParameterValueEventArgs<double> e) { this.SendValue(); }

        /// <summary>
        /// Handle the update of the range of the <see cref="SelectSolution">ADC</see>'s 
        /// <see cref="PRIRORA.IOCard.Adc.GainParameter">GainParameter</see>.  Resend this function's current value since its lower and
        /// upper limits must have been changed.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">Details of the event.</param>
        private void OnGainRangeChanged(object sender, EventArgs e)
        {
            base.PrepareAgainNoDisplay();
            this.SendValue();
        }

        /// <summary>
        /// Handle the <em>ValueUpdated</em> event of the <see cref="CardInput.GainOffsetParameter">GainOffsetParameter</see> of
        /// the function's <see cref="SelectSolution">ADC</see>.  Used only to retransmit the information to subscribed displays
        /// and update the function's range since these are affected by the gain offset.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">Details of the event.</param>
        private void OnGainOffsetUpdated(object sender, ParameterValueEventArgs<double> e)
        {
            // A change of offset moves both the shown value and both limits, so the range is
            // prepared again as well as the value being resent.
            base.PrepareAgainNoDisplay();
            this.SendValue();
        }

        /// <summary>
        /// Send the current <see cref="Gain">gain</see> to all child displays.
        /// </summary>
        private void SendValue() { this.SendToDisplays(new RealValueEventArgs(this.Gain)); }

        /// <summary>
        /// Convert <see cref="ValueEventArgs">ValueEventArgs</see> to the function's specific type and if that is successful,
        /// request the <see cref="SelectSolution">selected ADC</see>'s gain parameter to be set to the value less the
        /// <see cref="GainOffset">gain offset</see>.  Unexpected types are logged.
        /// </summary>
        /// <param name="e">The value event to input to the function.</param>
        protected override void Input(ValueEventArgs e)
        {
            RealValueEventArgs inputted;
            if ((inputted = e as RealValueEventArgs) != null)
            {
                var result = this.AdcGain;
                if (result == null) return;
                // Displayed values include the offset, so it is removed before the request;
                // showing 14 with a -6 offset requests 20 dB.
                var input = this.RemoveGainOffset(inputted.RealValue);
                result.RequestSet(input);
                return;
            }

            // Touch events are ignored quietly; any other unexpected type is logged as an error.
            if (e is TouchValueEventArgs) return;

            trace.TraceEvent(TraceEventType.Error, 0, "Unexpected event args: " + e);
        }

        private double RemoveGainOffset(double value) { return value - this.GainOffset; }

        /// <summary>
        /// Set <see cref="AssignerFunction.PrepareData">PrepareData</see> to a <see cref="RealPrepareEventArgs">RealPrepareEventArgs</see>
        /// and set the <see cref="RealPrepareEventArgs.ScaledMin">minimum</see> and
        /// <see cref="RealPrepareEventArgs.TravelMin">travel minimum</see> to the <see cref="MinimumGain">minimum limit</see> of the gain
        /// and the <see cref="RealPrepareEventArgs.ScaledMax">maximum</see> and
        /// <see cref="RealPrepareEventArgs.TravelMax">travel maximum</see> to the <see cref="MaximumGain">maximum limit</see> of the gain.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // set PrepareData to new RealPrepareEventArgs, scaled and travel min and max to limits of the adc.
            if (this.PrepareData == null)
                this.PrepareData = new RealPrepareEventArgs();
            // The base is given a RealPrepareEventArgs to fill if none exists; the limits are
            // written after the base call so its values cannot overwrite them.
            base.CollatePrepareData();
            var prepare = this.PrepareData as RealPrepareEventArgs;
            if (prepare == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
                return;
            }
            var minimum = this.MinimumGain;
            // Scaled and travel ranges are the same, so control travel maps one to one onto the
            // offset gain limits.
            prepare.ScaledMin = minimum;
            prepare.TravelMin = minimum;
            var maximum = this.MaximumGain;
            prepare.ScaledMax = maximum;
            prepare.TravelMax = maximum;
        }
        #endregion

        #region Operation
        private void UpdateValidity()
        {
            // Set validity status according to state.
            SetInputValidity(this.CurrentInputValidity, true);
            SetOutputValidity(this.CurrentOutputValidity, true);
        }
        #endregion
    }
    #endregion
}
