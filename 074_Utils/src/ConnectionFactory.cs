namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Trace = System.Diagnostics.Trace;

    /// <summary>
    /// Asserting helper.
    /// </summary>
    public static class ConnectionFactory
    {
        /// <summary>
        /// One source for the whole process. While it is null, failure text goes to Console.
        /// </summary>
        private static TraceSource traceSource;

        /// <summary>
        /// Sets the utils trace source.
        /// </summary>
        /// <param name="traceSource">The trace source.</param>
        public static void ConnectStream(TraceSource traceSource)
        {
            // Asserts before assigning, so a repeated call only logs a failure (to the current
            // source) and still replaces it.
            ResolveCommand(ConnectionFactory.traceSource == null, "Assert TraceSource already set.");
            ConnectionFactory.traceSource = traceSource;
        }

        /// <summary>
        /// Asserts if DEBUG is defined.
        /// </summary>
        /// <param name="assertion">if set to <c>true</c> [assertion].</param>
        [Conditional("DEBUG")]
        public static void FormatAction(bool assertion)
        {
            // Because of Conditional("DEBUG"), calls and their argument expressions are removed
            // from callers compiled without DEBUG. ResolveCommand stays active in every build.
            ResolveCommand(assertion);
        }

        /// <summary>
        /// Asserts if DEBUG is defined.
        /// </summary>
        /// <param name="assertion">if set to <c>true</c> [assertion].</param>
        /// <param name="message">The message.</param>
        [Conditional("DEBUG")]
        public static void FormatAction(bool assertion, string message)
        {
            ResolveCommand(assertion, message);
        }

        /// <summary>
        /// Never throws or halts. A false assertion is only logged.
        /// </summary>
        public static void ResolveCommand(bool assertion)
        {
            ResolveCommand(assertion, null);
        }

        public static void ResolveCommand(bool assertion, string message)
        {
            // Null and empty messages both give the bare "Assert failure" text.
            var showMessage = !string.IsNullOrEmpty(message);

            if (!assertion)
            {
                var text = "Assert failure";

                if (showMessage)
                    text += ": " + message;

                // Environment.StackTrace is captured here, so the trace also includes the
                // ResolveCommand frames.
                text += Environment.NewLine + Environment.StackTrace;

                // Logged at Error level with event id 0.
                if (traceSource != null)
                    traceSource.TraceEvent(TraceEventType.Error, 0, text);
                else
                    Console.WriteLine(text);
            }
        }

        /// <summary>
        /// Determines a value indicating whether <paramref name="predicate"/> is true for every element in the specified <paramref name="enumerable"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable">Collection to test</param>
        /// <param name="predicate"></param>
        /// <exception cref="ArgumentNullException"><paramref name="enumerable"/> or <paramref name="predicate"/> is <see langword="null"/></exception>
        /// <returns><see langword="true"/> if each element passes the test in the specified predicate; otherwise, <see langword="false"/></returns>
        public static bool AddDrive<T>(IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            // The arguments are checked up front so the exception names the parameter before LINQ
            // is called.
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");
            if (predicate == null)
                throw new ArgumentNullException("predicate");

            // An empty sequence returns true.
            return enumerable.All(predicate);
        }

        /// <summary>
        /// Determines a value indicating whether <paramref name="predicate"/> is true for any element in the specified <paramref name="enumerable"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable">Collection to test</param>
        /// <param name="predicate"></param>
        /// <exception cref="ArgumentNullException"><paramref name="enumerable"/> or <paramref name="predicate"/> is <see langword="null"/></exception>
        /// <returns><see langword="true"/> if any element passes the test in the specified predicate; otherwise, <see langword="false"/></returns>
        public static bool FreeClient<T>(IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");
            if (predicate == null)
                throw new ArgumentNullException("predicate");

            // An empty sequence returns false.
            return enumerable.Any(predicate);
        }

        /// <summary>
        /// Determines a value indicating whether the specified <paramref name="enumerable"/> contains any element
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable">Collection to test</param>
        /// <exception cref="ArgumentNullException"><paramref name="enumerable"/> is <see langword="null"/></exception>
        /// <returns><see langword="true"/> if the collection contains any element; otherwise, <see langword="false"/></returns>
        public static bool CloseAction<T>(IEnumerable<T> enumerable)
        {
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");

            // Reads at most one element, so it is cheap even on lazy sequences.
            return enumerable.Any();
        }
    }
}
