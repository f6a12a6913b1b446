using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;
using System;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// 'Stop' command.
    /// </summary>
    internal sealed class AssemblyManagerMethodTree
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
        private readonly DispatcherProfiler profiler;   // A wrapper object that wraps the DispatcherProfile.
        private Cmd cmd;

        /// <summary>
        /// Initialize a new instance of AssemblyManagerMethodTree class.
        /// </summary>
        /// <param name="profiler">The dispatcher profiler the command stops.</param>
        public AssemblyManagerMethodTree(DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            this.Cmd = new Cmd("STOP",
                               "Stops profiling.",
                               StopProfiling
                               );
        }
        private void StopProfiling()
        {
            // Stop is a no-op when profiling is not running, and prints nothing in that case.
            if (!profiler.IsRunning)
            {
                return;
            }

            // Stop reports success as a bool; a false result is printed as a failure message.
            Console.WriteLine(profiler.Stop() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling.");
        }
    }
}
