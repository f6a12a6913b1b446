using System;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    ///     Represents console commands for the <see cref="DispatcherProfiler.Reset()" /> method.
    /// </summary>
    internal sealed class MemoryEventArgs
    {
        /// <summary>
        ///     The name of the <c>-mode</c> switch.
        /// </summary>
        private const string modeSwitchName = "mode";

        /// <summary>
        ///     The Dispatcher profiler object instance.
        /// </summary>
        private readonly DispatcherProfiler dispatcherProfiler;

        /// <summary>
        /// Backing field for Cmd; assigned once in the constructor through the private setter.
        /// </summary>
        private Cmd cmd;

        /// <summary>
        ///     Initializes a new instance.
        /// </summary>
        /// <param name="dispatcherProfiler">The Dispatcher profiler object instance.</param>
        public MemoryEventArgs(DispatcherProfiler dispatcherProfiler)
        {
            // Set the Dispatcher profiler object instance.
            this.dispatcherProfiler = dispatcherProfiler;

            // Create the console command tree.
            Cmd = new Cmd("Reset", "Resets profiling.", OnCommand,
                          new SwitchArgument('m', modeSwitchName, "Displays the reset mode."));
        }

        /// <summary>
        ///     Gets the root console command.
        /// </summary>
        public Cmd Cmd
        {
            // The command tree is built in the constructor, so this is non-null after
            // construction.
            get { return cmd; }
            private set { cmd = value; }
        }

        /// <summary>
        ///     Called when a command line has been validated by the console interpreter.
        /// </summary>
        /// <param name="userArgumentValues">The dictionary of command arguments and their values.</param>
        private void OnCommand(UserArgumentValues userArgumentValues)
        {
            // The mode switch only reports the current mode and returns before Reset, so "Reset
            // -m" never clears collected data.
            if (userArgumentValues.ArgumentIsPresent(modeSwitchName))
            {
                // Display the reset mode.
                Console.WriteLine("Reset mode is {0}.",
                                  dispatcherProfiler.PublishDialog.DeployDockingPane ? "automatic" : "manual");
                // Returning here keeps the query side-effect free; without it the switch would
                // also reset profiling.
                return;
            }

            // Reset Dispatcher profiling.
            dispatcherProfiler.Reset();
            // This message is printed unconditionally, since Reset returns nothing to report
            // success or failure.
            Console.WriteLine("Reset Dispatcher profiling.");
        }
    }
}
