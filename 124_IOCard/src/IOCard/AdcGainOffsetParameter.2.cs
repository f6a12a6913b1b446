/*
 * A gain-offset parameter that follows the plain, unconfirmed values of its boolean device
 * parameters. Each ValueUpdated event triggers a refresh, and the refresh reads FormattedValue
 * instead of the confirmed value.
 */
namespace PRIRORA.IOCard
{
    using System;

    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.NetworkTypes;

    internal sealed class AdcGainOffsetParameter : GainOffsetParameter
    {
        public AdcGainOffsetParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        public override string Name => ParameterId.GainOffset.ToString();

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            // The handler is attached to ValueUpdated, not ConfirmedValueUpdated, so every
            // ValueUpdated raise recomputes this parameter.
            deviceParameter.ValueUpdated +=
                this.OnValueUpdated;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.FormattedValue;
        }

        private void OnValueUpdated(object sender, EventArgs e)
        {
            this.RefreshFormattedValue();
        }
    }
}
