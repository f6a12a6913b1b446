/*
 * For one IO index, picks the DeviceParameter at that position from each memory word and keys it
 * like the source entry. Duplicate keys make ToDictionary throw.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
    static class WordInMemoryExtensions
    {
        public static Dictionary<TKey, DeviceParameter> ToParameters<TKey>(this IEnumerable<KeyValuePair<TKey, WordInMemory>> words, int index)
        {
            return words.ToDictionary(word => word.Key, word => word.Value.DeviceParameters[index]);
        }
    }
}
