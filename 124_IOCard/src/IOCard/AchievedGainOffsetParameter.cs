/*
 * Reports the gain offset that the hardware has confirmed, not the one that was requested. Each
 * boolean parameter it depends on triggers a recompute through the base class when a confirmed
 * value arrives, and the base class reads that parameter's confirmed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    sealed class AchievedGainOffsetParameter : GainOffsetParameter
    {
        public AchievedGainOffsetParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        public override string Name
        {
            get { return ParameterId.AchievedGainOffset.ToString(); }
        }

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ConfirmedValueUpdated += OnConfirmedValueUpdated;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.ConfirmedFormattedValue;
        }

        private void OnConfirmedValueUpdated(object sender, EventArgs e)
        {
            RefreshFormattedValue();
        }

        protected override bool ValidateOffsetters(Dictionary<DeviceParameter<bool>, double> offsettingParameters)
        {
            // The offset counts as valid only once every offsetting parameter has received a
            // confirmed value; an empty dictionary passes, since All is true for no elements.
            return offsettingParameters.Keys.All(parameter => parameter.ReceivedAnyConfirmedValue);
        }
    }
}
