/*
 * Removes matching items from a list, or from a whole tree of child lists, and shuffles a list in
 * place using a Random kept for each thread.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public static partial class ListExtensions
    {
        public static int RemoveWhere<TItem, TArg>(this IList<TItem> list, TArg argument, Func<TItem, TArg, bool> match)
        {
            if (list == null)
            {
                return 0;
            }

            // Matches are gathered first, so the list is never changed while it is being
            // enumerated.
            var array = (from TItem candidate in list
                         where match(candidate, argument)
                         select candidate).ToArray();
            int num = 0;
            var array2 = array;
            foreach (TItem item in array2)
            {
                // Each match removes the first equal element. With duplicates, every matched entry
                // still takes out one occurrence.
                list.Remove(item);
                num++;
            }

            return num;
        }

        public static int RemoveWhereRecursive<TItem, TArg>(this IList<TItem> list, TArg argument, Func<TItem, TArg, bool> match, Func<TItem, IList<TItem>> childrenSelector)
        {
            int num = 0;
            if (list != null)
            {
                num += list.RemoveWhere(argument, match);
                // Only the items that remain have their children visited. A null child list adds 0
                // because of the null check above.
                num += list.Select(childrenSelector).Sum(children => children.RemoveWhereRecursive(argument, match, childrenSelector));
            }

            return num;
        }

        public static void Shuffle<TItem>(this IList<TItem> list)
        {
            // This is a Fisher–Yates shuffle. For 3 items, position 2 swaps with an index from 0
            // to 2, then position 1 swaps with 0 or 1. Lists with 0 or 1 item are left unchanged.
            for (int num = list.Count - 1; num > 0; num--)
            {
                int index = ThreadSafeRandom.Instance.Next(num + 1);
                TItem value = list[index];
                list[index] = list[num];
                list[num] = value;
            }
        }

        public static class ThreadSafeRandom
        {
            /// <summary>
            /// Random is not thread-safe, so each thread builds its own on first use. The thread id
            /// in the seed keeps threads started on the same tick from drawing the same numbers.
            /// </summary>
            [ThreadStatic]
            private static Random random;
            public static Random Instance => random ?? (random = new Random(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId));
        }
    }
}
