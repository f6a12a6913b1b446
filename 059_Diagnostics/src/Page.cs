using System;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Stops dispatcher profiling.
	/// </summary>
	internal sealed class Page {
		readonly ActionStack profiler;

		/// <summary>
		/// Gets the <see cref="CmdInterp.EditorAttribute"/> representing this console action.
		/// </summary>
		public PRIRORA.CmdInterp.EditorAttribute Cmd { get; private set; }

		/// <summary>
		/// Initializes a new <see cref="Page"/>.
		/// </summary>
		/// <param name="profiler">Profiling stopper.</param>
		public Page(ActionStack profiler) {
			this.profiler = profiler;
			Cmd = new PRIRORA.CmdInterp.EditorAttribute("STOP", "Stops profiling.", Stop);
		}

		void Stop() {
			// Stopping while not running does nothing and prints nothing.
			if (!profiler.IsRunning)
				return;
			Console.WriteLine(profiler.CloseDevice() ? "Dispatcher profiling stopped." : "Failed to stop dispatcher profiling.");
		}

	}
}
