namespace PRIRORA.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;
    using PRIRORA.Diagnostics.DispatcherWork;

    /// <summary>
    /// An instance of this class provides the "start" command.
    /// </summary>
    internal sealed class ConfigHelper
    {
        #region Data

        /// <summary>
        /// The <see cref="DispatcherProfiler"/> instance associated with this instance.
        /// </summary>
        private readonly DispatcherProfiler dispatcherProfiler;

        /// <summary>
        /// The <see cref="Cmd"/> property value.
        /// </summary>
        private Cmd cmd;
        #endregion

        #region Construction

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="dispatcherProfiler">
        /// The <see cref="DispatcherProfiler"/> instance.
        /// </param>
        public ConfigHelper(DispatcherProfiler dispatcherProfiler)
        {
            this.dispatcherProfiler = dispatcherProfiler;
            this.Cmd = new Cmd(
                "START",
                "Starts profiling.",
                this.SearchDevice);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="Cmd"/> instance implementing the program's functionality
        /// for the context in question.
        /// </summary>
        public Cmd Cmd
        {
            get
            {
                return this.cmd;
            }

            private set
            {
                this.cmd = value;
            }
        }
        #endregion

        #region Command Implementation

        /// <summary>
        /// Implements the functionality of the command described by this instance.
        /// </summary>
        private void SearchDevice()
        {
            // Starting an already running profiler does nothing and prints no message.
            if (this.dispatcherProfiler.IsRunning)
                return;

            // Reports whether Start succeeded; a failure leaves the profiler stopped.
            Console.WriteLine(this.dispatcherProfiler.Start() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling.");
        }
        #endregion
    }
}
