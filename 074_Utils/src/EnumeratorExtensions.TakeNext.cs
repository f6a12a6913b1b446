#region usings

using System.Collections.Generic;
using System.Linq;

#endregion

namespace PRIRORA.UtilsLib
{
    public static partial class EnumeratorExtensions
    {
        #region Methods

        /// <summary>
        ///     Take the specified number of items from a sequence.
        /// </summary>
        /// <typeparam name="T"> </typeparam>
        /// <param name="enumerator">
        ///     The enumerator to read from.
        /// </param>
        /// <param name="count">
        ///     The number of items that will
        ///     be read from the sequence.
        /// </param>
        /// <returns> count items from sequence, padded with null when the sequence ends </returns>
        public static T[] TakeNext<T>(this IEnumerator<T> enumerator, int count)
            where T : class
        {
            // Always returns exactly count items; once the enumerator is exhausted the rest are
            // null. For example, a 2-item sequence taken with count 3 gives [a, b, null].
            return Enumerable.Range(0, count).Select(i =>
                                                         {
                                                             if (!enumerator.MoveNext()) return null;
                                                             return enumerator.Current;
                                                         })
                .ToArray();
        }

        #endregion
    }
}
