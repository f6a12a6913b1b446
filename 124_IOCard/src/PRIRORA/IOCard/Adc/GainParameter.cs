/*
 * Converts a gain in dB to and from the native value 0x1d to 0x3fff. The top native value maps to
 * the operating level plus NativeBaselineOffset. Smaller values add gain by the ratio of that top
 * value to the native value. Range limits are delegates read from the current operating level, so
 * they follow it when it changes. ReduceIconAndAddCommand switches the parameter between active
 * and inactive states.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;
using System;

namespace PRIRORA.IOCard.Adc
{
    public sealed class GainParameter
        : GainDeviceParameter
    {
        internal GainParameter(
            IHostsGainParameters host
            )
                : base(host)
        {
            GainRange = CreateGainRange();
            // Starts at the lower limit, which is the operating level while the baseline offset is
            // 0.
            InitialiseFormattedValue(GainRange.LowerLimit());
        }

        private GainRange CreateGainRange(
            )
        {

            // Delegates rather than fixed numbers, so each read of the range recomputes it from
            // GetOperatingLevelDecibels.
            return new GainRange
            {
                LowerLimit = GetLowerLimit,
                UpperLimit = GetUpperLimit
            };
        }

        internal void ReduceIconAndAddCommand(
            bool canApplyGain
            )
        {

            // When active, RequestsBlocked is set only for the duration of RefreshNativeValue and
            // is cleared whether it succeeds or not. A failure is only traced.
            if (canApplyGain)
            {
                IsActive = true;
                IsEnabled = true;

                RequestsBlocked = true;
                if (!RefreshNativeValue())
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} failed to refresh gain after mode changed", this);
                }
                RequestsBlocked = false;
            }
            else
            {
                IsActive = false;
                // Inactive, the parameter stays enabled only if the host can take values.
                IsEnabled = CanSetValueInHost;
            }
        }

        public override bool ConvertFormattedValueToNativeValue(
            double formattedValue,
            out ushort nativeValue
            )
        {
            var operatingLevelDecibels = GetOperatingLevelDecibels();

            // Worked example with baseline 0: 20 dB above the operating level gives linear gain 10
            // and native floor(16383 / 10) = 1638. At 55 dB above, the gain is about 562.3, giving
            // native 29, the minimum. A gain below the operating level gives a quotient above
            // 16383, which clamps to 16383 up to 65535; above 65535, Convert.ToUInt16 throws
            // OverflowException before the clamp is reached.
            var attenuationFromReferenceDecibels = formattedValue - operatingLevelDecibels - NativeBaselineOffset;
            var linearGain = Math.Pow(10, attenuationFromReferenceDecibels / 20);

            var native = Convert.ToUInt16(Math.Floor(MaximumNativeValue / linearGain));
            nativeValue = native.RangeLimit(MinimumNativeValue, MaximumNativeValue);

            if (Trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
            {
                Trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "{0} ConvertToHardwareValue({1}dB): returning {2} (OpLvl: {3}dBu)",
                    this,
                    formattedValue.ToString("F2"),
                    nativeValue,
                    operatingLevelDecibels.ToString("F2"));
            }

            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(
            ushort nativeValue,
            out double formattedValue
            )
        {
            var limit = nativeValue.RangeLimit(MinimumNativeValue, MaximumNativeValue);

            // The inverse of the conversion above. Native 1638 reads back as about 20.002 dB above
            // the operating level, and native 29 as about 55.04 dB. Clamping first keeps the
            // divisor at least 29, so it is never zero.
            var linearGain = MaximumNativeValue / Convert.ToDouble(limit);
            var attenuation = 20 * Math.Log(linearGain, 10);

            var operatingLevelDecibels = GetOperatingLevelDecibels();

            formattedValue = attenuation + operatingLevelDecibels + NativeBaselineOffset;

            if (Trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
            {
                Trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "{0} ConvertFromHardwareValue({1}): returning {2}dB (OpLvl: {3}dBu, gain: {4}dB)",
                    this,
                    nativeValue,
                    formattedValue.ToString("F2"),
                    operatingLevelDecibels.ToString("F2"),
                    attenuation.ToString("F2"));
            }

            return true;
        }

        private const ushort MinimumNativeValue = 0x1d; // 29
        private const ushort MaximumNativeValue = 0x3fff; // 16383

        /// <summary>
        /// Gain of the converter at the largest native value, relative to the operating level.
        /// </summary>
        public const double NativeBaselineOffset = 0;

        /// <summary>
        /// TotalGainRange may refer to MaximumGainDecibels before its declaration because both are
        /// constants. The limit methods use only MaximumGainDecibels.
        /// </summary>
        public const double MinimumGainDecibels = 0;
        public const double TotalGainRange = MaximumGainDecibels - MinimumGainDecibels;
        public const double MaximumGainDecibels = +55;

        public override string Name { get { return ParameterId.Gain.ToString(); } }

        private double GetLowerLimit()
        {
            return (GetOperatingLevelDecibels() + NativeBaselineOffset);
        }

        private double GetUpperLimit()
        {
            return (GetOperatingLevelDecibels() + NativeBaselineOffset + MaximumGainDecibels);
        }
    }
}
