/*
 * Exposes a console command named "START" that starts the shared DispatcherProfiler and prints
 * whether Start reported success or failure.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class DeploymentScopeConditionSet
    {
        #region Readonly & Static Fields

        private readonly DispatcherProfiler profiler;

        #endregion Readonly & Static Fields

        #region Constructors

        public DeploymentScopeConditionSet(DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            this.Cmd = new Cmd("START", "Starts profiling.", StartProfiling);
        }

        #endregion Constructors

        #region Properties

        public Cmd Cmd { get; private set; }

        #endregion Properties

        #region Command Handlers

        private void StartProfiling()
        {
            // When profiling is already running the handler returns without output, so a repeated
            // START prints neither a success nor a failure message.
            if (this.profiler.IsRunning)
                return;
            Console.WriteLine(this.profiler.Start() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling.");
        }

        #endregion Command Handlers
    }
}
