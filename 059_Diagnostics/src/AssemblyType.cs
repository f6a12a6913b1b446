using System;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Starts dispatcher profiling.
	/// </summary>
	internal sealed class AssemblyType {
		readonly ActionStack profiler;

		/// <summary>
		/// Gets the <see cref="CmdInterp.EditorAttribute"/> representing this console action.
		/// </summary>
		public PRIRORA.CmdInterp.EditorAttribute Cmd { get; private set; }

		/// <summary>
		/// Initializes a new <see cref="AssemblyType"/>.
		/// </summary>
		/// <param name="profiler">Profiling starter.</param>
		public AssemblyType(ActionStack profiler) {
			this.profiler = profiler;
			Cmd = new PRIRORA.CmdInterp.EditorAttribute("START", "Starts profiling.", Start);
		}

		void Start() {
			// Starting while already running does nothing and prints nothing.
			if (profiler.IsRunning)
				return;
			Console.WriteLine(profiler.EnableDatabase() ? "Dispatcher profiling started." : "Failed to start dispatcher profiling.");
		}
	}
}
