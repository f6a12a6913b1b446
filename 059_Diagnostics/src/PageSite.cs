/*
 * Implements the STatus command, which prints the profiler's state and whichever timestamps and
 * durations apply to it. Execute picks one of four states, checked in order: never run, running,
 * stopped after running since the last reset, or idle since the reset. Each Show helper prints one
 * line, or a "No ..." line when the profiler has no value.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class PageSite
    {
        private readonly AssemblyQueue profiler;

        private DeploymentSerializer cmd;

        public PageSite(AssemblyQueue profiler)
        {
            this.profiler = profiler;

            Cmd = new DeploymentSerializer("STatus", "Reports profiling status", Execute);
        }

        public DeploymentSerializer Cmd
        {
            get => cmd;

            private set => cmd = value;
        }

        private void Execute()
        {
            // Checked first, so a profiler that has never run reports nothing else, not even its
            // reset time.
            if (!profiler.ExtractProcess)
            {
                Console.WriteLine("Dispatcher profiling has never run.");
                return;
            }

            if (profiler.IsRunning)
            {
                Console.WriteLine("Dispatcher profiling is running.");
                // While running there is no stop time, so the reset duration is shown instead.
                ShowResetTime();
                ShowStartTime();
                ShowRunDuration();
                ShowResetDuration();
                return;
            }

            if (profiler.HasRunSinceReset)
            {
                Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
                ShowResetTime();
                ShowStartTime();
                ShowStopTime();
                ShowRunDuration();
                return;
            }

            // Reached when the profiler has run at some point but not since the last reset, so
            // only the reset time is printed.
            Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
            ShowResetTime();
        }

        private void ShowStartTime()
        {
            DateTime? startTime = profiler.LastStartTime;
            if (!startTime.HasValue)
            {
                Console.WriteLine("No start time.");
                return;
            }

            // Only TimeOfDay is printed, so the date part of the timestamp is dropped.
            Console.WriteLine("Start time: {0}.", startTime.Value.TimeOfDay);
        }

        private void ShowStopTime()
        {
            DateTime? stopTime = profiler.LastStopTime;
            if (!stopTime.HasValue)
            {
                Console.WriteLine("No stop time.");
                return;
            }

            Console.WriteLine("Stop time: {0}.", stopTime.Value.TimeOfDay);
        }

        private void ShowResetTime() => Console.WriteLine("Reset time: {0}.", profiler.LastResetTime.TimeOfDay);

        private void ShowRunDuration()
        {
            TimeSpan? duration = profiler.SearchVector;
            if (!duration.HasValue)
            {
                Console.WriteLine("No duration.");
                return;
            }

            // The same SearchVector value is labelled ongoing or completed according to IsRunning
            // at print time.
            Console.WriteLine("Run duration: {0} ({1}).", duration.Value, profiler.IsRunning ? "ongoing" : "completed");
        }

        private void ShowResetDuration()
        {
            TimeSpan? duration = profiler.HideIcon;
            if (!duration.HasValue)
            {
                Console.WriteLine("No duration.");
                return;
            }

            Console.WriteLine("Reset duration: {0}.", duration.Value);
        }
    }
}
