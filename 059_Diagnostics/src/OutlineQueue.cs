using System;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// STatus command sub-class.
    /// </summary>
    internal sealed class OutlineQueue
    {
        #region Fields and constants

        private readonly DispatcherProfiler profiler;

        private Cmd cmd;

        #endregion Fields and constants

        #region Methods and properties

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="profiler">Dispatcher profiler
        /// data collection.</param>
        public OutlineQueue(DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            this.Cmd = new Cmd("STatus", "Reports profiling status", this.Execute);
        }

        public Cmd Cmd
        {
            get { return this.cmd; }

            private set { this.cmd = value;}
        }

        /// <summary>
        /// Implements the Status command.
        /// </summary>
        private void Execute()
        {
            // Never-run is checked first, since the other states assume start and reset times
            // exist.
            if (!this.profiler.HasEverRun)
            {
                Console.WriteLine("Dispatcher profiling has never run.");
                return;
            }

            if (this.profiler.IsRunning)
            {
                Console.WriteLine("Dispatcher profiling is running.");
                this.WriteResetTime();
                this.WriteStartTime();
                // While running, the run duration is still growing and is printed as "ongoing".
                this.WriteRunDuration();
                this.WriteResetDuration();
            }
            else if (this.profiler.HasRunSinceReset)
            {
                Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
                this.WriteResetTime();
                this.WriteStartTime();
                this.WriteStopTime();
                this.WriteRunDuration();
            }
            else
            {
                Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
                // Only the reset time is meaningful when nothing has run since the reset.
                this.WriteResetTime();
            }
        }

        /// <summary>
        /// Logs the last profiling start time to the console.
        /// </summary>
        private void WriteStartTime()
        {
            var startTime = this.profiler.LastStartTime;
            if (!startTime.HasValue)
            {
                Console.WriteLine("No start time.");
            }
            else
            {
                Console.WriteLine("Start time: {0}.", startTime.Value.TimeOfDay);
            }
        }

        /// <summary>
        /// Logs the last profiling stop time to the console.
        /// </summary>
        private void WriteStopTime()
        {
            var stopTime = this.profiler.LastStopTime;
            if (!stopTime.HasValue)
            {
                Console.WriteLine("No stop time.");
            }
            else
            {
                Console.WriteLine("Stop time: {0}.", stopTime.Value.TimeOfDay);
            }
        }

        /// <summary>
        /// Logs the last profiling reset time to the console.
        /// </summary>
        private void WriteResetTime()
        {
            // Only the time of day is shown, so resets on different days look alike.
            Console.WriteLine("Reset time: {0}.", this.profiler.LastResetTime.TimeOfDay);
        }

        /// <summary>
        /// Logs the duration of the last run to the console.
        /// </summary>
        private void WriteRunDuration()
        {
            var runDuration = this.profiler.RunDuration;
            if (!runDuration.HasValue)
            {
                Console.WriteLine("No duration.");
            }
            else
            {
                Console.WriteLine("Run duration: {0} ({1}).", runDuration.Value, (this.profiler.IsRunning ? "ongoing" : "completed"));
            }
        }

        /// <summary>
        /// Logs the duration since the last reset.
        /// </summary>
        private void WriteResetDuration()
        {
            var resetDuration = this.profiler.ResetDuration;
            if (!resetDuration.HasValue)
            {
                Console.WriteLine("No duration.");
            }
            else
            {
                Console.WriteLine("Reset duration: {0}.", resetDuration.Value);
            }
        }

        #endregion Methods and properties
    }
}
