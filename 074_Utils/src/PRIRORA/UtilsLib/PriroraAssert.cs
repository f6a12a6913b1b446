using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Run-time assertions of the whole program. A failed assertion is traced, with the caller's stack,
    /// to the registered trace source (or the console when none is registered) and then thrown as a
    /// <see cref="PriroraAssertionFailureException"/>.
    /// </summary>
    public static class PriroraAssert
    {
        private static TraceSource traceSource;

        /// <summary>
        /// Thrown by a failed assertion.
        /// </summary>
        public class PriroraAssertionFailureException : Exception
        {
            public PriroraAssertionFailureException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Sets where failures are traced; a later call replaces the earlier source.
        /// </summary>
        public static void RegisterTraceSource(TraceSource source)
        {
            traceSource = source;
        }

        public static void Assert(bool condition)
        {
            Assert(condition, null);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Fail(message);
            }
        }

        /// <summary>
        /// Fails unconditionally.
        /// </summary>
        public static void Fail(string message)
        {
            string description = string.IsNullOrEmpty(message) ? "Assertion failed" : "Assertion failed: " + message;
            TraceSource source = traceSource;
            if (source != null)
            {
                source.TraceEvent(TraceEventType.Critical, 0, description + Environment.NewLine + Environment.StackTrace);
            }
            else
            {
                Console.WriteLine(description + Environment.NewLine + Environment.StackTrace);
            }
            throw new PriroraAssertionFailureException(description);
        }

        /// <summary>
        /// True when every item satisfies the predicate (an empty sequence satisfies it).
        /// </summary>
        public static bool ForAll<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            return items.All(predicate);
        }

        /// <summary>
        /// Asserts that the value satisfies the predicate and returns the value.
        /// </summary>
        public static T PriroraAssertAndPassThru<T>(this T value, Func<T, bool> predicate)
        {
            Assert(predicate(value));
            return value;
        }
    }
}
