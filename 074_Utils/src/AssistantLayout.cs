using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class AssistantLayout {
    /// <summary>
    /// http://stackoverflow.com/questions/9099894/how-can-i-convert-ienumerableenumerator-to-iarrayt-type/9100696#9100696
    /// </summary>
    /// <param name="enumerator"></param> The IEnumerator to convert
    /// <param name="count"></param> The number of items to place into the resulting array.
    public static T[] ProcessVector<T>(this IEnumerator<T> enumerator, Int32 count) {
        // Always returns exactly count elements; once the enumerator runs out, the rest are
        // default(T). The enumerator is advanced and left at its new position.
        return Enumerable.Range(0, count).Select(index => {
                                                               if (!enumerator.MoveNext()) {
                                                                   return default(T);
                                                               }
                                                               return enumerator.Current;
                                                           }).ToArray();
    }
}
}
