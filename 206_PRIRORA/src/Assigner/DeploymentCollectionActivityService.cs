/*
 * Provides the shared base for console commands that list AssignableControl results. Each of the
 * four optional switches (name, regularity, regular, index) that the user supplies becomes one
 * filter on a query. QuoteView then runs all the queries and either exports the combined results
 * to a CSV file or prints them in blocks. Subclasses assign Cmd in their constructor and build its
 * arguments from PublishContext. They must call ShowTemplate on each query before passing it to
 * QuoteView, because QuoteView only runs queries and adds no filters.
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

namespace PRIRORA.Assigner
{
	abstract class DeploymentCollectionActivityService
	{
		/// <summary>
		/// The long names here must equal the lookup keys in the constants below, because
		/// ShowTemplate reads values by those names.
		/// </summary>
		protected static readonly Argument
			managerList = new SwitchValueArgument('n', "name", "Control name enclosed in quotes."),
			dataInitialized = new SwitchValueArgument('a', "regularity", "Control AssignerRegularity."),
			currentFilter = new SwitchValueArgument('r', "regular", "Control regular."),
			optionsInstance = new SwitchValueArgument('i', "index", "Control index.");
		
		/// <summary>
		/// A new array is built on every read, so a caller can copy it and add its own arguments.
		/// The CSV path argument is included so that TryExportToCsvFile can find it among the
		/// user's values.
		/// </summary>
		protected static Argument[] PublishContext { get {
			return new Argument[] {
				managerList,
				dataInitialized,
				currentFilter,
				optionsInstance,
				CsvExtensions.FilePathArgument,
			};
		}}

		/// <summary>
		/// These keys must stay identical to the long names of the switches above, or a supplied
		/// switch would never be found.
		/// </summary>
		const string
			NameArg = "name",
			RegularityArg = "regularity",
			RegularArg = "regular",
			IndexArg = "index";

		private Cmd cmd;
		/// <summary>
		/// The setter is protected because only a subclass constructor sets this, once it knows its
		/// own execute method and arguments.
		/// </summary>
		public Cmd Cmd { get { return cmd; } protected set { cmd = value; }}

		/// <summary>
		/// The query passed in is changed in place and returned. Each switch that is present and
		/// parses adds one filter, and switches that are absent leave the query as it was. For
		/// example, -n "Pump" -i 3 adds the name and index filters, so only controls whose name
		/// contains "Pump" and whose index is 3 remain.
		/// </summary>
		protected virtual Query<AssignableControl> ShowTemplate(UserArgumentValues args, Query<AssignableControl> query)
		{
			var filter = new ControlFilter();	
			
			if (args.GetValueForArgument(NameArg, out filter.name)) query.AddFilter(filter.FilterByName);
			if (args.GetEnumValueForArgument(RegularityArg, out filter.regularity)) query.AddFilter(filter.FilterByRegularity);
			if (args.GetInt32ValueForArgument(RegularArg, out filter.regular)) query.AddFilter(filter.FilterByRegular);
			if (args.GetInt32ValueForArgument(IndexArg, out filter.index)) query.AddFilter(filter.FilterByIndex);

			return query;
		}
		
	   /// <summary>
	   /// SelectMany joins the results of every query in the order given. If the CSV export handles
	   /// the output, nothing is printed to the console.
	   /// </summary>
	   public void QuoteView(UserArgumentValues args, params Query<AssignableControl>[] queries)
		{
			var controls = queries.SelectMany(i => i.Run());

			// Export all to CSV?
			if (controls.TryExportToCsvFile(args))
				return;

			// Else just show in the console
			controls.ToArray().PrintInBlocks(ExitTreeNode);
		}

		/// <summary>
		/// Writes two lines per control: its own text form, then the value returned by
		/// DisposeReferenceAndClonePane.
		/// </summary>
		protected static void ExitTreeNode(AssignableControl control)
		{
			System.Console.WriteLine("{0}", control);
			System.Console.WriteLine("{0}", control.DisposeReferenceAndClonePane());
		}

		/// <summary>
		/// Holds the parsed switch values. Its match methods are handed to the query as delegates,
		/// so the values must be set before the query runs.
		/// </summary>
		sealed class ControlFilter
		{
			public string name;
			public PRIRORA.NetworkTypes.AssignerRegularity regularity;
			public int regular;
			public int index;

			public IEnumerable<AssignableControl> FilterByName(IEnumerable<AssignableControl> controls)
			{
				return controls.Where(MatchesName);
			}

			public bool MatchesName(AssignableControl control)
			{
				// Uses Contains, so any name that holds the value as a substring matches. The
				// other three checks need exact equality.
				return control.Id.Name.Contains(name);
			}

			public IEnumerable<AssignableControl> FilterByRegularity(IEnumerable<AssignableControl> controls)
			{
				return controls.Where(MatchesRegularity);
			}

			public bool MatchesRegularity(AssignableControl control)
			{
				return control.Id.Regularity == regularity;
			}

			public IEnumerable<AssignableControl> FilterByRegular(IEnumerable<AssignableControl> controls)
			{
				return controls.Where(MatchesRegular);
			}

			public bool MatchesRegular(AssignableControl control)
			{
				return control.Id.Regular == regular;
			}

			public IEnumerable<AssignableControl> FilterByIndex(IEnumerable<AssignableControl> controls)
			{
				return controls.Where(MatchesIndex);
			}

			public bool MatchesIndex(AssignableControl control)
			{
				return control.Id.Index == index;
			}
		}
	}
}
