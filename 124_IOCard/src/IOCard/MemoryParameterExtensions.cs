/*
 * For one channel index i, builds a dictionary that maps each key to the i-th device parameter
 * held by its memory word.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
    internal static class MemoryParameterExtensions
    {
        public static Dictionary<T, DeviceParameter> CreateParameters<T>(this IEnumerable<KeyValuePair<T, WordInMemory>> memoryParams, int i)
        {
            return
                memoryParams.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.DeviceParameters[i]);
        }
    }
}
