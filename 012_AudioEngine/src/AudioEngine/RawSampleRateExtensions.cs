/*
 * Maps raw FormEventArgs values to sample rates for the HC status handler, which casts its raw
 * integer to FormEventArgs before the lookup.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal static class RawSampleRateExtensions
    {
        /// <summary>
        /// Ten raw values are mapped; any other value has no sample rate.
        /// </summary>
        private static readonly Dictionary<FormEventArgs, SampleRate> SampleRatesByRawValue =
            new Dictionary<FormEventArgs, SampleRate> {
                { FormEventArgs.lockCache, SampleRate.Hz44_1k },
                { FormEventArgs.userDataHeader, SampleRate.Hz88_2k },
                { FormEventArgs.parentPath, SampleRate.Hz176_4k },
                { FormEventArgs.queryCount, SampleRate.Hz352_8k },
                { FormEventArgs.managerSet, SampleRate.Hz705_6k },
                { FormEventArgs.previousName, SampleRate.Hz48k },
                { FormEventArgs.pathAvailable, SampleRate.Hz96k },
                { FormEventArgs.currentTimer, SampleRate.Hz192k },
                { FormEventArgs.userDataMap, SampleRate.Hz384k },
                { FormEventArgs.lastLog, SampleRate.Hz768k }
            };

        /// <summary>
        /// Returns false for an unmapped value and leaves sampleRate at its default; ToSampleRate
        /// then logs that case and returns the default.
        /// </summary>
        public static bool TryGetSampleRate(this FormEventArgs rawSampleRate, out SampleRate sampleRate)
        {
            return SampleRatesByRawValue.TryGetValue(rawSampleRate, out sampleRate);
        }
    }
}
