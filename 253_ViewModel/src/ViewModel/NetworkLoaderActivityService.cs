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
    /// Class that builds the path assignment-related menus.
    /// </summary>
    internal class NetworkLoaderActivityService : DriveActivityService
    {
        /// <summary>
        /// Path assignment "None" menu control.
        /// </summary>
        public static readonly MenuListNode categoryHeader = new PathAssignmentDestMenuListNode(new PathAssignmentDestMenuItem("None", AssignerRegularity.Invalid, 0, 0, string.Empty));

        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PathAssignmentMenuBuilder");

        /// <summary>
        /// The regularities to monitor for.
        /// </summary>
        private readonly AssignerRegularity[] regularities;

        /// <summary>
        /// Map of types to menus.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, MenuListNode> menus = new Dictionary<AssignerRegularity, MenuListNode>();

        /// <summary>
        /// Delay in milliseconds to increase the chance of path labels being changed in a single batch.
        /// </summary>
        private const int BatchDelayMilliseconds = 500;

        /// <summary>
        /// Number of items per fragment of a path assignment menu.
        /// </summary>
        public const int managerList = 12;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkLoaderActivityService"/> class.
        /// </summary>
        /// <param name="regularities">Regularities to build path menus for.</param>
        public NetworkLoaderActivityService(AssignerRegularity[] regularities)
        {
            // Regularities must be assigned before the observers start, because RebuildMenu checks
            // them on the first batch.
            this.regularities = regularities;
            this.ObservePathLabels();
            this.ObservePathNumberMaps();
        }

        /// <summary>
        /// Event fired when path menu assignments update.
        /// </summary>
        public event EventHandler currentFilter;

        /// <summary>
        /// Starts monitoring the path labels of the regularities and rebuilds all path menus.
        /// </summary>
        public void TestOptions()
        {
            PathLabelsMonitor.MonitorRegularities(this.regularities);
            // Rebuilds every menu without raising currentFilter, so callers that need the event
            // must raise it themselves.
            this.ToggleCommand();
        }

        /// <summary>
        /// Forces all the path menus to be rebuilt.
        /// </summary>
        public void ToggleCommand()
        {
            foreach (AssignerRegularity regularity in this.regularities)
            {
                this.RebuildMenu(regularity);
            }
        }

        /// <summary>
        /// Handles changes to Path Number Map on supplied regularities.
        /// </summary>
        /// <param name="changedRegularities">Regularities whose path number map changed.</param>
        private void OnPathNumberMapsChanged(AssignerRegularity[] changedRegularities)
        {
            // The batcher can deliver the same regularity several times in one batch. Rebuilding
            // each one once avoids redundant work, while the trace still reports the raw count.
            var uniqueRegularities = changedRegularities.Distinct().ToArray();
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path number map changes across regularities: {1}.", changedRegularities.Length, uniqueRegularities.AsString(false, true, " "));
            }

            foreach (AssignerRegularity regularity in uniqueRegularities)
            {
                this.RebuildMenu(regularity);
            }

            this.RaiseMenusChanged();
        }

        /// <summary>
        /// Batches path number map changes.
        /// </summary>
        private void ObservePathNumberMaps()
        {
            // Changes within BatchDelayMilliseconds are gathered into one batch, so a burst of
            // edits causes a single rebuild and a single event.
            var batcher = new Batcher<AssignerRegularity>(this.GetType().Name + ".PathNumberMapChange", trace, this.OnPathNumberMapsChanged, BatchDelayMilliseconds);
            PathNumMapViewModel.Instance.MapChanged += (sender, e) => batcher.AddData(e.Regularity);
        }

        /// <summary>
        /// Batches path label changes.
        /// </summary>
        private void ObservePathLabels()
        {
            var batcher = new Batcher<PathSpecifierEventArgs>(this.GetType().Name + ".PathLabelChange", trace, this.OnPathLabelsChanged, BatchDelayMilliseconds);
            PathLabelsMonitor.PathLabelChanged += (sender, e) => batcher.AddData(e);
        }

        /// <summary>
        /// Sets the specified path menu's path label.
        /// </summary>
        /// <param name="regularity">Type of path menu to set a path label on.</param>
        /// <param name="regular">Path number of path item to set path label on.</param>
        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            string choice = PathLabelsMonitor.GetPathLabel(regularity, regular);
            MenuListNode formatMarkup;
            // Label changes for a regularity whose menu was never built are dropped, and the next
            // rebuild reads the current labels anyway.
            if (this.menus.TryGetValue(regularity, out formatMarkup))
            {
                formatMarkup.UpdatePathSelectContextDisplay(regular, choice);
            }
        }

        /// <summary>
        /// Returns the path label of specified regular else the specified regular index as string.
        /// </summary>
        /// <param name="regularity">The regularity in question.</param>
        /// <param name="regular">The regular.</param>
        /// <param name="index">The index.</param>
        /// <returns>Path label or Index as string.</returns>
        private string GetPathLabelOrIndex(AssignerRegularity regularity, int regular, int index)
        {
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? index.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rebuilds the path assignment menu.
        /// </summary>
        /// <param name="regularity">Destination type to rebuild.</param>
        private void RebuildMenu(AssignerRegularity regularity)
        {
            // Regularities outside the monitored set, and talkback, ident and tone paths, keep
            // whatever menu they already have or none at all. A path that is not a
            // tone/ID/talkback inject path is skipped as well.
            if (!this.regularities.Contains(regularity) || !PathRegularityConfig.HasToneIdTbInject(regularity) || PathRegularityConfig.IsTalkback(regularity) || PathRegularityConfig.IsIdent(regularity) || PathRegularityConfig.IsTone(regularity))
            {
                return;
            }

            MenuListNode destMenu = DriveActivityService.FormatToolbox(AssignerRegularityHelper.LongLabel(regularity));
            var display2Reg = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            // The item count comes from displayNumbers. Each displayed number must be a key in
            // the map, or the lookup throws.
            int numItems = displayNumbers.Count;

            for (int i = 1; i <= numItems; i++)
            {
                int displayNumber = displayNumbers[i - 1];
                int regular = display2Reg[displayNumber];

                // Falls back to the display number rather than the regular, so an unlabelled path
                // shows the number the user sees.
                var item = new PathAssignmentDestMenuItem(this.GetPathLabelOrIndex(regularity, regular, displayNumber), regularity, regular, 0, string.Empty);
                destMenu.AddChild(new PathAssignmentDestMenuListNode(item));
            }

            // The menu is split into fragments of managerList items, for example 30 paths become
            // fragments of 12, 12 and 6. The stored node replaces any earlier menu for this
            // regularity.
            this.menus[regularity] = destMenu.FragmentNodeItems(managerList);
        }

        /// <summary>
        /// Returns node containing path assignment menu.
        /// </summary>
        /// <returns>Node containing path assignment menu.</returns>
        public MenuListNode AttachQueue()
        {
            MenuListNode pathSelectMenu = DriveActivityService.FormatToolbox("Path Select");
            foreach (AssignerRegularity regularity in this.regularities)
            {
                MenuListNode aMenu;
                // Empty menus are left out, so a regularity with no visible paths adds no submenu.
                if (this.menus.TryGetValue(regularity, out aMenu) && aMenu.ReadOnlyChildren.Count > 0)
                {
                    pathSelectMenu.AddChild(aMenu);
                }
            }

            return pathSelectMenu;
        }

        /// <summary>
        /// Handles changes to path labels on supplied regularities.
        /// Forces all the selected path label types for this
        /// presseable to update.
        /// </summary>
        /// <param name="changes">Enumerable describing path labels changed.</param>
        private void OnPathLabelsChanged(PathSpecifierEventArgs[] changes)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", changes.Length);
            foreach (var pathSpecifierEventArgs in changes)
            {
                this.UpdatePathLabel(pathSpecifierEventArgs.Regularity, pathSpecifierEventArgs.Regular);
            }

            this.RaiseMenusChanged();
        }

        /// <summary>
        /// Invokes the menus changed event.
        /// </summary>
        private void RaiseMenusChanged()
        {
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // cause a null invocation.
            var dropEvent = this.currentFilter;
            if (dropEvent != null)
            {
                dropEvent(this, EventArgs.Empty);
            }
        }
    }
}
