/*
 * Supplies the shared base for control-listing commands: the common argument set, turning parsed
 * argument values into query filters, and output of the combined results. Subclasses assign Cmd in
 * their constructor with their own Run, and Run calls ApplyFilters before DisposeSelection.
 * Reading Cmd before a subclass sets it yields null despite the non-nullable type.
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
  abstract class ServerLoaderMemoryResolver
  {
    protected static readonly Argument nameArgument = new SwitchValueArgument('n', "name", "Control name enclosed in quotes.");
    protected static readonly Argument regularityArgument = new SwitchValueArgument('a', "regularity", "Control AssignerRegularity.");
    protected static readonly Argument regularArgument = new SwitchValueArgument('r', "regular", "Control regular.");
    protected static readonly Argument indexArgument = new SwitchValueArgument('i', "index", "Control index.");
    /// <summary>
    /// A new array is built on each access, so callers such as CommandSetMemoryResolver can copy
    /// and extend it freely.
    /// </summary>
    protected static Argument[] Arguments => new[] { nameArgument, regularityArgument, regularArgument, indexArgument, CsvExtensions.FilePathArgument };
    const string NameKey  = "name";
    const string RegularityKey  = "regularity";
    const string RegularKey  = "regular";
    const string IndexKey  = "index";

    Cmd? cmd;
    public Cmd Cmd { get => cmd!; protected set => cmd = value; }

    protected virtual Query<AssignableControl> ApplyFilters(UserArgumentValues args, Query<AssignableControl> query)
    {
      // Each argument that is present adds a Where, so all given criteria must match; for example
      // -n "Pump" -i 3 keeps controls whose name contains "Pump" case-sensitively and whose index
      // is 3.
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

    public void DisposeSelection(UserArgumentValues args, params Query<AssignableControl>[] queries)
    {
      // Results of all queries are flattened in query order into one sequence.
      var result = queries.SelectMany(query => query.Run());
      // When the CSV file path argument is given, export handles output and nothing is printed;
      // otherwise results print in blocks of 100.
      if (result.TryExportToCsvFile(args))
        return;
      ResultOutput.PrintInBlocks(result.ToArray(), PrintControl, 100);
    }

    protected static void PrintControl(AssignableControl control)
    {
      // Each control prints as two lines: the control itself, then the result of
      // UnregisterTemplateAndJoinDirectory.
      Console.WriteLine("{0}", control);
      Console.WriteLine("{0}", control.UnregisterTemplateAndJoinDirectory());
    }
  }
}
