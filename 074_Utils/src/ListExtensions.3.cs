/*
 * Removes the list items that match a predicate, which also receives an extra argument, optionally
 * walking child lists, and returns the count removed.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
	public static class ListExtensions
	{
		public static int RemoveWhere<T, TArg>(this IList<T> list, TArg argument, Func<T, TArg, bool> predicate)
		{
			if (list == null)
			{
				return 0;
			}

			// Matches are copied first so the list isn't modified while Where enumerates it;
			// removed counts matches, not Remove results.
			T[] matches = list.Where(f => predicate(f, argument)).ToArray();
			int removed = 0;
			foreach (var v in matches)
			{
				list.Remove(v);
				removed ++;
			}

			return removed;
		}

		public static int RemoveWhereRecursive<T, TArg>(this IList<T> list, TArg argument, Func<T, TArg, bool> predicate, Func<T, IList<T>> childrenSelector)
		{
			int removed = 0;
			if (list != null)
			{
				removed += RemoveWhere(list, argument, predicate);
				// Children come from the already-filtered list, so subtrees of removed items
				// aren't visited; null child lists add 0.
				removed += list.Select(childrenSelector).Sum(m => RemoveWhereRecursive(m, argument, predicate, childrenSelector));
			}

			return removed;
		}
	}
}
