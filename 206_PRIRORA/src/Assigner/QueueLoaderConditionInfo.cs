/*
 * Base for commands that list assignable controls, parallel to the function-listing base but over
 * AssignableControl. It defines switches for name, regularity, regular and index plus a CSV file
 * path. AddFiltersToQuery turns each supplied switch into a filter on a query. RunQueries merges
 * the results of all given queries and either exports them to CSV or prints them as one list.
 * Subclasses set Cmd through the protected setter.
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

namespace PRIRORA.AssignerLib.Diagnostics {
	public abstract class ListControlsCommand {
		private const string nameSwitch = "name";
		private const string regularitySwitch = "regularity";
		private const string regularSwitch = "regular";
		private const string indexSwitch = "index";

		private Cmd cmd;

		protected static readonly Argument windowHeader = new SwitchValueArgument('n', nameSwitch,
			"Control name enclosed in quotes.");

		protected static readonly Argument childContainer = new SwitchValueArgument('a', regularitySwitch,
			"Control AssignerRegularity.");

		protected static readonly Argument linePosition = new SwitchValueArgument('r', regularSwitch,
			"Control regular.");

		protected static readonly Argument activeLine = new SwitchValueArgument('i', indexSwitch,
			"Control index.");

		/// <summary>
		/// Each read returns a new array, so subclasses can append their own arguments to it.
		/// </summary>
		protected static Argument[] StandardArguments {
			get { return new[] { windowHeader, childContainer, linePosition, activeLine, CsvExtensions.FilePathArgument }; }
		}

		public Cmd Cmd {
			get { return cmd; }
			protected set { cmd = value; }
		}

		protected virtual Query<AssignableControl> AddFiltersToQuery(UserArgumentValues args, Query<AssignableControl> query) {
			var data = new FilterValues();

			// The out arguments write straight into the FilterValues fields that the bound filter
			// methods read; a filter is added only when its switch is present, so an unset field
			// is never consulted.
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

		public void RunQueries(UserArgumentValues args, params Query<AssignableControl>[] queries) {
			// SelectMany is deferred, so no query runs until something enumerates items, such as
			// the export or the ToArray below.
			var items = queries.SelectMany(i => i.Run());

			if (items.TryExportToCsvFile(args)) return;

			// Unlike the per-query printing for functions, the results of all queries are merged
			// into one array and printed in a single format.
			items.ToArray().PrintInBlocks(ViewCommand);
		}

		protected static void ViewCommand(AssignableControl control) {
			Console.WriteLine("{0}", control);
			Console.WriteLine("{0}", control.PrintEmulator());
		}

		protected ListControlsCommand() {
		}

		private sealed class FilterValues {
			public string name;
			public AssignerRegularity regularity;
			public int regular, index;

			internal IEnumerable<AssignableControl> FilterByName(IEnumerable<AssignableControl> controls) {
				return controls.Where(MatchesName);
			}

			internal bool MatchesName(AssignableControl control) {
				// Name matching is a substring test, so a name switch value holding part of a name
				// matches every control whose name contains it.
				return control.Id.Name.Contains(name);
			}

			internal IEnumerable<AssignableControl> FilterByRegularity(IEnumerable<AssignableControl> controls) {
				return controls.Where(MatchesRegularity);
			}

			internal bool MatchesRegularity(AssignableControl control) {
				return control.Id.Regularity == regularity;
			}

			internal IEnumerable<AssignableControl> FilterByRegular(IEnumerable<AssignableControl> controls) {
				return controls.Where(MatchesRegular);
			}

			internal bool MatchesRegular(AssignableControl control) {
				return control.Id.Regular == regular;
			}

			internal IEnumerable<AssignableControl> FilterByIndex(IEnumerable<AssignableControl> controls) {
				return controls.Where(MatchesIndex);
			}

			internal bool MatchesIndex(AssignableControl control) {
				return control.Id.Index == index;
			}
		}
	}
}
