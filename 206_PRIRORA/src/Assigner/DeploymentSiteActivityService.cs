/*
 * Provides the shared base for console commands that list AssignableFunction results, applying the
 * same four-switch filtering as the control listing. RunQueries first tries to export every
 * query's results to a CSV file. If no export happens, it prints each query separately and picks
 * the printer per query: queries that carry filters use the indented Show form, while unfiltered
 * ones print the text form plus a DeleteRegistry line. Subclasses set Cmd and should call
 * AddFiltersToQuery before RunQueries, because the choice of printer depends on the filter count.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Csv;
using System;
using PRIRORA.NetworkTypes;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib.Diagnostics
{
	public abstract class ListFunctionsCommand
	{
		/// <summary>
		/// The long names must match the constants below, because values are read back by those
		/// names.
		/// </summary>
		protected static readonly Argument
			managerList = new SwitchValueArgument('n', "name", "Function name enclosed in quotes."),
			dataInitialized = new SwitchValueArgument('a', "regularity", "Function AssignerRegularity."),
			currentFilter = new SwitchValueArgument('r', "regular", "Function regular."),
			optionsInstance = new SwitchValueArgument('i', "index", "Function index.");
			
		/// <summary>
		/// Built fresh on each read, so callers may extend the array. It carries the CSV path
		/// argument so that export can locate it.
		/// </summary>
		protected static Argument[] StandardArguments { get {
			return new Argument[] {
				managerList,
				dataInitialized,
				currentFilter,
				optionsInstance,
				CsvExtensions.FilePathArgument,
			};
		}}

		/// <summary>
		/// These keys must stay equal to the switch long names declared above.
		/// </summary>
		const string
			NameArg = "name",
			RegularityArg = "regularity",
			RegularArg = "regular",
			IndexArg = "index";

		private Cmd cmd;
		public Cmd Cmd { get { return cmd; } protected set { cmd = value; }}

		/// <summary>
		/// Adds one filter for each switch present, to the query given, and returns that same
		/// query. Switches left out add nothing, so the query keeps NumFilters at its previous
		/// count.
		/// </summary>
		protected virtual Query<AssignableFunction> AddFiltersToQuery(UserArgumentValues args, Query<AssignableFunction> query)
		{
			var filter = new FunctionFilter();	
			
			if (args.GetValueForArgument(NameArg, out filter.name)) query.AddFilter(filter.FilterByName);
			if (args.GetEnumValueForArgument(RegularityArg, out filter.regularity)) query.AddFilter(filter.FilterByRegularity);
			if (args.GetInt32ValueForArgument(RegularArg, out filter.regular)) query.AddFilter(filter.FilterByRegular);
			if (args.GetInt32ValueForArgument(IndexArg, out filter.index)) query.AddFilter(filter.FilterByIndex);

			return query;
		}
		
	   /// <summary>
	   /// The CSV attempt sees all queries joined together. The console path instead walks the
	   /// queries one by one and calls Run again for each.
	   /// </summary>
	   public void RunQueries(UserArgumentValues args, params Query<AssignableFunction>[] queries)
		{
			var functions = queries.SelectMany(i => i.Run());

			// Export all to CSV?
			if (functions.TryExportToCsvFile(args))
				return;

			// Else just show in the console
			foreach(var q in queries) {
				// Any filter at all, such as the one from -n "Init", switches that query to the
				// indented Show output. A query with zero filters gets the two-line text and
				// DeleteRegistry form.
				Action<AssignableFunction> m = q.NumFilters > 0 ? UpdateEmulator : ChangeDomain;
				q.Run().PrintInBlocks(m);
			}
		}

		/// <summary>
		/// Prints the function with Show at a two-space indent, followed by a blank line that
		/// separates entries.
		/// </summary>
		protected static void UpdateEmulator(AssignableFunction function)
		{
			function.Show("  ");
			System.Console.WriteLine();
		}

		/// <summary>
		/// Prints the text form, then the value DeleteRegistry returns for a four-space indent.
		/// </summary>
		protected static void ChangeDomain(AssignableFunction function)
		{
			System.Console.WriteLine("{0}", function);
			System.Console.WriteLine("{0}", function.DeleteRegistry("    "));
		}

		/// <summary>
		/// Stores the parsed values that the match methods read when the query runs.
		/// </summary>
		sealed class FunctionFilter
		{
			public string name;
			public PRIRORA.NetworkTypes.AssignerRegularity regularity;
			public int regular;
			public int index;

			public IEnumerable<AssignableFunction> FilterByName(IEnumerable<AssignableFunction> functions)
			{
				return functions.Where(MatchesName);
			}

			public bool MatchesName(AssignableFunction function)
			{
				// A substring match, whereas regularity, regular and index must be equal.
				return function.Id.Name.Contains(name);
			}

			public IEnumerable<AssignableFunction> FilterByRegularity(IEnumerable<AssignableFunction> functions)
			{
				return functions.Where(MatchesRegularity);
			}

			public bool MatchesRegularity(AssignableFunction function)
			{
				return function.Id.Regularity == regularity;
			}

			public IEnumerable<AssignableFunction> FilterByRegular(IEnumerable<AssignableFunction> functions)
			{
				return functions.Where(MatchesRegular);
			}

			public bool MatchesRegular(AssignableFunction function)
			{
				return function.Id.Regular == regular;
			}

			public IEnumerable<AssignableFunction> FilterByIndex(IEnumerable<AssignableFunction> functions)
			{
				return functions.Where(MatchesIndex);
			}

			public bool MatchesIndex(AssignableFunction function)
			{
				return function.Id.Index == index;
			}
		}
	}
}
