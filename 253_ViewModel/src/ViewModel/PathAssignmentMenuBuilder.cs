/*
 * Builds the path select menu for a fixed set of regularities, with one node per regularity
 * listing each visible display number with its path label. Map changes and label changes arrive
 * through two batchers using BatchDelay. A map change rebuilds the whole node for each affected
 * regularity, while a label change only relabels an existing node; both then raise MenusChanged.
 * The constructor subscribes, StartMonitoring starts label monitoring and builds every node, and
 * BuildPathSelectMenu assembles the current nodes under one root.
 */
namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;

    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
    using PRIRORA.UIFramework;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.MenuLists;
    using PRIRORA.ViewModel.PathAssignmentMenu;

    internal class PathAssignmentMenuBuilder : ConditionServiceLineContext
    {
        private readonly AssignerRegularity[] regularities;

        private readonly Dictionary<AssignerRegularity, MenuListNode> menuNodes =
            new Dictionary<AssignerRegularity, MenuListNode>();

        private static readonly SeverityTraceSource
            Tracer = new SeverityTraceSource("PathAssignmentMenuBuilder");

        /// <summary>
        /// Largest number of entries per fragment, passed to FragmentNodeItems when a regularity's
        /// node is built.
        /// </summary>
        public const int MaxFragmentSize = 12;

        private const int BatchDelay = 500;

        /// <summary>
        /// Shared static node for a "None" choice, with regularity None and zero numbers.
        /// </summary>
        public static readonly MenuListNode NoneNode =
            new PathAssignmentMenuListNode(
                new PathAssignmentMenuItem("None", AssignerRegularity.None, 0, 0, ""));

        public PathAssignmentMenuBuilder(AssignerRegularity[] regularities)
        {
            this.regularities = regularities;
            SubscribeToPathLabelChanges();
            SubscribeToPathNumberMapChanges();
        }

        public void StartMonitoring()
        {
            // Builds every node but does not raise MenusChanged.
            PathLabelsMonitor.MonitorRegularities(regularities);
            RebuildAllMenus();
        }

        public void RebuildAllMenus()
        {
            foreach (var regularity in regularities)
            {
                RebuildMenu(regularity);
            }
        }

        private void HandlePathNumberMapChanges(AssignerRegularity[] changed)
        {
            // Duplicates collapse, so each regularity is rebuilt once per batch. For example, [A,
            // A, B] rebuilds A and B, and the trace reports 3 changes.
            var distinct = changed.Distinct().ToArray();
            // The switch is checked first, so the regularity text is only built when it will be
            // written.
            if (Tracer.Switch.ShouldTrace(TraceEventType.Information))
            {
                Tracer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Handling {0} batched path number map changes across regularities: {1}.",
                    changed.Length,
                    distinct.AsString(false, true, " "));
            }
            foreach (var regularity in distinct)
            {
                RebuildMenu(regularity);
            }
            RaiseMenusChanged();
        }

        private void SubscribeToPathNumberMapChanges()
        {
            var name = GetType().Name + ".PathNumberMapChange";
            var batcher =
                new Batcher<AssignerRegularity>(
                    name,
                    Tracer,
                    HandlePathNumberMapChanges,
                    BatchDelay);
            // The batcher is captured by the handler, which keeps it alive; only the regularity of
            // each event is queued.
            PathNumMapViewModel.Instance.MapChanged += (sender, args) => batcher.AddData(args.Regularity);
        }

        private void SubscribeToPathLabelChanges()
        {
            var name = GetType().Name + ".PathLabelChange";
            var batcher =
                new Batcher<PathSpecifierEventArgs>(
                    name,
                    Tracer,
                    HandlePathLabelChanges,
                    BatchDelay);
            PathLabelsMonitor.PathLabelChanged += (sender, args) => batcher.AddData(args);
        }

        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            var label = PathLabelsMonitor.GetPathLabel(regularity, regular);
            MenuListNode node;
            // A label change for a regularity whose node has not been built yet is dropped. The
            // next rebuild reads labels afresh through GetDisplayLabel.
            if (menuNodes.TryGetValue(regularity, out node))
            {
                node.UpdatePathSelectContextDisplay(regular, label);
            }
        }

        private string GetDisplayLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // Falls back to the display number when there is no label, so display number 7 shows
            // as "7".
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        private void RebuildMenu(AssignerRegularity regularity)
        {
            // Map changes may name regularities this builder does not handle; these are ignored.
            if (!regularities.Contains(regularity))
            {
                return;
            }
            var node = RegisterTextFile(regularity.LongLabel());
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            // This assumes every visible number is a key of the display-to-regular map.
            var count = visibleNumbers.Count;
            // Children follow the order of the visible display numbers, and each carries the
            // mapped regular, not the display number.
            for (var position = 1; position <= count; position++)
            {
                var displayNumber = visibleNumbers[position - 1];
                var regular = displayToRegular[displayNumber];
                var item = new PathAssignmentMenuItem(
                    GetDisplayLabel(regularity, regular, displayNumber),
                    regularity,
                    regular,
                    0,
                    "");
                node.AddChild(new PathAssignmentMenuListNode(item));
            }
            // The fragmented node replaces any earlier one, so a rebuild discards label updates
            // applied to the old node.
            menuNodes[regularity] = node.FragmentNodeItems(visibleNumbers, MaxFragmentSize);
        }

        public MenuListNode BuildPathSelectMenu()
        {
            var root = RegisterTextFile("Path Select");
            foreach (var regularity in regularities)
            {
                MenuListNode node;
                // Regularities without a built node, or with no visible paths, are left out of the
                // root.
                if (menuNodes.TryGetValue(regularity, out node) && node.ReadOnlyChildren.Count > 0)
                {
                    root.AddChild(node);
                }
            }
            return root;
        }

        private void HandlePathLabelChanges(PathSpecifierEventArgs[] changes)
        {
            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Handling {0} batched path label changes.",
                changes.Length);
            foreach (var change in changes)
            {
                UpdatePathLabel(
                    change.Regularity,
                    change.Regular);
            }
            RaiseMenusChanged();
        }

        public event EventHandler MenusChanged;

        private void RaiseMenusChanged()
        {
            // Copying the delegate first keeps the null check and the invoke on the same handler
            // list if a subscriber detaches in between.
            var handler = MenusChanged;
            if (handler != null)
            {
                handler.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
