using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Achieved gain offset of a card ADC, taken from the confirmed values of its offsetting parameters.
    /// The offsetters are valid once each of them has received a confirmed value.
    /// </summary>
    internal sealed class StubTreeEditorSerializer : GainOffsetParameter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public StubTreeEditorSerializer(IHostsDeviceParameters hostParameter)
            : base(hostParameter) { }

        public override string Name => ParameterId.AchievedGainOffset.ToString();

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            // Follows only confirmed values, so the offset reflects what the hardware has
            // acknowledged.
            deviceParameter.ConfirmedValueUpdated += PublishSelection;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.ConfirmedFormattedValue;
        }

        void PublishSelection(object sender, EventArgs e)
        {
            RefreshFormattedValue();
        }

        protected override bool ValidateOffsetters(Dictionary<DeviceParameter<bool>, double> offsettingParameters)
        {
            // Returns true when there are no offsetters, since All over an empty set is true.
            return offsettingParameters.Keys.All(parameter => parameter.ReceivedAnyConfirmedValue);
        }
    }
}
