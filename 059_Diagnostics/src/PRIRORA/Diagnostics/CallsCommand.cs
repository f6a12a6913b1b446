/*
 * Implements the CALLS console command, which prints call-count history for the first method
 * matching a name, taken from the profiler's MethodCallProfiler. Execute refuses to run until the
 * profiler has run since its last reset, then passes the mandatory name and the verbose switch to
 * PrintCallCounts. GetCallHistory returns counts keyed by DateTime and reports the matched
 * method's full name through its out argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class CallsCommand
    {
        private const string MethodArgument = "method";
        private const string VerboseArgument = "verbose";

        private readonly DispatcherProfiler profiler;
        private Cmd cmd;

        public CallsCommand(DispatcherProfiler profiler)
        {
            this.profiler = profiler;

            Cmd = new Cmd("CALLS",
                "Prints call count statistics for the first method whose name contains the provided string.",
                Execute,
                new Argument[] {
                    new MandatoryArgument(MethodArgument, "Full or partial name of the method whose call count statistics are to be displayed."),
                    new SwitchArgument('v', VerboseArgument, "Show verbose output (all method calls and timestamps).")
                });
        }

        public Cmd Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        private void Execute(UserArgumentValues arguments)
        {
            if (!profiler.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }

            string methodName;
            arguments.GetValueForArgument(MethodArgument, out methodName);

            bool isVerbose = arguments.ArgumentIsPresent(VerboseArgument);
            PrintCallCounts(methodName, verbose: isVerbose);
        }

        private void PrintCallCounts(string methodName, bool verbose)
        {
            string source;
            Dictionary<DateTime, uint> callCounts = profiler.MethodCallProfiler.GetCallHistory(methodName, out source);

            // An empty source means no method matched, and the history is then not printed.
            if (source == string.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", methodName);
                return;
            }

            Console.WriteLine("Call counts since profiling started at {0}:", profiler.LastStartTime);
            Console.WriteLine("Method name: {0}", source);
            // Enumerable.Sum has no uint overload, so each count is widened to long, which also
            // keeps a large total from wrapping.
            Console.WriteLine("Total calls: {0}", callCounts.Sum(o => (long) o.Value));

            if (verbose)
            {
                // Verbose output skips entries whose count is zero and shows only the time-of-day
                // part of each key.
                IEnumerable<KeyValuePair<DateTime, uint>> callTimes = callCounts.Where(o => o.Value != 0);
                foreach (var call in callTimes)
                {
                    Console.WriteLine("{0}: {1}", call.Key.TimeOfDay, call.Value);
                }
            }
        }
    }
}
