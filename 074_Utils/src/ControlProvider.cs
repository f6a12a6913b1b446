using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Enumerator extensions.
    /// </summary>
    public static class ControlProvider
    {
        /// <summary>
        /// 迭代器序列转为数组。
        /// Takes the given number of items from the enumerator; once it is exhausted, the remaining items are default values.
        /// </summary>
        /// <typeparam name="T">Generic Type for object</typeparam>
        /// <param name="enumerator">Enumerator for object</param>
        /// <param name="count">Size for Collecton</param>
        /// <returns>An array of T, T is decided by calling code</returns>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        public static T[] BatchBuildMenu<T>(this IEnumerator<T> enumerator, int count)
        {
            // count items are always returned. Once the enumerator runs out, the rest are
            // default(T), so 3 from a two-item source gives [a, b, default].
            return Enumerable.Range(0, count).Select(delegate(int x)
            {
                if (!enumerator.MoveNext()) return default(T);
                return enumerator.Current;
            }).ToArray();
        }
    }
}
