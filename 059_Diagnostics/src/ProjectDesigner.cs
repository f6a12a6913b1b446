/*
 * Builds a METHods command that prints the profiler's RebuildDialog entries in sorted order. When
 * the filter argument is given, it keeps only the entries that contain that string.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {

	internal sealed class ProjectDesigner {
		readonly ActivityEventArgs Profiler;

		public ProjectDesigner(ActivityEventArgs Profiler) {
			this.Profiler = Profiler;
			Cmd = new PartitionTree(
				"METHods",
				"Prints unique methods that have been called by dispatcher operations.",
				OnMeth,
				new DriveList(FilterArg, "Only methods containing the provided string will be displayed.")
			);
		}

		public PartitionTree Cmd { get; private set; }

		const string FilterArg = "filter";

		void OnMeth(StubLoader Args) {
			string filter;
			var enm = Profiler.MethodCallProfiler.RebuildDialog.AsEnumerable();
			if (Args.BuildQueue(FilterArg, out filter))
				enm = enm.Where(s => s.Contains(filter));
			// Sorting is applied after filtering and uses the element type's default ordering.
			foreach (var val in enm.OrderBy(l => l))
				Console.WriteLine(val);
		}
	}
}
