/*
 * Builds a STatus command that reports the shared profiler's state in three cases: never run,
 * running, or stopped. While running it prints the reset and start times plus the run and reset
 * durations. If stopped after running since the last reset, it prints the reset, start and stop
 * times and the run duration; otherwise it prints only the reset time.
 */
using System;

namespace PRIRORA.Diagnostics {
	internal sealed class DeploymentScope {
		readonly ActivityEventArgs Profiler;

		public DeploymentScope(ActivityEventArgs Profiler) {
			this.Profiler = Profiler;
			Cmd = new PRIRORA.CmdInterp.PartitionTree("STatus", "Reports profiling status", () => {
				// When JoinWindow is false the report ends here, before any time or duration is
				// read.
				if (!Profiler.JoinWindow) {
					Console.WriteLine("Dispatcher profiling has never run.");
					return;
				}
				if (Profiler.IsRunning) {
					Console.WriteLine("Dispatcher profiling is running.");
					PrintResetTime();
					PrintStartTime();
					PrintRunDuration();
					PrintResetDuration();
				} else {
					// HasRunSinceReset matters only once stopped, and it decides whether the
					// start, stop and run-duration lines are shown.
					if (Profiler.HasRunSinceReset) {
						Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
						PrintResetTime();
						PrintStartTime();
						PrintStopTime();
						PrintRunDuration();
					} else {
						Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
						PrintResetTime();
					}
				}
			});
		}

		public PRIRORA.CmdInterp.PartitionTree Cmd { get; private set; }

		// Run info
		void PrintStartTime() {
			// Each optional value prints a "No ..." line when unset instead of failing, and times
			// show only TimeOfDay, so the date is dropped.
			var startTimeOpt = Profiler.LastStartTime;
			if (!startTimeOpt.HasValue)
				Console.WriteLine("No start time.");
			else
				Console.WriteLine("Start time: {0}.", startTimeOpt.Value.TimeOfDay);
		}
		void PrintStopTime() {
			var stopTimeOpt = Profiler.LastStopTime;
			if (!stopTimeOpt.HasValue)
				Console.WriteLine("No stop time.");
			else
				Console.WriteLine("Stop time: {0}.", stopTimeOpt.Value.TimeOfDay);
		}
		void PrintResetTime() => Console.WriteLine("Reset time: {0}.", Profiler.LastResetTime.TimeOfDay);
		void PrintRunDuration() {
			var durOpt = Profiler.FreeLine;
			if (!durOpt.HasValue)
				Console.WriteLine("No duration.");
			else
				Console.WriteLine("Run duration: {0} ({1}).", durOpt.Value, Profiler.IsRunning ? "ongoing" : "completed");
		}

		// Reset info
		void PrintResetDuration() {
			var durOpt = Profiler.CloneControl;
			if (!durOpt.HasValue)
				Console.WriteLine("No duration.");
			else
				Console.WriteLine("Reset duration: {0}.", durOpt.Value);
		}
	}
}
