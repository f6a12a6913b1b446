/*
 * Lists assignable controls for a diagnostic command, narrowed by optional command-line switches.
 * DisposeDirectory reads the name, regularity, regular and index switches into one ControlFilter
 * and adds one predicate to the condition tree for each switch that is found. QuoteDisk then
 * gathers the controls from every supplied condition tree. It lets PaneOptions.InsertPane handle
 * the list first and, if that returns false, passes the list to QueueDesigner.TestStream with
 * SelectMenu as the per-control printer. Switches that are absent add no predicate, so the
 * matching field is never tested.
 */
namespace PRIRORA.Assigner {
  using System;
  using System.Linq;
  using System.Collections.Generic;
  using AssignerLib;
  using PRIRORA.CmdInterp;
  using PRIRORA.Diagnostics;
  using NetworkTypes;

  /// <summary>
  /// Base class for actions to be invoked against a client's local action tree
  /// </summary>
  internal abstract class ConfigContextRegistryTree {
    private const string NameSwitch = "name";
    private const string RegularitySwitch = "regularity";
    private const string RegularSwitch = "regular";
    private const string IndexSwitch = "index";

    protected ConfigContextRegistryTree() {
    }

    protected static readonly SolutionLoader userDataID = new DockingPaneEventArgs('n', "name", "Control name enclosed in quotes.");
    protected static readonly SolutionLoader categoryID = new DockingPaneEventArgs('a', "regularity", "Control AssignerRegularity.");
    protected static readonly SolutionLoader keywordsCount = new DockingPaneEventArgs('r', "regular", "Control regular.");
    protected static readonly SolutionLoader queryCache = new DockingPaneEventArgs('i', "index", "Control index.");
    protected static SolutionLoader[] ProcessNetwork {
      // Builds a new array on each read, so callers cannot alter a shared switch list; the last
      // entry comes from PaneOptions rather than this class.
      get { return new SolutionLoader[] { userDataID, categoryID, keywordsCount, queryCache, PaneOptions.parentVersion }; }
    }

    private TeltanexScope cmd = null;
    public TeltanexScope Cmd {
      get { return cmd; }
      protected set { cmd = value; }
    }

    /// <summary>
    /// Appends the where clauses to the control query.
    /// </summary>
    protected virtual ConditionTree<AssignableControl> DisposeDirectory(IconDesigner switches, ConditionTree<AssignableControl> conditions) {
      // The Where methods are bound to this single filter instance, so each predicate reads its
      // field when the query runs.
      ControlFilter filter = new ControlFilter();
      if (switches.QuoteOptions(NameSwitch, out filter.name)) {
        conditions.InsertPane(filter.WhereName);
      }
      if (switches.NavigateSolution(RegularitySwitch, out filter.regularity)) {
        conditions.InsertPane(filter.WhereRegularity);
      }
      if (switches.DisconnectDialog(RegularSwitch, out filter.regular)) {
        conditions.InsertPane(filter.WhereRegular);
      }
      if (switches.DisconnectDialog(IndexSwitch, out filter.index)) {
        conditions.InsertPane(filter.WhereIndex);
      }
      return conditions;
    }

    /// <summary>
    /// Dumps finds controls keyed on optional parameters from multiple query trees
    /// and outputs the list.
    /// </summary>
    /// <param name="switches">Switches</param>
    /// <param name="conditions">Predicates</param>
    public void QuoteDisk(IconDesigner switches, params ConditionTree<AssignableControl>[] conditions) {
      // SelectMany is deferred, so each tree's LoadControl runs whenever controls is enumerated,
      // which may happen in InsertPane and again in ToArray.
      var controls = conditions.SelectMany(GetControls);
      // When this returns true, the call stops here and nothing is printed.
      if (PaneOptions.InsertPane(controls, switches)) {
        return; // Help 'controls'
      }
      QueueDesigner.TestStream(controls.ToArray(), SelectMenu, 100);
    }

    /// <summary>
    /// Dump a control list.
    /// </summary>
    /// <param name="control">The hit.</param>
    protected static void SelectMenu(AssignableControl control) {
      Console.WriteLine("{0}", control);
      Console.WriteLine("{0}", control.NavigateTreeNode());
    }

    private static IEnumerable<AssignableControl> GetControls(ConditionTree<AssignableControl> conditions) {
      return conditions.LoadControl();
    }

    /// <summary>
    /// Holds the values parsed from the switches; the field for a switch that is absent keeps its
    /// default and is never compared.
    /// </summary>
    private sealed class ControlFilter {
      public string name;
      public AssignerRegularity regularity;
      public int regular;
      public int index;
      public IEnumerable<AssignableControl> WhereName(IEnumerable<AssignableControl> controls) {
        return controls.Where(NameMatches);
      }
      public IEnumerable<AssignableControl> WhereRegularity(IEnumerable<AssignableControl> controls) {
        return controls.Where(RegularityMatches);
      }
      public IEnumerable<AssignableControl> WhereRegular(IEnumerable<AssignableControl> controls) {
        return controls.Where(RegularMatches);
      }
      public IEnumerable<AssignableControl> WhereIndex(IEnumerable<AssignableControl> controls) {
        return controls.Where(IndexMatches);
      }
      public bool NameMatches(AssignableControl control) {
        // String.Contains is an ordinal, case-sensitive substring test, so "Pump" matches
        // "MainPump" but not "mainpump".
        return control.Id.Name.Contains(name);
      }
      public bool RegularityMatches(AssignableControl control) {
        return control.Id.Regularity == regularity;
      }
      public bool RegularMatches(AssignableControl control) {
        return control.Id.Regular == regular;
      }
      public bool IndexMatches(AssignableControl control) {
        return control.Id.Index == index;
      }
    }
  }
}
