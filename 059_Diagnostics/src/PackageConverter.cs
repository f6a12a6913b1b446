/*
 * Wraps a profiler in a STOP console command. Its handler stops the profiler and prints whether
 * the stop succeeded.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics {
	sealed class PackageConverter {
		readonly DispatcherProfiler profiler;

		public PackageConverter(DispatcherProfiler profiler)
        {
			this.profiler = profiler;
			Cmd = new Cmd("STOP", "Stops profiling.", StopProfiling);
		}

		public Cmd Cmd { get; private set; }

		void StopProfiling() {
			// If the profiler is not running, nothing is printed.
			if (!profiler.IsRunning) {
				return;
			}
			Console.WriteLine(profiler.Stop() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling.");
		}
	}
}
