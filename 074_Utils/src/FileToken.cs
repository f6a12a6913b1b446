/*
 * Extension methods over sequences that drop nulls, join items into text, cut a sequence at a
 * given reference, flatten trees in several orders, interleave groups, wrap items in read-only
 * collections, run actions per item and detect duplicates. The tree walkers recurse through a
 * caller-supplied child selector. Several methods are iterators, so their work runs only when the
 * result is enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Data;
using System.Resources;
using System.Management;


namespace PRIRORA.UtilsLib
{
    public static class FileToken
    {
        public static IEnumerable<T> ReplaceCondition<T>(this IEnumerable<T> e) where T : class
        {
            return e.Where(item => item != null);
        }
        /// <summary>
        /// Casts every item to object and defers to the generic overload, so both overloads format
        /// the same way; a null sequence gives the literal "NULL!".
        /// </summary>
        public static string ChangeCondition(this IEnumerable nameInstance, bool handlerHandle = false, bool childOutput = false, string queryMap = " ")
        {
            if (nameInstance == null)
            {
                return "NULL!";
            }
            return nameInstance.Cast<object>().ChangeCondition(handlerHandle, childOutput, queryMap);
        }
        /// <summary>
        /// childOutput wraps each item in double quotes. With handlerHandle set, every item after
        /// the first starts a new line, and queryMap goes before the break only when it is not
        /// whitespace; otherwise queryMap sits directly between items. For example {1,2} with
        /// defaults gives "1 2", but with handlerHandle true it gives "1", a line break, then "2",
        /// because the default separator is a space.
        /// </summary>
        public static string ChangeCondition<T>(this IEnumerable<T> e, bool handlerHandle = false, bool childOutput = false, string queryMap = " ")
        {
            if (e == null)
            {
                return "NULL!";
            }

            // Materialising the items gives the count needed to spot the last item, so no
            // separator or line break trails the output.
            var items = e.ToArray();

            int count = items.Length;

            if (count == 0)
            {
                return "";
            }

            int index = 0;

            StringBuilder builder = new StringBuilder();

            foreach (var item in items)
            {
                index++;

                bool isLast = index == count;

                if (childOutput)
                {
                    builder.Append("\"");
                }

                builder.Append(item);

                if (childOutput)
                {
                    builder.Append("\"");
                }

                if (!isLast)
                {
                    if (handlerHandle)
                    {
                        if (!string.IsNullOrWhiteSpace(queryMap))
                        {
                            builder.Append(queryMap);
                        }

                        builder.AppendLine();
                    }
                    else
                    {
                        builder.Append(queryMap);
                    }
                }
            }

            return builder.ToString();
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public static IEnumerable<T> SaveStore<T>(this IEnumerable<T> e, T handlerHandle) where T : class
        {
            // != on a class-constrained T compares references, so this starts at the first item
            // that is the very same object as handlerHandle and yields nothing if it is absent.
            return e.SkipWhile(item => item != handlerHandle);
        }
        [System.Diagnostics.DebuggerNonUserCode]
        public static IEnumerable<T> ExitContext<T>(this IEnumerable<T> e, T handlerHandle) where T : class
        {
            // Yields items up to and including the first one reference-equal to handlerHandle, or
            // every item when none matches.
            foreach (var item in e)
            {
                yield return item;

                if (item == handlerHandle)
                {
                    yield break;
                }
            }
        }
        
        /// <summary>
        /// Depth-first pre-order: each item comes before its descendants. Null items are yielded
        /// but not expanded, and a selector returning null adds nothing because the recursive call
        /// skips a null sequence. A cycle among children recurses without end.
        /// </summary>
        public static IEnumerable<T> ClearComponent<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> handlerHandle) where T : class
        {
            if (e != null)
            {
                foreach (T item in e)
                {
                    yield return item;

                    if (item != null)
                    {
                        foreach (var child in handlerHandle(item).ClearComponent(handlerHandle))
                        {
                            yield return child;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as the pre-order version, but descendants come before their parent
        /// (post-order).
        /// </summary>
        public static IEnumerable<T> CloseDirectory<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> handlerHandle) where T : class
        {
            if (e != null)
            {
                foreach (T item in e)
                {
                    if (item != null)
                    {
                        foreach (var child in handlerHandle(item).CloseDirectory(handlerHandle))
                        {
                            yield return child;
                        }
                    }

                    yield return item;
                }
            }
        }

        /// <summary>
        /// Each item is itself the sequence of its children. One list is threaded through the
        /// recursion, so a list passed in is appended to rather than replaced.
        /// </summary>
        public static List<T> ViewAction<T>(this IEnumerable<T> e, List<T> handlerHandle = null) where T : class, IEnumerable<T>
        {
            List<T> result = handlerHandle ?? new List<T>();

            if (e == null)
            {
                return result;
            }

            foreach (T item in e)
            {
                result.Add(item);

                ViewAction(item, result);
            }

            return result;
        }
        /// <summary>
        /// Yields only leaves, meaning items whose child list is empty, and descends through the
        /// rest. Null items are skipped, and the selector must return a list, since Any is called
        /// on it.
        /// </summary>
        public static IEnumerable<T> FormatFile<T>(this IEnumerable<T> e, Func<T, IList<T>> handlerHandle)
        {
            foreach (var item in e)
            {
                if (item == null)
                {
                    continue;
                }

                var children = handlerHandle(item);

                if (children.Any())
                {
                    foreach (var child in children.FormatFile(handlerHandle))
                    {
                        yield return child;
                    }
                }
                else
                {
                    yield return item;
                }
            }
        }
        /// <summary>
        /// A handlerHandle of zero throws DivideByZeroException here.
        /// </summary>
        public static IEnumerable<object> ExitMethod(this IEnumerable<object> nameInstance, int handlerHandle)
        {
            object[] items = nameInstance.ToArray();
            // The group size rounds up, so 7 items in 2 groups gives groupSize 4, with the
            // groups starting at items 0 and 4.
            int groupSize = (items.Length + handlerHandle - 1) / handlerHandle;

            // Skip-based enumerators run to the end of the whole array, so only the outer loop's
            // limit of groupSize passes keeps each group from reaching into the next.
            IEnumerator<object>[] enumerators = Enumerable.Range(0, handlerHandle).Select(group => items.Skip(group * groupSize).GetEnumerator()).ToArray();

            for (int index = 0; index < groupSize; index++)
            {
                // Each pass takes one item from every group in turn, so the example yields items
                // 0, 4, 1, 5, 2, 6, 3.
                foreach (var enumerator in enumerators.TakeWhile(current => current.MoveNext()))
                {
                    yield return enumerator.Current;
                }
            }
        }
        /// <summary>
        /// The ObservableCollection is a fresh copy that nothing else references, so the read-only
        /// view never changes after creation.
        /// </summary>
        public static ReadOnlyObservableCollection<T> SortForm<T>(this IEnumerable<T> e)
        {
            return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(e));
        }

        /// <summary>
        /// Takes a snapshot, so later changes to the source do not show in the result.
        /// </summary>
        public static ReadOnlyCollection<T> SelectForm<T>(this IEnumerable<T> e)
        {
            return e.ToList().AsReadOnly();
        }

        public static void ViewFunction<T>(this IEnumerable<T> e, Action<T> handlerHandle)
        {
            foreach (var item in e)
            {
                handlerHandle(item);
            }
        }
        /// <summary>
        /// The index passed to the action counts from zero in enumeration order.
        /// </summary>
        public static void ViewFunction<T>(this IEnumerable<T> e, Action<T, int> handlerHandle)
        {
            int index = 0;

            foreach (var item in e)
            {
                handlerHandle(item, index++);
            }
        }

        /// <summary>
        /// Uses default equality and stops at the first value already in the set; an empty sequence
        /// gives false.
        /// </summary>
        public static bool RemoveView<T>(this IEnumerable<T> e)
        {
            var seen = new HashSet<T>();
            return e.Any(item => !seen.Add(item));
        }
    }

}
