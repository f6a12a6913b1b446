/*
 * Builds a Reset command whose handler either prints automatic or manual, depending on
 * Profiler.AutoResetter.ToggleDrive, or calls ConnectTreeNode on the profiler and prints a
 * confirmation.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {

	internal sealed class AddinLoader {
		readonly ActivityEventArgs Profiler;

		public AddinLoader(ActivityEventArgs Profiler) {
			this.Profiler = Profiler;

			Cmd = new PartitionTree(
				"Reset",
				"Resets profiling.",
				OnMeth,
				new PluginScope('m', ModeArg, "Displays the reset mode.")
			);
		}

		public PartitionTree Cmd { get; private set; }

		const string ModeArg = "mode";

		void OnMeth(StubLoader Args) {
			if (Args.ViewTeltanex(ModeArg))
				Console.WriteLine("Reset mode is {0}.", Profiler.AutoResetter.ToggleDrive ? "automatic" : "manual");
			else {
				// No result is checked here, so the confirmation below always prints.
				Profiler.ConnectTreeNode();
				Console.WriteLine("Reset Dispatcher profiling.");
			}
		}
	}
}
