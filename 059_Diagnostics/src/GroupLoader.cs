/*
 * Registers the START console command, which asks the profiler to begin profiling and reports
 * whether InsertPackage succeeded.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class GroupLoader
    {
        private readonly AssemblyQueue profiler;

        private DeploymentSerializer cmd;

        public GroupLoader(AssemblyQueue profiler)
        {
            this.profiler = profiler;

            Cmd = new DeploymentSerializer("START", "Starts profiling.", Execute);
        }

        public DeploymentSerializer Cmd
        {
            get => cmd;

            private set => cmd = value;
        }

        private void Execute()
        {
            // An already running profiler is left alone and nothing is printed, so a repeated
            // START has no visible effect.
            if (profiler.IsRunning)
            {
                return;
            }

            Console.WriteLine(profiler.InsertPackage()
                ? "Dispatcher profiling started."
                : "Failed to start dispatcher profiling.");
        }
    }
}
