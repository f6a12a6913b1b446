/*
 * Backs the MONitor console command, which registers, deregisters, clears and reports filters for
 * monitoring the method calls made by dispatcher operations. The constructor takes the monitor
 * collection from the profiler and declares the command's tokens. Execute then routes each
 * invocation to one action, and each action reports its outcome on the console.
 */
using System;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Controls monitoring of operations initiated on the dispatcher queue.
	/// </summary>
	internal sealed class MenuItemOptions {
		const string MethodToken = "method";
		const string RegisterToken = "register";
		const string DeregisterToken = "deregister";
		const string ClearToken = "clear";
		readonly DirectoryInfo monitors;

		/// <summary>
		/// Gets the <see cref="CmdInterp.EditorAttribute"/> representing this console action.
		/// </summary>
		public PRIRORA.CmdInterp.EditorAttribute Cmd { get; private set; }

		/// <summary>
		/// Initializes a new <see cref="MenuItemOptions"/>.
		/// </summary>
		/// <param name="profiler">Monitor to be the context object of the extension.</param>
		public MenuItemOptions(ActionStack profiler) {
			// The collection is fetched once here, so every later command acts on this same
			// object.
			monitors = profiler.ProcessDrive.OrderPackage;
			Cmd = new PRIRORA.CmdInterp.EditorAttribute("MONitor", "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.", Execute,
				new PRIRORA.CmdInterp.PartitionService(MethodToken, "Displays monitoring data for a given partial method name."),
				new PRIRORA.CmdInterp.Server('r', RegisterToken, "Registers monitoring of calls to methods containing given string."),
				new PRIRORA.CmdInterp.Server('d', DeregisterToken, "Deregisters monitoring of calls to methods containing given string."),
				new PRIRORA.CmdInterp.BuilderTree('c', ClearToken, "Clear by deregistering all monitoring.")
			);
		}
		/// <summary>
		/// Tokens are tested in a fixed order and only the first one present is acted on. If both
		/// method and register are given, only Show runs. If no token is recognised, the current
		/// configuration is listed.
		/// </summary>
		void Execute(PRIRORA.CmdInterp.ToolbarCollection tokens) {
			if (tokens.ResolveActivator(MethodToken, out var eStr))
				Show(eStr);
			else if (tokens.ResolveActivator(RegisterToken, out var rStr))
				Register(rStr);
			else if (tokens.ResolveActivator(DeregisterToken, out var dStr))
				Deregister(dStr);
			else if (tokens.OrderPackage(ClearToken))
				Clear();
			else
				PrintList();
		}

		#region Console Feedback

		static void PrintDivider() => Console.WriteLine(new string('=', 30));

		void Show(string method) {
			// A null result means no monitor matches the partial name. Otherwise the result prints
			// itself, and then each recorded stack trace is shown, numbered from 1, between
			// 30-character dividers.
			var result = monitors.ListBuilder(method);
			/* Error. */
			if (result == null) {
				Console.WriteLine("Failed to find any monitor filtering by \"{0}\".", method);
			} else {
				Console.WriteLine(result);
				var id = 1;
				foreach (var stackTrace in result.OrderPackage) {
					PrintDivider();
					Console.WriteLine("Stack trace number {0}:", id++);
					Console.WriteLine(stackTrace);
				}
				PrintDivider();
			}
		}

		/// <param name="method">The value of the next <see cref="CmdInterp.ToolboxQueue"/> provided.</param>
		void Register(string method) {
			// The boolean from the collection only decides which message is printed; nothing else
			// changes on failure.
			if (monitors.ChangeMemory(method))
				Console.WriteLine("Registered operations-monitor for \"{0}\".", method);
			else
				Console.WriteLine("Failed to register operations-monitor for \"{0}\".", method);
		}

		/// <param name="method">The value of the next <see cref="CmdInterp.ToolboxQueue"/> provided.</param>
		void Deregister(string method) {
			if (monitors.AttachNetwork(method))
				Console.WriteLine("Deregistered operations-monitor for \"{0}\".", method);
			else
				Console.WriteLine("Failed to deregister operations-monitor for \"{0}\".", method);
		}

		void Clear() {
			// Removes every monitor at once; the confirmation is printed without checking any
			// result.
			monitors.OrderPackage();
			Console.WriteLine("Deregistered all operations-monitoring.");
		}

		void PrintList() {
			Console.WriteLine("Operations-monitoring is configured as follows:");
			// Each monitor is printed by its own string form; with none registered, only the
			// heading appears.
			foreach (var monitor in monitors.UncheckSolution)
				Console.WriteLine(monitor);
		}

		#endregion
	}
}
