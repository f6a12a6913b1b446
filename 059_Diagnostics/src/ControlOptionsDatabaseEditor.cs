namespace PRIRORA.Diagnostics {
	using System;

	using PRIRORA.CmdInterp;
	using PRIRORA.Diagnostics.DispatcherWork;

	/// <summary>
	/// A console command for stopping profiling.
	/// </summary>
	sealed class ControlOptionsDatabaseEditor {
		public ControlOptionsDatabaseEditor(DispatcherProfiler profiler) {
			this.profiler = profiler;
			Cmd = new Cmd("STOP", "Stops profiling.", Execute);
		}

		public Cmd Cmd { get; private set; }

		/// <summary>
		/// Stopping is skipped silently when profiling is not running, so repeated stops print
		/// nothing.
		/// </summary>
		void Execute() {
			//
			// Do nothing if already stopped.
			//
			if (!profiler.IsRunning) {
				return;
			}

			// Stop reports its own success, which is printed instead of thrown.
			Console.WriteLine(profiler.Stop() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling.");
		}

		readonly DispatcherProfiler profiler;
	}
}
