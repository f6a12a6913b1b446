/*
 * Wraps a shared DispatcherProfiler in a console command named "STatus" that prints which of four
 * states profiling is in, then the times and durations that make sense for that state. The
 * constructor binds ReportStatus as the command's handler. Each Print helper reads one profiler
 * property and prints a fallback line when that nullable value is absent. Only the reset time is
 * printed without a null check, because LastResetTime is a plain DateTime.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    internal sealed class ConditionLayoutConditionSet
    {
        #region Readonly & Static Fields

        private readonly DispatcherProfiler profiler;

        #endregion Readonly & Static Fields

        #region Constructors

        public ConditionLayoutConditionSet(DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            this.Cmd = new Cmd("STatus", "Reports profiling status", ReportStatus);
        }

        #endregion Constructors

        #region Properties

        public Cmd Cmd { get; private set; }

        #endregion Properties

        #region Command Handlers

        private void ReportStatus()
        {
            // The branches are tested in order and the first match wins, so a running profiler is
            // reported as running even if HasRunSinceReset is also true.
            if (!this.profiler.HasEverRun)
                Console.WriteLine("Dispatcher profiling has never run.");
            else if (this.profiler.IsRunning)
            {
                Console.WriteLine("Dispatcher profiling is running.");
                // While running there is no stop time yet, so this branch prints the elapsed time
                // since reset instead.
                this.PrintResetTime();
                this.PrintStartTime();
                this.PrintRunDuration();
                this.PrintResetDuration();
            }
            else if (this.profiler.HasRunSinceReset)
            {
                Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
                this.PrintResetTime();
                this.PrintStartTime();
                this.PrintStopTime();
                this.PrintRunDuration();
            }
            else
            {
                Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
                this.PrintResetTime();
            }
        }

        #endregion Command Handlers

        #region Functions

        private void PrintStartTime()
        {
            var startTime = this.profiler.LastStartTime;
            // Only TimeOfDay is printed, so the date part of the timestamp is dropped from the
            // output.
            if (startTime == null)
                Console.WriteLine("No start time.");
            else
                Console.WriteLine("Start time: {0}.", startTime.Value.TimeOfDay);
        }

        private void PrintStopTime()
        {
            var stopTime = this.profiler.LastStopTime;
            if (stopTime == null)
                Console.WriteLine("No stop time.");
            else
                Console.WriteLine("Stop time: {0}.", stopTime.Value.TimeOfDay);
        }

        /// <summary>
        /// A reset time exists in every state, which is why ReportStatus prints it in every branch,
        /// including the never-run case.
        /// </summary>
        private void PrintResetTime() { Console.WriteLine("Reset time: {0}.", this.profiler.LastResetTime.TimeOfDay); }

        private void PrintRunDuration()
        {
            var duration = this.profiler.RunDuration;
            if (duration == null)
                Console.WriteLine("No duration.");
            else
                Console.WriteLine("Run duration: {0} ({1}).", duration.Value, this.profiler.IsRunning ? "ongoing" : "completed");
        }

        private void PrintResetDuration()
        {
            var duration = this.profiler.ResetDuration;
            if (duration == null)
                Console.WriteLine("No duration.");
            else
                Console.WriteLine("Reset duration: {0}.", duration.Value);
        }

        #endregion Functions
    }
}
