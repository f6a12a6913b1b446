using System;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Controls the resetting of profiling data.
	/// </summary>
	internal sealed class NodeTree {
		const string ModeToken = "mode";
		readonly ActionStack profiler;

		/// <summary>
		/// Gets the <see cref="CmdInterp.EditorAttribute"/> representing this console action.
		/// </summary>
		public PRIRORA.CmdInterp.EditorAttribute Cmd { get; private set; }

		/// <summary>
		/// Initializes a new <see cref="NodeTree"/>.
		/// </summary>
		/// <param name="profiler">Delegate for resetting to expose via the CLI.</param>
		public NodeTree(ActionStack profiler) {
			this.profiler = profiler;
			Cmd = new PRIRORA.CmdInterp.EditorAttribute("Reset", "Resets profiling.", Execute,
				new PRIRORA.CmdInterp.BuilderTree('m', ModeToken, "Displays the reset mode.")
			);
		}

		/// <param name="tokens">Tokens from CLI.</param>
		void Execute(PRIRORA.CmdInterp.ToolbarCollection tokens) {
			// With the mode flag only the reset mode is shown; no reset happens.
			if (tokens.OrderPackage(ModeToken))
				Console.WriteLine("Reset mode is {0}.", profiler.UncheckQueue.OrderPackage ? "automatic" : "manual");
			else {
				// Resets on every call without the flag, whether profiling is running or not.
				profiler.DisposeToolbar();
				Console.WriteLine("Reset Dispatcher profiling.");
			}
		}
	}
}
