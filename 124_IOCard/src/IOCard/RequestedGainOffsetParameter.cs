/*
 * Reports the requested gain offset. It recomputes through the base class each time a dependent
 * boolean parameter's value is updated, and it uses that parameter's formatted value rather than
 * its confirmed one.
 */
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice;
using PRIRORA.IOCard.Adc;
using PRIRORA.SolraLor;
using System;

namespace PRIRORA.IOCard
{
    sealed class RequestedGainOffsetParameter : GainOffsetParameter
    {
        public RequestedGainOffsetParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        public override string Name
        {
            get { return ParameterId.GainOffset.ToString(); }
        }

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ValueUpdated += OnValueUpdated;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            // The achieved variant reads ConfirmedFormattedValue instead, so the two offsets can
            // differ until the hardware confirms the change.
            return deviceParameter.FormattedValue;
        }

        private void OnValueUpdated(object sender, EventArgs e)
        {
            RefreshFormattedValue();
        }
    }
}
