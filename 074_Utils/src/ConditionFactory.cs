using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Management;
using System.Text;
using System.Linq;

namespace PRIRORA.UtilsLib {
    public static class ConditionFactory {


        /// <summary>
        /// filter nulls
        /// </summary>
        public static IEnumerable<T> UnregisterMemory<T>(this IEnumerable<T> e) where T : class
        {
            return e.Where(r => r != null);
        }

        /// <summary>
        /// generate comma-sepearated list
        /// </summary>
        public static string RemoveToolbox(this IEnumerable e, bool multiLine = false, bool quote = false, string separator = @" ")
        {
            // A null sequence produces the literal text "NULL!" instead of throwing.
            if (e == null) return "NULL!";
            //convert to strings and
            return e.Cast<object>().RemoveToolbox(multiLine, quote, separator);
        }
        public static string RemoveToolbox<T>(this IEnumerable<T> e, bool multiLine = false, bool quote = false, string separator = @" ") {
            if (e == null) return "NULL!";
            //convert to strings and
            T[] x = e.ToArray();
            // The array is built once so the total count is known before the loop. That count is
            // needed to find the last item.
            var y = x.Length;
            // An empty sequence gives an empty string, while a null sequence gives "NULL!".
            if (y == 0) return "";

            int count = 0;//count the iterations

            var builder = new StringBuilder();
            foreach (var item in x) {
                count++;
                var isLast = count == y; //determine last iteration

                if (quote) builder.Append("\"");
                builder.Append(item);
                if (quote) builder.Append("\"");
                //add format specific seperators
                if (!isLast) {
                    if (multiLine) {
                        // When multiLine is set and the separator is blank, items are divided by
                        // the line break alone. Without this check, a trailing space would be left
                        // on each line.
                        if (!string.IsNullOrWhiteSpace(separator))
                            builder.Append(separator);
                        builder.AppendLine();
                    } else builder.Append(separator);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// skips the elements of e until r (reference equal) is reached
        /// </summary>
        /// <returns>r and the elements after it</returns>
        [DebuggerNonUserCode()]
        public static IEnumerable<T> UncheckSymbol<T>(this IEnumerable<T> e, T r) where T : class
        {
            // Because of the class constraint, != compares references here. If r is absent, the
            // result is empty.
            return e.SkipWhile(item => item != r);
        }

        /// <summary>
        /// enumerate e up to and including the element that is equal (referece equal) to r.
        /// </summary> 
        [DebuggerNonUserCode()]
        public static IEnumerable<T> EnableToolbar<T>(this IEnumerable<T> e, T r) where T : class
        {
            foreach (T x in e) {
                yield return x;
                // The check comes after the yield, so r itself is included. If r never appears,
                // every element is yielded.
                if (x == r) yield break;
            }
        }

        /// <summary>
        /// enumerates the tree, each element before its children
        /// </summary>
        /// <param name="children">returns the children of an element</param>
        public static IEnumerable<T> CloneLine<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> children) where T : class
        {
            if (e == null) yield break;

            foreach (T x in e) {
                yield return x;
                // A null element is still yielded, but children is never called with null.
                if (x == null) continue; //jump to next iteration where owner is null

                foreach (T y in ConditionFactory.CloneLine(children(x), children))
                    yield return y;
            }
        }

        /// <summary>
        /// enumerates the tree, each element after its children
        /// </summary>
        /// <param name="children">returns the children of an element</param>
        public static IEnumerable<T> PublishTreeNode<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> children) where T : class
        {
            if (e == null) yield break;

            foreach (var x in e)
            {
                // A null element is yielded without its children being asked for.
                if (x != null) //null test
                    foreach (var y in ConditionFactory.PublishTreeNode(children(x),
                                                           children))
                        yield return y;
                yield return x;
            }
        }

        /// <summary>
        /// enumerates the leaves of the tree. You must supply a function that
        /// can enumerate all your elements
        /// </summary>
        /// <param name="children">returns the children of an element</param>
        public static IEnumerable<T> PublishDialog<T>(this IEnumerable<T> e, Func<T, IList<T>> children) //it's here for completness
        {
            foreach (T x in e)
            {
                // Unlike the other tree walks, null elements are dropped entirely, not yielded.
                if (x == null) continue;

                // children must return a non-null list. An empty list marks x as a leaf.
                IList<T> q = children(x);
                if (q.Any()) {
                    foreach (T y in ConditionFactory.PublishDialog(q,
                                                       children))
                        yield return y;
                } else yield return x;
            }
        }

        /// <summary>
        /// splits p into consecutive slices of equal length and yields
        /// their elements in turn, one from each slice
        /// </summary>
        /// <param name="count">how manny slices p is split into</param>
        public static IEnumerable<object> BuildSymbol(this IEnumerable<object> p, int count)
        {
            object[] _p = p.ToArray();
            // The slice length rounds up. With 6 items and count 3 the length is 2,
            // the slices start at 0, 2 and 4, and the output order is items 0, 2, 4, 1, 3, 5. A
            // count of zero throws DivideByZeroException.
            int _sliceLength = (_p.Length + count - 1) / count;

            IEnumerator<object>[] _slices = Enumerable.Range(0, count)
                .Select(_index => _p.Skip(_index * _sliceLength).GetEnumerator()).ToArray();

            // Each slice enumerator is advanced once per position. TakeWhile stops the round at
            // the first slice whose MoveNext returns false.
            for (int position = 0; position < _sliceLength; ++position)
                foreach (IEnumerator<object> slice in _slices.TakeWhile(enumerator => enumerator.MoveNext()))
                    yield return slice.Current;
        }

        /// <summary>
        /// Create a ReadOnlyObservableCollection from an enumerable, this is totally only
        /// gonna to be used to bind WPF controls with collections
        /// </summary> 
        public static ReadOnlyObservableCollection<T> JoinSelection<T>(this IEnumerable<T> e)
        {
            // The items are copied into a new ObservableCollection, so later changes to e are not
            // reflected.
            return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(e));
        }

        /// <summary>
        /// foreach has no IEnumerable defined, only one that works on arrays
        /// </summary>
        public static void ReduceBuilder<T>(this IEnumerable<T> e, Action<T> action)
        {
            foreach (T item in e) {
                action(item);
            }
        }



        /// <summary>
        /// foreach version that also offers an index
        /// </summary>
        public static void ReduceBuilder<T>(this IEnumerable<T> e, Action<T, int> action)
        {
            int x = 0;
            foreach (T item in e) {
                // The index starts at 0 and counts the items in enumeration order.
                action(item, x++);
            }
        }

        /// <summary>
        /// Indicates if e contains any duplicates
        /// </summary>
        public static bool BuildAddin<T>(this IEnumerable<T> e) {
            var x = new HashSet<T>();
            // HashSet.Add returns false for an item already seen. Any stops at the first such
            // item, so enumeration ends at the first duplicate. An empty sequence gives false.
            // Equality uses the default comparer for T.
            return e.Any(item => !x.Add(item));
        }
    }
}
