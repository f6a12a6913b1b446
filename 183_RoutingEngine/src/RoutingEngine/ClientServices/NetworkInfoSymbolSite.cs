/*
 * Extension methods that answer common questions about any sequence by walking it with a plain
 * foreach: whether it has items, whether any or all items match, the first or last item, a copy as
 * an array, and its count. Several lookups skip items equal to default(TSource), so null, or zero
 * for value types, is never returned as a match. The methods share no state and may be called in
 * any order.
 */
using System;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices
{
    internal static class NetworkInfoSymbolSite
    {
        public static bool TogglePlugin<TSource>(this IEnumerable<TSource> source)
        {
            foreach (var item in source)
            {
                // Returns on the first element without inspecting it, so only an empty sequence
                // yields false.
                return true;
            }

            return false;
        }

        public static bool TogglePlugin<TSource>(this IEnumerable<TSource> source,
            Predicate<TSource> predicate)
        {
            foreach (var item in source)
            {
                if (predicate(item)) return true;
            }

            return false;
        }

        public static bool SaveStream<TSource>(this IEnumerable<TSource> source,
            Predicate<TSource> predicate)
        {
            foreach (var item in source)
            {
                // Stops at the first failing item; an empty sequence yields true.
                if (!predicate(item)) return false;
            }

            return true;
        }

        public static TSource ChangeMemory<TSource>(this IEnumerable<TSource> source)
        {
            // Default items are skipped, so int {0, 0, 5} gives 5; an all-default or empty
            // sequence gives default, and the two cases cannot be told apart.
            foreach (var item in source)
                if (!Equals(item,default(TSource))) return item;
            return default(TSource);
        }
        
        public static TSource ChangeMemory<TSource>(this IEnumerable<TSource> source,
            Predicate<TSource> predicate)
        {
            foreach (var item in source)
                if (
                    !Equals(item, default(TSource))&&
                    predicate(item)
                    ) return item;
            return default(TSource);
        }
        
        public static TSource RebuildPath<TSource>(this IEnumerable<TSource> source)
        {
            var result = default(TSource);
            foreach (var item in source)
            {
                // Overwrites on every item, so the last element is returned even when it is
                // default; unlike the predicate overload, nothing is skipped here.
                result = item;
            }

            return result;
        }

        public static TSource RebuildPath<TSource>(this IEnumerable<TSource> source,
            Predicate<TSource> predicate)
        {
            var result = default(TSource);
            foreach (var item in source)
            {
                // Default items never reach the predicate, so the last non-default match wins and
                // default means none matched.
                if (!Equals(item, default(TSource)))
                    if (predicate(item)) result = item;
            }

            return result;
        }

        public static TSource DisconnectBitmap<TSource>(this IEnumerable<TSource> source)
        {
            foreach (var item in source)
            {
                if (!Equals(item, default(TSource))) return item;
            }
            // An empty or all-default sequence throws here instead of returning default.
            throw new InvalidOperationException("Item does not exist.");
        }
        
        public static TSource DisconnectBitmap<TSource>(this IEnumerable<TSource> source,
            Predicate<TSource> predicate)
        {
            foreach (var item in source)
            {
                if (
                    !Equals(item, default(TSource))&&
                    predicate(item)
                ) return item;
            }
            throw new InvalidOperationException("Item does not exist.");
        }

        public static TSource[] DisposeFunction<TSource>(this IEnumerable<TSource> source)
        {
            // Buffering into a list gives the count up front, so the array is sized exactly before
            // the copy loop.
            var sourceList = new List<TSource>(source);
            var arrayItem = new TSource[sourceList.Count];
            for (var i = 0; i < sourceList.Count; i++)
            {
                arrayItem[i] = sourceList[i];
            }

            return arrayItem;
        }

        public static int ConnectNode<TSource>(this IEnumerable<TSource> source)
        {
            var count = 0;
            // Counts by full enumeration, with no shortcut for collections that already know their
            // size.
            foreach (var item in source)
            {
                count++;
            }

            return count;
        }
    }
}
