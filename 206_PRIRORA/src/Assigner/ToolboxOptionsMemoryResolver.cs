/*
 * Supplies the shared base for function-listing commands, parallel to the control base: common
 * arguments, argument-driven filters, and output. Subclasses assign Cmd with their own Run, which
 * calls ApplyFilters and then OpenWindow. Output differs from the control base. Export covers all
 * queries combined, while printing goes per query and picks a detailed form when that query has
 * any filter and a summary form otherwise.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Csv;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
  abstract class ToolboxOptionsMemoryResolver
  {
    protected static readonly Argument nameArgument = new SwitchValueArgument('n', "name", "Function name enclosed in quotes.");
    protected static readonly Argument regularityArgument = new SwitchValueArgument('a', "regularity", "Function AssignerRegularity.");
    protected static readonly Argument regularArgument = new SwitchValueArgument('r', "regular", "Function regular.");
    protected static readonly Argument indexArgument = new SwitchValueArgument('i', "index", "Function index.");
    /// <summary>
    /// A new array is built on each access, so subclasses receive their own copy.
    /// </summary>
    protected static Argument[] Arguments => new[] { nameArgument, regularityArgument, regularArgument, indexArgument, CsvExtensions.FilePathArgument };
    const string NameKey  = "name";
    const string RegularityKey  = "regularity";
    const string RegularKey  = "regular";
    const string IndexKey  = "index";

    Cmd? cmd;
    public Cmd Cmd { get => cmd!; protected set => cmd = value; }

    protected virtual Query<AssignableFunction> ApplyFilters(UserArgumentValues args, Query<AssignableFunction> query)
    {
      // Each argument that is present adds one more Where, and NumFilters later counts them; for
      // example -r 2 alone gives one filter.
      if (args.GetValueForArgument(NameKey, out var name))
	query.AddFilter(view => view.Where(x => x.Id.Name.Contains(name!)));
      if (args.GetEnumValueForArgument(RegularityKey, out AssignerRegularity regularity))
	query.AddFilter(view => view.Where(x => x.Id.Regularity == regularity));
      if (args.GetInt32ValueForArgument(RegularKey, out var regular))
	query.AddFilter(view => view.Where(x => x.Id.Regular == regular));
      if (args.GetInt32ValueForArgument(IndexKey, out var index))
	query.AddFilter(view => view.Where(x => x.Id.Index == index));
      return query;
    }

    public void OpenWindow(UserArgumentValues args, params Query<AssignableFunction>[] queries)
    {
      // Export runs every query once over the combined results; when it succeeds, printing is
      // skipped.
      if (queries.SelectMany(query => query.Run()).TryExportToCsvFile(args))
	return;
      // When not exporting, each query is run again here and printed as its own sequence.
      foreach (var query in queries)
      {
	// With no filters the short two-line form is used, and with one or more filters the indented
	// detail form from Show is used.
	var printAux = query.NumFilters > 0 ? (Action<AssignableFunction>)PrintFunctionDetails : (Action<AssignableFunction>)PrintFunction;
	ResultOutput.PrintInBlocks(query.Run(), printAux, 100);
      }
    }

    protected static void PrintFunctionDetails(AssignableFunction function)
    {
      // Show receives a two-space indent, and the blank line separates one function's details from
      // the next.
      function.Show("  ");
      Console.WriteLine();
    }

    protected static void PrintFunction(AssignableFunction function)
    {
      // Prints the function, then the output of NavigateToolboxAndJoinDirectory with a four-space
      // indent.
      Console.WriteLine("{0}", function);
      Console.WriteLine("{0}", function.NavigateToolboxAndJoinDirectory("    "));
    }
  }
}
