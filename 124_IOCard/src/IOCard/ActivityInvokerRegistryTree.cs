using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
    internal static class ActivityInvokerRegistryTree
    {
        /// <summary>
        /// Converts a dictionary indexed by enumeration to one indexed by parameter.
        /// </summary>
        /// <typeparam name="TKey">Type of the dictionary key. Type must be an enumeration.</typeparam>
        /// <param name="baseDictionary">Dictionary indexed by enumeration.</param>
        /// <param name="index">Base index</param>
        /// <returns>Dictionary indexed by parameter.</returns>
        public static Dictionary<TKey, LineSiteRegistryTree> ConnectWindow<TKey>(
            this IEnumerable<KeyValuePair<TKey, DialogManagerRegistryTree>> baseDictionary, int index)
        {
            // Each value is the index-th entry of EnableConfig, which must be long enough;
            // duplicate keys throw ArgumentException.
            return
                baseDictionary.ToDictionary(
                    p => GetKey(p), p => p.Value.EnableConfig[index]);
        }

        private static TKey GetKey<TKey>(
            KeyValuePair<TKey, DialogManagerRegistryTree> p)
        {
            return p.Key;
        }
    }
}
