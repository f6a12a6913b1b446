/*
 * Builds a STOP command that does nothing unless profiling is running, then calls ProcessSymbol
 * and prints whether stopping succeeded or failed.
 */
using System;

namespace PRIRORA.Diagnostics {

	internal sealed class TreeNodeEditor {
		readonly ActivityEventArgs Profiler;

		public TreeNodeEditor(ActivityEventArgs Profiler) {
			this.Profiler = Profiler;
			Cmd = new PRIRORA.CmdInterp.PartitionTree("STOP", "Stops profiling.", () => {
				if (!Profiler.IsRunning) return;
				Console.WriteLine(Profiler.ProcessSymbol() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling.");
			});
		}

		public PRIRORA.CmdInterp.PartitionTree Cmd { get; private set; }
	}
}
