using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {
	/// <summary>Profiler sub-command for listing the methods called by dispatcher operations.</summary>
	internal sealed class DockingPaneConverter {
		private const string FilterArgName = "filter";

		private readonly EmulatorManager profiler;

		/// <summary>Creates a new profiler sub-command.</summary>
		/// <param name="profiler">Dispatcher profiler to control.</param>
		public DockingPaneConverter(EmulatorManager profiler) {
			this.profiler = profiler;
			this.Cmd = new TeltanexScope("METHods", "Prints unique methods that have been called by dispatcher operations.", this.PrintMethods, new PathHelper(DockingPaneConverter.FilterArgName, "Only methods containing the provided string will be displayed.", new object[0]));
		}

		/// <summary>Gets the command for this profiler sub-command.</summary>
		public TeltanexScope Cmd { get; private set; }

		private void PrintMethods(IconDesigner args) {
			// The method log exposes its recorded names through ResolveDockingPane; the cast
			// assumes it holds strings.
			IEnumerable<string> methods = ((IEnumerable<string>)this.profiler.ProcessNetwork.ResolveDockingPane).AsEnumerable();
			string filter;
			// Without the filter argument every recorded method is printed; the match is
			// case-sensitive.
			if(args.QuoteOptions(DockingPaneConverter.FilterArgName, out filter)) {
				methods = methods.Where(item => item.Contains(filter));
			}
			// Sorted so repeated runs list methods in a stable order.
			foreach(string method in methods.OrderBy(item => item)) {
				Console.WriteLine(method);
			}
		}
	}
}
