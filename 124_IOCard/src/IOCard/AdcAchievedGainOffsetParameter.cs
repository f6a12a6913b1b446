/*
 * A gain-offset parameter that tracks the confirmed values of its boolean device parameters. It
 * subscribes to their confirmed-value events and reads their confirmed formatted values. It
 * recomputes its own formatted value each time one of them is confirmed.
 */
namespace PRIRORA.IOCard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.NetworkTypes;

    internal sealed class AdcAchievedGainOffsetParameter : GainOffsetParameter
    {
        public AdcAchievedGainOffsetParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        public override string Name => ParameterId.AchievedGainOffset.ToString();

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ConfirmedValueUpdated +=
                this.OnConfirmedValueUpdated;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.ConfirmedFormattedValue;
        }

        private void OnConfirmedValueUpdated(object sender, EventArgs e)
        {
            this.RefreshFormattedValue();
        }

        /// <summary>
        /// Offsetters are valid only once every key has received a confirmed value. An empty
        /// dictionary passes, because All returns true when there are no elements.
        /// </summary>
        protected override bool ValidateOffsetters(Dictionary<DeviceParameter<bool>, double> offsettingParameters)
        {
            return offsettingParameters.Keys.All(parameter => parameter.ReceivedAnyConfirmedValue);
        }
    }
}
