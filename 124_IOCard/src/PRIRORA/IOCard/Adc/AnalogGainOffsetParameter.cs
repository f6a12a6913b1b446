/*
 * Two gain-offset parameters that get their value from the boolean parameters the base class hands
 * them: the achieved variant follows values the device has confirmed, and the requested variant
 * follows values as soon as they are requested. Each one tells the base which event to subscribe
 * to and which value to read through its attach, detach and select overrides. Each recomputes its
 * formatted value through RefreshFormattedValue whenever that event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard.Adc
{
    #region class AchievedGainOffsetParameter

    internal sealed class AchievedGainOffsetParameter : GainOffsetParameter
    {
        #region Constructors

        public AchievedGainOffsetParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        #endregion

        #region Overrides of DeviceParameterBase<bool>

        public override string Name
        {
            get { return ParameterId.AchievedGainOffset.ToString(); }
        }

        #region Overrides of GainOffsetParameter

        /// <summary>
        /// Only confirmed-value events are watched, so this parameter changes when the device
        /// reports back, not when a new value is merely requested.
        /// </summary>
        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ConfirmedValueUpdated += OnConfirmedValueUpdated;
        }

        protected override void DetachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ConfirmedValueUpdated -= OnConfirmedValueUpdated;
        }

        /// <summary>
        /// Reads the last value the device confirmed, which matches the confirmed-value event
        /// attached above.
        /// </summary>
        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.ConfirmedFormattedValue;
        }

        #endregion

        private void OnConfirmedValueUpdated(object sender, EventArgs e)
        {
            RefreshFormattedValue();
        }

        #region Overrides of GainOffsetParameter

        /// <summary>
        /// The set counts as valid only when every offsetting parameter has received at least one
        /// confirmed value; an empty set passes, because All returns true when there are no
        /// elements.
        /// </summary>
        protected override bool ValidateOffsetters(Dictionary<DeviceParameter<bool>, double> offsettingParameters)
        {
            return offsettingParameters.Keys.All(parameter => parameter.ReceivedAnyConfirmedValue);
        }

        #endregion

        #endregion
    }

    #endregion

    #region class RequestedGainOffsetParameter

    internal sealed class RequestedGainOffsetParameter : GainOffsetParameter
    {
        #region Constructors

        public RequestedGainOffsetParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        #endregion

        #region Overrides of DeviceParameterBase<bool>

        public override string Name
        {
            get { return ParameterId.GainOffset.ToString(); }
        }

        #region Overrides of GainOffsetParameter

        /// <summary>
        /// ValueUpdated is watched here, so the requested offset follows new requests before the
        /// device confirms them.
        /// </summary>
        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ValueUpdated += OnValueUpdated;
        }

        protected override void DetachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ValueUpdated -= OnValueUpdated;
        }

        /// <summary>
        /// Reads the requested formatted value, which matches the ValueUpdated event attached
        /// above.
        /// </summary>
        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.FormattedValue;
        }

        #endregion

        private void OnValueUpdated(object sender, EventArgs e)
        {
            RefreshFormattedValue();
        }

        #endregion
    }

    #endregion

}
