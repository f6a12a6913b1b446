using System;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard.Adc;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Gain offset of a card ADC, taken from the current values of its offsetting parameters.
    /// </summary>
    internal sealed class DiskManagerEditorSerializer : GainOffsetParameter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DiskManagerEditorSerializer(IHostsDeviceParameters hostParameter)
            : base(hostParameter) { }

        public override string Name => ParameterId.GainOffset.ToString();

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            // Unlike the achieved offset, this follows every value update, confirmed or not.
            deviceParameter.ValueUpdated += UpdateValue;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.FormattedValue;
        }

        void UpdateValue(object sender, EventArgs e)
        {
            RefreshFormattedValue();
        }
    }
}
