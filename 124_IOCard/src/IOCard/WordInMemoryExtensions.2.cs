/*
 * Builds one device's parameter set by taking the DeviceParameters entry at that index from each
 * shared word, keeping the keys; the index must exist in every word.
 */
namespace PRIRORA.IOCard
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.IODevice.Parameter;

    internal static class WordInMemoryExtensions
    {
        public static Dictionary<TKey, DeviceParameter> ParametersAt<TKey>(
            this IEnumerable<KeyValuePair<TKey, WordInMemory>> words, int index)
        {
            return words.ToDictionary(pair => pair.Key,
                pair =>
                    pair.Value.DeviceParameters[index]);
        }
    }
}
