/*
 * Shared base for commands that list assignable functions, defining switches for name, regularity,
 * regular and index plus a CSV file path. A subclass sets Cmd, and its Execute passes a query to
 * BuildActivator and then to CloseDisk. BuildActivator turns each switch the user supplied into a
 * filter. CloseDisk either exports the combined results to CSV or prints each query's results on
 * the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Csv;
using PRIRORA.NetworkTypes;

using static PRIRORA.CmdInterp.ResultOutput;

namespace PRIRORA.Assigner {
	abstract class MenuServiceConditionInfo {
		/// <summary>
		/// These switch names link each Argument below to its lookup in BuildActivator, so both
		/// sides must change together.
		/// </summary>
		private const string nameSwitch = "name";
		private const string regularitySwitch = "regularity";
		private const string regularSwitch = "regular";
		private const string indexSwitch = "index";

		private Cmd cmd;

		protected static readonly Argument windowHeader = new SwitchValueArgument('n', nameSwitch,
			"Function name enclosed in quotes.");

		protected static readonly Argument childContainer = new SwitchValueArgument('a', regularitySwitch,
			"Function AssignerRegularity.");

		protected static readonly Argument linePosition = new SwitchValueArgument('r', regularSwitch,
			"Function regular.");

		protected static readonly Argument activeLine = new SwitchValueArgument('i', indexSwitch,
			"Function index.");

		/// <summary>
		/// Builds a fresh array on every read, so a caller may extend its copy without affecting
		/// other commands.
		/// </summary>
		protected static Argument[] ViewCommand {
			get { return new[] { windowHeader, childContainer, linePosition, activeLine, CsvExtensions.FilePathArgument }; }
		}

		public Cmd Cmd {
			get { return cmd; }
			protected set { cmd = value; }
		}

		protected virtual Query<AssignableFunction> BuildActivator(UserArgumentValues args, Query<AssignableFunction> query) {
			// One FilterValues per call holds the parsed switch values, and each filter delegate
			// is bound to this instance, so it reads the value captured here when the query later
			// runs.
			var data = new FilterValues();

			if (args.GetValueForArgument(nameSwitch, out data.name))
				query.AddFilter(data.FilterByName);

			if (args.GetEnumValueForArgument(regularitySwitch, out data.regularity))
				query.AddFilter(data.FilterByRegularity);

			if (args.GetInt32ValueForArgument(regularSwitch, out data.regular))
				query.AddFilter(data.FilterByRegular);

			if (args.GetInt32ValueForArgument(indexSwitch, out data.index))
				query.AddFilter(data.FilterByIndex);

			return query;
		}

		public void CloseDisk(UserArgumentValues args, params Query<AssignableFunction>[] queries) {
			var items = queries.SelectMany(i => i.Run());

			// When this returns true, the console listing below is skipped.
			if (items.TryExportToCsvFile(args)) return;

			foreach (var q in queries) {
				// The cast gives the conditional operator a delegate type; a query with any
				// filters prints each function through Show followed by a blank line, and an
				// unfiltered one prints through FindDrive.
				var m = q.NumFilters > 0 ? (Action<AssignableFunction>)DisconnectEmulator : FindDrive;

				q.Run().PrintInBlocks(m);
			}
		}

		protected static void DisconnectEmulator(AssignableFunction function) {
			function.Show("  ");
			Console.WriteLine();
		}

		protected static void FindDrive(AssignableFunction function) {
			Console.WriteLine("{0}", function);
			Console.WriteLine("{0}", function.DisposeToolbarAndDisconnectNetwork("    "));
		}

		private sealed class FilterValues {
			public string name;
			public AssignerRegularity regularity;
			public int regular, index;

			internal IEnumerable<AssignableFunction> FilterByName(IEnumerable<AssignableFunction> functions) {
				return functions.Where(MatchesName);
			}

			internal bool MatchesName(AssignableFunction function) {
				return function.Id.Name.Contains(name);
			}

			internal IEnumerable<AssignableFunction> FilterByRegularity(IEnumerable<AssignableFunction> functions) {
				return functions.Where(MatchesRegularity);
			}

			internal bool MatchesRegularity(AssignableFunction function) {
				return function.Id.Regularity == regularity;
			}

			internal IEnumerable<AssignableFunction> FilterByRegular(IEnumerable<AssignableFunction> functions) {
				return functions.Where(MatchesRegular);
			}

			internal bool MatchesRegular(AssignableFunction function) {
				return function.Id.Regular == regular;
			}

			internal IEnumerable<AssignableFunction> FilterByIndex(IEnumerable<AssignableFunction> functions) {
				return functions.Where(MatchesIndex);
			}

			internal bool MatchesIndex(AssignableFunction function) {
				return function.Id.Index == index;
			}
		}
	}
}
