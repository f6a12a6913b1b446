/*
 * Looks up SampleRate values and their ToDescription text in both directions, using two
 * dictionaries filled once in the static constructor from every enum value. An unlisted rate shows
 * as an empty string, and an unmatched name, compared case-sensitively, gives null. Two rates that
 * share a description make ToDictionary throw during type initialization, so every later use of
 * the class fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils.DisplayNames
{
    public static class SampleRateDisplayNames
    {
        private static readonly Dictionary<SampleRate, string> DisplayNames;
        private static readonly Dictionary<string, SampleRate> SampleRates;

        static SampleRateDisplayNames()
        {
            DisplayNames = new Dictionary<SampleRate, string>();

            foreach (SampleRate level in Enum.GetValues(typeof(SampleRate)))
            {
                DisplayNames.Add(level, level.ToDescription());
            }

            SampleRates = DisplayNames.ToDictionary(f => f.Value, f => f.Key);
        }

        public static string ToDisplayName(this SampleRate sampleRate)
        {
            return DisplayNames.TryGetValue(sampleRate, out var result) ? result : string.Empty;
        }

        public static SampleRate? ToSampleRate(this string displayName)
        {
            return SampleRates.TryGetValue(displayName, out var result) ? (SampleRate?) result : null;
        }
        
    }
}
