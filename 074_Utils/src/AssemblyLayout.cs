#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

#endregion

///-------------------------------------------------------------------------------------------------
/// <summary>   The Utils namespace. </summary>
///-------------------------------------------------------------------------------------------------

namespace PRIRORA.UtilsLib {
    ///-------------------------------------------------------------------------------------------------
    /// <summary>   An assembly layout. </summary>
    ///-------------------------------------------------------------------------------------------------

    public static class AssemblyLayout {

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   Clear line. </summary>
        ///
        /// <typeparam name="TSource">  Type of the source. </typeparam>
        /// <param name="e">    The IEnumerable&lt;TSource&gt; to act on. </param>
        ///
        /// <returns>   An IEnumerable&lt;TSource&gt; </returns>

        public static IEnumerable<TSource> ClearLine<TSource>(this IEnumerable<TSource> e) where TSource : class {
            // This is lazy: the filter runs only when the result is enumerated, and it runs again
            // each time.
            return e.Where(currentData => currentData != null);
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   A IEnumerable&lt;object&gt; extension method that removes the plugin described by
        ///             currentData. </summary>
        ///
        /// <param name="currentData">      The IEnumerable&lt;object&gt; currentData to remove. </param>
        /// <param name="lockEnabled">        (Optional) True to lock enabled. </param>
        /// <param name="lastOptions">        (Optional) True to last options. </param>
        /// <param name="lastWrapper">        (Optional) The last pretty. </param>
        ///
        /// <returns>   A string. </returns>

        public static string RemovePlugin(this IEnumerable currentData, bool lockEnabled = false, bool lastOptions = false,
            string lastWrapper = " ") {
            if (currentData == null) {
                // A null sequence gives this marker text, while an empty sequence gives an empty
                // string.
                return "NULL!";
            }
            // Cast<object> sends the call to the generic overload, so both overloads format the
            // same way.
            return currentData.Cast<object>().RemovePlugin(lockEnabled, lastOptions, lastWrapper);
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that removes the plugin described by
        ///             e. </summary>
        ///
        /// <typeparam name="TSource">  Type of the source. </typeparam>
        /// <param name="e">            The IEnumerable&lt;TSource&gt; to act on. </param>
        /// <param name="lockEnabled">        (Optional) True to lock enabled. </param>
        /// <param name="lastOptions">        (Optional) True to last options. </param>
        /// <param name="lastWrapper">        (Optional) The last pretty. </param>
        ///
        /// <returns>   A string. </returns>

        public static string RemovePlugin<TSource>(this IEnumerable<TSource> e, bool lockEnabled = false, bool lastOptions = false, string lastWrapper = " ") {
            if (e == null) {
                return "NULL!";
            }
            // Take a snapshot first so the count is known before the loop and the last item can be
            // told apart; the source is enumerated only once.
            var subNames = e.ToArray();
            int subNamesCount = subNames.Length;

            // An empty sequence returns here so the StringBuilder is never built.
            if (subNamesCount == 0) {
                return "";
            }

            var iteration = 0;
            var sb = new StringBuilder();

            foreach (var subName in subNames) {
                iteration++;

                bool isLast = iteration == subNamesCount;

                // When lastOptions is set, each item is wrapped in double quotes, and a null item
                // becomes an empty pair "".
                if (lastOptions) sb.Append("\"");
                sb.Append(subName);
                if (lastOptions) sb.Append("\"");

                // Nothing follows the last item. For ["a","b"] with lastOptions and lastWrapper
                // "," the result is "a","b" with quotes; with lockEnabled it is "a", then a
                // newline, then "b" with quotes.
                if (!isLast) {
                    if (lockEnabled) {
                        // On the multi-line path a whitespace separator is left out, so lines do
                        // not end in a trailing space; any other separator is kept before the line
                        // break.
                        if (!String.IsNullOrWhiteSpace(lastWrapper))
                            sb.Append(lastWrapper);
                        sb.AppendLine();
                    } else
                        sb.Append(lastWrapper);
                }
            }

            return sb.ToString();
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that publish servers. </summary>
        ///
        /// <typeparam name="TSource">  Type of the source. </typeparam>
        /// <param name="e">            The IEnumerable&lt;TSource&gt; to act on. </param>
        /// <param name="lockEnabled">        The lock enabled. </param>
        ///
        /// <returns>   An IEnumerable&lt;TSource&gt; </returns>

        public static IEnumerable<TSource> PublishServer<TSource>(this IEnumerable<TSource> e, TSource lockEnabled) where TSource : class {
            FileQueue<TSource> fileQueue = new FileQueue<TSource>();

            fileQueue.currentData = lockEnabled;
            // SkipWhile drops items up to the first one that is the same reference as lockEnabled.
            // That item and everything after it are yielded. If there is no match, nothing is
            // yielded.
            return e.SkipWhile(fileQueue.RemovePlugin);
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   Queue for removes the plugin. </summary>
        ///
        /// <typeparam name="T0">   Generic type parameter. </typeparam>

        private sealed class FileQueue<T0> where T0 : class {
            public T0 currentData;

            ///-------------------------------------------------------------------------------------------------
            /// <summary>   Removes the plugin described by currentData. </summary>
            ///
            /// <param name="currentData">  The current object. </param>
            ///
            /// <returns>   True if it succeeds, false if it fails. </returns>

            internal bool RemovePlugin(T0 currentData) {
                // With the class constraint, != compares references, so an equal but distinct
                // object does not match.
                return currentData != this.currentData;
            }
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that clones the server. </summary>
        ///
        /// <typeparam name="TSource">  Type of the source. </typeparam>
        /// <param name="e">            The IEnumerable&lt;TSource&gt; to act on. </param>
        /// <param name="lockEnabled">        The lock enabled. </param>
        ///
        /// <returns>   An IEnumerable&lt;TSource&gt; </returns>

        public static IEnumerable<TSource> CloneServer<TSource>(this IEnumerable<TSource> e, TSource lockEnabled) where TSource : class {
            // Yields items up to and including the first one that is reference-equal to
            // lockEnabled. If nothing matches, every item is yielded.
            foreach (var currentData in e) {
                yield return currentData;

                if (currentData == lockEnabled) {
                    yield break;
                }
            }
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that process the toolbar. </summary>
        ///
        /// <typeparam name="TSource">  Type of the source. </typeparam>
        /// <param name="e">            The IEnumerable&lt;TSource&gt; to act on. </param>
        /// <param name="lockEnabled">        The lock enabled. </param>
        ///
        /// <returns>   An IEnumerable&lt;TSource&gt; </returns>

        public static IEnumerable<TSource> ProcessToolbar<TSource>(this IEnumerable<TSource> e,
            Func<TSource, IEnumerable<TSource>> lockEnabled) where TSource : class {
            if (e == null) {
                yield break;
            }

            // Parent-first walk: each item is yielded before its children. A null item is still
            // yielded but is not expanded.
            foreach (var currentData in e) {
                yield return currentData;

                if (currentData == null) {
                    continue;
                }

                // get subNames of a name (nested in this case)
                var subNames = lockEnabled(currentData);
                // A null child sequence ends at the e == null check in the recursive call, so it
                // yields nothing instead of throwing.
                foreach (var subName in subNames.ProcessToolbar(lockEnabled)) {
                    yield return subName;
                }
            }
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that views the teltanex. </summary>
        ///
        /// <param name="lockEnabled">        The lock enabled. </param>
        ///
        /// <returns>   An IEnumerable&lt;TSource&gt; </returns>

        public static IEnumerable<TSource> ViewTeltanex<TSource>(this IEnumerable<TSource> e,
            Func<TSource, IEnumerable<TSource>> lockEnabled) where TSource : class {
            if (e == null) {
                yield break;
            }

            // Children-first walk: all descendants are yielded before their parent. A null item is
            // yielded without calling lockEnabled.
            foreach (var currentData in e) {
                if (currentData != null) {
                    var subNames = lockEnabled(currentData);
                    foreach (var subName in subNames.ViewTeltanex(lockEnabled)) {
                        yield return subName;
                    }
                }

                yield return currentData;
            }
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that builds a queue. </summary>
        ///
        /// <param name="queue">    (Optional) The queue. </param>
        ///
        /// <returns>   The new queue. </returns>

        public static List<TSource> BuildQueue<TSource>(this IEnumerable<TSource> e, List<TSource> queue = null) where TSource : class, IEnumerable<TSource> {
            // The same list is passed down every recursive call, so the whole tree is flattened
            // parent-first into one list. A list passed by the caller is appended to, not
            // replaced.
            var list = queue ?? new List<TSource>();

            if (e == null) {
                return list;
            }

            foreach (var currentData in e) {
                list.Add(currentData);
                // Each item is itself the sequence of its children. A null item is still added,
                // and the recursive call returns at once on its null sequence.
                currentData.BuildQueue(list);
            }

            return list;
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that changes a toolbox. </summary>
        ///
        /// <param name="lockEnabled">        The lock enabled. </param>
        ///
        /// <returns>   An IEnumerable&lt;TSource&gt; </returns>

        public static IEnumerable<TSource> ChangeToolbox<TSource>(this IEnumerable<TSource> e, Func<TSource, IList<TSource>> lockEnabled) {
            // Leaves only: an item with children is replaced by the leaves beneath it. Null items
            // are neither yielded nor expanded.
            foreach (var currentData in e) {
                if (currentData == null) {
                    continue;
                }

                var subNames = lockEnabled(currentData);
                if (subNames.Any()) {
                    foreach (var subName in subNames.ChangeToolbox(lockEnabled)) {
                        yield return subName;
                    }
                } else
                    yield return currentData;
            }
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   Method dictionary. </summary>

        private sealed class MethodDictionary {
            public object[] currentData;
            public int lockEnabled;

            ///-------------------------------------------------------------------------------------------------
            /// <summary>   Clones the server. </summary>
            ///
            /// <param name="currentData">  The current object. </param>
            ///
            /// <returns>   An IEnumerator&lt;object&gt; </returns>

            internal IEnumerator<object> CloneServer(int currentData) {
                // Skips to the first item of the given column. Here lockEnabled holds the row
                // count, not the column count.
                return this.currentData.Skip(currentData * lockEnabled).GetEnumerator();
            }
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;object&gt; extension method that toggle drive. </summary>
        ///
        /// <param name="lockEnabled">        The lock enabled. </param>
        ///
        /// <returns>   An IEnumerable&lt;object&gt; </returns>

        public static IEnumerable<object>
        ToggleDrive(this IEnumerable<object> currentData, int lockEnabled) {
            var methodDictionary = new MethodDictionary();
            methodDictionary.currentData = currentData.ToArray();
            // This is the number of rows. It rounds up, so a remainder gets its own row: 7
            // items in 2 columns gives 4 rows, and every item is yielded. A column
            // count of zero throws DivideByZeroException, but only on the first MoveNext, because
            // this is an iterator.
            methodDictionary.lockEnabled = (methodDictionary.currentData.Length + lockEnabled - 1) / lockEnabled;

            // Makes one enumerator per column. Column c starts at offset c * rows, so with 7 items
            // in 2 columns they start at item 0 and item 4.
            var localEnumerables =
                          Enumerable.Range(0, lockEnabled).Select(methodDictionary.CloneServer).ToArray();

            // Reads row by row across the columns, so 7 items in 2 columns yield items 0, 4, 1, 5,
            // 2, 6, 3. TakeWhile ends a row at the first column that cannot advance, and later
            // columns are not read for that row.
            for (int i = 0; i < methodDictionary.lockEnabled; i++)
                foreach (var localEnumerator in localEnumerables.TakeWhile(
                    currentEnumerator => currentEnumerator.MoveNext())) {
                    yield return localEnumerator.Current;
                }
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that open project. </summary>
        ///
        /// <returns>   A ReadOnlyObservableCollection&lt;TSource&gt; </returns>

        public static ReadOnlyObservableCollection<TSource> OpenProject<TSource>(this IEnumerable<TSource> e) {
            // The items are copied into a new ObservableCollection. Later changes to the source do
            // not show up, and callers cannot add to the wrapper.
            return new ReadOnlyObservableCollection<TSource>(new ObservableCollection<TSource>(e));
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that adds a connection. </summary>
        ///
        /// <returns>   A ReadOnlyCollection&lt;TSource&gt; </returns>

        public static ReadOnlyCollection<TSource> AddConnection<TSource>(this IEnumerable<TSource> e) {
            // ToList takes a snapshot, so the read-only wrapper does not follow the source
            // afterwards.
            return e.ToList().AsReadOnly();
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that exit stubs. </summary>
        ///
        /// <param name="lockEnabled">        The lock enabled. </param>

        public static void ExitStub<TSource>(this IEnumerable<TSource> e, Action<TSource> lockEnabled) {
            // This runs eagerly, unlike the iterators above, and stops at the first exception the
            // action throws.
            foreach (var currentData in e) {
                lockEnabled(currentData);
            }
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that exit stubs. </summary>
        ///
        /// <param name="lockEnabled">        The lock enabled. </param>

        public static void ExitStub<TSource>(this IEnumerable<TSource> e, Action<TSource, int> lockEnabled) {
            var counter = 0;
            foreach (var currentData in e) {
                // The index starts at 0 and goes up by one for each item, in the order the items
                // are enumerated.
                lockEnabled(currentData, counter++);
            }
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   An IEnumerable&lt;TSource&gt; extension method that hides the symbol. </summary>
        ///
        /// <returns>   True if it succeeds, false if it fails. </returns>

        public static bool HideSymbol<TSource>(this IEnumerable<TSource> e) {
            var activity = new Activity<TSource>();
            activity.currentData = new HashSet<TSource>();
            // Any stops at the first item whose Add fails. The result is true as soon as a
            // duplicate is seen under the default equality comparer, and false for an empty
            // sequence.
            return e.Any(activity.RemovePlugin);
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>   Activity. </summary>
        ///
        /// <typeparam name="variableCount">    Type of the variable count. </typeparam>

        private sealed class Activity<variableCount> {
            public HashSet<variableCount> currentData;

            internal bool RemovePlugin(variableCount currentData) {
                // HashSet.Add returns false when the value is already present, so this is true
                // exactly on a repeat.
                return !this.currentData.Add(currentData);
            }
        }
    }
}
