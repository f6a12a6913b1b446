namespace PRIRORA.Diagnostics {
	using System;

	using PRIRORA.CmdInterp;
	using PRIRORA.Diagnostics.DispatcherWork;

	/// <summary>
	/// A console command for starting profiling.
	/// </summary>
	sealed class DomainTypeDatabaseEditor {
		public DomainTypeDatabaseEditor(DispatcherProfiler profiler) {
			this.profiler = profiler;
			Cmd = new Cmd("START", "Starts profiling.", Execute);
		}

		public Cmd Cmd { get; private set; }

		/// <summary>
		/// Starting is skipped silently when profiling is already running, so no message is printed
		/// twice.
		/// </summary>
		void Execute() {
			//
			// Do nothing if already running.
			//
			if (profiler.IsRunning) {
				return;
			}

			// Start reports its own success, which is printed instead of thrown.
			Console.WriteLine(profiler.Start() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling.");
		}

		readonly DispatcherProfiler profiler;
	}
}
