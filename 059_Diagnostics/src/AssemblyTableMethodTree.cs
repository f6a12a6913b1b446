using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;
using System;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// 'Start' command.
    /// </summary>
    internal sealed class AssemblyTableMethodTree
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
        /// Initialize a new instance of AssemblyTableMethodTree class.
        /// </summary>
        /// <param name="profiler">The dispatcher profiler the command starts.</param>
        public AssemblyTableMethodTree(DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            this.Cmd = new Cmd("START",
                               "Starts profiling.",
                               StartProfiling
                               );
        }
        private void StartProfiling()
        {
            // Start is a no-op while already running, and prints nothing, so repeating the command
            // gives no feedback.
            if (profiler.IsRunning)
            {
                return;
            }

            // Start reports success as a bool; a false result is printed as a failure instead of
            // being thrown.
            Console.WriteLine(profiler.Start() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling.");
        }
    }
}
