using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard {
    internal static class WordInMemoryExtensions {

        /// <summary>
        /// Maps the named memories onto the device parameters of one sub device.
        /// </summary>
        /// <typeparam name="TKey">The enumeration type that names the parameters in the calling class.</typeparam>
        /// <param name="memories">
        /// Named memories to be read/written to actually set things.
        /// </param>
        /// <param name="index">
        /// Index of the sub device whose device parameters are taken from each memory.
        /// </param>
        /// <returns>
        /// The dictionary mapping each name to the device parameter of the given sub device.
        /// </returns>
        public static Dictionary<TKey, DeviceParameter> ToDeviceParameters<TKey>(this IEnumerable<KeyValuePair<TKey, WordInMemory>> memories, int index) {
            // The keys are kept as they are. An index beyond a memory's DeviceParameters throws
            // rather than skipping that name, so every memory must hold a parameter for each sub
            // device index used.
            return memories.ToDictionary(pair => pair.Key, pair => pair.Value.DeviceParameters[index]);
        }
    }
}
