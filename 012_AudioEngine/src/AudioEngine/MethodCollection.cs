/*
 * Converts a ConfigAttribute code to a SampleRate through a fixed table of ten pairs. ImageTree
 * uses it to decode raw sample rates from card status messages.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
namespace AudioEngine
{
    internal static class MethodCollection
    {
        private static readonly Dictionary<ConfigAttribute, SampleRate> SupportedSampleRates =
            new Dictionary<ConfigAttribute, SampleRate>
            {
                { ConfigAttribute.activeSession, SampleRate._32 },
                { ConfigAttribute.timerDisposed, SampleRate._44_1 },
                { ConfigAttribute.managerCollection, SampleRate._44 },
                { ConfigAttribute.logCache, SampleRate._88_2 },
                { ConfigAttribute.nameCount, SampleRate._88 },
                { ConfigAttribute.rootCategory, SampleRate._176_4 },
                { ConfigAttribute.firstPath, SampleRate._176 },
                { ConfigAttribute.valuesPosition, SampleRate._352_8 },
                { ConfigAttribute.optionsCache, SampleRate._352 },
                { ConfigAttribute.parentLock, SampleRate._768 }
            };

        /// <summary>
        /// On a miss this returns false and res is left at its default SampleRate, so callers must
        /// check the result before using res.
        /// </summary>
        public static bool SaveStream(
            this ConfigAttribute v,
                                 out SampleRate res)
        {
            return MethodCollection.SupportedSampleRates.TryGetValue(v,
                                                                    out res);
        }
    }
}
