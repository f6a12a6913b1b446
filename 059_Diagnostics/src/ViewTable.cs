/*
 * Builds the STOP console command for a profiler. It stops profiling when profiling is running and
 * prints whether the stop succeeded.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ViewTable
    {
        private readonly OptionsType profiler;
        private CommandService cmd;

        public ViewTable(OptionsType profiler)
        {
            this.profiler = profiler;
            Cmd = new CommandService("STOP", "Stops profiling.", new BuilderResolver(Execute));
        }

        public CommandService Cmd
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

        private void Execute()
        {
            // Prints nothing when profiling is not running; otherwise the DisconnectStub result
            // picks which message is printed.
            if (!profiler.IsRunning)
            {
                return;
            }
            Console.WriteLine(profiler.DisconnectStub() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling.");
        }
    }
}
