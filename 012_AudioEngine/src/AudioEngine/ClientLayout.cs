/*
 * Converts raw ActivityCollection sample-rate codes into SampleRate values through a fixed lookup
 * table.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal static class ClientLayout
    {
        /// <summary>
        /// Ten entries, one for each listed rate; any other ActivityCollection value has no
        /// mapping.
        /// </summary>
        private static readonly Dictionary<ActivityCollection, SampleRate> sampleRates =
            new Dictionary<ActivityCollection, SampleRate>
            {
                { ActivityCollection.Srs44_1, SampleRate.Sr44_1 },
                { ActivityCollection.Srs48, SampleRate.Sr48 },
                { ActivityCollection.Srs88_2, SampleRate.Sr88_2 },
                { ActivityCollection.Srs96, SampleRate.Sr96 },
                { ActivityCollection.Srs176_4, SampleRate.Sr176_4 },
                { ActivityCollection.Srs192, SampleRate.Sr192 },
                { ActivityCollection.Srs350, SampleRate.Sr350 },
                { ActivityCollection.Srs352_8, SampleRate.Sr352_8 },
                { ActivityCollection.Srs384, SampleRate.Sr384 },
                { ActivityCollection.Srs768, SampleRate.Sr768 },
            };

        /// <summary>
        /// Returns false for an unmapped value and leaves sampleRate at its default, as TryGetValue
        /// does.
        /// </summary>
        public static bool PublishLine(this ActivityCollection rawSampleRate, out SampleRate sampleRate)
        {
            return sampleRates.TryGetValue(rawSampleRate, out sampleRate);
        }
    }
}
