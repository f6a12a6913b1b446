using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// The "Start" command group.
    /// </summary>
    internal sealed class StartCmdGroup
    {
        /// <summary>
        /// Operates on a dispatcher profiler.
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
        public StartCmdGroup(
            global::PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            Cmd = new PRIRORA.CmdInterp.Cmd(
                @"START",
                "Starts profiling.",
                OnStart);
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
        /// Start <see cref="Cmd"/> delegate.
        /// </summary>
        private void OnStart()
        {
            // Starting while already running does nothing and prints nothing. Start is then not
            // called, so an existing run is not restarted.
            if (profiler.IsRunning)
            {
                return;
            }

            // Start's boolean result selects the message. A false result is reported, not thrown.
            System.Console.WriteLine(
                profiler.Start()
                    ? "Dispatcher profiling started."
                    : "Failed to start dispatcher profiling.");
        }
    }
}
