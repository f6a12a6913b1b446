/*
 * Takes the next count items from an enumerator and pads with default once it runs out: count 3
 * with two items left gives [a, b, default].
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class MenuAttribute
    {
        public static T[] LoadCommand<T> (this IEnumerator<T> enumerator, int count)
        {
            return System.Linq.Enumerable.Range(0, count).Select(i => enumerator.MoveNext() ? enumerator.Current : default(T)).ToArray();
		}
	}
}
