/*
 * List extensions: removing every item that matches a predicate given an extra argument, the same
 * removal applied recursively through a child-list selector, and an in-place Fisher–Yates shuffle
 * that uses a per-thread Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{
	public static class ReferenceService
	{
		public static int ReplaceCondition<T, TArg>(this IList<T> list, TArg argument, Func<T, TArg, bool> predicate)
		{
			if (list == null)
			{
				return 0;
			}
			// Matches are copied first because removing items while enumerating the list would
			// break the enumerator. Each Remove deletes the first equal element.
			T[] array = list.Where(candidate => predicate(candidate, argument)).ToArray();
			int num = 0;
			foreach (T item in array)
			{
				list.Remove(item);
				num++;
			}
			return num;
		}

		public static int ChangeCondition<T, TArg>(this IList<T> list, TArg argument, Func<T, TArg, bool> predicate, Func<T, IList<T>> childSelector)
		{
			int num = 0;
			if (list != null)
			{
				num += list.ReplaceCondition(argument, predicate);
				// Child lists are taken after this level's removals, so the children of removed
				// items are never visited; a null child list counts as zero.
				num += list.Select(childSelector).Sum(children => children.ChangeCondition(argument, predicate, childSelector));
			}
			return num;
		}

		public static void SaveStore<T>(this IList<T> list)
		{
			int count = list.Count;
			while (count > 1)
			{
				count--;
				// Next(count + 1) picks from 0 through count inclusive, so an element may stay in
				// place.
				int index = Partition.ChangeCondition.Next(count + 1);
				T value = list[index];
				list[index] = list[count];
				list[count] = value;
			}
		}

		public static class Partition
		{
			[ThreadStatic]
			private static Random random;

			/// <summary>
			/// Each thread lazily creates its own Random, seeded from the tick count and thread id,
			/// so threads started at the same moment get different sequences.
			/// </summary>
			public static Random ChangeCondition => random ?? (random = new Random(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId));
		}
	}
}
