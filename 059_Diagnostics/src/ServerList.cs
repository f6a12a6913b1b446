/*
 * Builds the CALLS command, which looks up the first method whose name contains a given string in
 * the profiler's SelectComponent data and prints its call counts. Execute refuses to run when the
 * SymbolConverter reports no run since the last reset. Otherwise it passes the method text and the
 * verbose flag to PrintCallCounts. That method prints the total and, if asked, the nonzero count
 * for each time period.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Prints call count stats for given method, since profiling last ran. Useful when trying to confirm if a method has been called.
    /// </summary>
    internal sealed class ServerList
    {
        private const string MethodOption = "method";
        private const string VerboseOption = "verbose";
        private readonly SymbolConverter profiler;
        private OptionsSet cmd;

        public ServerList(SymbolConverter statistician)
        {
            profiler = statistician;
            Cmd = new OptionsSet("CALLS",
                "Prints call count statistics for the first method whose name contains the provided string.",
                Execute,
                new ContextScope(MethodOption,
                    "Full or partial name of the method whose call count statistics are to be displayed."),
                new DriveTree('v', VerboseOption, "Show verbose output (all method calls and timestamps)."));
        }

        public OptionsSet Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        private void Execute(CommandTree tree)
        {
            // Without a run since the last reset, no lookup is attempted and only a message is
            // printed.
            if (!profiler.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }

            string method;
            tree.UncheckDomain(MethodOption, out method);

            // The verbose flag needs no value; its presence alone turns on the per-period listing.
            bool verbose = tree.CleanForm(VerboseOption);

            PrintCallCounts(method, verbose);
        }

        private void PrintCallCounts(string method, bool wantTimestamps)
        {
            string foundMethod;

            // AllocateFile returns counts keyed by time period and gives the matched full name
            // through foundMethod; an empty name means nothing matched.
            var callsByRunTime = profiler.SelectComponent.AllocateFile(method, out foundMethod);

            if (foundMethod == string.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", method);
                return;
            }

            Console.WriteLine("Call counts since profiling started at {0}:", profiler.LastStartTime);
            Console.WriteLine("Method name: {0}", foundMethod);
            // Each uint count is widened to long before summing, because LINQ Sum has no uint
            // overload and the total could exceed the uint range.
            Console.WriteLine("Total calls: {0}", callsByRunTime.Sum(kvp => (long) kvp.Value));

            if (wantTimestamps)
            {
                // Only periods with at least one call are listed, each shown as its time of day
                // and count, for example "10:15:00: 3".
                var callsByTime =
                    callsByRunTime.
                        Where(kvp => kvp.Value != 0u) /* omit periods without any calls */;

                foreach (var kvp in callsByTime)
                {
                    Console.WriteLine("{0}: {1}", kvp.Key.TimeOfDay, kvp.Value);
                }
            }
        }
    }
}
