/*
 * Provides the console command that prints call-count statistics for one method from the
 * profiler's method-call data. Execute does nothing until the profiler has run since its last
 * reset. It then reads the method filter and the verbose flag and passes them to PrintCallCounts.
 * That method gets the counts for the first matching method from MethodCallProfiler.ResolvePackage
 * and prints the method name and the total. With verbose, it also prints each non-zero count by
 * time of day.
 */
using System;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ViewLoader
    {
        private const String MethodCommand = "method";
        private const String VerboseSubCommand = "verbose";

        private readonly GroupList _operationRecords;

        private AspectResolver _cmd;

        public ViewLoader(GroupList profiler)
        {
            _operationRecords = profiler;
            Cmd = new AspectResolver(
                "CALLS",
                "Prints call count statistics for the first method whose name contains the provided string.",
                Execute,
                new PackageInvoker(
                    MethodCommand,
                    "Full or partial name of the method whose call count statistics are to be displayed."),
                new OptionsInvoker('v',
                    VerboseSubCommand,
                    "Show verbose output (all method calls and timestamps).")
                );
        }

        public AspectResolver Cmd
        {
            get { return _cmd; }
            private set { _cmd = value; }
        }

        private void Execute(ActivityContext context)
        {
            // This check comes first, so no lookup is attempted on data from before a reset.
            if (!_operationRecords.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }

            String filter;
            context.PublishTreeNode(MethodCommand, out filter);
            var verbose = context.CloneLine(VerboseSubCommand);
            PrintCallCounts(filter, verbose);
        }

        private void PrintCallCounts(String filter, Boolean verbose)
        {
            String method;
            // ResolvePackage also reports the method name it chose through method, and
            // String.Empty there is handled as no match.
            var dict = _operationRecords.MethodCallProfiler.ResolvePackage(filter, out method);
            if (method == String.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", filter);
            }
            else
            {
                Console.WriteLine("Call counts since profiling started at {0}:", _operationRecords.LastStartTime);
                Console.WriteLine("Method name: {0}", method);
                // The total is the sum of every value. For example, counts of 3, 0 and 5 give 8,
                // and verbose would list only the 3 and the 5.
                Console.WriteLine("Total calls: {0}", dict.Sum(x => x.Value));
                if (verbose)
                {
                    foreach (var kvp in dict.Where(n => n.Value != 0))
                    {
                        // Only the TimeOfDay part of each key is printed.
                        Console.WriteLine("{0}: {1}", kvp.Key.TimeOfDay, kvp.Value);
                    }
                }
            }
        }
    }
}
