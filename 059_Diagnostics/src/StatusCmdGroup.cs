using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// The "Status" command group.
    /// </summary>
    internal sealed class StatusCmdGroup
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
        public StatusCmdGroup(
            global::PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            Cmd = new PRIRORA.CmdInterp.Cmd(
                @"STatus",
                "Reports profiling status",
                OnStatus);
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
        /// Status <see cref="Cmd"/> delegate.
        /// </summary>
        private void OnStatus()
        {
            // The checks run in order: never run, running, then stopped. Each branch returns, so
            // at most one status block prints.
            if (!profiler.HasEverRun)
            {
                System.Console.WriteLine(
                    "Dispatcher profiling has never run.");
                return;
            }

            if (profiler.IsRunning)
            {
                System.Console.WriteLine("Dispatcher profiling is running.");
                // Stop time is skipped while running, and reset duration is shown only here.
                PrintResetTime();
                PrintStartTime();
                PrintRunDuration();
                PrintResetDuration();
                return;
            }

            if (profiler.HasRunSinceReset)
            {
                System.Console.WriteLine(
                    "Dispatcher profiling is NOT running " +
                        "(has run since last reset).");
                // Let's continue and show everything we got.
                PrintResetTime();
                // Run duration is still printed after stopping and is labelled "completed" because
                // IsRunning is false at that point.
                PrintStartTime();
                PrintStopTime();
                PrintRunDuration();
                return;
            }

            System.Console.WriteLine(
                "Dispatcher profiling is NOT running " +
                    "(has NOT run since last reset).");
            // No more to be done.
            PrintResetTime();
        }

        /// <summary>
        /// Prints last profiling start time to the
        /// <see cref="System.Console"/>.
        /// </summary>
        private void PrintStartTime()
        {
            DateTime? startTime = profiler.LastStartTime;
            if (!startTime.HasValue)
            {
                System.Console.WriteLine("No start time.");
                return;
            }

            // Only the time of day is shown, so runs on different days cannot be told apart from
            // this output.
            System.Console.WriteLine(
                "Start time: {0}.", startTime.Value.TimeOfDay);
        }
        
        /// <summary>
        /// Prints last profiling stop time to the <see cref="System.Console"/>.
        /// </summary>
        private void PrintStopTime()
        {
            DateTime? stopTime = profiler.LastStopTime;
            if (!stopTime.HasValue)
            {
                System.Console.WriteLine("No stop time.");
                return;
            }

            System.Console.WriteLine("Stop time: {0}.", stopTime.Value.TimeOfDay);
        }

        /// <summary>
        /// Prints last profiling reset time to the
        /// <see cref="System.Console"/>.
        /// </summary>
        private void PrintResetTime()
        {
            // LastResetTime is not nullable, so a reset time is always printed, even when
            // profiling has not run since the reset.
            System.Console.WriteLine(
                "Reset time: {0}.", profiler.LastResetTime.TimeOfDay);
        }
        
        /// <summary>
        /// Prints time duration of the dispatcher profiling to
        /// the <see cref="System.Console"/>.
        /// </summary>
        private void PrintRunDuration()
        {
            TimeSpan? runDuration = profiler.RunDuration;
            if (!runDuration.HasValue)
            {
                System.Console.WriteLine("No duration.");
                return;
            }

            // The ongoing or completed label is read separately from the duration, so it reflects
            // IsRunning at the moment of printing.
            System.Console.WriteLine(
                "Run duration: {0} ({1}).",
                runDuration.Value,
                profiler.IsRunning ? "ongoing" : "completed");
        }
        
        /// <summary>
        /// Prints time duration since last reset of dispatcher profiling
        /// data to the <see cref="System.Console"/>.
        /// </summary>
        private void PrintResetDuration()
        {
            TimeSpan? resetDuration = profiler.ResetDuration;
            if (!resetDuration.HasValue)
            {
                // This reuses the same "No duration." text as the run duration, so the two cases
                // read the same on the console.
                System.Console.WriteLine("No duration.");
                return;
            }

            System.Console.WriteLine("Reset duration: {0}.", resetDuration.Value);
        }
    }
}
