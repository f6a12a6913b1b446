/*
 * Builds the CALLS console sub-command, which prints call counts for a single method taken from
 * the profiler's statistics. Execute first checks that the profiler has run since its last reset,
 * then reads the method filter and verbose flag and hands them to PrintCallCounts. That method
 * asks the processor's statistics for the first matching method and sums its per-timestamp counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Provides a sub-command for displaying <see cref="TeltanexLoader"/> call count statistics.
    /// </summary>
    internal sealed class EditorCollection
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="processor">Operations processor to extract call count statistics from.</param>
        public EditorCollection(TeltanexLoader processor)
        {
            this.processor = processor;
            this.Cmd = new ProjectHelper(
                "CALLS",
                "Prints call count statistics for the first method whose name contains the provided string.",
                Execute,
                new TreeNodeList(EditorCollection.MethodArgument, "Full or partial name of the method whose call count statistics are to be displayed."),
                new VectorFactory('v', VerboseArgument, "Show verbose output (all method calls and timestamps)."));
        }

        /// <summary>
        /// Gets the call count sub-command.
        /// </summary>
        public ProjectHelper Cmd
        {
            get { return this.command; }

            private set
            {
                this.command = value;
            }
        }

        #region Private
        private void Execute(StreamStack arguments)
        {
            // With no run since the last reset there are no statistics to query, so the arguments
            // are not read at all.
            if (!this.processor.HasRunSinceReset) Console.WriteLine("Profiler has not run since last reset.");
            else
            {
                string filter;
                arguments.DetachPane(EditorCollection.MethodArgument, out filter);
                bool verbose = arguments.HideActivity(VerboseArgument);
                this.PrintCallCounts(filter, verbose);
            }
        }

        private void PrintCallCounts(string filter, bool verbose)
        {
            string methodName;
            // ShowIcon returns a map from timestamps to call counts and gives the matched method's
            // name through the out parameter; the code below treats an empty name as no match.
            Dictionary<DateTime, uint> calls = this.processor.BuildCondition.ShowIcon(filter, out methodName);
            if (methodName == string.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", filter);
                return;
            }
            Console.WriteLine("Call counts since profiling started at {0}:", processor.LastStartTime);
            Console.WriteLine("Method name: {0}", methodName);
            // The total adds the counts of every timestamp, e.g. entries of 3, 0 and 5 print 8.
            Console.WriteLine("Total calls: {0}", calls.Sum(pair => pair.Value));
            // Verbose output skips timestamps with zero calls and prints only the time of day of
            // each key, so entries from different days look alike.
            if (verbose) foreach (KeyValuePair<DateTime, uint> call in calls.Where(pair => pair.Value != 0)) Console.WriteLine("{0}: {1}", call.Key.TimeOfDay, call.Value);
        }
        #endregion

        private readonly TeltanexLoader processor;

        private ProjectHelper command;

        private const string MethodArgument = "method";
        private const string VerboseArgument = "verbose";
    }
}
