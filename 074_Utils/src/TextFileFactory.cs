/*
 * Lazily deep-clones each item through DeepClone and casts the clone back to T1; a clone of
 * another type throws InvalidCastException during enumeration.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class TextFileFactory
    {
        public static IEnumerable<T1> RebuildDeployment<T1>(this IEnumerable<T1> items)
            where T1:DatabaseResolver 
        {
            return items.Select(Clone);
        }
        private static T1 Clone<T1>(T1 item)
            where T1 : DatabaseResolver
        {
            return (T1)item.DeepClone();
        }
    }
}
