/*
 * Provides a "STatus" console command that reports the profiler in one of three states: never run,
 * running, or stopped. The stopped state is split by whether the profiler has run since the last
 * reset. Each case prints a headline, then a fixed set of timing lines through the Print helpers.
 * Each helper reads one profiler property and prints its own fallback when the value is missing.
 * Times show only their TimeOfDay part, so dates are dropped.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;
using System;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// 'Status' command.
    /// </summary>
    internal sealed class OptionsTypeMethodTree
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
        /// Initialize a new instance of OptionsTypeMethodTree class.
        /// </summary>
        /// <param name="profiler">The dispatcher profiler the command reports on.</param>
        public OptionsTypeMethodTree(DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            this.Cmd = new Cmd("STatus",
                               "Reports profiling status",
                               ReportStatus
                               );
        }
        private void ReportStatus()
        {
            // HasEverRun is checked first, so no timing helper runs before the first start. Not
            // even the reset time is printed in this case.
            if (!profiler.HasEverRun)
            {
                Console.WriteLine("Dispatcher profiling has never run.");
                return;
            }

            // While running, the output adds the reset duration and leaves out the stop time. The
            // stopped branch does the reverse, printing the stop time and omitting the reset
            // duration.
            if (profiler.IsRunning)
            {
                Console.WriteLine("Dispatcher profiling is running.");
                PrintResetTime();
                PrintStartTime();
                PrintRunDuration();
                PrintResetDuration();
            }
            else
            {
                if (profiler.HasRunSinceReset)
                {
                    Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
                    PrintResetTime();
                    PrintStartTime();
                    PrintStopTime();
                    PrintRunDuration();
                }
                else
                {
                    // With no run since the reset, the start time, stop time and durations are all
                    // left out.
                    Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
                    PrintResetTime();
                }
            }
        }

        private void PrintStartTime()
        {
            DateTime? startTime = profiler.LastStartTime;

            if (!startTime.HasValue)
            {
                Console.WriteLine("No start time.");
            }
            else
            {
                // TimeOfDay drops the date. For example, a start at 14:05:30 on any day prints
                // 14:05:30, plus fractional seconds when present.
                Console.WriteLine("Start time: {0}.", startTime.Value.TimeOfDay);
            }
        }

        private void PrintStopTime()
        {
            DateTime? stopTime = profiler.LastStopTime;

            if (!stopTime.HasValue)
            {
                Console.WriteLine("No stop time.");
            }
            else
            {
                Console.WriteLine("Stop time: {0}.", stopTime.Value.TimeOfDay);
            }
        }

        private void PrintResetTime()
        {
            // LastResetTime is read as a plain DateTime, unlike the nullable start and stop times,
            // so this helper has no fallback message.
            Console.WriteLine("Reset time: {0}.", profiler.LastResetTime.TimeOfDay);
        }

        private void PrintRunDuration()
        {
            TimeSpan? runDuration = profiler.RunDuration;

            if (!runDuration.HasValue)
            {
                Console.WriteLine("No duration.");
            }
            else
            {
                // The label follows IsRunning at print time, so a duration read while the profiler
                // runs is marked ongoing.
                Console.WriteLine("Run duration: {0} ({1}).", runDuration.Value, profiler.IsRunning ? "ongoing" : "completed");
            }
        }

        private void PrintResetDuration()
        {
            TimeSpan? resetDuration = profiler.ResetDuration;

            if (!resetDuration.HasValue)
            {
                Console.WriteLine("No duration.");
            }
            else
            {
                Console.WriteLine("Reset duration: {0}.", resetDuration.Value);
            }
        }
    }
}
