/*
 * Extension helpers that delete list items matching a predicate, either at one level or down a
 * tree of child lists, and that shuffle a list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public static class DomainSettings
    {
        public static int RemoveImage<T0, T1>(this IList<T0> list, T1 filter, Func<T0, T1, bool> deleteFilter)
        {
            if (list == null)
                return 0;

            // Matches are copied to an array first, because removing while the Where query is
            // still enumerating the list would throw.
            var items = list.Where(item => deleteFilter(item, filter)).ToArray();
            int itemsDeleted = 0;
            foreach (var item in items)
            {
                list.Remove(item);
                itemsDeleted++;
            }
            return itemsDeleted;
        }

        public static int CloneDevice<T0, T1>(this IList<T0> list, T1 filter, Func<T0, T1, bool> deleteFilter, Func<T0, IList<T0>> getChildrenFunc)
        {
            int itemsDeleted = 0;
            if (list != null)
            {
                itemsDeleted += list.RemoveImage(filter, deleteFilter);
                // Children are visited after this level's deletions, so the subtrees of deleted
                // items are skipped; a null child list adds 0 through the null check above.
                itemsDeleted += list.Select(getChildrenFunc).Sum(childList => childList.CloneDevice(filter, deleteFilter, getChildrenFunc));
            }
            return itemsDeleted;
        }

        public static void SelectPartition<T0>(this IList<T0> aList)
        {
            int n = aList.Count;
            // Walks from the end, swapping each slot with a random one at or before it; for 3
            // items, slot 2 swaps with one of slots 0 to 2, then slot 1 with slot 0 or 1.
            while (n > 1)
            {
                n--;
                int nCyclicIndex = DatabaseInfo.CloneDevice.Next(n + 1);
                T0 value = aList[nCyclicIndex];
                aList[nCyclicIndex] = aList[n];
                aList[n] = value;
            }
        }

        public static class DatabaseInfo
        {
            [ThreadStatic]
            private static Random random;
            public static Random CloneDevice
            {
                get {
                    // Each thread lazily creates its own instance, and adding the thread id gives
                    // different seeds to threads that start on the same tick.
                    return random ?? (random = new Random(Environment.TickCount*31 + Thread.CurrentThread.ManagedThreadId));
                }
            }
        }
    }
}
