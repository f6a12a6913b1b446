/*
 * Turns a map from keys to memory words into a map from the same keys to the device parameter each
 * word holds at one index, which is how each pair picks its own slot.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
    internal static class WordInMemoryExtensions
    {
        public static Dictionary<TKey, DeviceParameter> ToParameterDictionary<TKey>(
                this IEnumerable<KeyValuePair<TKey, WordInMemory>>  source,
            int                                                     index)
        {
            return source.ToDictionary(
                pair => pair.Key,
                pair => pair.Value.DeviceParameters[index]);
        }
    }
}
