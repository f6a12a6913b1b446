/*
 * List extensions that remove elements matching a predicate, either from one list or through a
 * tree of child lists, and shuffle a list in place with a per-thread random generator.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class DialogContextStubLoader
    {
        public static int ConnectWindow<T, TArg>(this IList<T> list, TArg argument, Func<T, TArg, bool> predicate)
        {
            if (list == null)
            {
                return 0;
            }

            // Matches are copied out first because removing from the list while Where enumerates
            // it would break the enumeration.
            var elementsToRemove = list.Where(x => predicate(x, argument)).ToArray();

            var rtn = 0;
            foreach (var element in elementsToRemove)
            {
                list.Remove(element);
                rtn++;
            }

            return rtn;
        }

        public static int TestStream<T, TArg>(this IList<T> list, TArg argument, Func<T, TArg, bool> predicate, Func<T, IList<T>> childSelector)
        {
            var number = 0;

            if (list != null)
            {
                number += list.ConnectWindow(argument, predicate);

                // Children are visited after this level's removals; a null child list adds 0
                // because the extension returns 0 for null.
                number += list.Select(childSelector).Sum(child => child.TestStream(argument, predicate, childSelector));
            }

            return number;
        }

        public static void DetachBookmark<T>(this IList<T> list)
        {
            // Fisher–Yates shuffle: each step swaps position n with a random index from 0 to n.
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = ServerSettingsStubLoader.TestStream.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static class ServerSettingsStubLoader
        {
            /// <summary>
            /// One Random per thread, created lazily and seeded from tick count and thread id so
            /// threads starting together get different sequences.
            /// </summary>
            [ThreadStatic]
            static System.Random random;

            public static System.Random TestStream
            {
                get { return random ?? (random = new System.Random(unchecked(Environment.TickCount * 31 + System.Threading.Thread.CurrentThread.ManagedThreadId))); }
            }
        }
    }
}
