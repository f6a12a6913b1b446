/*
 * Maps raw MenuItemHelper values, cast from received integers, to SampleRate through one fixed
 * table exposed as the AddCommand extension.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal static class ViewConverter
    {
        /// <summary>
        /// Several raw values share a rate: parentData and firstId both give 48000, colorEnabled
        /// and activeNames both give 96000, and three values give NoSampleRate. The table therefore
        /// cannot be inverted.
        /// </summary>
        private static readonly Dictionary<MenuItemHelper, SampleRate> sampleRateByRawValue =
                new Dictionary<MenuItemHelper, SampleRate>
                {
                    { MenuItemHelper.nameToken, SampleRate.NoSampleRate },
                    { MenuItemHelper.reasonInstance, SampleRate.Rate32000 },
                    { MenuItemHelper.activeKeywords, SampleRate.Rate44100 },
                    { MenuItemHelper.parentData, SampleRate.Rate48000 },
                    { MenuItemHelper.firstId, SampleRate.Rate48000 },
                    { MenuItemHelper.keywords, SampleRate.Rate88200 },
                    { MenuItemHelper.colorEnabled, SampleRate.Rate96000 },
                    { MenuItemHelper.activeNames, SampleRate.Rate96000 },
                    { MenuItemHelper.syncObjectLength, SampleRate.NoSampleRate },
                    { MenuItemHelper.reasonCount, SampleRate.NoSampleRate },
                };

        /// <summary>
        /// For any value missing from the table, returns false with the default SampleRate.
        /// </summary>
        public static bool AddCommand(this MenuItemHelper rawSampleRate, out SampleRate sampleRate)
        {
            return sampleRateByRawValue.TryGetValue(rawSampleRate, out sampleRate);
        }
    }
}
