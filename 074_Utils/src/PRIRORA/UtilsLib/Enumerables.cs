using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Helpers on sequences.
    /// </summary>
    public static class Enumerables
    {
        /// <summary>
        /// The items of every given sequence, one sequence after the other, in the order given.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(params IEnumerable<T>[] sequences)
        {
            return sequences.SelectMany(sequence => sequence);
        }

        /// <summary>
        /// The items of every sequence in <paramref name="sequences"/>, one sequence after the other.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> sequences)
        {
            return sequences.SelectMany(sequence => sequence);
        }
    }
}
