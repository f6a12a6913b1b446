/*
 * Pulls exactly count items from an enumerator and pads with null once it runs out; asking for 3
 * with 2 left gives [a, b, null].
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class PageSite
    {
        public static T[] Take<T>(this IEnumerator<T> enumerator, int count) where T : class
        {
            return Enumerable.Range(0, count)
                .Select(_ => enumerator.MoveNext() ? enumerator.Current : null)
                .ToArray();
        }
    }
}
