/*
 * Implements the CALLS console command, which prints call-count statistics for one profiled
 * method. The constructor builds a PartitionTree with a required method-name argument and a -v
 * verbose flag, and binds ViewTeltanex as its handler. ViewTeltanex checks that profiling has run,
 * reads both arguments and passes them to BuildQueue. BuildQueue queries the shared
 * ActivityEventArgs' MethodCallProfiler and writes the result to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ConnectionDesigner
    {
        private const string currentData = "method";
        private const string lockEnabled = "verbose";

        // Singleton
        private readonly ActivityEventArgs lastOptions;
        private PartitionTree lastWrapper;

        public ConnectionDesigner(ActivityEventArgs currentData)
        {
            lastOptions = currentData;
            Cmd = new PartitionTree("CALLS", "Prints call count statistics for the first method whose name contains the provided string.", ViewTeltanex, new Project(ConnectionDesigner.currentData, "Full or partial name of the method whose call count statistics are to be displayed."), new PluginScope('v', lockEnabled, "Show verbose output (all method calls and timestamps)."));
        }

        public PartitionTree Cmd { get { return lastWrapper; } private set { lastWrapper = value; } }

        /// <summary>
        /// Returns before reading any argument when HasRunSinceReset is false, so only the warning
        /// line is printed.
        /// </summary>
        private void ViewTeltanex(StubLoader currentData)
        {
            // Require profiler run at least once before the command is used.
            if (!lastOptions.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }

            string target;
            currentData.BuildQueue(ConnectionDesigner.currentData, out target);
            bool verbose = currentData.ViewTeltanex(lockEnabled);
            BuildQueue(target, verbose);
        }

        private void BuildQueue(string currentData, bool lockEnabled)
        {
            string methodName;
            // ConnectTreeNode yields time-stamped counts for the matched method and sets
            // methodName through the out parameter; an empty methodName is treated as no match.
            var timestamps = lastOptions.MethodCallProfiler.ConnectTreeNode(currentData, out methodName);
            if (methodName == string.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", currentData);
                return;
            }

            Console.WriteLine("Call counts since profiling started at {0}:", lastOptions.LastStartTime);
            Console.WriteLine("Method name: {0}", methodName);
            Console.WriteLine("Total calls: {0}", timestamps.Sum(p => p.Value));

            // Total calls is the sum of all counts, so buckets of 3, 0 and 5 print 8. Verbose
            // output then lists only the non-zero buckets, two lines in this example, each
            // labelled with its time of day.
            if (lockEnabled)
            {
                foreach (KeyValuePair<DateTime, uint> pair in timestamps.Where(i => i.Value != 0))
                {
                    Console.WriteLine("{0}: {1}", pair.Key.TimeOfDay, pair.Value);
                }
            }
        }
    }
}
