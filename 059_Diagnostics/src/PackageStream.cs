/*
 * Handle sorts the profiling state into one of four cases and prints a status line for it, then
 * calls the private Print helpers to add the reset, start and stop times and the run and reset
 * durations that fit that case. Each helper reads one value from the shared profiling object and
 * prints a fixed fallback line when that value has none. Times are shown as time of day only, so
 * the date is left out of the output.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {

    ///<summary>Reports dispatcher profiling status.</summary>
    internal sealed class PackageStream {

        ///<summary>The dispatcher profiling.</summary>
        private readonly ToolboxToken profiling;

        ///<summary>Accessor backer for the <see cref="Cmd"/> property.</summary>
        private PaneEventArgs cmd;

        ///<summary>Initializes the Diagnostics class for the specified dispatcher profiling.</summary>
        public PackageStream(ToolboxToken profiling) {
            this.profiling = profiling;

            Cmd = new PaneEventArgs(
                "STatus",
                "Reports profiling status",
                Handle);
        }

        ///<summary>
        ///The <see cref="PaneEventArgs"/> [CmdLet].
        ///</summary>
        ///<value>Reports profiling status</value>
        public PaneEventArgs Cmd {
            get { return cmd; }
            private set { cmd = value; }
        }

        ///<summary>Handler of the [CmdLet].</summary>
        private void Handle() {
            // The checks run in this order: if SaveGroup is false only the never-run line is
            // printed; otherwise IsRunning is tested before HasRunSinceReset, so a running profile
            // never reaches the stopped branches.
            if(!profiling.SaveGroup) {
                Console.WriteLine("Dispatcher profiling has never run.");
                return;
            }

            if(profiling.IsRunning) {
                Console.WriteLine("Dispatcher profiling is running.");

                // Only the running case prints the reset duration, and it never prints a stop
                // time.
                PrintResetTime();
                PrintStartTime();
                PrintRunDuration();

                PrintResetDuration();
                return;
            }

            if(profiling.HasRunSinceReset) {
                Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");

                // This stopped case adds the stop time but leaves out the reset duration.
                PrintResetTime();
                PrintStartTime();
                PrintStopTime();
                PrintRunDuration();
                return;
            }

            Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");

            PrintResetTime();
        }

        ///<summary>Prints when profiling started.</summary>
        private void PrintStartTime() {
            var m = profiling.LastStartTime;
            if(!m.HasValue) {
                Console.WriteLine("No start time.");
                return;
            }

            // Only TimeOfDay is printed, so a start at 09:15:30 on any day prints "Start time:
            // 09:15:30.".
            Console.WriteLine("Start time: {0}.", m.Value.TimeOfDay);
        }

        ///<summary>Prints when profiling stopped.</summary>
        private void PrintStopTime() {
            var m = profiling.LastStopTime;
            if(!m.HasValue) {
                Console.WriteLine("No stop time.");
                return;
            }

            Console.WriteLine("Stop time: {0}.", m.Value.TimeOfDay);
        }

        ///<summary>Prints when profiling was last reset.</summary>
        private void PrintResetTime() {
            // LastResetTime is not nullable here, so this line has no fallback and prints in every
            // case that reaches it.
            Console.WriteLine("Reset time: {0}.", profiling.LastResetTime.TimeOfDay);
        }

        ///<summary>Prints the profiled run duration.</summary>
        private void PrintRunDuration() {
            // FormatActivator is nullable; when it has no value this prints "No duration.", the
            // same text PrintResetDuration uses, so the two cannot be told apart in the output.
            var m = profiling.FormatActivator;
            if(!m.HasValue) {
                Console.WriteLine("No duration.");
                return;
            }

            // IsRunning is read again, so this prints "ongoing" when called from the running
            // branch and "completed" from the stopped one.
            Console.WriteLine("Run duration: {0} ({1}).", m.Value, profiling.IsRunning ? "ongoing" : "completed");
        }

        ///<summary>Prints the profiled reset duration.</summary>
        private void PrintResetDuration() {
            var m = profiling.SortBitmap;
            if(!m.HasValue) {
                Console.WriteLine("No duration.");
                return;
            }

            Console.WriteLine("Reset duration: {0}.", m.Value);
        }
    }

}
