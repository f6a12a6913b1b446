namespace PRIRORA.Diagnostics
{
    using System;
    using System.Linq;

    using PRIRORA.CmdInterp;
    using PRIRORA.Diagnostics.DispatcherWork;

    /// <summary>
    /// An instance of this class provides the "method call counts" command.
    /// </summary>
    internal sealed class EmulatorLayout
    {
        #region Data

        /// <summary>
        /// The name of the partial/complete method name argument.
        /// </summary>
        private const string MethodArg = "method";

        /// <summary>
        /// The name of the verbose output mode argument.
        /// </summary>
        private const string VerboseArg = "verbose";

        /// <summary>
        /// The <see cref="DispatcherProfiler"/> instance associated with this instance.
        /// </summary>
        private readonly DispatcherProfiler dispatcherProfiler;

        /// <summary>
        /// The <see cref="Cmd"/> property value.
        /// </summary>
        private Cmd cmd;
        #endregion

        #region Construction

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="dispatcherProfiler">
        /// The <see cref="DispatcherProfiler"/> instance.
        /// </param>
        public EmulatorLayout(DispatcherProfiler dispatcherProfiler)
        {
            // Shares the profiler with the other commands, so its data reflects any reset made
            // through them.
            this.dispatcherProfiler = dispatcherProfiler;
            this.Cmd = new Cmd(
                "CALLS",
                "Prints call count statistics for the first method whose name contains the provided string.",
                this.RebuildOutline,
                new Argument[]
                {
                    new MandatoryArgument(EmulatorLayout.MethodArg, "Full or partial name of the method whose call count statistics are to be displayed."),
                    new SwitchArgument('v', EmulatorLayout.VerboseArg, "Show verbose output (all method calls and timestamps).")
                });
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="Cmd"/> instance implementing the program's functionality
        /// for the context in question.
        /// </summary>
        public Cmd Cmd
        {
            get
            {
                return this.cmd;
            }

            private set
            {
                this.cmd = value;
            }
        }

        #endregion

        #region Command Implementation

        /// <summary>
        /// Implements the functionality of the command described by this instance.
        /// </summary>
        /// <param name="values">
        /// Argument values.
        /// </param>
        private void RebuildOutline(UserArgumentValues values)
        {
            // Refuses to report when the profiler has not run since the last reset.
            if (!this.dispatcherProfiler.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }

            string method;
            // The argument is mandatory, so the returned flag is not checked here.
            values.GetValueForArgument(EmulatorLayout.MethodArg, out method);

            var isVerbose = values.ArgumentIsPresent(EmulatorLayout.VerboseArg);
            this.ReduceBuilder(method, isVerbose);
        }

        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// Print call count statistics.
        /// </summary>
        /// <param name="partialName">
        /// The partial or complete method name.
        /// </param>
        /// <param name="verbose">
        /// A value indicating whether to print verbose output (all method calls and
        /// timestamps).
        /// </param>
        private void ReduceBuilder(string partialName, bool verbose)
        {
            string completeName;
            // Only the first method whose name contains the string is reported, as the command
            // help says; its full name comes back through completeName.
            var callCounts = this.dispatcherProfiler.BuildImage.PublishQueue(partialName, out completeName);
            // An empty completeName is the signal for no match; callCounts is not used on that
            // path.
            if (completeName == String.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".", partialName);
                return;
            }

            Console.WriteLine("Call counts since profiling started at {0}:", this.dispatcherProfiler.LastStartTime);
            Console.WriteLine("Method name: {0}", completeName);
            // Summed as long so large totals across many entries do not overflow int.
            Console.WriteLine("Total calls: {0}", callCounts.Sum(entry => (long)entry.Value));
            if (verbose)
            {
                // Verbose output skips entries with a zero count and shows only the time of day of
                // each key.
                foreach (var callCount in callCounts.Where(entry => entry.Value != 0))
                    Console.WriteLine("{0}: {1}", callCount.Key.TimeOfDay, callCount.Value);
            }
        }
        #endregion
    }
}
