using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard.Adc
{
    /// <summary>
    /// Calculation of the gain offset based on the requested values of the offsetting parameters.
    /// </summary>
    internal sealed class RequestedGainOffsetDeviceParameter : GainOffsetParameter
    {
        public RequestedGainOffsetDeviceParameter(IHostsDeviceParameters host) : base(host)
        {
        }

        public override string Name
        {
            get { return ParameterId.GainOffset.ToString(); }
        }

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            // Recalculates on every requested change, before hardware confirms it.
            deviceParameter.ValueUpdated += OnValueUpdated;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            // Uses the requested value, which may differ from what hardware currently holds.
            return deviceParameter.FormattedValue;
        }

        /// <summary>
        /// Anytime the high sensitivity or gain changes, we need to recalculate, since the gain offset parameter only
        /// applies if high sensitivity is set to false.
        /// </summary>
        private void OnValueUpdated(object sender, EventArgs e)
        {
            RefreshFormattedValue();
        }
    }
}
