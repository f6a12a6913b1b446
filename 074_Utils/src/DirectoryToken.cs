using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// This is an assert and debugging mechanism similar to the Debug class.
    /// </summary>
    public static class DirectoryToken
    {
        /// <summary>
        /// Destination for assert failures. While null, failures go to the console.
        /// </summary>
        private static TraceSource traceSource;

        /// <summary>
        /// Add a reference to the trace source used to log the message
        /// </summary>
        /// <param name="source">Trace source to use</param>
        public static void CloneDevice(TraceSource source)
        {
            // Checked before assigning. A second call logs an assert failure but still replaces
            // the source.
            DirectoryToken.CheckPartition(DirectoryToken.traceSource == null, "Assert TraceSource already set.");
            DirectoryToken.traceSource = source;
        }

        /// <summary>
        /// If a condition is False, log the message
        /// </summary>
        /// <param name="condition">Condition that should be True</param>
        [Conditional("DEBUG")]
        public static void SelectPartition(bool condition)
        {
            CheckPartition(condition);
        }

        /// <summary>
        /// If a condition is False, log the message
        /// </summary>
        /// <param name="condition">Condition that should be True</param>
        /// <param name="message">Message to log if condition is False</param>
        [Conditional("DEBUG")]
        public static void SelectPartition(bool condition, String message)
        {
            CheckPartition(condition, message);
        }

        /// <summary>
        /// If a condition is False, log the message
        /// </summary>
        /// <param name="condition">Condition that should be True</param>
        public static void CheckPartition(bool condition)
        {
            CheckPartition(condition, null);
        }

        /// <summary>
        /// If a condition is False, log the message
        /// </summary>
        /// <param name="condition">Condition that should be True</param>
        /// <param name="message">Message to log if condition is False</param>
        public static void CheckPartition(bool condition, String message)
        {
            // Never throws. A failed condition is only logged, and the caller carries on.
            if (!condition)
            {
                String text = "Assert failure";
                if (!String.IsNullOrEmpty(message))
                {
                    text += ": " + message;
                }
                // Environment.StackTrace also includes the frames of this method and of StackTrace
                // itself.
                text += Environment.NewLine + Environment.StackTrace;

                if (DirectoryToken.traceSource != null)
                {
                    // Logged as an Error event with id 0.
                    DirectoryToken.traceSource.TraceEvent(TraceEventType.Error, 0, text);
                }
                else
                {
                    Console.WriteLine(text);
                }
            }
        }

        /// <summary>
        /// Determines whether all elements of a sequence satisfy a condition.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <param name="enumerable">An System.Collections.Generic.IEnumerable`1 that contains the elements to be tested.</param>
        /// <param name="predicate">A function to test each element for a condition.</param>
        /// <returns>true if every element of the source sequence passes the test in the specified predicate, or if the sequence is empty; otherwise, false.</returns>
        public static bool DeployAddin<TSource>(IEnumerable<TSource> enumerable, Func<TSource, bool> predicate)
        {
            // The exception names match these parameters, not the "source" name used by
            // Enumerable.All.
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");
            if (predicate == null)
                throw new ArgumentNullException("predicate");

            return enumerable.All(predicate);
        }
    }
}
