using System;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Dac;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Gain of a card DAC channel in dB relative to the operating level,
    /// converted to and from a word whose full scale is 16383 (0x3FFF).
    /// The range runs from -20dB to +26.05dB, less the operating level.
    /// </summary>
    internal sealed class GroupContextEditorSerializer : GainDeviceParameter
    {
        /// <summary>
        /// 14-bit full scale, matching the value mask of the gain word.
        /// </summary>
        const double FULL_SCALE_WORD = 0x3FFF;
        public GroupContextEditorSerializer(IHostsGainParameters host)
            : base(host) 
        {
            GainRange = CreateGainRange();

            InitialiseFormattedValue(0.0);
        }

        public override string Name => ParameterId.Gain.ToString();

        PRIRORA.IOCard.GainRange CreateGainRange()
        {
            return new PRIRORA.IOCard.GainRange
            {
                LowerLimit = GetLowerLimit, 
                UpperLimit = GetUpperLimit
            };
        }

        public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)
        {
            // The operating level is added back so the curve is fixed, with 26.05 dB at full
            // scale; e.g. 0 dB at a 6 dB level gives 10^((6-26.05)/20) ≈ 0.099, word 1624.
            double dB = formattedValue + GetOperatingLevelDecibels();
            // e.g. dB = 6 - 26.05 = -20.05
            // 10^(-20.05/20) = 10^-1.0025 = 0.1
            double value = Math.Pow(10, (dB - 26.05) / 20);
            // e.g. 0.1 * 16383 =1638.3
            nativeValue = Convert.ToUInt16(Math.Floor(FULL_SCALE_WORD * value));
            // Always reports success; values above the upper limit would give a word past full
            // scale.
            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
        {                            // e.g.  1638 / 16383 = 0.1
            // A word of 0 gives a log of negative infinity, so the result is negative infinity in
            // dB.
            double value = Convert.ToDouble(nativeValue) / FULL_SCALE_WORD;
            // e.g.26.05 + (20 * -1 = -20) = 6.05
            double dB = 26.05 + (20 * Math.Log(value, 10));
            // e.g. 6.05 - 6 = 0.05
            formattedValue = dB - GetOperatingLevelDecibels();
            return true;
        }

        double GetLowerLimit()
        {
            // Both limits depend on the current operating level, so the range moves when it
            // changes.
            return -20 - GetOperatingLevelDecibels();
        }

        double GetUpperLimit()
        {
            return 26.05 - GetOperatingLevelDecibels();
        }
    }
}
