/*
 * Two gain-offset parameters for the ADC side that differ only in which value of each offsetting
 * DeviceParameter<bool> they follow. AdcAchievedGainOffsetParameter subscribes to
 * ConfirmedValueUpdated and reads ConfirmedFormattedValue. AdcGainOffsetParameter subscribes to
 * ValueUpdated and reads FormattedValue. In both, each update event calls RefreshFormattedValue
 * from the GainOffsetParameter base.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IODevice.Parameter;

using PRIRORA.UtilsLib;

using GainOffsetParameter = PRIRORA.IOCard.Adc.GainOffsetParameter;
using ParameterId = PRIRORA.IOCard.Adc.ParameterId;

namespace PRIRORA.IOCard
{
    internal sealed class AdcAchievedGainOffsetParameter : GainOffsetParameter
    {
        public AdcAchievedGainOffsetParameter(IHostsDeviceParameters host) : base(host)
        {
        }
        public override string Name => ParameterId.AchievedGainOffset.ToString();

        /// <summary>
        /// Ties refreshes to confirmed updates only, so unconfirmed requests don't change this
        /// parameter.
        /// </summary>
        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ConfirmedValueUpdated
                += OnConfirmedValueUpdated;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.ConfirmedFormattedValue;
        }

        private void OnConfirmedValueUpdated(object sender, System.EventArgs e)
        {
            RefreshFormattedValue();
        }

        /// <summary>
        /// Offsets count as valid only once every offsetting parameter has received a confirmed
        /// value; an empty dictionary passes, because All is true when there are no elements.
        /// </summary>
        protected override bool ValidateOffsetters(Dictionary<DeviceParameter<bool>, double> offsettingParameters)
        {
            return offsettingParameters.Keys.All(parameter => parameter.ReceivedAnyConfirmedValue);
        }
    }

    internal sealed class AdcGainOffsetParameter : GainOffsetParameter
    {
        public AdcGainOffsetParameter(IHostsDeviceParameters host) : base(host)
        {
        }
        public override string Name => ParameterId.GainOffset.ToString();

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ValueUpdated
                += OnValueUpdated;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.FormattedValue;
        }

        private void OnValueUpdated(object sender, System.EventArgs e)
        {
            RefreshFormattedValue();
        }
    }
}
