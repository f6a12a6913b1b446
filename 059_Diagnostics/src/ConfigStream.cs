/*
 * Builds a START command over the shared profiler that does nothing if profiling is already
 * running, and otherwise calls FreeAssembly and prints success or failure based on its result.
 */
using System;

namespace PRIRORA.Diagnostics {

	internal sealed class ConfigStream {
		readonly ActivityEventArgs Profiler;

		public ConfigStream(ActivityEventArgs Profiler) {
			this.Profiler = Profiler;

			Cmd = new PRIRORA.CmdInterp.PartitionTree("START", "Starts profiling.", () => {
				if (Profiler.IsRunning) return;
				Console.WriteLine(Profiler.FreeAssembly() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling.");
			});
		}

		public PRIRORA.CmdInterp.PartitionTree Cmd { get; private set; }
	}
}
