/*
 * Converts a DAC gain between decibels, shifted by the operating level, and a native value where
 * 16383 is full scale at 26.05 dB. The allowed range runs from -20 to 26.05 dB, and both limits
 * are reduced by the current operating level each time they are read.
 */
using PRIRORA.IODevice;
using PRIRORA.IOCard;
using System;

namespace PRIRORA.IOCard
{
    sealed class DacGainParameter : GainDeviceParameter
    {
        private const double MaxNativeGain = 16383.0;

        public DacGainParameter(IHostsGainParameters host)
            : base(host)
        {
            GainRange = CreateGainRange();
            InitialiseFormattedValue(0.0);
        }

        public override string Name
        {
            get { return PRIRORA.IOCard.Dac.ParameterId.Gain.ToString(); }
        }

        private GainRange CreateGainRange()
        {
            GainRange j = new GainRange
            {
                LowerLimit = () => { return -20.0 - GetOperatingLevelDecibels(); },
                UpperLimit = () => { return 26.05 - GetOperatingLevelDecibels(); }
            };
            return j;
        }

        public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)
        {
            double j = formattedValue + GetOperatingLevelDecibels();
            // With operating level 0: 26.05 dB gives k = 1 and native 16383; 20 dB gives
            // 10^(-0.3025) ≈ 0.4983, and the floor of 16383 × 0.4983 is 8163.
            double k = Math.Pow(10.0, (j - 26.05) / 20.0);
            // Convert.ToUInt16 throws OverflowException if the product exceeds 65535.
            nativeValue = Convert.ToUInt16(Math.Floor(MaxNativeGain * k));
            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
        {
            double fraction = Convert.ToDouble(nativeValue) / MaxNativeGain;
            // This inverts the conversion above. A native value of 0 takes the log of zero and
            // gives negative infinity.
            double j = 26.05 + 20.0 * Math.Log(fraction, 10.0);
            formattedValue = j - GetOperatingLevelDecibels();
            return true;
        }
    }
}
