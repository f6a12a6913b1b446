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
    using PRIRORA.UIConfig;
    using PRIRORA.UIFramework;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.MenuLists;
    using PRIRORA.ViewModel.PathAssignmentMenu;

    /// <summary>
    /// Builds the path number map menus.
    /// </summary>
    internal class ToolbarSerializerConditionInfo : SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// Count of submenu items.
        /// </summary>
        public const int windowHeader = 12;

        /// <summary>
        /// The "none" path number map menu item.
        /// </summary>
        public static readonly MenuListNode activeManager =
            new PathAssignmentDestMenuListNode(
                new PathAssignmentDestMenuItem("None", AssignerRegularity.None, 0));

        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("PathAssignmentMenuBuilder");

        /// <summary>
        /// Chunk size of a batched path number map property change.
        /// </summary>
        private const int BatchSize = 500;

        /// <summary>
        /// The regularities that get a path number map menu.
        /// </summary>
        private readonly AssignerRegularity[] regularities;

        /// <summary>
        /// Path number map menus indexed by regularity.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, MenuListNode> menus = new Dictionary<AssignerRegularity, MenuListNode>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolbarSerializerConditionInfo"/> class.
        /// </summary>
        /// <param name="regularities">
        /// The regularities that get a path number map menu.
        /// </param>
        public ToolbarSerializerConditionInfo(AssignerRegularity[] regularities)
        {
            // Regularities must be stored before subscribing, because batched handlers read this
            // field to filter and rebuild menus.
            this.regularities = regularities;
            // Label changes are batched up to 500 per call, so a burst of label edits raises one
            // changed event per batch rather than per label.
            this.SubscribeToLabelChanges();
            this.SubscribeToMapChanges();
        }

        /// <summary>
        /// Raised when the path number map menus have changed.
        /// </summary>
        public event EventHandler linePosition;

        /// <summary>
        /// Initialize the path number map menus.
        /// </summary>
        public void JoinIcon()
        {
            // Label monitoring starts before the menus are built, so the first build can read
            // labels for every listed regularity.
            PathLabelsMonitor.MonitorRegularities(this.regularities);
            this.DisableSymbol();
        }

        /// <summary>
        /// Build the path number map menu of each regularity.
        /// </summary>
        public void DisableSymbol()
        {
            foreach (var regularity in this.regularities)
            {
                this.BuildMenu(regularity);
            }
        }

        /// <summary>
        /// Handle a batch of path number map property changes.
        /// </summary>
        /// <param name="changed">
        /// The changed regularities.
        /// </param>
        private void HandleMapChanges(AssignerRegularity[] changed)
        {
            // A batch may repeat the same regularity many times; each distinct one is rebuilt
            // once. For example, 500 changes across two regularities cause two rebuilds.
            var distinct = changed.Distinct().ToArray();
            // The switch is checked first so the distinct list is formatted only when information
            // tracing is on.
            if (Tracer.Switch.ShouldTrace(TraceEventType.Information))
                Tracer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Handling {0} batched path number map changes across regularities: {1}.",
                    changed.Length,
                    distinct.AsString(false, true));
            foreach (var regularity in distinct)
            {
                this.BuildMenu(regularity);
            }

            // Raised once per batch after every rebuild, so listeners see all the new menus
            // together.
            this.RaiseChanged();
        }

        /// <summary>
        /// Subscribe to path number map changes, handled in batches.
        /// </summary>
        private void SubscribeToMapChanges()
        {
            var batcher = new Batcher<AssignerRegularity>(this.GetType().Name + ".PathNumberMapChange", Tracer, this.HandleMapChanges, BatchSize);
            // The lambda keeps the batcher alive through the event subscription; this instance is
            // never unsubscribed.
            PathNumMapViewModel.Instance.MapChanged += (sender, e) => batcher.AddData(e.Regularity);
        }

        /// <summary>
        /// Subscribe to path label changes, handled in batches.
        /// </summary>
        private void SubscribeToLabelChanges()
        {
            var batcher = new Batcher<PathSpecifierEventArgs>(this.GetType().Name + ".PathLabelChange", Tracer, this.HandleLabelChanges, BatchSize);
            PathLabelsMonitor.PathLabelChanged += (sender, e) => batcher.AddData(e);
        }

        /// <summary>
        /// Update an item's context display.
        /// </summary>
        /// <param name="regularity">
        /// The regularity.
        /// </param>
        /// <param name="regular">
        /// The regular path number.
        /// </param>
        private void UpdateContextDisplay(AssignerRegularity regularity, int regular)
        {
            // A null label is passed on as is; no number fallback happens here, unlike when a menu
            // is built.
            var label = PathLabelsMonitor.GetPathLabel(regularity, regular);
            MenuListNode menu;
            // Regularities whose menu was never built, or was skipped, are ignored silently.
            if (menus.TryGetValue(regularity, out menu))
                menu.UpdatePathSelectContextDisplay(regular, label);
        }

        /// <summary>
        /// Get the context display of a path number map menu item.
        /// </summary>
        /// <param name="regularity">
        /// The regularity.
        /// </param>
        /// <param name="regular">
        /// The regular path number.
        /// </param>
        /// <param name="display">
        /// The display path number.
        /// </param>
        /// <returns>
        /// The context display.
        /// </returns>
        private string GetContextDisplay(AssignerRegularity regularity, int regular, int display)
        {
            // The display number is used only when no label exists, written with invariant culture
            // so digits never depend on the user's locale.
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? display.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Create a path number map menu.
        /// </summary>
        /// <param name="regularity">
        /// The regularity.
        /// </param>
        private void BuildMenu(AssignerRegularity regularity)
        {
            // Map changes can name any regularity; only the ones passed to the constructor get a
            // menu.
            if (!this.regularities.Contains(regularity)) return;
            // Talkback, ident and tone regularities, and those without the tone/ID/TB inject
            // setting, get no menu, so no entry is ever stored for them.
            if (!PathRegularityConfig.HasToneIdTbInject(regularity) || PathRegularityConfig.IsTalkback(regularity)
                || PathRegularityConfig.IsIdent(regularity) || PathRegularityConfig.IsTone(regularity))
                return;
            var menu = UnregisterRegistry(regularity.LongLabel());
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visible = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            // Index is one-based over the visible count; visible numbers are read at index minus
            // one, so hidden paths get no entry.
            for (int count = visible.Count, index = 1; index <= count; index++)
            {
                // The display number shown in order is mapped back to the regular number that the
                // item assigns.
                int display = visible[index - 1], regular = displayToRegular[display];
                var item = new PathAssignmentDestMenuItem(this.GetContextDisplay(regularity, regular, display), regularity, regular);
                menu.AddChild(new PathAssignmentDestMenuListNode(item));
            }

            // Splits the children into submenus of at most 12 items. The stored menu replaces any
            // earlier build of this regularity.
            this.menus[regularity] = menu.FragmentNodeItems(windowHeader);
        }

        /// <summary>
        /// Builds the "Path Select" menu holding the non-empty path number
        /// map menu of each regularity.
        /// </summary>
        /// <returns>
        /// The labeled path number map menu.
        /// </returns>
        public MenuListNode ClearForm()
        {
            var root = UnregisterRegistry("Path Select");
            foreach (var regularity in this.regularities)
            {
                MenuListNode menu;
                // Regularities with no stored menu or an empty one are left out of the root.
                if (this.menus.TryGetValue(regularity, out menu) && menu.ReadOnlyChildren.Count > 0)
                    root.AddChild(menu);
            }

            return root;
        }

        /// <summary>
        /// Handle an array of batched path label changes.
        /// </summary>
        /// <param name="changes">
        /// The changed path labels.
        /// </param>
        private void HandleLabelChanges(PathSpecifierEventArgs[] changes)
        {
            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Handling {0} batched path label changes.",
                changes.Length);
            foreach (var change in changes)
            {
                // Updates only the item's display text in place; the menu tree is not rebuilt.
                this.UpdateContextDisplay(change.Regularity, change.Regular);
            }

            // Raised even for an empty batch once the handler runs.
            this.RaiseChanged();
        }

        /// <summary>
        /// Invokes the changed event.
        /// </summary>
        private void RaiseChanged()
        {
            var handler = this.linePosition;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
