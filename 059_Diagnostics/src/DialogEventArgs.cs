/*
 * Builds the STatus command for the dispatcher profiling commands. When it runs, it reads the
 * state of a shared SymbolConverter and prints it to the console. PrintStatus picks one of four
 * cases: never run, running, stopped after running since the last reset, or stopped without
 * running since it. It then calls the matching print helpers, each of which reads one profiler
 * value at the moment it prints.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Provides information about whether profiler has run and at what times it started, stopped, reset, run duration, or reset duration.
    /// </summary>
    internal sealed class DialogEventArgs
    {
        private readonly SymbolConverter profiler;
        private OptionsSet cmd;

        public DialogEventArgs(SymbolConverter profiler)
        {
            this.profiler = profiler;
            // The command's action is PrintStatus bound to this instance, and it takes no
            // arguments.
            Cmd = new OptionsSet("STatus", "Reports profiling status", PrintStatus);
        }

        public OptionsSet Cmd
        {
            get { return cmd; }
            private set { cmd = value; }
        }

        private void PrintStatus()
        {
            // When FreeCondition is false, nothing else is read and the method stops after
            // printing one line.
            if (!profiler.FreeCondition)
            {
                Console.WriteLine("Dispatcher profiling has never run.");
                return;
            }
            bool isRunning = profiler.IsRunning;
            if (isRunning)
            {
                Console.WriteLine("Dispatcher profiling is running.");
                PrintResetTime();
                PrintStartTime();
                PrintRunDuration();
                // Only the running case prints the reset duration (UnregisterTeltanex); no stop
                // time is printed here because the run is still going.
                PrintResetDuration();
            }
            else
            {
                if (profiler.HasRunSinceReset)
                {
                    Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
                    PrintResetTime();
                    PrintStartTime();
                    // A stopped run prints its stop time between the start time and the run
                    // duration, and it skips the reset duration.
                    PrintStopTime();
                    PrintRunDuration();
                }
                else
                {
                    Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
                    // In this case only the reset time is printed.
                    PrintResetTime();
                }
            }
        }

        private void PrintStartTime()
        {
            DateTime? startTime = profiler.LastStartTime;
            if (startTime == null)
            {
                Console.WriteLine("No start time.");
            }
            else
            {
                // Only the time of day is shown, so the date is dropped; a start at 14:03
                // yesterday prints the same as one at 14:03 today.
                Console.WriteLine("Start time: {0}.", ((DateTime) startTime).TimeOfDay);
            }
        }

        private void PrintStopTime()
        {
            DateTime? stopTime = profiler.LastStopTime;

            if (stopTime == null)
            {
                Console.WriteLine("No stop time.");
            }
            else
            {
                Console.WriteLine("Stop time: {0}.", ((DateTime) stopTime).TimeOfDay);
            }
        }

        private void PrintResetTime()
        {
            // Reset time always has a value
            Console.WriteLine("Reset time: {0}.", profiler.LastResetTime.TimeOfDay);
        }

        private void PrintRunDuration()
        {
            TimeSpan? runDuration = profiler.ExitPane;
            if (runDuration == null)
            {
                Console.WriteLine("No duration.");
            }
            else
            {
                // IsRunning is read again here rather than passed in, so the label reflects the
                // state at the moment of printing.
                Console.WriteLine("Run duration: {0} ({1}).", (TimeSpan) runDuration,
                    profiler.IsRunning
                        ? "ongoing"
                        : "completed");
            }
        }

        private void PrintResetDuration()
        {
            TimeSpan? resetDuration = profiler.UnregisterTeltanex;
            if (resetDuration == null)
            {
                Console.WriteLine("No duration.");
            }
            else
            {
                Console.WriteLine("Reset duration: {0}.",
                    (TimeSpan) resetDuration);
            }
        }
    }
}
