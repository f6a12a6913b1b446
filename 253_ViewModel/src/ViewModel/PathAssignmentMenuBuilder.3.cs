/*
 * Builds the path select menus for a set of regularities and keeps them current. Each regularity
 * gets a list node of destination items, one per visible display number, labelled with the path
 * label or the display number and stored by regularity. Path label and path number map events are
 * collected by batchers. Label batches update existing menus in place, map batches rebuild the
 * affected menus, and both kinds raise MenuChanged once per batch. Initialise must run before
 * BuildPathSelectMenu can return any regularity menus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.PathAssignmentMenu;

namespace ViewModel
{
	internal class PathAssignmentMenuBuilder : PageInvokerGroupAttribute
	{
        #region Constructors

	    public PathAssignmentMenuBuilder(AssignerRegularity[] regularities)
	    {
	        this.regularities = regularities;
	        SubscribeToPathLabelChanges();
	        SubscribeToPathNumberMapChanges();
	    }

	    #endregion

	    #region Properties

	    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("PathAssignmentMenuBuilder");

	    #endregion

	    #region Methods

		public void Initialise()
		{
			PathLabelsMonitor.MonitorRegularities(regularities);
			BuildAllMenus();
		}

        #region Private

        public void BuildAllMenus()
        {
            foreach (var regularity in regularities)
                BuildMenu(regularity);
        }

	    private void OnPathNumberMapChanges(AssignerRegularity[] changed)
	    {
	        // A batch can hold the same regularity many times, and Distinct rebuilds each one
	        // once. For example, [X, X, Y] gives two rebuilds while the trace reports three
	        // changes.
	        var distinctRegularities = changed.Distinct().ToArray();
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
			    traceSource.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path number map changes across regularities: {1}.", changed.Length, distinctRegularities.AsString(false, true, " "));
	        foreach (var r in distinctRegularities)
				BuildMenu(r);
	        OnMenuChanged();
	    }

	    private void SubscribeToPathNumberMapChanges()
	    {
	        var name = GetType().Name + ".PathNumberMapChange";
	        var batcher = new Batcher<AssignerRegularity>(name, traceSource, OnPathNumberMapChanges, BatchInterval);
	        // Every map change queues its regularity, and OnPathNumberMapChanges later receives
	        // the queued regularities as one array.
	        PathNumMapViewModel.Instance.MapChanged += (sender, e) => batcher.AddData(e.Regularity);
	    }

	    private void SubscribeToPathLabelChanges()
	    {
	        var name = GetType().Name + ".PathLabelChange";
	        var batcher = new Batcher<PathSpecifierEventArgs>(name, traceSource, OnPathLabelChanges, BatchInterval);
	        PathLabelsMonitor.PathLabelChanged += (sender, e) => batcher.AddData(e);
	    }

	    private void UpdatePathLabel(AssignerRegularity regularity, int regular)
	    {
	        var pathLabel = PathLabelsMonitor.GetPathLabel(regularity, regular);
	        MenuListNode destMenu;
	        // Regularities without a built menu are skipped, so label changes for filtered
	        // regularities do nothing here.
	        if (menusByRegularity.TryGetValue(regularity, out destMenu))
	        {
	            destMenu.UpdatePathSelectContextDisplay(regular, pathLabel);
	        }
	    }

	    private string GetItemLabel(AssignerRegularity regularity, int regular, int display)
	    {
		    // Falls back to the display number in invariant culture, such as "7", when no label is
		    // returned.
		    return PathLabelsMonitor.GetPathLabel(regularity, regular)
		           ?? display.ToString(CultureInfo.InvariantCulture);
	    }

		private void BuildMenu(AssignerRegularity regularity)
		{
			// Map changes can name regularities outside this builder's set. Those get no menu, and
			// neither do talkback, ident, tone or non-HasToneIdTbInject regularities.
			if (!regularities.Contains(regularity))
				return;
            if (!regularity.HasToneIdTbInject() || regularity.IsTalkback() || regularity.IsIdent() || regularity.IsTone()) 
                return;

			var pathSelect = PageInvokerGroupAttribute.ExtractAction(regularity.LongLabel());

			var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

			var n = visibleNumbers.Count;
			// display counts positions in the visible list. With visible numbers [1, 3, 4],
			// position 2 uses display number 3 and its mapped regular, and the item is labelled by
			// display number 3.
			for (var display = 1; display <= n; display++)
			{
				var visibleDisplay = visibleNumbers[display - 1];
				var regular = displayToRegular[visibleDisplay];
				var pa = new PathAssignmentDestMenuItem(GetItemLabel(regularity, regular, visibleDisplay), regularity, regular, 0, "");
				pathSelect.AddChild(new PathAssignmentDestMenuListNode(pa));
			}

			// Replaces any earlier menu for this regularity, storing the node returned by
			// FragmentNodeItems with FragmentSize 12.
			menusByRegularity[regularity] = pathSelect.FragmentNodeItems(FragmentSize);
		}

	    public MenuListNode BuildPathSelectMenu()
	    {
		    var pathSelect = PageInvokerGroupAttribute.ExtractAction("Path Select");

		    foreach (var regularity in regularities)
		    {
			    MenuListNode child;
			    // Keeps the configured regularity order and leaves out regularities that have no
			    // stored menu or a menu with no children.
			    if (menusByRegularity.TryGetValue(regularity, out child) && child.ReadOnlyChildren.Count > 0)
				    pathSelect.AddChild(child);
		    }
		    return pathSelect;
	    }

		private void OnPathLabelChanges(PathSpecifierEventArgs[] changes)
		{
		    traceSource.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.",
		        changes.Length);
		    foreach (var e in changes)
		        UpdatePathLabel(e.Regularity, e.Regular);
		    OnMenuChanged();
		}

		#endregion

		#region Nested fields

		public static readonly MenuListNode None = new PathAssignmentDestMenuListNode(new PathAssignmentDestMenuItem("None", default(AssignerRegularity), 0, 0, ""));

		#endregion

		#region Nested Events

		public event EventHandler MenuChanged;

		private void OnMenuChanged()
		{
		    // Copying the handler to a local keeps the null check and the call on the same
		    // delegate if a handler unsubscribes in between.
		    var handler = MenuChanged;
		    if (handler != null)
		        handler(this, EventArgs.Empty);
		}
        #endregion

		#region Nested properties

		private readonly AssignerRegularity[] regularities;
		public const int FragmentSize = 12;
		const int BatchInterval = 500;

		private readonly Dictionary<AssignerRegularity, MenuListNode> menusByRegularity = new Dictionary<AssignerRegularity, MenuListNode>();

        #endregion

        #endregion
	}
}
