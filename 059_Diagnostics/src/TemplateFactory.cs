namespace PRIRORA.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;
    using PRIRORA.Diagnostics.DispatcherWork;

    /// <summary>
    /// An instance of this class provides the "status" command.
    /// </summary>
    internal sealed class TemplateFactory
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
        public TemplateFactory(DispatcherProfiler dispatcherProfiler)
        {
            this.dispatcherProfiler = dispatcherProfiler;
            this.Cmd = new Cmd(
                "STatus", 
                "Reports profiling status", 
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
            // The checks run from strongest to weakest state: never run, running, run since reset,
            // and idle after reset.
            if (!this.dispatcherProfiler.HasEverRun)
            {
                Console.WriteLine("Dispatcher profiling has never run.");
                return;
            }

            if (this.dispatcherProfiler.IsRunning)
            {
                Console.WriteLine("Dispatcher profiling is running.");
                // While running, the stop time is skipped and the reset duration is shown.
                this.DetachMethod();
                this.AllocateTemplate();
                this.RebuildOutline();
                this.ReduceBuilder();
                return;
            }

            if (this.dispatcherProfiler.HasRunSinceReset)
            {
                Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
                // When stopped, the stop time is shown in place of the reset duration.
                this.DetachMethod();
                this.AllocateTemplate();
                this.CheckAction();
                this.RebuildOutline();
                return;
            }

            Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
            // After a reset with no run since, only the reset time applies.
            this.DetachMethod();
        }
        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// Print the start time, if there was one.
        /// </summary>
        private void AllocateTemplate()
        {
            var startTime = this.dispatcherProfiler.LastStartTime;
            if (startTime == null)
            {
                Console.WriteLine("No start time.");
                return;
            }

            // Only the time of day is printed, so runs on different dates look the same.
            Console.WriteLine("Start time: {0}.", startTime.Value.TimeOfDay);
        }

        /// <summary>
        /// Print the stop time, if there was one.
        /// </summary>
        private void CheckAction()
        {
            var stopTime = this.dispatcherProfiler.LastStopTime;
            if (stopTime == null)
            {
                Console.WriteLine("No stop time.");
                return;
            }

            Console.WriteLine("Stop time: {0}.", stopTime.Value.TimeOfDay);
        }

        /// <summary>
        /// Print the reset time.
        /// </summary>
        private void DetachMethod()
        {
            // The reset time is not nullable, so it is printed in every state that reports
            // details.
            Console.WriteLine("Reset time: {0}.", this.dispatcherProfiler.LastResetTime.TimeOfDay);
        }

        /// <summary>
        /// Print the run duration, if there was one.
        /// </summary>
        private void RebuildOutline()
        {
            var duration = this.dispatcherProfiler.RunDuration;
            if (duration == null)
            {
                Console.WriteLine("No duration.");
                return;
            }

            // Labelled "ongoing" when the profiler is still running, otherwise "completed".
            Console.WriteLine("Run duration: {0} ({1}).", duration.Value, this.dispatcherProfiler.IsRunning ? "ongoing" : "completed");
        }

        /// <summary>
        /// Print the reset duration, if there was one.
        /// </summary>
        private void ReduceBuilder()
        {
            var duration = this.dispatcherProfiler.ResetDuration;
            if (duration == null)
            {
                Console.WriteLine("No duration.");
                return;
            }

            Console.WriteLine("Reset duration: {0}.", duration.Value);
        }
        #endregion
    }
}
