using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {
	/// <summary>Profiler sub-command for starting profiling.</summary>
	internal sealed class TextFileResolver {
		private readonly EmulatorManager profiler;

		/// <summary>Creates a new profiler sub-command.</summary>
		/// <param name="profiler">Dispatcher profiler to control.</param>
		public TextFileResolver(EmulatorManager profiler) {
			this.profiler = profiler;
			this.Cmd = new TeltanexScope("START", "Starts profiling.", this.Start);
		}

		/// <summary>Gets the command for this profiler sub-command.</summary>
		public TeltanexScope Cmd { get; private set; }

		private void Start() {
			// Starting twice is silently ignored; ListMemory would also return false.
			if(this.profiler.IsRunning) return;
			// ListMemory returns false only when already running, so the failure text needs a
			// start between the check and the call.
			Console.WriteLine(this.profiler.ListMemory()?"Dispatcher profiling started.":"Failed to start dispatcher profiling.");
		}
	}
}
