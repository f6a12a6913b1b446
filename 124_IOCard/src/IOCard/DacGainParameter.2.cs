/*
 * Converts a DAC gain in decibels, relative to the host operating level, to and from a 14-bit
 * linear word. Full scale 16383 stands for 26.05 dB absolute, and the allowed range runs from -20
 * dB to 26.05 dB absolute.
 */
using System;
using PRIRORA.IOCard;
using Dac = PRIRORA.IOCard.Dac;

namespace PRIRORA.IOCard
{
    internal sealed class DacGainParameter : GainDeviceParameter
    {
        private const double _maxNativeValue = 16383d;
        
        public DacGainParameter( IHostsGainParameters gainProvider ) : base( gainProvider )
        {
            GainRange = CreateGainRange();
            InitialiseFormattedValue( 0 );
        }
        public override string Name
        {
            get { return Dac.ParameterId.Gain.ToString(); }
        }

        /// <summary>
        /// The limits are passed as method groups, so they reflect the operating level when read
        /// rather than when the range is created.
        /// </summary>
        private GainRange CreateGainRange()
        {
            return new GainRange
            {
                LowerLimit = MinimumGain,
                UpperLimit = MaximumGain
            };
        }
        public override bool ConvertFormattedValueToNativeValue( double formattedValue, out UInt16 nativeValue )
        {
            // With operating level 0, 26.05 dB gives fraction 1 and native 16383, while 6.05 dB
            // gives fraction 0.1 and floor(1638.3) = 1638.
            double gainOffsetValue = formattedValue + GetOperatingLevelDecibels();
            double fraction = Math.Pow( 10d, ( gainOffsetValue - 26.05 ) / 20d );
            nativeValue = Convert.ToUInt16( Math.Floor( _maxNativeValue * fraction ) );
            return true;
        }
        public override bool ConvertNativeValueToFormattedValue( UInt16 nativeValue, out double formattedValue )
        {
            // Native 0 gives the logarithm of zero, which is negative infinity, so the formatted
            // value is negative infinity.
            double fraction = Convert.ToDouble( nativeValue ) / _maxNativeValue;
            double gainOffsetValue = 26.05 + 20d * Math.Log( fraction, 10d );
            formattedValue = gainOffsetValue - GetOperatingLevelDecibels();
            return true;
        }
        private double MinimumGain()
        {
            return -20d - GetOperatingLevelDecibels();
        }
        private double MaximumGain()
        {
            return 26.05 - GetOperatingLevelDecibels();
        }
    }
}
