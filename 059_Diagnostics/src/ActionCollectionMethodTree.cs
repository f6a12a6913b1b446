/*
 * Wraps a DispatcherProfiler in a "Reset" console command whose handler, ResetProfiling, is bound
 * in the constructor. With the mode switch, the handler only reports whether resetting is
 * automatic or manual, based on AutoResetter.OrderToolbar. Without the switch, it resets the
 * profiler and confirms on the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;
using System;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// 'Reset' command.
    /// </summary>
    internal sealed class ActionCollectionMethodTree
    {
        public Cmd Cmd
        {
            get
            {
                return cmd;
            }

            private set
            {
                cmd = value;
            }
        }

        private const string ModeArgument = "mode";   // SwitchArgument.

        private readonly DispatcherProfiler profiler;       // A wrapper object that wraps the DispatcherProfile.
        private Cmd cmd;

        /// <summary>
        /// Initialize a new instance of ActionCollectionMethodTree class.
        /// </summary>
        /// <param name="profiler">The dispatcher profiler the command resets.</param>
        public ActionCollectionMethodTree(DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            // The command is built once here, and the Cmd property is the only way callers reach
            // it because its setter is private.
            this.Cmd = new Cmd("Reset",
                               "Resets profiling.",
                               ResetProfiling,
                               new SwitchArgument('m', ActionCollectionMethodTree.ModeArgument, "Displays the reset mode."));
        }

        private void ResetProfiling(UserArgumentValues args)
        {
            // Reporting the mode and resetting are exclusive, so passing -m never resets and never
            // clears collected profiling data.
            if (args.ArgumentIsPresent(ActionCollectionMethodTree.ModeArgument))
            {
                Console.WriteLine("Reset mode is {0}.", profiler.AutoResetter.OrderToolbar ? "automatic" : "manual");
            }
            else
            {
                profiler.Reset();
                Console.WriteLine("Reset Dispatcher profiling.");
            }
        }
    }
}
