/*
 * For one channel index, maps each key to the device parameter at that index in its memory word's
 * DeviceParameters, keeping the keys unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
	internal static class ParameterMemoryExtensions
	{
		public static Dictionary<TKey, DeviceParameter> CreateParameterList<TKey>(this IEnumerable<KeyValuePair<TKey, WordInMemory>> collection, int index)
		{
			return collection.ToDictionary(keySelector:t => t.Key, elementSelector:t => t.Value.DeviceParameters[index]);
		}
	}
}
