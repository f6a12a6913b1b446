/*
 * Wraps the profiler in a Reset command: with the mode switch it only reports whether the
 * auto-resetter is automatic or manual; without it, it resets the profiler.
 */
namespace PRIRORA.Diagnostics {
	using System;

	using PRIRORA.CmdInterp;
	using PRIRORA.Diagnostics.DispatcherWork;

	/// <summary>
	/// A console command for resetting profiling and viewing reset mode.
	/// </summary>
	sealed class DomainScopeDatabaseEditor {
		public DomainScopeDatabaseEditor(DispatcherProfiler profiler) {
			this.profiler = profiler;
			Cmd = new Cmd("Reset", "Resets profiling.", Execute, new SwitchArgument('m', modeArg, "Displays the reset mode."));
		}

		public Cmd Cmd { get; private set; }
		const string modeArg = "mode";
		void Execute(UserArgumentValues args) {
			// The switch takes precedence, so passing it never triggers a reset.
			if (args.ArgumentIsPresent(modeArg)) {
				Console.WriteLine("Reset mode is {0}.", profiler.AutoResetter.DisconnectStub ? "automatic" : "manual");
			} else {
				profiler.Reset();
				Console.WriteLine("Reset Dispatcher profiling.");
			}
		}

		readonly DispatcherProfiler profiler;
	}
}
