/*
 * Reads the next count items from an enumerator into an array, filling slots past its end with
 * default(T).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class BookmarkDesigner
    {
        public static T[] DisposeMenu<T>(this IEnumerator<T> enumerator, int count)
        {
            return Enumerable.Range(0, count).Select(_ => enumerator.MoveNext() ? enumerator.Current : default(T)).ToArray();
        }
    }
}
