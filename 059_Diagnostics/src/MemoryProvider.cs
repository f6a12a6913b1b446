using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {
	/// <summary>Profiler sub-command for stopping profiling.</summary>
	internal sealed class MemoryProvider {
		private readonly EmulatorManager profiler;

		/// <summary>Creates a new profiler sub-command.</summary>
		/// <param name="profiler">Dispatcher profiler to control.</param>
		public MemoryProvider(EmulatorManager profiler) {
			this.profiler = profiler;
			this.Cmd = new TeltanexScope("STOP", "Stops profiling.", this.Stop);
		}

		/// <summary>Gets the command for this profiler sub-command.</summary>
		public TeltanexScope Cmd { get; private set; }

		private void Stop() {
			// Stopping while stopped prints nothing rather than a failure message.
			if(!this.profiler.IsRunning) return;
			// SplitStub returns false only when not running.
			Console.WriteLine(this.profiler.SplitStub()?"Dispatcher profiling stopped.":"Failed to stop dispatcher profiling.");
		}
	}
}
