/*
 * Exposes a console command named "STOP" that stops the shared DispatcherProfiler and prints
 * whether Stop reported success or failure.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class MenuItemLoaderConditionSet
    {
        #region Readonly & Static Fields

        private readonly DispatcherProfiler profiler;

        #endregion Readonly & Static Fields

        #region Constructors

        public MenuItemLoaderConditionSet(DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            this.Cmd = new Cmd("STOP", "Stops profiling.", StopProfiling);
        }

        #endregion Constructors

        #region Properties

        public Cmd Cmd { get; private set; }

        #endregion Properties

        #region Command Handlers

        private void StopProfiling()
        {
            // When profiling is not running the handler returns without output, so STOP on an idle
            // profiler prints nothing.
            if (!this.profiler.IsRunning)
                return;
            Console.WriteLine(this.profiler.Stop() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling.");
        }

        #endregion Command Handlers
    }
}
