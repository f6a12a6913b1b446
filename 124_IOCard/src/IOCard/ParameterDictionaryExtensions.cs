/*
 * Builds the parameter dictionary for one IO index by keeping each key and taking that memory
 * word's device parameter at the index; duplicate keys make ToDictionary throw.
 */
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using System.Collections.Generic;
using System.Linq;
namespace PRIRORA.IOCard
{
    internal static class ParameterDictionaryExtensions
    {
        public static Dictionary<TKey, DeviceParameter> ToParameterDictionary<TKey>(this IEnumerable<KeyValuePair<TKey, WordInMemory>> memory, int index)
        {
            return memory.ToDictionary(pair => pair.Key, pair => pair.Value.DeviceParameters[index]);
        }
    }
}
