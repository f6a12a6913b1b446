/*
 * Builds filtered, printed listings of functions from command-line options for the function list
 * commands. DisposeTemplate turns each name, regularity, regular or index option that is present
 * into a filter on a ConditionTree. CopyBookmark then takes the trees, already filtered, and
 * either hands all their functions to PaneOptions.InsertPane or prints each tree with one of two
 * printers. Subclasses set Cmd, build their trees, run DisposeTemplate on each one and then pass
 * them to CopyBookmark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
	/// <summary>
	/// Helper tree shared by the function list commands.
	/// </summary>
	abstract internal class BuilderTypeRegistryTree
	{
		/// <summary>
		/// Each option pairs a character with a long name, and DisposeTemplate looks it up by that
		/// long name through the matching constant below, so the two strings must stay in step.
		/// </summary>
		protected static readonly SolutionLoader userDataID               = new DockingPaneEventArgs('n', "name",       "Function name enclosed in quotes.");
		protected static readonly SolutionLoader categoryID               = new DockingPaneEventArgs('a', "regularity", "Function AssignerRegularity.");
		protected static readonly SolutionLoader keywordsCount            = new DockingPaneEventArgs('r', "regular",    "Function regular.");
		protected static readonly SolutionLoader queryCache               = new DockingPaneEventArgs('i', "index",      "Function index.");

		/// <summary>
		/// Shared option set that subclasses register with their commands; a new array is built on
		/// every read, with PaneOptions.parentVersion last.
		/// </summary>
		protected static SolutionLoader[] ProcessSolution
		{
			get
			{
				return new SolutionLoader[] { userDataID, categoryID, keywordsCount, queryCache, PaneOptions.parentVersion };
			}
		}

		public TeltanexScope Cmd { get; protected set; }

		/// <summary>
		/// These values must equal the long names of the option objects above, because the builder
		/// is queried by these strings.
		/// </summary>
		private const string urlList = "name";
		private const string cancelInitialized = "regularity";
		private const string parentVersion = "regular";
		private const string childUrl = "index";

		/// <summary>
		/// Update the destination tree based on the command line arguments.
		/// </summary>
		/// <param name="builder">Command line builder.</param>
		/// <param name="destTree">Destination tree.</param>
		protected virtual ConditionTree<AssignableFunction> DisposeTemplate(IconDesigner builder, ConditionTree<AssignableFunction> destTree)
		{
			// string.Contains is an ordinal, case-sensitive substring match, so the name option
			// "foo" keeps a function named "myfoo" but not "MyFoo".
			if (builder.QuoteOptions(urlList, out string nameFilter))
				destTree.InsertPane(delegate(IEnumerable<AssignableFunction> functions) { return functions.Where(function => function.Id.Name.Contains(nameFilter)); });

			if (builder.NavigateSolution<AssignerRegularity>(cancelInitialized, out AssignerRegularity regularity))
				destTree.InsertPane(delegate(IEnumerable<AssignableFunction> functions) { return functions.Where(function => function.Id.Regularity == regularity); });

			// The "regular" option is parsed as an int and compared with Id.Regular, even though
			// the local is called index.
			if (builder.DisconnectDialog(parentVersion, out int index))
				destTree.InsertPane(delegate(IEnumerable<AssignableFunction> functions) { return functions.Where(function => function.Id.Regular == index); });

			// The "index" option is compared with Id.Index, so passing both -r 2 and -i 5 adds two
			// separate filters.
			if (builder.DisconnectDialog(childUrl, out int lineNumber))
				destTree.InsertPane(delegate(IEnumerable<AssignableFunction> functions) { return functions.Where(function => function.Id.Index == lineNumber); });

			return destTree;
		}

		/// <summary>
		/// Perform the work.
		/// </summary>
		/// <param name="builder">Command line arguments.</param>
		/// <param name="sourceTrees">List of source function trees.</param>
		public void CopyBookmark(IconDesigner builder, params ConditionTree<AssignableFunction>[] sourceTrees)
		{
			ConditionTree<AssignableFunction>[] trees = sourceTrees;
			// All functions of every tree go to PaneOptions.InsertPane first, and a true result
			// ends the command with nothing printed; LoadControl is called again for each tree in
			// the loop below.
			if (PaneOptions.InsertPane(trees.SelectMany(tree => tree.LoadControl()), builder))
				return;

			foreach (ConditionTree<AssignableFunction> tree in sourceTrees)
			{
				// A tree whose UnregisterEditor is above zero is printed with AttachConfig, any
				// other with ListMemory; the cast is needed because a conditional between two
				// method groups has no type of its own.
				Action<AssignableFunction> action = tree.UnregisterEditor > 0 ? AttachConfig : (Action<AssignableFunction>)ListMemory;

				QueueDesigner.TestStream(tree.LoadControl(), action, 100);
			}
		}

		/// <summary>
		/// List function.
		/// </summary>
		/// <param name="function">Function object to list.</param>
		protected static void AttachConfig(AssignableFunction function)
		{
			// Shows the function with a two-space indent and follows it with a blank line.
			function.Show("  ");
			Console.WriteLine();
		}

		/// <summary>
		/// List function.
		/// </summary>
		/// <param name="function">Function object to list.</param>
		protected static void ListMemory(AssignableFunction function)
		{
			// Prints the function's text on one line and the result of HideClientAndTestStream
			// with a four-space argument on the next.
			Console.WriteLine("{0}", function);
			Console.WriteLine("{0}", function.HideClientAndTestStream("    "));
		}
    }
}
