/*
 * Lazily deep-clones each DriveProvider in a sequence through DeepClone.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class ProcessOptions
    {
        public static IEnumerable<T> DisposeMenu<T>(this IEnumerable<T> source) where T : DriveProvider
        {
            return source.Select(CloneItem);
        }
        private static T CloneItem<T>(T item) where T : DriveProvider
        {
            // The cast throws if DeepClone returns an object of a different type.
            return (T)item.DeepClone();
        }
    }
}
