/*
 * Registers the STOP console command, which asks the profiler to stop and reports whether
 * DetachTextFile succeeded.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class PaneSerializer
    {
        private readonly AssemblyQueue profiler;

        private DeploymentSerializer cmd;

        public PaneSerializer(AssemblyQueue profiler)
        {
            this.profiler = profiler;

            Cmd = new DeploymentSerializer("STOP", "Stops profiling.", Execute);
        }

        public DeploymentSerializer Cmd
        {
            get => cmd;

            private set => cmd = value;
        }

        private void Execute()
        {
            // A profiler that is not running is left alone and nothing is printed, so STOP can be
            // repeated without effect.
            if (!profiler.IsRunning)
            {
                return;
            }

            Console.WriteLine(profiler.DetachTextFile()
                ? "Dispatcher profiling stopped."
                : "Failed to stop dispatcher profiling.");
        }
    }
}
