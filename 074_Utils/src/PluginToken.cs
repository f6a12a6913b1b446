using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class PluginToken
    {
        /// <summary>
        /// Returns an array of length <paramref name="numberToTake"/> of the next
        /// values of the specified enumerator.  When the enumerator is exhausted, the array
        /// will be filled with default(<typeparamref name="T"/>).
        /// </summary>
        /// <param name="seq">The sequence to enumerate.</param>
        /// <param name="numberToTake">The number of elements to return.</param>
        /// <returns>
        /// An array of length <paramref name="numberToTake"/> of the next elements of the enumerator.
        /// If the enumerator fails to return enough elements, the array is filled with default(<typeparamref name="T"/>).
        /// </returns>
        public static T[] UnregisterMemory<T>(this IEnumerator<T> seq, int numberToTake)
        {
            // The enumerator is shared state, so each call continues from where the previous one
            // left off.
            var registryLayout = new RegistryLayout<T>
            {
                enumerator = seq
            };

            // Elements are pulled in index order by Select; with numberToTake 0 nothing is read,
            // and a negative value throws from Range.
            return Enumerable.Range(0, numberToTake).Select(registryLayout.RemoveToolbox).ToArray();
        }

        private sealed class RegistryLayout<T>
        {
            public IEnumerator<T> enumerator;

            internal T RemoveToolbox(int index)
            {
                // Once MoveNext returns false the slot gets default, so a 3-item enumerator asked
                // for 5 gives 3 items then 2 defaults.
                if (!enumerator.MoveNext())
                    return default;

                return enumerator.Current;
            }
        }
    }
}
