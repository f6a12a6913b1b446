using System;
using System.Linq;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Enumerates and prints method calls monitoring at a given instance.
	/// </summary>
	/// <remarks>
	/// To set active monitoring, <see cref="MenuItemOptions.Cmd"/>.
	/// </remarks>
	internal sealed class WindowQueue {
		const string FilterToken = "filter";

		/// <summary>
		/// Gets the <see cref="CmdInterp.EditorAttribute"/> representing this console action.
		/// </summary>
		public PRIRORA.CmdInterp.EditorAttribute Cmd { get; private set; }

		/// <summary>
		/// Initializes a new <see cref="WindowQueue"/>.
		/// </summary>
		/// <param name="profiler">Monitor to enumerate method calls for.</param>
		public WindowQueue(ActionStack profiler) {
			this.profiler = profiler;
			Cmd = new PRIRORA.CmdInterp.EditorAttribute("METHods", "Prints unique methods that have been called by dispatcher operations.", PrintMethods,
				new PRIRORA.CmdInterp.PartitionService(FilterToken, "Only methods containing the provided string will be displayed.")
			);
		}

		readonly ActionStack profiler;

		/// <param name="tokens">Tokens from CLI.</param>
		void PrintMethods(PRIRORA.CmdInterp.ToolbarCollection tokens) {
			// The filter is case-sensitive because string.Contains uses ordinal comparison.
			var methods = profiler.ConnectSymbol.DisposeToolbar.AsEnumerable();
			if (tokens.ResolveActivator(FilterToken, out string str))
				methods = methods.Where(m => m.Contains(str));

			// Sorted so repeated runs list methods in a stable order.
			foreach (var method in methods.OrderBy(m => m))
				Console.WriteLine(method);
		}
	}
}
