using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard.Adc
{
    /// <summary>
    /// Gain offset worked out from the confirmed values read back from hardware rather than the
    /// requested ones.
    /// </summary>
    internal sealed class AchievedGainOffsetDeviceParameter : GainOffsetParameter
    {
        public AchievedGainOffsetDeviceParameter(IHostsDeviceParameters host) : base(host)
        {
        }

        public override string Name
        {
            get { return ParameterId.AchievedGainOffset.ToString(); }
        }

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            // Recalculates only on confirmed changes, so requests not yet read back do not move
            // this offset.
            deviceParameter.ConfirmedValueUpdated += OnConfirmedValueUpdated;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.ConfirmedFormattedValue;
        }

        /// <summary>
        /// Anytime the high sensitivity or gain changes, we need to recalculate, since the gain offset parameter only
        /// applies if high sensitivity is set to false.
        /// </summary>
        private void OnConfirmedValueUpdated(object sender, EventArgs e)
        {
            RefreshFormattedValue();
        }

        protected override bool ValidateOffsetters(Dictionary<DeviceParameter<bool>, double> offsettingParameters)
        {
            // No offset is valid until every offsetting parameter has received at least one
            // confirmed value.
            return offsettingParameters.Keys.All(parameter => parameter.ReceivedAnyConfirmedValue);
        }
    }
}
