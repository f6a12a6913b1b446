/*
 * Lazily maps items to deep copies; each enumeration clones again, and a DeepClone result of
 * another type fails the cast.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class AddinSetPaneSite
    {
        public static IEnumerable<T> LoadMenuItem<T>(this IEnumerable<T> b)
            where T : TeltanexConverterPaneSite => b.Select(CloneItem);

        private static T CloneItem<T>(T b)
            where T : TeltanexConverterPaneSite => (T) b.DeepClone();
    }
}
