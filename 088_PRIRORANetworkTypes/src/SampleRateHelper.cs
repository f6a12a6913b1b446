using System;
using System.Linq;

using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public static class SampleRateHelper
    {
        /// <summary>
        /// Indexed by the SampleRate enum value, so the order must match the enum declaration
        /// exactly. Index 0 holds 1.0 rather than 0 so that dividing by Rate() never divides by
        /// zero.
        /// </summary>
        private static readonly double [] s_rate = { 1.0, 48000, 96000, 32000, 38400, 44100, 64000, 88200, 176400, 192000 };

        /// <summary>
        /// Throws IndexOutOfRangeException for a value outside the table.
        /// </summary>
        public static double Rate(this SampleRate sampleRate)
        {
            return s_rate[(int)sampleRate];
        }

        /// <summary>
        /// Look up a matching SampleRate, if one exists, based on sample rate in Hz
        /// </summary>
        /// <param name="rateInHz">Sample rate in Hz</param>
        /// <returns>The SampleRate that corresponds to the sample rate given, or null if no matching SampleRate was found</returns>
        public static SampleRate? ConvertToSampleRate(double rateInHz)
        {
            for (int i = 0; i < s_rate.Length; ++i)
            {
                // double.Epsilon is the smallest positive double, so this is in effect an exact
                // match: 48000.0 matches, but 47999.9999 returns null.
                if (Math.Abs(s_rate[i] - rateInHz) <= double.Epsilon)
                {
                    return (SampleRate)i;
                }
            }
            return null;
        }

        /// <summary>
        /// Return the short and long descriptions of a SampleRate.
        /// </summary>
        /// <param name="sampleRate">A SampleRate type</param>
        /// <returns>An array of strings containing the short and long descriptions of a SampleRate.</returns>
        public static String[] ToLegends(this SampleRate sampleRate)
        {
            // ToLegends returns one string for None and two for every other value, so callers must
            // not assume the length is 2.
            if (sampleRate == SampleRate.NoSampleRate)
            {
                //Special case for SampleRate.None, to give a string that is suitable for the UI when no sample rate has been chosen.
                return new[] { "None" };
            }
            else
            {
                return new[] { sampleRate.ToShortDescription(true), sampleRate.ToDescription() };
            }
        }

        /// <summary>
        /// Cache of converted SampleRates to avoid converting at run-time.
        /// </summary>
        private static readonly EnumValueEventArgs<SampleRate>[] s_rateEnumValueEventArgs = Enum.GetValues(typeof(SampleRate)).Cast<SampleRate>().Select(EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs).ToArray();

        /// <summary>
        /// Converts the given SampleRate to an EnumValueEventArgs
        /// </summary>
        /// <param name="sampleRate">A SampleRate</param>
        /// <returns>An EnumValueEventArgs</returns>
        public static EnumValueEventArgs<SampleRate> ToEnumValueEventArgs(this SampleRate sampleRate)
        {
            // Relies on the enum values being 0..n-1 in declaration order, because Enum.GetValues
            // sorts by value. A gap or a negative value would put the wrong cached entry at an
            // index.
            return s_rateEnumValueEventArgs[(int)sampleRate];
        }
    }
}
