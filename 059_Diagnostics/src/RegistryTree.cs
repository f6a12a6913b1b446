using System;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// CALLS command sub-class.
    /// </summary>
    internal sealed class RegistryTree
    {
        #region Fields and constants

        private const string MethodArgument = "method";

        private const string VerboseArgument = "verbose";

        private readonly DispatcherProfiler profiler;

        private Cmd cmd;

        #endregion Fields and constants

        #region Methods and properties

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="profiler">Dispatcher profiler.</param>
        public RegistryTree(DispatcherProfiler profiler)
        {
            this.profiler = profiler;

            this.Cmd = new Cmd(
                "CALLS",
                "Prints call count statistics for the first method whose name contains the provided string.",
                this.Execute,
                new MandatoryArgument(
                    RegistryTree.MethodArgument,
                    "Full or partial name of the method whose call count statistics are to be displayed."),
                new SwitchArgument(
                    'v', RegistryTree.VerboseArgument, "Show verbose output (all method calls and timestamps)."));
        }

        public Cmd Cmd
        {
            get { return this.cmd; }

            private set { this.cmd = value;}
        }

        /// <summary>
        /// Implements the instanced method call count command line function.
        /// </summary>
        /// <param name="arguments">Command line arguments.</param>
        private void Execute(UserArgumentValues arguments)
        {
            // Without a run since reset there are no counts to report.
            if (!this.profiler.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }

            string filter;
            // The method argument is mandatory, so the return value is not checked here.
            arguments.GetValueForArgument(RegistryTree.MethodArgument, out filter);

            var verbose = arguments.ArgumentIsPresent(RegistryTree.VerboseArgument);

            this.WriteCallCounts(filter, verbose);
        }

        /// <summary>
        /// Prints the method call counts for the first instanced method that contains the provided filter.
        /// </summary>
        /// <param name="filter">The filter string to use when finding the method whose call count data is to 
        /// be printed.</param>
        /// <param name="verbose">If <see langword="true"/>, calls to the target method are listed.</param>
        private void WriteCallCounts(string filter, bool verbose)
        {
            string name;
            var calls = this.profiler.CloneWindow.FreeMenu(filter, out name);

            // An empty name from the lookup means no method matched the filter.
            if (name == string.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", filter);
                return;
            }

            Console.WriteLine("Call counts since profiling started at {0}:", this.profiler.LastStartTime);

            Console.WriteLine("Method name: {0}", name);
            // Values are summed as long so many large counts do not overflow int.
            Console.WriteLine("Total calls: {0}", calls.Sum(x => (long)x.Value));

            if (verbose)
            {
                // Verbose output skips zero-count entries and shows only the time of day of each
                // key.
                foreach (var call in calls.Where(call => call.Value != 0))
                {
                    Console.WriteLine("{0}: {1}", call.Key.TimeOfDay, call.Value);
                }
            }
        }

        #endregion Methods and properties
    }
}
