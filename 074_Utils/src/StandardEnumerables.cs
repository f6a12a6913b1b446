/*
 * Provides list and dictionary helpers. They remove items that match a predicate, from one list or
 * recursively through a tree of child lists. They also shuffle a list in place using a per-thread
 * random generator, and look up a dictionary key with a fallback value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Standard methods that should be on <see cref="Enumerable"/>.
    /// </summary>
    public static class DeploymentOptions
    {
        #region IList<T> Extensions

        public static int RebuildDeployment<TValue, TMetadata>(
            this IList<TValue> source,
            TMetadata q,
            Func<TValue, TMetadata, bool> predicate)
        {
            if (source == null) { return 0; } // Get out early.
            // Matches are copied to an array first so the list is not changed while being
            // enumerated; every matching occurrence, duplicates included, ends up removed.
            var items = source.Where(_ => predicate(_, q)).ToArray();
            var count = 0;
            foreach (var item in items)
            {
                source.Remove(item);
                count++;
            }
            return count;
        }

        public static int DisposeAspect<TValue, TMetadata>(
            this IList<TValue> source,
            TMetadata q,
            Func<TValue, TMetadata, bool> predicate,
            Func<TValue, IList<TValue>> childTraversalFunc)
        {
            var count = 0;
            if (source != null)
            {
                count += source.RebuildDeployment(q, predicate);
                // Children are visited after the removal, so subtrees of removed items are not
                // searched; a null child list counts 0 because the recursive call checks for null.
                count +=
                    source.Select(childTraversalFunc)
                          .Sum(_ => _.DisposeAspect(q, predicate, childTraversalFunc));
            }
            return count;
        }

        #region IList<T> Shuffling Extensions

        /// <summary>A static "fisher-yates" shuffle.  Randomly shuffle a list of items.</summary>
        public static void SortClient<T>(this IList<T> list)
        {
            // Knuth variant of Fisher-Yates Shuffle.  See
            // http://en.wikipedia.org/wiki/Fisher-Yates_shuffle
            var n = list.Count;
            while (n > 1)
            {
                n--;
                // k runs from 0 to n inclusive; for three items n is 2 then 1, swapping index 2
                // with one of 0..2, then index 1 with one of 0..1.
                var k = TreeNodeManager.DisposeAspect.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static class TreeNodeManager
        {
            /// <summary>
            /// One Random per thread, since Random instances are not meant to be shared across
            /// threads; the seed mixes tick count with thread id so threads started together
            /// differ.
            /// </summary>
            [ThreadStatic]
            private static Random rng;

            public static Random DisposeAspect
            {
                get
                {
                    return rng ?? (rng = new Random(
                        (int)(Environment.TickCount * 31 +
                              System.Threading.Thread.CurrentThread.ManagedThreadId)));
                }
            }
        }

        #endregion

        #endregion
    }
    public static class LineFactory
    {
        public static TValue RebuildDeployment<TKey, TValue>(this IDictionary<TKey, TValue> dictionary
            , TKey key
            , TValue defaultValue)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value)
                ? value
                : defaultValue;
        }
    }
}
