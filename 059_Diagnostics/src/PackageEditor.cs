/*
 * Builds the START console command for a profiler. Running it starts profiling unless profiling is
 * already running, and prints whether the start succeeded.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class PackageEditor
    {
        private readonly OptionsType profiler;
        private CommandService cmd;

        public PackageEditor(OptionsType profiler)
        {
            this.profiler = profiler;
            Cmd = new CommandService("START", "Starts profiling.", new BuilderResolver(Execute));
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
            // Prints nothing when profiling is already running; otherwise the RegisterTemplate
            // result picks which message is printed.
            if (profiler.IsRunning)
            {
                return;
            }
            Console.WriteLine(profiler.RegisterTemplate() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling.");
        }
    }
}
