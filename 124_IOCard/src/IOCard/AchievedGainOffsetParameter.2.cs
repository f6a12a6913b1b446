/*
 * Presents an ADC gain-offset value built only from hardware-confirmed states. Each watched
 * boolean parameter reports its confirmed value, and a confirmation event triggers a recompute
 * through the base class. Validation holds off until every offsetting parameter has been confirmed
 * at least once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IODevice = PRIRORA.IODevice;
using Adc = PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    internal sealed class AchievedGainOffsetParameter : Adc.GainOffsetParameter
    {
        public AchievedGainOffsetParameter( IODevice.Parameter.IHostsDeviceParameters parameters ) : base( parameters ) {}
        public override string Name
        {
            get { return Adc.ParameterId.AchievedGainOffset.ToString(); }
        }
        protected override void AttachValueChangedHandler( IODevice.Parameter.DeviceParameter<bool> deviceParameter )
        {
            deviceParameter.ConfirmedValueUpdated += ParameterPropertyChanged;
        }
        protected override bool SelectValue( IODevice.Parameter.DeviceParameter<bool> deviceParameter )
        {
            return deviceParameter.ConfirmedFormattedValue;
        }
        private void ParameterPropertyChanged( object sender, System.EventArgs e )
        {
            RefreshFormattedValue();
        }
        protected override bool ValidateOffsetters( Dictionary<IODevice.Parameter.DeviceParameter<bool>, double> offsettingParameters )
        {
            // All returns true for an empty dictionary, so validation passes at once when there
            // are no offsetting parameters.
            return offsettingParameters.Keys.All( p => p.ReceivedAnyConfirmedValue );
        }
    }
}
