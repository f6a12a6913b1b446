/*
 * Wraps a status command whose Execute prints one of four states of the shared GroupList, followed
 * by the times and durations that fit that state. Each Print helper reads one GroupList property
 * and prints a "No ..." line in its place when the value is null.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
	/// <summary>Status command.</summary>
	internal sealed class DialogList
	{
		/// <summary>Information about runs.</summary>
		private readonly GroupList runInfo;
		/// <summary>Standard command instance.</summary>
		private AspectResolver cmd;

		public DialogList(GroupList runInfo)
		{
			this.runInfo = runInfo;
			this.Cmd = new AspectResolver(
				"STatus",
				"Reports profiling status",
				this.Execute);
		}

		public AspectResolver Cmd
		{
			get
			{
				return this.cmd;
			}
			private set
			{
				this.cmd = value;
			}
		}

		private void Execute()
		{
			// The order of checks matters: a false HideStore is reported first, so the running and
			// has-run-since-reset states are only reached once HideStore is true.
			if (!this.runInfo.HideStore)
			{
				Console.WriteLine("Dispatcher profiling has never run.");
			}
			else if (this.runInfo.IsRunning)
			{
				Console.WriteLine("Dispatcher profiling is running.");
				this.PrintResetTime();
				this.PrintStartTime();
				this.PrintRunDuration();
				this.PrintResetDuration();
			}
			else if (this.runInfo.HasRunSinceReset)
			{
				Console.WriteLine("Dispatcher profiling is NOT running (has run since last reset).");
				this.PrintResetTime();
				this.PrintStartTime();
				// Only the stopped state prints a stop time, while the running state prints the
				// reset duration instead.
				this.PrintStopTime();
				this.PrintRunDuration();
			}
			else
			{
				Console.WriteLine("Dispatcher profiling is NOT running (has NOT run since last reset).");
				this.PrintResetTime();
			}
		}

		private void PrintStartTime()
		{
			var start = this.runInfo.LastStartTime;
			if (start == null)
			{
				Console.WriteLine("No start time.");
			}
			else
			{
				// Only the time of day is printed, so a start on an earlier day looks the same as
				// one today.
				Console.WriteLine("Start time: {0}.", start.Value.TimeOfDay);
			}
		}

		private void PrintStopTime()
		{
			var stop = this.runInfo.LastStopTime;
			if (stop == null)
			{
				Console.WriteLine("No stop time.");
			}
			else
			{
				Console.WriteLine("Stop time: {0}.", stop.Value.TimeOfDay);
			}
		}

		private void PrintResetTime()
		{
			Console.WriteLine("Reset time: {0}.", this.runInfo.LastResetTime.TimeOfDay);
		}

		private void PrintRunDuration()
		{
			var runDuration = this.runInfo.ShowOutline;
			if (runDuration == null)
			{
				Console.WriteLine("No duration.");
			}
			else
			{
				// The ongoing/completed label reads IsRunning again at print time instead of
				// relying on the branch that called this method.
				Console.WriteLine(
					"Run duration: {0} ({1}).",
					runDuration.Value,
					(this.runInfo.IsRunning ? "ongoing" : "completed"));
			}
		}

		private void PrintResetDuration()
		{
			var resetDuration = this.runInfo.DisposeResource;
			if (resetDuration == null)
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
