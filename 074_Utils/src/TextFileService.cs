using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Provides extension methods for working with enumerable sequences.
    /// </summary>
    public static class TextFileService
    {
        /// <summary>
        /// Removes the null items from an enumerable.
        /// </summary>
        /// <param name="e">The source sequence.</param>
        /// <returns></returns>
        public static IEnumerable<T> RemoveImage<T>(this IEnumerable<T> e)
            where T : class
        {
            // Returns a deferred query, so items are filtered only when the result is enumerated,
            // and nulls are dropped wherever they appear.
            return e.Where(item => item != null);
        }

        /// <summary>
        /// Non-generic overload; boxes each item to object and defers to the generic version, so
        /// both share one formatting rule.
        /// </summary>
        public static string CloneDevice(this IEnumerable currentFilter, bool wrapperList = false, bool previousMessage = false,
            string activeVersion = " ")
        {
            // A null sequence yields the marker text "NULL!" rather than throwing, unlike an empty
            // one, which yields "".
            if (currentFilter == null)
            {
                return "NULL!";
            }

            return currentFilter.Cast<object>().CloneDevice(wrapperList, previousMessage, activeVersion);
        }

        public static string CloneDevice<T>(this IEnumerable<T> e, bool wrapperList = false, bool previousMessage = false,
            string activeVersion = " ")
        {
            if (e == null)
            {
                return "NULL!";
            }

            // Materialised once so the count is known and the last item can be told apart; a lazy
            // source is enumerated only here.
            var text = e.ToArray();
            int length = text.Length;
            if (length == 0)
            {
                return "";
            }

            int num = 0;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            foreach (var value in text)
            {
                num++;
                // True only for the final item, which gets no separator after it.
                bool flag = num == length;
                // When set, each item is wrapped in double quotes; quotes inside the item are not
                // escaped.
                if (previousMessage)
                {
                    stringBuilder.Append("\"");
                }

                // Null items append nothing, so they show as empty text (or "" when quoted).
                stringBuilder.Append(value);
                if (previousMessage)
                {
                    stringBuilder.Append("\"");
                }

                if (!flag)
                {
                    // In line mode the separator is written only if it has visible characters,
                    // then a line break follows, e.g. items a, b with "," give "a," then a newline
                    // then "b".
                    if (wrapperList)
                    {
                        if (!string.IsNullOrWhiteSpace(activeVersion))
                        {
                            stringBuilder.Append(activeVersion);
                        }

                        stringBuilder.AppendLine();
                    }
                    else
                    {
                        // In inline mode the separator is used as given, even if empty or
                        // whitespace, e.g. a, b, c with " " give "a b c".
                        stringBuilder.Append(activeVersion);
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns an enumerable beginning with the specified object.
        /// </summary>
        /// <param name="e">The source sequence.</param>
        /// <param name="wrapperList">The object with which to begin the resulting enumerable.</param>
        /// <returns></returns>
        public static IEnumerable<T> SelectPartition<T>(this IEnumerable<T> e, T wrapperList)
            where T : class
        {
            // Compares by reference because T is a class; if the object never occurs the result is
            // empty.
            return e.SkipWhile(item => item != wrapperList);
        }

        /// <summary>
        /// Returns an enumerable up to and including the specified object.
        /// </summary>
        /// <param name="e">The source sequence.</param>
        /// <param name="wrapperList">The object to be inclusive through.</param>
        /// <returns></returns>
        public static IEnumerable<T> CheckPartition<T>(this IEnumerable<T> e, T wrapperList)
            where T : class
        {
            // The item is yielded before the test, so the matching object is included; if it never
            // occurs the whole sequence comes back.
            using (var enumerator = e.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    T current = enumerator.Current;
                    yield return current;
                    if (current == wrapperList)
                    {
                        yield break;

                    }
                }
            }
        }

        /// <summary>
        /// Depth-first iteration of non-cyclic source, projecting a sequence for each item.
        /// </summary>
        public static IEnumerable<T> DeployAddin<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> wrapperList)
            where T : class
        {
            // A null child sequence ends that branch, so the projection may return null for
            // leaves.
            if (e == null)
            {
                yield break;
            }

            using (var enumerator = e.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    T current = enumerator.Current;
                    // Pre-order: each item is yielded before its descendants. There is no cycle
                    // check, so a cyclic projection recurses without end.
                    yield return current;

                    // Null items are still yielded but their children are not requested.
                    if (current != null)
                    {
                        using (var enumerator2 = wrapperList(current).DeployAddin(wrapperList).GetEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                T current2 = enumerator2.Current;
                                yield return current2;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Post-order depth-first iteration of acyclic source, projecting a sequence for each item.
        /// </summary>
        public static IEnumerable<T> CloneOptions<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> wrapperList)
            where T : class
        {
            if (e == null)
            {
                yield break;
            }

            using (var enumerator = e.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    T current = enumerator.Current;
                    // Children are fully yielded before the item itself, so leaves come first and
                    // each root comes last.
                    if (current != null)
                    {
                        using (var enumerator2 = wrapperList(current).CloneOptions(wrapperList).GetEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                T current2 = enumerator2.Current;
                                yield return current2;
                            }
                        }
                    }

                    yield return current;
                }
            }
        }

        /// <summary>
        /// Splits the sequence into the given number of equal parts and interleaves their items.
        /// </summary>
        public static IEnumerable<object> CopyComponent(this IEnumerable<object> currentFilter, int wrapperList)
        {
            object[] array = currentFilter.ToArray();
            // Rounds up: with 10 items and 3 parts each part has 4 items, the last part 2. A part
            // count of zero throws DivideByZeroException.
            int num = (array.Length + wrapperList - 1) / wrapperList;
            // Each enumerator starts at its part's offset but is not limited to the part, so it
            // only stops because the outer loop runs num rounds.
            var array2 = Enumerable.Range(0, wrapperList).Select(index => array.Skip(index * num).GetEnumerator()).ToArray();
            for (int i = 0; i < num; i++)
            {
                // One item per part each round, in part order; TakeWhile stops the round at the
                // first enumerator that has run out. E.g. 6 items in 2 parts give 0,3,1,4,2,5.
                foreach (var enumerator2 in ((IEnumerable<System.Collections.Generic.IEnumerator<object>>)array2).TakeWhile(item => item.MoveNext()))
                {
                    yield return enumerator2.Current;
                }
            }
        }

        public static System.Collections.ObjectModel.ReadOnlyObservableCollection<T> ToggleImage<T>
            (this IEnumerable<T> e)
        {
            // Copies the items into a new collection; the result is read-only and does not track
            // later changes to the source.
            return new System.Collections.ObjectModel.ReadOnlyObservableCollection<T>(new System.Collections.ObjectModel.ObservableCollection<T>(e));
        }

        /// <summary>
        /// Executes the specified action on each item.
        /// </summary>
        /// <param name="e">The source sequence.</param>
        /// <param name="wrapperList">The action to execute on each item.</param>
        public static void SelectDomain<T>(this IEnumerable<T> e, Action<T> wrapperList)
        {
            foreach (T value in e)
            {
                wrapperList(value);
            }
        }

        /// <summary>
        /// Determines whether an enumerable object contains duplicates.
        /// </summary>
        public static bool TestNetwork<T>(this IEnumerable<T> e)
        {
            var seenSoFar = new System.Collections.Generic.HashSet<T>();
            // Any stops at the first item the set refuses, so only the prefix up to the first
            // duplicate is read; uses the default equality comparer for T.
            return e.Any(item => !seenSoFar.Add(item));
        }
    }
}
