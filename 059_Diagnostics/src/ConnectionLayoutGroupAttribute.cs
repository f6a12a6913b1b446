/*
 * Exposes a "CALLS" console command that reports how often a method, matched by partial name, was
 * called while the dispatcher profiler ran. Execute first checks that the profiler has run since
 * its last reset, then reads the mandatory method argument and the verbose switch and passes them
 * to PrintCallCounts. That method asks the profiler's MethodCallProfiler for call counts keyed by
 * timestamp, along with the matched method name. It prints the start time, the name and the total,
 * and in verbose mode each nonzero count.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class ConnectionLayoutGroupAttribute
    {
        private const string MethodArgument = @"method";
        private const string VerboseArgument = @"verbose";
        private readonly DispatcherProfiler profiler;
        private Cmd cmd;

        public ConnectionLayoutGroupAttribute(DispatcherProfiler profiler)
        {
            this.profiler = profiler;

            this.Cmd = new Cmd("CALLS",
                               "Prints call count statistics for the first method whose name contains the provided string.",
                               this.Execute,
                               new MandatoryArgument(ConnectionLayoutGroupAttribute.MethodArgument, "Full or partial name of the method whose call count statistics are to be displayed."),
                               new SwitchArgument('v', ConnectionLayoutGroupAttribute.VerboseArgument, "Show verbose output (all method calls and timestamps)."));
        }

        public Cmd Cmd
        {
            get { return this.cmd; }
            private set { this.cmd = value; }
        }

        private void Execute(UserArgumentValues arguments)
        {
            // Without a run since the last reset there is no data to report, so the method lookup
            // is skipped entirely.
            if (!this.profiler.HasRunSinceReset)
            {
                Console.WriteLine(@"Profiler has not run since last reset.");
            }
            else
            {
                string methodName;
                // The argument is mandatory, so the command interpreter is relied on to have
                // supplied a value; the return value is not checked here.
                arguments.GetValueForArgument(ConnectionLayoutGroupAttribute.MethodArgument, out methodName);

                var verbose = arguments.ArgumentIsPresent(ConnectionLayoutGroupAttribute.VerboseArgument);

                this.PrintCallCounts(methodName, verbose);
            }
        }

        private void PrintCallCounts(string methodName, bool verbose)
        {
            string foundMethodName;
            var callCounts = this.profiler.MethodCallProfiler.UpdateBitmap(methodName, out foundMethodName);

            // An empty found name is how the lookup signals that no method name contained the
            // search string, and callCounts is not read in that case.
            if (foundMethodName == string.Empty)
            {
                Console.WriteLine(@"Failed to find any method containing ""{0}"".", methodName);
            }
            else
            {
                Console.WriteLine(@"Call counts since profiling started at {0}:", this.profiler.LastStartTime);
                Console.WriteLine(@"Method name: {0}", foundMethodName);
                // Each count is widened to long before summing, so the total is accumulated as
                // long rather than in the counts' own type; counts 3, 0 and 5 give 8.
                Console.WriteLine(@"Total calls: {0}", callCounts.Sum(callsAtTimestamp => (long)callsAtTimestamp.Value));

                if (verbose)
                {
                    // Use the where clause to get rid of blank lines in the event that the profiler was not running for the method

                    foreach (var callsAtTimestamp in callCounts.Where(callsAtTimestamp => callsAtTimestamp.Value != 0))
                    {
                        // Only the time of day of each timestamp key is printed, so entries from
                        // different days would look alike.
                        Console.WriteLine(@"{0}: {1}", callsAtTimestamp.Key.TimeOfDay, callsAtTimestamp.Value);
                    }
                }
            }
        }
    }
}
