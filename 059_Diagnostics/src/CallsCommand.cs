/*
 * Provides the CALLS console command, which prints how often a profiled method was called since
 * profiling last started. Execute refuses to run until the profiler has run since its last reset.
 * It then passes the mandatory partial name and the verbose switch to PrintCallCounts, which asks
 * the profiler's MethodCallProfiler for the first matching method and its per-timestamp counts.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class CallsCommand
    {
        private const string MethodArgumentName = "method";

        private const string VerboseArgumentName = "verbose";

        private readonly DispatcherProfiler profiler;
        private Cmd cmd;

        public CallsCommand(DispatcherProfiler profiler)
        {
            this.profiler = profiler;

            Cmd = new Cmd(
                "CALLS",
                "Prints call count statistics for the first method whose name contains the provided string.",
                Execute,
                new MandatoryArgument(
                    MethodArgumentName,
                    "Full or partial name of the method whose call count statistics are to be displayed."),
                new SwitchArgument(
                    'v',
                    VerboseArgumentName,
                    "Show verbose output (all method calls and timestamps)."));
        }

        public Cmd Cmd
        {
            get { return cmd; }

            private set { cmd = value; }
        }

        private void Execute(UserArgumentValues arguments)
        {
            // Checked first so that no method lookup is made when nothing has been profiled since
            // the last reset.
            if (!profiler.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");

                return;
            }

            string methodName;

            arguments.GetValueForArgument(MethodArgumentName, out methodName);

            bool verbose = arguments.ArgumentIsPresent(VerboseArgumentName);

            PrintCallCounts(methodName, verbose);
        }

        private void PrintCallCounts(string partialMethodName, bool verbose)
        {
            string methodName;

            var callCounts = profiler.MethodCallProfiler.GetCallCounts(partialMethodName, out methodName);

            // An empty resolved name is treated as no match, so neither the total nor the per-time
            // counts are printed.
            if (methodName == string.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", partialMethodName);

                return;
            }

            Console.WriteLine("Call counts since profiling started at {0}:", profiler.LastStartTime);
            Console.WriteLine("Method name: {0}", methodName);
            // Each count is widened to long before summing, so the total is accumulated in 64-bit
            // arithmetic.
            Console.WriteLine("Total calls: {0}", callCounts.Sum(callCount => (long)callCount.Value));

            if (verbose)
            {
                // Zero-count entries are skipped, and each remaining key prints only its time of
                // day, e.g. a count of 3 at 14:05:00 prints "14:05:00: 3".
                foreach (var callCount in callCounts.Where(entry => entry.Value != 0))
                {
                    Console.WriteLine("{0}: {1}", callCount.Key.TimeOfDay, callCount.Value);
                }
            }
        }
    }
}
