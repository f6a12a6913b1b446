using System;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    ///     Represents console commands for the <see cref="DispatcherProfiler.Start" /> method.
    /// </summary>
    internal sealed class MemoryInfo
    {
        /// <summary>
        ///     The Dispatcher profiler object instance.
        /// </summary>
        private readonly DispatcherProfiler dispatcherProfiler;

        /// <summary>
        /// Backing field for Cmd; assigned once in the constructor through the private setter.
        /// </summary>
        private Cmd cmd;

        /// <summary>
        ///     Initializes a new instance.
        /// </summary>
        /// <param name="dispatcherProfiler">The Dispatcher profiler object instance.</param>
        public MemoryInfo(DispatcherProfiler dispatcherProfiler)
        {
            // Set the Dispatcher profiler object instance.
            this.dispatcherProfiler = dispatcherProfiler;

            // Create the console command tree.
            Cmd = new Cmd("START", "Starts profiling.", OnCommand);
        }

        /// <summary>
        ///     Gets the root console command.
        /// </summary>
        public Cmd Cmd
        {
            get { return cmd; }
            // Private so callers cannot replace the registered command after construction.
            private set { cmd = value; }
        }

        /// <summary>
        ///     Called when a command line has been validated by the console interpreter.
        /// </summary>
        private void OnCommand()
        {
            // Start the profiling service.
            if (dispatcherProfiler.IsRunning)
                return;
            // Start's boolean result picks the message, so a failed start is reported rather than
            // silently ignored.
            Console.WriteLine(dispatcherProfiler.Start() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling.");
        }
    }

    /// <summary>
    /// Returns a bool for a ViewManager argument; nothing in these files invokes it.
    /// </summary>
    internal delegate bool DriveScope(ViewManager profile);
}
