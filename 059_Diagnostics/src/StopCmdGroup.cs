using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// The "Stop" command group.
    /// </summary>
    internal sealed class StopCmdGroup
    {
        /// <summary>
        /// Operates on a given dispatcher profiler.
        /// </summary>
        private readonly
            global::PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler
            profiler;
        
        /// <summary>
        /// Backing property for <see cref="Cmd"/>.
        /// </summary>
        private PRIRORA.CmdInterp.Cmd cmd;

        /// <summary>
        /// Initializes instance.
        /// </summary>
        /// <param name="profiler">The dispatcher profiler to control.</param>
        public StopCmdGroup(
            global::PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            Cmd = new PRIRORA.CmdInterp.Cmd(
                @"STOP",
                "Stops profiling.",
                OnStop);
        }

        /// <summary>
        /// Gets the <see cref="Cmd"/>.
        /// </summary>
        public PRIRORA.CmdInterp.Cmd Cmd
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
        
        /// <summary>
        /// Stop <see cref="Cmd"/> delegate.
        /// </summary>
        private void OnStop()
        {
            // Stopping when not running does nothing and prints nothing, so Stop is only called on
            // a running profiler.
            if (!profiler.IsRunning)
            {
                return;
            }

            // Stop's boolean result selects the message. A false result is reported, not thrown.
            System.Console.WriteLine(
                profiler.Stop()
                    ? "Dispatcher profiling stopped."
                    : "Failed to stop dispatcher profiling.");
        }
    }
}
