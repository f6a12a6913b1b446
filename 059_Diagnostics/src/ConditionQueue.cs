/*
 * Prints a dispatcher profiler's state to the console as the "STatus" command. PrintStatus checks
 * the profiler's flags in a fixed order to pick one of four states: never started, running,
 * stopped after a run since the last reset, or stopped with no run since the reset. It then calls
 * the print helpers for that state, which read times and durations straight from the profiler.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {
	/// <summary>Profiler sub-command for displaying the profiling status.</summary>
	internal sealed class ConditionQueue {
		private readonly EmulatorManager profiler;

		/// <summary>Creates a new profiler sub-command.</summary>
		/// <param name="profiler">Dispatcher profiler to control.</param>
		public ConditionQueue(EmulatorManager profiler) {
			this.profiler = profiler;
			this.Cmd = new TeltanexScope("STatus", "Reports profiling status", this.PrintStatus);
		}

		/// <summary>Gets the command for this profiler sub-command.</summary>
		public TeltanexScope Cmd { get; private set; }

		private void PrintStatus() {
			// ProcessSolution is true once LastStartTime has been set, so this branch catches a
			// profiler that was never started. It is tested first so such a profiler does not
			// reach the last branch.
			if(!this.profiler.ProcessSolution) {
				Console.WriteLine("Dispatcher profiling has never run.");
			} else if(this.profiler.IsRunning) {
				Console.WriteLine("Dispatcher profiling is running.");
				this.PrintResetTime();
				this.PrintStartTime();
				this.PrintRunDuration();
				this.PrintResetDuration();
			} else if(this.profiler.HasRunSinceReset) {
				Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
				this.PrintResetTime();
				this.PrintStartTime();
				this.PrintStopTime();
				this.PrintRunDuration();
			} else {
				Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
				this.PrintResetTime();
			}
		}

		private void PrintStartTime() {
			DateTime? startTime = this.profiler.LastStartTime;
			if(!startTime.HasValue) {
				Console.WriteLine("No start time.");
			} else {
				// TimeOfDay drops the date, so a run that began on an earlier day prints only its
				// clock time.
				Console.WriteLine("Start time: {0}.", startTime.Value.TimeOfDay);
			}
		}

		private void PrintStopTime() {
			DateTime? stopTime = this.profiler.LastStopTime;
			if(!stopTime.HasValue) {
				Console.WriteLine("No stop time.");
			} else {
				Console.WriteLine("Stop time: {0}.", stopTime.Value.TimeOfDay);
			}
		}

		private void PrintResetTime() {
			Console.WriteLine("Reset time: {0}.", this.profiler.LastResetTime.TimeOfDay);
		}

		private void PrintRunDuration() {
			// CopyBookmark is the stop time minus the start time, or now minus the start time
			// while running. For example, a run started at 10:00:00 and read at 10:00:05 prints
			// 00:00:05 (ongoing).
			TimeSpan? duration = this.profiler.CopyBookmark;
			if(!duration.HasValue) {
				Console.WriteLine("No duration.");
			} else {
				Console.WriteLine("Run duration: {0} ({1}).", duration.Value, (this.profiler.IsRunning ? "ongoing" : "completed"));
			}
		}

		private void PrintResetDuration() {
			TimeSpan? duration = this.profiler.AttachConfig;
			if(!duration.HasValue) {
				Console.WriteLine("No duration.");
			} else {
				Console.WriteLine("Reset duration: {0}.", duration.Value);
			}
		}
	}
}
