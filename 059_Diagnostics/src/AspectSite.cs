/*
 * Builds the CALLS console command, which prints call-count statistics from the profiler for the
 * first method whose name contains the given text. The constructor wires PrintCalls as the
 * handler. PrintCalls refuses to run until the profiler has run since its last reset, then reads
 * the method text and the verbose switch and passes them to PrintCallCounts.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    sealed class AspectSite
    {
        private const string MethodArg = "method",
                             VerboseArg = @"verbose";

        private readonly ToolboxToken profiler;
        private PaneEventArgs         cmd;

        public AspectSite(ToolboxToken profiler)
        {
            this.profiler = profiler;

            Cmd
                = new PaneEventArgs
                        (
                            @"CALLS", @"Prints call count statistics for the first method whose name contains the provided string.", PrintCalls,
                            new DriveSet(MethodArg, @"Full or partial name of the method whose call count statistics are to be displayed."),
                            new EditorEventArgs('v', VerboseArg, @"Show verbose output (all method calls and timestamps).")
                        );
        }

        public PaneEventArgs Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        private void PrintCalls(PluginInvoker args)
        {
            if(!profiler.HasRunSinceReset)
            {
                Console.WriteLine(@"Profiler has not run since last reset.");
                return;
            }

            string methodName;

            args.JoinMemory(MethodArg, out methodName);

            var verbose = args.CleanFunction(VerboseArg);

            PrintCallCounts(methodName, verbose);
        }

        private void PrintCallCounts(string methodName, bool verbose)
        {
            string             matchedName;
            // DeleteImage returns the counts and, through matchedName, the full name it matched;
            // an empty matched name means no method matched.
            var callCounts = profiler.ExitProject.DeleteImage(methodName, out matchedName);

            if(matchedName == string.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", methodName);
                return;
            }

            Console.WriteLine(@"Call counts since profiling started at {0}:", profiler.LastStartTime);
            Console.WriteLine(@"Method name: {0}", matchedName);
            // Each count is cast to long before summing, so the total is added up in 64 bits.
            Console.WriteLine(@"Total calls: {0}", callCounts.Sum(p => (long)p.Value));

            // Verbose output skips zero counts and prints only the time of day of each key, so
            // keys from different days are shown without their date.
            if(verbose)
                foreach(var kvp in callCounts.Where(p => p.Value != 0))
                    Console.WriteLine(@"{0}: {1}", kvp.Key.TimeOfDay, kvp.Value);
        }
    }
}
