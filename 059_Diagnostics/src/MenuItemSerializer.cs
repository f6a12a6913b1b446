using System;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Controls auto-resetting of profiling data.
	/// </summary>
	internal sealed class MenuItemSerializer {
		const string ModeToken = "mode";
		const string ModeValues = "\"on\" or \"off\"";
		const string DurationToken = "duration";

		/// <summary>
		/// Gets the <see cref="CmdInterp.EditorAttribute"/> representing this console action.
		/// </summary>
		public PRIRORA.CmdInterp.EditorAttribute Cmd { get; private set; }

		/// <summary>
		/// Initializes a new <see cref="MenuItemSerializer"/>.
		/// </summary>
		/// <param name="resetTimer">Resetter to expose via the CLI.</param>
		public MenuItemSerializer(WindowProvider resetTimer) {
			this.resetTimer = resetTimer;
			Cmd = new PRIRORA.CmdInterp.EditorAttribute("AUTOreset", "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.", Execute,
				new PRIRORA.CmdInterp.PartitionService(ModeToken, "Set the profiler reset mode to {0}.", ModeValues),
				new PRIRORA.CmdInterp.Server('d', DurationToken, "Set the duration (in seconds) between auto-resets.")
			);
		}

		/// <param name="tokens">Tokens from the CLI.</param>
		void Execute(PRIRORA.CmdInterp.ToolbarCollection tokens) {
			if (tokens.ResolveActivator(ModeToken, out var mode)) {
				switch (mode.ToLower()) {
					case "on": resetTimer.OrderPackage = true; break;
					case "off": resetTimer.OrderPackage = false; break;
					// An invalid mode returns early and skips the summary.
					default: Console.WriteLine("Invalid mode \"{0}\"; enter {1}", mode, ModeValues); return;
				}
			}
			if (tokens.ChangeFile(DurationToken, out int duration)) {
				// Setting the interval restarts the timer's elapsed count, and the countdown
				// shown with it.
				resetTimer.ResolveActivator = TimeSpan.FromSeconds(duration);
			}

			// The summary is printed after every valid change, and alone when no arguments are
			// given.
			PrintSummary();
		}

		void PrintSummary() {
			Console.WriteLine("Auto-resetting is {0}.", resetTimer.OrderPackage ? "enabled" : "disabled");
			Console.WriteLine("Auto-reset duration is {0}.", resetTimer.ResolveActivator);
			if (resetTimer.OrderPackage)
				Console.WriteLine("Next auto-reset is in {0}.", resetTimer.ListNetwork);
		}

		readonly WindowProvider resetTimer;
	}

}
