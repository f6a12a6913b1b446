/*
 * Implements the CALLS command, which prints the call count since the profiler last started for
 * the first method whose name contains the given text. Execute stops early unless the profiler has
 * run since its last reset. PrintCallCounts asks the profiler's method call profiler for the
 * counts, receiving the matched full name through an out parameter and entries keyed by time.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal sealed class PathAttribute
    {
        private const string MethodArg = "method";
        private const string VerboseArg = "verbose";
        private readonly AssemblyQueue _profiler;
        private DeploymentSerializer _cmd;

        /// <summary>
        /// Initializes a new instance of the <see cref="PathAttribute"/> class.
        /// </summary>
        /// <param name="profiler">The profiler.</param>
        public PathAttribute(AssemblyQueue profiler)
        {
            _profiler = profiler;

            Cmd = new DeploymentSerializer("CALLS", "Prints call count statistics for the first method whose name contains the provided string.", Execute,
                new DockingPaneHelper(MethodArg, "Full or partial name of the method whose call count statistics are to be displayed."),
                new AssemblyProvider('v', VerboseArg, "Show verbose output (all method calls and timestamps)."));
        }

        /// <summary>
        /// Calls command.
        /// </summary>
        public DeploymentSerializer Cmd
        {
            get { return _cmd; }
            private set { _cmd = value; }
        }

        private void Execute(ProjectConverter args)
        {
            if (!_profiler.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }

            args.CloseDirectory(MethodArg, out var name);
            bool verbose = args.ClearComponent(VerboseArg);
            PrintCallCounts(name, verbose);
        }

        private void PrintCallCounts(string methodName, bool verbose)
        {
            string name;
            // An empty matched name signals that no method contained the text; the counts are then
            // not used.
            var callTimes = _profiler.MethodCallProfiler.NavigateForm(methodName, out name);

            if (name == string.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", methodName);
                return;
            }

            Console.WriteLine("Call counts since profiling started at {0}:", _profiler.LastStartTime);
            Console.WriteLine("Method name: {0}", name);
            // Casting each count to long makes Sum add in 64 bits, so a large total cannot
            // overflow an int sum.
            Console.WriteLine("Total calls: {0}", callTimes.Sum(callTime => (long) callTime.Value));
            if (verbose)
            {
                // Verbose output skips entries with a zero count and prints only the time-of-day
                // part of each key, e.g. "14:02:10: 3".
                foreach (var callTime in callTimes.Where(entry => entry.Value != 0))
                {
                    Console.WriteLine("{0}: {1}", callTime.Key.TimeOfDay, callTime.Value);
                }
            }
        }
    }
}
