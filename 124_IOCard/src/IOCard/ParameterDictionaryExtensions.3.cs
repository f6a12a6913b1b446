/*
 * Builds, for one device index, a dictionary from each key to that word's device parameter.
 */
namespace PRIRORA.IOCard
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.IODevice.Memory;
	using PRIRORA.IODevice.Parameter;

	internal static class ParameterDictionaryExtensions
	{
	    public static Dictionary<TKey, DeviceParameter> ToParameterDictionary<TKey>(this IEnumerable<KeyValuePair<TKey, WordInMemory>> wordsInMemory, int index)
		{
			// ToDictionary throws if two pairs share a key.
			return wordsInMemory.ToDictionary(pair => pair.Key, pair => pair.Value.DeviceParameters[index]);
		}
	}
}
