/*
 * Provides a console command named "Reset". With the "mode" switch it only reports whether the
 * profiler's auto-resetter is in automatic or manual mode and leaves the profiler untouched.
 * Without the switch it resets the profiler and confirms.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class StoreContextConditionSet
    {
        #region Readonly & Static Fields

        private const string ModeArgumentName = "mode";

        private readonly DispatcherProfiler profiler;

        #endregion Readonly & Static Fields

        #region Constructors

        public StoreContextConditionSet(DispatcherProfiler profiler)
        {
            this.profiler = profiler;

            this.Cmd = new Cmd("Reset", "Resets profiling.", HandleReset, new SwitchArgument('m', StoreContextConditionSet.ModeArgumentName, "Displays the reset mode."));
        }

        #endregion Constructors

        #region Properties

        public Cmd Cmd { get; private set; }

        #endregion Properties

        #region Command Handlers

        private void HandleReset(UserArgumentValues args)
        {
            // The mode switch is query-only; supplying it skips the reset entirely.
            if (args.ArgumentIsPresent(StoreContextConditionSet.ModeArgumentName))
                Console.WriteLine("Reset mode is {0}.", this.profiler.AutoResetter.GenerateProject ? "automatic" : "manual");
            else
            {
                // Unlike START and STOP there is no state guard, so a reset is performed whether
                // or not profiling is running.
                this.profiler.Reset();
                Console.WriteLine("Reset Dispatcher profiling.");
            }
        }

        #endregion Command Handlers
    }
}
