namespace PRIRORA.IOCard
{
    using System;

    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Dac;

    /// <summary>
    /// DAC gain parameter / control
    /// </summary>
    internal sealed class DacGainParameter : GainDeviceParameter
    {
        #region Private Constants
        /// <summary>
        /// The maximum native value of the DAC gain (bits 13..0 of the gain word).
        /// </summary>
        private const double MaxNativeValue = 16383.0;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public DacGainParameter(IHostsGainParameters host)
            : base(host)
        {
            // The limits are lambdas, so they follow later changes to the operating level.
            this.GainRange = this.CreateGainRange();
            // Formatted value 0 dB maps to a native value of about 816 when the operating level is
            // 0 dB.
            this.InitialiseFormattedValue(0.0);
        }

        /// <summary>
        /// Gets the name of this device parameter.
        /// </summary>
        public override string Name => ParameterId.Gain.ToString();

        /// <summary>
        /// Gets the GainRange for the Dac gain parameter from the specified OperatingLevel
        /// and the constant limits for DAC output level (-20 dBm to 26.05 dBm).
        /// </summary>
        private GainRange CreateGainRange()
        {
            // With an operating level of 4 dB, the range is -24 to 22.05 dB.
            return new GainRange
            {
                LowerLimit = () => (-20) - this.GetOperatingLevelDecibels(),
                UpperLimit = () => (26.05) - this.GetOperatingLevelDecibels()
            };
        }

        /// <summary>
        /// Attempts to convert the specified formatted value into a native format value.
        /// Native value is in the range 0..16383, where 16383 corresponds to 26.05 dBm.
        /// Formatted value is in dBm relative to GetOperatingLevelDecibels():
        /// nativeValue = floor(16383 * 10 ^ ((formattedValue + GetOperatingLevelDecibels() - 26.05) / 20))
        /// </summary>
        public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)
        {
            double dBm = formattedValue + this.GetOperatingLevelDecibels();
            // Amplitude ratio to full scale; 1.0 at 26.05 dBm, 0.1 at 6.05 dBm.
            double Volts = Math.Pow(10, (dBm - 26.05) / 20);
            // Floor rounds down. At 6.05 dBm the result is floor(1638.3) = 1638.
            nativeValue = Convert.ToUInt16(Math.Floor(MaxNativeValue * Volts));
            return true;
        }

        /// <summary>
        /// Attempts to convert the specified native value into a formatted format value.
        /// Native value is in the range 0..16383.
        /// Formatted value is in dBm relative to GetOperatingLevelDecibels().
        /// </summary>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
        {
            double Volts = Convert.ToDouble(nativeValue) / MaxNativeValue;
            // Inverse of the conversion above. Native 16383 gives 26.05 dBm, and native 0 gives
            // negative infinity.
            double dBm = 26.05 + 20 * Math.Log(Volts, 10);
            formattedValue = dBm - this.GetOperatingLevelDecibels();
            return true;
        }
    }
}
