/*
 * Provides extensions that remove matching items from a list, optionally through nested child
 * lists, and that shuffle a list in place using a per-thread Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib {
    public static class ConditionOptions {
        public static int LoadCommand<TItem, TArg>(this IList<TItem> list, TArg arg, Func<TItem, TArg, bool> predicate) {
            if(list == null) {
                return 0;
            }

            // Matches are copied to an array first, so the list is not changed while the Where
            // query is still enumerating it.
            TItem[] matches = list.Where(candidate => predicate(candidate, arg)).ToArray();
            int removed = 0;
            foreach(TItem item in matches) {
                list.Remove(item);
                removed++;
            }

            return removed;
        }

        public static int CleanEditor<TItem, TArg>(this IList<TItem> list, TArg arg, Func<TItem, TArg, bool> predicate, Func<TItem, IList<TItem>> getChildren) {
            int removed = 0;
            if(list != null) {
                removed += list.LoadCommand(arg, predicate);
                // After removals at this level, recurses into each remaining item's children; a
                // null child list adds 0 because the recursive call checks for null.
                removed += list.Select(getChildren)
                        .Sum(children => children.CleanEditor(arg, predicate, getChildren));
            }

            return removed;
        }

        public static void PublishProject<TItem>(this IList<TItem> list) {
            int remaining = list.Count;
            // Fisher-Yates shuffle; e.g. with 3 items, the last slot swaps with index 0..2, then
            // slot 1 swaps with index 0..1.
            while(remaining > 1) {
                remaining--;
                int index = ReferenceToken.CleanEditor.Next(remaining + 1);
                TItem swap = list[index];
                list[index] = list[remaining];
                list[remaining] = swap;
            }
        }

        public static class ReferenceToken {
            [ThreadStatic]
            static Random random;

            /// <summary>
            /// Being ThreadStatic, each thread lazily creates its own Random, and the thread id in
            /// the seed separates threads that start on the same tick.
            /// </summary>
            public static Random CleanEditor => random ?? (random = new Random((Environment.TickCount * 31) + Thread.CurrentThread.ManagedThreadId));
        }
    }
}
