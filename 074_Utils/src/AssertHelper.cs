/*
 * Reports failed conditions as text instead of throwing. Verify builds a message that includes the
 * current stack trace. It sends that message as an Error event to the TraceSource given through
 * SetTraceSource, or to the console when none is set. Assert forwards to Verify but only in DEBUG
 * builds, while Verify runs in every build. The All and Any helpers wrap the LINQ methods of the
 * same names and check their arguments for null first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class AssertHelper
    {
        private static TraceSource traceSource;

        static AssertHelper() {
           
        }

        /// <summary>
        /// Associates a TraceSource with this Debug/Trace wrapper
        /// </summary>
        /// <param name="source"></param>
        public static void SetTraceSource(TraceSource source)
        {
            Verify(AssertHelper.traceSource == null, "Assert TraceSource already set.");
            AssertHelper.traceSource = source;
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls from callers compiled without the DEBUG symbol, so
        /// the condition expression is not even evaluated there.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Assert(bool condition) =>
            Verify(condition);

        [Conditional("DEBUG")]
        public static void Assert(bool condition, string message) =>
            Verify(condition, message);

        public static void Verify(bool condition) =>
            Verify(condition, null);

        public static void Verify(bool condition, string message)
        {
            bool hasMessage = !string.IsNullOrEmpty(message);

            if (!condition)
            {
                string description = "Assert failure";
                if (hasMessage)
                    description += ": " + message;

                // Environment.StackTrace is captured inside Verify, so the trace also lists
                // Verify's own frames above the caller's.
                description += Environment.NewLine + Environment.StackTrace;

                // With no source set, the description goes to standard output instead.
                if (AssertHelper.traceSource != null)
                    AssertHelper.traceSource.TraceEvent(TraceEventType.Error, 0, description);
                else
                    Console.WriteLine(description);
            }
        }

        /// <summary>
        /// Null arguments are rejected with ArgumentNullException naming the parameter before LINQ
        /// runs; an empty sequence gives true here and false from Any.
        /// </summary>
        public static bool All<T>(IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");

            if (predicate == null)
                throw new ArgumentNullException("predicate");

            return enumerable.All(predicate);
        }

        public static bool Any<T>(IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");

            if (predicate == null)
                throw new ArgumentNullException("predicate");

            return enumerable.Any(predicate);
        }

        public static bool Any<T>(IEnumerable<T> enumerable)
        {
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");

            return enumerable.Any();
        }
    }
}
