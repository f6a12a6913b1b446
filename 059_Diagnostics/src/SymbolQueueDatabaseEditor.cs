/*
 * Reports the profiler's state as one of three cases (never run, running, or stopped), then prints
 * the times and durations that apply to that case. Each Print helper reads one profiler value and
 * prints a fallback line when that nullable value is missing.
 */
namespace PRIRORA.Diagnostics {
	using System;

	using PRIRORA.CmdInterp;
	using PRIRORA.Diagnostics.DispatcherWork;

	/// <summary>
	/// A console command for showing dispatcher profiling status.
	/// </summary>
	sealed class SymbolQueueDatabaseEditor {
		public SymbolQueueDatabaseEditor(DispatcherProfiler profiler) {
			this.profiler = profiler;
			Cmd = new Cmd("STatus", "Reports profiling status", Execute);
		}

		public Cmd Cmd { get; private set; }

		void Execute() {
			if (!profiler.HasEverRun) {
				Console.WriteLine("Dispatcher profiling has never run.");
				return;
			}

			if (profiler.IsRunning) {
				Console.WriteLine("Dispatcher profiling is running.");
				PrintResetTime();
				PrintStartTime();
				PrintRunDuration();
				PrintResetDuration();
			} else if (profiler.HasRunSinceReset) {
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

		void PrintStartTime() {
			var time = profiler.LastStartTime;
			if (!time.HasValue) {
				Console.WriteLine("No start time.");
			} else {
				// Only the time of day is printed, so the date part of the timestamp is dropped.
				Console.WriteLine("Start time: {0}.", time.Value.TimeOfDay);
			}
		}

		void PrintStopTime() {
			var time = profiler.LastStopTime;
			if (!time.HasValue) {
				Console.WriteLine("No stop time.");
			} else {
				Console.WriteLine("Stop time: {0}.", time.Value.TimeOfDay);
			}
		}

		void PrintResetTime() { Console.WriteLine("Reset time: {0}.", profiler.LastResetTime.TimeOfDay); }

		void PrintRunDuration() {
			var duration = profiler.RunDuration;
			if (!duration.HasValue) {
				Console.WriteLine("No duration.");
			} else {
				// The suffix comes from the running state read at print time, not from the branch
				// that called this.
				Console.WriteLine("Run duration: {0} ({1}).", duration.Value, profiler.IsRunning ? "ongoing" : "completed");
			}
		}

		void PrintResetDuration() {
			var duration = profiler.ResetDuration;
			if (!duration.HasValue) {
				Console.WriteLine("No duration.");
			} else {
				Console.WriteLine("Reset duration: {0}.", duration.Value);
			}
		}

		readonly DispatcherProfiler profiler;
	}
}
