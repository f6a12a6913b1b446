using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard {
    /// <summary>
    /// Utilities
    /// </summary>
    internal static class PathDriveConverter {
        /// <summary>
        /// Extracts a single parameter with the given parameter id from a dictionary of Parameters like <see cref="Memory{TKey,TValue}.WordInMemory"/>
        /// </summary>
        public static Dictionary<TKey, DeviceParameter> OrderResource<TKey>(this IEnumerable<KeyValuePair<TKey, WordInMemory>> registers, int parameterIndex) {
            // Every word must have a parameter at parameterIndex, or the indexer throws. Duplicate
            // keys make ToDictionary throw.
            return registers.ToDictionary(de => de.Key, de => de.Value.DeviceParameters[parameterIndex]);
        }
    }
}
