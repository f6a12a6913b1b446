using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class TeltanexHelper
    {
        /// <summary>
        /// Returns a deep clone of each item.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="e">The source sequence.</param>
        /// <returns></returns>
        public static IEnumerable<T> RemoveImage<T>(this IEnumerable<T> e)
            where T : DialogToken
        {
            // Deferred, so each enumeration clones again; the cast throws if DeepClone returns
            // another type.
            return e.Select(item => (T)item.DeepClone());
        }
    }
}
