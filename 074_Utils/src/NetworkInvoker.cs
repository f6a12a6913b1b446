using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Assertion helpers. A failure is written to the TraceSource if one is set, otherwise to the
    /// console. A failure never throws.
    /// </summary>
    public static class NetworkInvoker
    {
        private static TraceSource _agg;

        static NetworkInvoker()
        {
        }

        /// <summary>
        /// One time use, can be called only once per application with any optional trace logging stream
        /// </summary>
        public static void ChangeCondition(TraceSource agg)
        {
            // A second call only reports an assert failure. The assignment below still replaces
            // the earlier source.
            ExitContext(_agg == null, "Assert TraceSource already set.");
            _agg = agg;
        }

        /// <summary>
        /// Use instead of System.Diagnostics.Debug.Assert. Decorating with the Conditional attribute removes
        /// when not in a DEBUG build unlike the BCL Debug.Assert.
        /// </summary>
        /// <param name="condition">Assert condition</param>
        [Conditional("DEBUG")]
        public static void SaveStore(bool condition)
        {
            // Conditional("DEBUG") removes calls from callers compiled without DEBUG, and the
            // argument expressions are not evaluated either.
            ExitContext(condition);
        }

        /// <summary>
        /// Use instead of System.Diagnostics.Debug.Assert. Decorating with the Conditional attribute removes
        /// when not in a DEBUG build unlike the BCL Debug.Assert.
        /// </summary>
        /// <param name="condition">Assert condition</param>
        /// <param name="message">Optional message that gets trace logged if the TraceSource is set. TraceSource can be set in a DEBUG or RELEASE build</param>
        [Conditional("DEBUG")]
        public static void SaveStore(bool condition, string message)
        {
            ExitContext(condition, message);
        }

        /// <summary>
        /// Use instead of System.Diagnostics.Debug.Assert. 
        /// Will show up in a RELEASE as well as a DEBUG build as long as the TraceSource is set.
        /// </summary>
        /// <param name="condition">Assert condition</param>
        public static void ExitContext(bool condition)
        {
            ExitContext(condition, null);
        }

        /// <summary>
        /// Use instead of System.Diagnostics.Debug.Assert. 
        /// Will show up in a RELEASE as well as a DEBUG build as long as the TraceSource is set.
        /// </summary>
        /// <param name="condition">Assert condition</param>
        /// <param name="message">Optional message added to the assert notice</param>
        public static void ExitContext(bool condition, string message)
        {
            var hasMessage = !String.IsNullOrEmpty(message);

            // A passing condition returns before any string is built or any stack trace is
            // captured.
            if (condition) return;
            string assertNotice = "Assert failure";
            if (hasMessage)
            {
                assertNotice += ": " + message;
            }
            // Environment.StackTrace is taken here, so the trace includes these helper frames
            // above the caller.
            assertNotice += Environment.NewLine + Environment.StackTrace;

            if (_agg != null)
            {
                // Failures are logged at Error level, always with event id 0.
                _agg.TraceEvent(TraceEventType.Error, 0 /* id */, assertNotice);
            }
            else
            {
                // This fallback is used whenever ChangeCondition has not been called or was given
                // null.
                Console.WriteLine(assertNotice);
            }
        }

        /// <summary>
        /// Determines whether all elements of a sequence satisfy a condition. (Duplicate of LINQ's All)
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <param name="enumerable">An System.Collections.Generic.IEnumerable`1 whose elements to apply the predicate to.</param>
        /// <param name="predicate">A function to test each element for a condition.</param>
        /// <returns>true if every element of the source sequence passes the test in the specified predicate; otherwise, false.</returns>
        /// <exception cref="System.ArgumentNullException">enumerable is null</exception>
        /// <exception cref="System.ArgumentNullException">predicate is null</exception>
        public static bool ClearComponent<TSource>(IEnumerable<TSource> enumerable, Func<TSource, bool> predicate)
        {
            // hack assert for contracts where we don't care about the return value
            SaveStore(enumerable != null, "enumerable is null");
            // The asserts report only in DEBUG builds. The throws below enforce the same checks in
            // every build.
            SaveStore(predicate != null, "predicate is null");

            if (enumerable == null) throw new ArgumentNullException("enumerable");
            if (predicate == null) throw new ArgumentNullException("predicate");
            // An empty sequence returns true. Evaluation stops at the first element that fails.
            return Enumerable.All(enumerable, predicate);
        }

        /// <summary>
        /// Determines whether any element of a sequence satisfies a condition.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <param name="enumerable">An System.Collections.Generic.IEnumerable`1 whose elements to apply the predicate to.</param>
        /// <param name="predicate">A function to test each element for a condition.</param>
        /// <returns>true if any elements in the source sequence pass the test in the specified predicate; otherwise, false.</returns>
        /// <exception cref="System.ArgumentNullException">enumerable is null</exception>
        /// <exception cref="System.ArgumentNullException">predicate is null</exception>
        public static bool CloseDirectory<TSource>(IEnumerable<TSource> enumerable, Func<TSource, bool> predicate)
        {
            // hack assert for contracts where we don't care about the return value
            SaveStore(enumerable != null, "enumerable is null");
            SaveStore(predicate != null, "predicate is null");


            if (enumerable == null) throw new ArgumentNullException("enumerable");
            if (predicate == null) throw new ArgumentNullException("predicate");

            // An empty sequence returns false. Evaluation stops at the first element that matches.
            return Enumerable.Any(enumerable, predicate);
        }

        /// <summary>
        /// Determines whether a sequence contains any elements.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <param name="enumerable">The enumerable whose source we want to return.</param>
        /// <returns>true if the source sequence contains any elements; otherwise, false.</returns>
        /// <exception cref="System.ArgumentNullException">enumerable is null</exception>
        public static bool ViewAction<TSource>(IEnumerable<TSource> enumerable)
        {
            // hack assert for contracts where we don't care about the return value
            SaveStore(enumerable != null, "enumerable is null");

            if (enumerable == null) throw new ArgumentNullException("enumerable");
            // Only the first element is read, if there is one.
            return Enumerable.Any(enumerable);
        }
    }
}
