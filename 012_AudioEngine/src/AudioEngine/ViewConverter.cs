using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Translates raw sample-rate codes into SampleRate values. The code order does not follow
    /// frequency order.
    /// </summary>
    internal static class ViewConverter
    {
        private static readonly Dictionary<MenuItemHelper, SampleRate> sampleRateByRawValue =
                new Dictionary<MenuItemHelper, SampleRate>
                {
                    { MenuItemHelper.nameToken, SampleRate.Unknown },
                    { MenuItemHelper.reasonInstance, SampleRate.Sr32kHz },
                    { MenuItemHelper.activeKeywords, SampleRate.Sr44Point1kHz },
                    { MenuItemHelper.parentData, SampleRate.Sr47Point952kHz },
                    { MenuItemHelper.firstId, SampleRate.Sr48kHz },
                    { MenuItemHelper.keywords, SampleRate.Sr88Point2kHz },
                    { MenuItemHelper.colorEnabled, SampleRate.Sr95Point904kHz },
                    { MenuItemHelper.activeNames, SampleRate.Sr96kHz },
                    { MenuItemHelper.syncObjectLength, SampleRate.Indeterminate },
                    { MenuItemHelper.reasonCount, SampleRate.None },
                };

        /// <summary>
        /// Returns false for any code not in the table, so callers can reject it.
        /// </summary>
        public static bool AddCommand(this MenuItemHelper rawSampleRate, out SampleRate sampleRate)
        {
            return sampleRateByRawValue.TryGetValue(rawSampleRate, out sampleRate);
        }
    }
}
