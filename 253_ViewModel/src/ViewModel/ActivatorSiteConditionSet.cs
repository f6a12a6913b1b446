/*
 * Builds a "Path Select" menu tree with one node per configured regularity, listing each visible
 * path display number under its path label. Initialize must run before the first GeneratePathMenu
 * call; it starts label monitoring for the regularities and builds their nodes. The constructor
 * subscribes to path-number-map and path-label change events through two batchers, so bursts of
 * changes are handled together. Map changes rebuild the affected regularity nodes, while label
 * changes only update text in nodes that already exist, and each batch raises MenuUpdated once.
 */
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework;
using PRIRORA.UIConfig;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.PathAssignmentMenu;
using PRIRORA.Severity;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace ViewModel
{
    internal class ActivatorSiteConditionSet : FunctionCollectionConditionSet
    {
        public static readonly MenuListNode NoneNode = new PathAssignmentDestMenuListNode(
            new MiscAssignerArgs.PathAssignmentDestMenuItem("None", AssignerRegularity.Undefined, 0, 0, ""));

        private static readonly SeverityTraceSource _tracer = new SeverityTraceSource("PathAssignmentMenuBuilder");
        /// <summary>
        /// Fixed set of regularities this menu covers; map changes for any other regularity are
        /// ignored in InitializeRegularityNode.
        /// </summary>
        private readonly AssignerRegularity[] _regularities;
        /// <summary>
        /// Holds at most one node per regularity, and a rebuild replaces the earlier entry;
        /// excluded regularities never get an entry.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, MenuListNode> _regularityNodes = new Dictionary<AssignerRegularity, MenuListNode>();
        public event EventHandler MenuUpdated;
        public const int FragmentSize = 12;
        private const int BatchDelay = 500;

        public ActivatorSiteConditionSet(AssignerRegularity[] regularities)
        {
            _regularities = regularities;
            SignUpForBatchedPathLabelUpdateNotices();
            SignUpForBatchedPathNumMapUpdateNotices();
        }

        public void Initialize()
        {
            PathLabelsMonitor.MonitorRegularities(_regularities);
            InitializeRegularityNodes();
        }

        public void InitializeRegularityNodes()
        {
            foreach (AssignerRegularity regularity in _regularities)
                InitializeRegularityNode(regularity);
        }

        private void HandleBatchedMapChanges(AssignerRegularity[] sources)
        {
            // A regularity reported several times in one batch is rebuilt only once; the trace
            // still reports the raw number of events.
            AssignerRegularity[] regularities = sources.Distinct().ToArray();
            if (_tracer.Switch.ShouldTrace(TraceEventType.Information))
                _tracer.TraceEvent(TraceEventType.Information, 0,
                                   "Handling {0} batched path number map changes across regularities: {1}.",
                                   sources.Length, regularities.AsString(false, true, " "));

            foreach (AssignerRegularity regularity in regularities)
                InitializeRegularityNode(regularity);
            RaiseUpdatedMenu();
        }

        private void SignUpForBatchedPathNumMapUpdateNotices()
        {
            var batcher = new Batcher<AssignerRegularity>(GetType().Name + ".PathNumberMapChange",
                                                          _tracer, HandleBatchedMapChanges, BatchDelay);
            // Each map change only queues its regularity; the rebuilding happens later, in
            // HandleBatchedMapChanges, on the batch.
            PathNumMapViewModel.Instance.MapChanged += (s, e) => batcher.AddData(e.Regularity);
        }

        private void SignUpForBatchedPathLabelUpdateNotices()
        {
            var batcher = new Batcher<PathSpecifierEventArgs>(GetType().Name + ".PathLabelChange",
                                                              _tracer, HandleBatchedLabelChanges, BatchDelay);

            PathLabelsMonitor.PathLabelChanged += (s, e) => batcher.AddData(e);
        }

        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            // Unlike GetPathLabel, there is no fallback to the display number here, and nodes that
            // were never built are skipped.
            string label = PathLabelsMonitor.GetPathLabel(regularity, regular);
            MenuListNode existing;
            if (_regularityNodes.TryGetValue(regularity, out existing))
                existing.UpdatePathSelectContextDisplay(regular, label);
        }

        private string GetPathLabel(AssignerRegularity regularity, int regular, int display)
        {
            // Paths without a label are shown by their display number, formatted with the
            // invariant culture.
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? display.ToString(CultureInfo.InvariantCulture);
        }

        private void InitializeRegularityNode(AssignerRegularity regularity)
        {
            if (!_regularities.Contains(regularity)) return;
            // Regularities without tone/ID/talkback injection are skipped, and so are talkback,
            // ident and tone regularities, so they never appear in the menu.
            if (!PathRegularityConfig.HasToneIdTbInject(regularity) || PathRegularityConfig.IsTalkback(regularity) ||
                PathRegularityConfig.IsIdent(regularity) || PathRegularityConfig.IsTone(regularity))
                return;
            MenuListNode node = AttachStub(regularity.LongLabel());
            Dictionary<int, int> regulars = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            IReadOnlyList<int> disps = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            int count = disps.Count;
            // Loop bound uses the count of the visible list it indexes; hidden paths get no entry.
            for (int i = 1; i <= count; i++)
            {
                int display = disps[i - 1];
                // Every visible display number must have an entry in the display-to-regular map,
                // since the dictionary indexer throws for a missing key.
                int regular = regulars[display];
                // Each entry carries the regular number as its value, while its label comes from
                // the label monitor or falls back to the display number.
                var menuData = new MiscAssignerArgs.PathAssignmentDestMenuItem(GetPathLabel(regularity, regular, display), regularity, regular, 0, "");
                node.AddChild(new PathAssignmentDestMenuListNode(menuData));
            }

            // The stored node is what FragmentNodeItems returns for the visible numbers with
            // FragmentSize 12, not the flat node built above.
            _regularityNodes[regularity] = node.FragmentNodeItems(disps, FragmentSize);
        }

        public MenuListNode GeneratePathMenu()
        {
            MenuListNode root = AttachStub("Path Select");
            foreach (AssignerRegularity regularity in _regularities)
            {
                MenuListNode node;
                // Regularities appear in the order of the configured array, and nodes with no
                // children are left out, so a regularity with no visible paths adds no empty
                // submenu.
                if (_regularityNodes.TryGetValue(regularity, out node) && node.ReadOnlyChildren.Count > 0)
                    root.AddChild(node);
            }
            return root;
        }

        private void HandleBatchedLabelChanges(PathSpecifierEventArgs[] details)
        {
            _tracer.TraceEvent(TraceEventType.Information, 0,
                               "Handling {0} batched path label changes.", details.Length);
            foreach (PathSpecifierEventArgs args in details)
                UpdatePathLabel(args.Regularity, args.Regular);
            // One MenuUpdated is raised per batch, however many labels changed.
            RaiseUpdatedMenu();
        }

        private void RaiseUpdatedMenu()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, even if a subscriber detaches between them.
            EventHandler handler = MenuUpdated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
