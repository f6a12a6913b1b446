/*
 * Provides the CALLS console command, which prints how many times the first method matching a
 * partial name was called since profiling started. The handler refuses to run until the profiler
 * has run since its last reset. It then passes the name and the verbose flag to PrintCallCount,
 * which looks the method up through ProcessNetwork.CheckMenuItem and prints the total and, when
 * verbose, each timestamped count.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class StreamContext
    {
        private const string ArgMethod = "method";
        private const string ArgVerbose = "verbose";

        private readonly EmulatorManager profiler;

        public StreamContext(EmulatorManager profiler)
        {
            this.profiler = profiler;
            const string Name = "CALLS";
            const string Desc = "Prints call count statistics for the first method whose name contains the provided string.";
            StoreSet Handler = PerformCallsAction;
            Cmd = new TeltanexScope(
                    Name, Desc, Handler,
                    new ComponentCollection(ArgMethod, "Full or partial name of the method whose call count statistics are to be displayed."),
                    new SelectionConverter('v', ArgVerbose, "Show verbose output (all method calls and timestamps).")
                );
        }
        public TeltanexScope Cmd { get; private set; }

        private void PerformCallsAction(IconDesigner cmdArgs)
        {
            if (!profiler.HasRunSinceReset) {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }

            string method;
            cmdArgs.QuoteOptions(ArgMethod, out method);
            var verbose = cmdArgs.LoadControl(ArgVerbose);

            PrintCallCount(method, verbose);
        }

        private void PrintCallCount(string method, bool verbose)
        {
            string matchName;
            var callTimes = profiler.ProcessNetwork.CheckMenuItem(method, out matchName);
            // An empty match name is how the lookup signals that no method contained the given
            // string.
            if (matchName == string.Empty) {
                Console.WriteLine("Failed to find any method containing \"{0}\".", method);
                return;
            }

            Console.WriteLine("Call counts since profiling started at {0}:", profiler.LastStartTime);
            Console.WriteLine("Method name: {0}", matchName);
            // Counts are summed as long; verbose output lists only nonzero entries and shows each
            // key's time of day without its date.
            Console.WriteLine("Total calls: {0}", callTimes.Sum(c => (long)c.Value));
            if (verbose) {
                foreach (var kvp in callTimes.Where(kvp => kvp.Value != 0))
                    Console.WriteLine("{0}: {1}", kvp.Key.TimeOfDay, kvp.Value);
            }
        }
    }
}
