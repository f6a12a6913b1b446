using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class LineLoader
    {
        static TraceSource traceSource;

        /// <summary>
        /// Meant to be called once. A second call reports an assertion failure through ListView,
        /// and the assignment happens either way.
        /// </summary>
        public static void CleanEditor(TraceSource userDataMap)
        {
            ListView(traceSource == null, "Assert TraceSource already set.");
            traceSource = userDataMap;
        }

        /// <summary>
        /// In DEBUG builds, reports an assertion failure.
        /// </summary>
        /// <param name="userDataMap"></param>
        [Conditional("DEBUG")]
        public static void PublishProject(bool userDataMap)
        {
            // Because of Conditional("DEBUG"), calls to this, including evaluation of their
            // arguments, are removed from builds without DEBUG. ListView itself runs in every
            // build.
            ListView(userDataMap);
        }

        /// <summary>
        /// In DEBUG builds, reports an assertion failure.
        /// </summary>
        /// <param name="userDataMap"></param>
        /// <param name="previousCategory"></param>
        [Conditional("DEBUG")]
        public static void PublishProject(bool userDataMap, string previousCategory)
        {
            ListView(userDataMap, previousCategory);
        }

        public static void ListView(bool userDataMap)
        {
            ListView(userDataMap, null);
        }

        /// <summary>
        /// Only reports and never throws or stops the process. The output is "Assert failure", then
        /// ": " and the text when it is non-empty, then a newline and the current stack trace.
        /// </summary>
        public static void ListView(bool userDataMap, string previousCategory)
        {
            bool hasMessage = !String.IsNullOrEmpty(previousCategory);

            if (!userDataMap)
            {
                string message = "Assert failure";
                if (hasMessage)
                {
                    message += ": " + previousCategory;
                }
                // Environment.StackTrace is captured here, so it includes this method's own
                // frames.
                message += Environment.NewLine + Environment.StackTrace;

                // When a TraceSource has been set, it receives the message as an Error event with
                // id 0. Otherwise the message goes to the console.
                if (traceSource != null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, message);
                }
                else
                {
                    Console.WriteLine(message);
                }

                // NOTE: We chose to end up here rather than call Debug.Assert() so that
                // the exact same facility gets used to report the fatality either way.
            }
        }

        /// <summary>
        /// A way to distinguish IEnumerable.All(), returns true for empty input.
        /// </summary>
        /// <typeparam name="userDataMap"></typeparam>
        /// <param name="e"></param>
        /// <param name="previousCategory"></param>
        /// <returns></returns>
        public static bool CleanFunction<userDataMap>(IEnumerable<userDataMap> e, Func<userDataMap, Boolean> previousCategory)
        {
            // Null arguments throw before any element is read. Empty input returns true.
            if (e == null)
            {
                throw new ArgumentNullException("enumerable");
            }
            else if (previousCategory == null)
            {
                throw new ArgumentNullException("predicate");
            }

            return e.All(previousCategory);
        }
        /// <summary>
        /// A way to distinguish IEnumerable.Any(), returns false for empty input.
        /// </summary>
        /// <typeparam name="userDataMap"></typeparam>
        /// <param name="e"></param>
        /// <param name="previousCategory"></param>
        /// <returns></returns>
        public static bool JoinMemory<userDataMap>(IEnumerable<userDataMap> e, Func<userDataMap, Boolean> previousCategory)
        {
            // Null arguments throw before any element is read. Empty input returns false, and
            // enumeration stops at the first match.
            if (e == null)
            {
                throw new ArgumentNullException("enumerable");
            }
            else if (previousCategory == null)
            {
                throw new ArgumentNullException("predicate");
            }

            return e.Any(previousCategory);
        }
        /// <summary>
        /// A way to distinguish IEnumerable.Any(), returns false for empty input.
        /// </summary>
        /// <typeparam name="userDataMap"></typeparam>
        /// <param name="e"></param>
        /// <returns></returns>
        public static bool UpdateDirectory<userDataMap>(IEnumerable<userDataMap> e)
        {
            // Reads at most one element. An empty input returns false.
            if (e == null)
            {
                throw new ArgumentNullException("enumerable");
            }

            return e.Any();
        }
    }
}
