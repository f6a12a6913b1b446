/*
 * Presents the requested ADC gain offset. It reads each watched boolean parameter's formatted
 * value and recomputes on ValueUpdated, so it follows requested settings rather than confirmed
 * ones, and it leaves offsetter validation to the base class.
 */
using System;
using IODevice = PRIRORA.IODevice;
using Adc = PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    internal sealed class AdcGainOffsetParameter : Adc.GainOffsetParameter
    {
        public AdcGainOffsetParameter( IODevice.Parameter.IHostsDeviceParameters parameters ) : base( parameters ) {}
        public override string Name
        {
            get { return Adc.ParameterId.GainOffset.ToString(); }
        }
        protected override void AttachValueChangedHandler( IODevice.Parameter.DeviceParameter<bool> deviceParameter )
        {
            deviceParameter.ValueUpdated += GainOffsetChanged;
        }
        protected override bool SelectValue( IODevice.Parameter.DeviceParameter<bool> deviceParameter )
        {
            return deviceParameter.FormattedValue;
        }
        /// <summary>
        /// The event arguments are ignored; any update triggers a full recompute.
        /// </summary>
        private void GainOffsetChanged( object sender, System.EventArgs e )
        {
            RefreshFormattedValue();
        }
    }
}
