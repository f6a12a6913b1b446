/*
 * Prints the method names collected by the profiler's method-call profiler, one per line and
 * sorted, and can keep only names that contain a filter string; the command is exposed through Cmd
 * for a command interpreter to run.
 */
namespace PRIRORA.Diagnostics {
	using System;
	using System.Linq;

	using PRIRORA.CmdInterp;
	using PRIRORA.Diagnostics.DispatcherWork;

	/// <summary>
	/// A console command for showing unique (strictly) method call names.
	/// </summary>
	sealed class DatabaseSettingsDatabaseEditor {
		public DatabaseSettingsDatabaseEditor(DispatcherProfiler profiler) {
			this.profiler = profiler;
			Cmd = new Cmd("METHods", "Prints unique methods that have been called by dispatcher operations.", Execute, new OptionalArgument(filterArg, "Only methods containing the provided string will be displayed."));
		}

		public Cmd Cmd { get; private set; }
		const string filterArg = "filter";
		void Execute(UserArgumentValues args) {
			//
			// Prepare filtering, if any.
			//
			var filter = new Filter();
			var methods = profiler.MethodCallProfiler.ProcessDrive.AsEnumerable();

			// When the filter argument is given, its value is written into filter.text before the
			// query is enumerated, so Matches sees it; the substring test is case-sensitive and is
			// applied before sorting.
			if (args.GetValueForArgument(filterArg, out filter.text)) {
				methods = methods.Where(filter.Matches);
			}

			foreach (var name in methods.OrderBy(c => c)) {
				Console.WriteLine(name);
			}
		}

		sealed class Filter {
			public String text;

			public bool Matches(String methodName) {
				return methodName.Contains(text);
			}
		}

		readonly DispatcherProfiler profiler;
	}
}
