/*
 * Turns a map of named memory words into one IO's parameter map by taking the element at index
 * from each word's DeviceParameters, keeping the keys.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IOCard
{
	internal static class WordInMemoryExtensions
	{
		public static Dictionary<T1, DeviceParameter> BuildMemory<T1>(this IEnumerable<KeyValuePair<T1, WordInMemory>> memory, int index)
		{
			return memory.ToDictionary (pair => pair.Key, pair => pair.Value.DeviceParameters[index]);
		}
	}
}
