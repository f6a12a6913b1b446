/*
 * Converts a DAC gain in decibels, relative to the card's operating level, to and from a 14-bit
 * native value whose full scale of 16383 stands for an absolute level of 26.05 dB.
 */
using PRIRORA.IODevice.Parameter;
using System;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Writable gain parameter of a DAC channel, stored in the DAC's gain word of hardware memory.
    /// </summary>
    internal sealed class DacGainParameter : GainDeviceParameter
    {
        private const double FullScale = 16383d;

        public DacGainParameter(IHostsGainParameters host) : base(host)
        {
            GainRange = CreateGainRange();
            InitialiseFormattedValue(0.0d);
        }

        public override string Name => Dac.ParameterId.Gain.ToString();

        /// <summary>
        /// The limits are given as methods rather than fixed numbers, so they can follow the
        /// current operating level.
        /// </summary>
        private PRIRORA.IOCard.GainRange CreateGainRange()
        {
            return new GainRange
            {
                LowerLimit = GetLowerLimit,
                UpperLimit = GetUpperLimit
            };
        }

        /// <summary>
        /// Adds the operating level, then computes native = floor(16383 × 10^((level − 26.05)/20)).
        /// At the upper limit the ratio is 1, giving 16383. At the lower limit (−20 dB absolute)
        /// the ratio is about 0.004983, giving 81.
        /// </summary>
        public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)
        {
            var levelDecibels = formattedValue + GetOperatingLevelDecibels();
            var ratio = Math.Pow(10, (levelDecibels - 26.05d) / 20d);
            nativeValue = Convert.ToUInt16(Math.Floor(FullScale * ratio));
            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
        {
            var ratio = Convert.ToDouble(nativeValue) / FullScale;
            var levelDecibels = 26.05d + 20d * Math.Log(ratio, 10);
            formattedValue = levelDecibels - GetOperatingLevelDecibels();
            return true;
        }

        private double GetLowerLimit()
        {
            return -20.0d - GetOperatingLevelDecibels();
        }

        private double GetUpperLimit()
        {
            return 26.05d - GetOperatingLevelDecibels();
        }
    }
}
