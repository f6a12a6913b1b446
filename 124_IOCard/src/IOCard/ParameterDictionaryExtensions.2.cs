/*
 * Turns a keyed set of memory words into a dictionary with the same keys, where each key maps to
 * that word's device parameter at the given index.
 */
namespace PRIRORA.IOCard
{
    using System.Linq;
    using IODevice = PRIRORA.IODevice;

    internal static class ParameterDictionaryExtensions
    {
        public static System.Collections.Generic.Dictionary<TKey, IODevice.Parameter.DeviceParameter> ToParameters<TKey>
            (this System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<TKey, IODevice.Memory.WordInMemory>> words, int index)
        {
            return words.ToDictionary(pair => pair.Key, pair => pair.Value.DeviceParameters[index]);
        }
    }
}
