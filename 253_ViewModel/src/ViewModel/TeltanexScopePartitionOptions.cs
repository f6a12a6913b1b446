using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Auxes;

namespace ViewModel
{
    /// <summary>
    /// Aux menu builder
    /// </summary>
    internal sealed class TeltanexScopePartitionOptions
    {
        private const int PathsPerGroup = 12;
        /// <summary>
        /// Changes arriving within this interval, assumed to be milliseconds, are merged into one
        /// rebuild.
        /// </summary>
        private const int BatchInterval = 500;

        /// <summary>
        /// Trace source for this menu builder.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("AuxMenuBuilder");

        /// <summary>
        /// Regularities to track in the menu.
        /// </summary>
        private static AssignerRegularity[] regularities;

        /// <summary>
        /// History of recent NOW source selections and their paths.
        /// </summary>
        private readonly RecentAssignedItems recentItems;

        /// <summary>
        /// AUX source selection menu tree.
        /// </summary>
        private AuxAuthoriseMenuNode auxBranch;

        private AuxAuthoriseMenuNode recentAuxSelections;

        /// <summary>
        /// Constructor
        /// </summary>
        public TeltanexScopePartitionOptions()
        {
            // Recent items must exist before the first rebuild reads them.
            recentItems = new RecentAssignedItems();
            // Listeners are attached before the first rebuild, so a change during construction
            // queues a later rebuild rather than being lost.
            ListenForPathLabelChanges();
            ListenForPathNumberMapChanges();

            // This static field is shared by every instance, so building another instance replaces
            // the regularities used by all of them.
            regularities = Options.Options.HasDryPaths
                ? new List<AssignerRegularity>() { AssignerRegularity.Local, AssignerRegularity.Dsp }.ToArray()
                : new List<AssignerRegularity>() { AssignerRegularity.Local }.ToArray();

            // Label monitoring must cover the same regularities the menu lists, or label changes
            // for a listed regularity would not rebuild it.
            PathLabelsMonitor.MonitorRegularities(regularities);
            RebuildMenu();
        }

        /// <summary>
        /// Construct an AuxAuthoriseMenuNode corresponding to an embedded aux (not level-mapped).
        /// </summary>
        private static AuxAuthoriseMenuNode CreateAuxNode(string label)
        {
            return new AuxAuthoriseMenuNode(new AuxSelectionMenuItem(label,
                AssignerRegularity.None, 0, 0, TabletConnectionCommand.None));
        }

        /// <summary>
        /// Provides your aux branch.
        /// </summary>
        public AuxAuthoriseMenuNode AuxBranch
        {
            get { return auxBranch; }
            private set { auxBranch = value; }
        }

        /// <summary>
        /// Provides your recent aux selections.
        /// </summary>
        public AuxAuthoriseMenuNode RecentAuxSelections
        {
            get { return recentAuxSelections; }
            private set { recentAuxSelections = value; }
        }

        /// <summary>
        /// Listen for changes to the path number map.
        /// </summary>
        private void ListenForPathNumberMapChanges()
        {
            // Batch new path sources.
            var handler = new RegularityBatchHandler();
            
            var batcherName = this.GetType().Name + ".PathNumberMapChange";
            handler.Batcher = new Batcher<AssignerRegularity>(batcherName, TraceSource,
                    OnPathNumberMapChanged, BatchInterval);

            PathNumMapViewModel.Instance.MapChanged += handler.OnEvent;
        }

        /// <summary>
        /// Respond to path changes in the path number map
        /// </summary>
        private void OnPathNumberMapChanged(AssignerRegularity[] changedRegularities)
        {
            // The changed regularities are ignored; every change rebuilds the whole menu.
            RebuildMenu();
            OnMenuRebuilt();
        }

        /// <summary>
        /// Listen for path label change events.
        /// </summary>
        private void ListenForPathLabelChanges()
        {
            // Batch up path label changes.
            var handler = new PathLabelBatchHandler();
            
            var batcherName = this.GetType().Name + ".PathLabelChange";
            handler.Batcher = new Batcher<PathSpecifierEventArgs>(batcherName,
                TraceSource, OnPathLabelsChanged, BatchInterval);

            PathLabelsMonitor.PathLabelChanged += handler.OnEvent;
        }

        /// <summary>
        /// Respond to path label changes
        /// </summary>
        private void OnPathLabelsChanged(PathSpecifierEventArgs[] changes)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                "Handling {0} batched path label changes.", changes.Length);
            RebuildMenu();
            OnMenuRebuilt();
        }

        /// <summary>
        /// Get the current display name for a path and regularity.  Always gives a name.
        /// </summary>
        private static string GetPathDisplayName(AssignerRegularity regularity, int path, int displayNumber)
        {
            // Falls back to the display number when no label exists, so items never get a null
            // name.
            return PathLabelsMonitor.GetPathLabel(regularity, path)
                ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Add a PathNum-regularity pair to the list of recent aux selections.
        /// </summary>
        public void IncreaseDeployment(RegularAndRegularity selection)
        {
            recentItems.AddNewElement(selection);
            // Adding a recent item rebuilds and raises the rebuilt event, like the map and label
            // handlers.
            RebuildMenu();
            OnMenuRebuilt();
        }

        /// <summary>
        /// Rebuild the menu
        /// </summary>
        private void RebuildMenu()
        {
            // Recent aux selections
            var recentNode = CreateAuxNode("Recent");
            foreach (var recentAssignedItem in recentItems.GetCopyOfRecentItems())
            {
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(recentAssignedItem.Regularity);
                var visibleDisplayNumbers =
                    PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(recentAssignedItem.Regularity);
                // Regular is treated as a one-based position in the visible display numbers;
                // entries now outside that range are left out of Recent instead of throwing.
                if ((recentAssignedItem.Regular - 1 >= 0) && (recentAssignedItem.Regular - 1 < visibleDisplayNumbers.Count))
                {
                    var displayNumber = visibleDisplayNumbers[recentAssignedItem.Regular - 1];
                    // Recent items store a position, so the path is looked up again through the
                    // current map and a remapped path shows its new label.
                    var regular = displayToRegular[displayNumber];
                    var menuItem = new AuxSelectionMenuItem(GetPathDisplayName(recentAssignedItem.Regularity, regular, displayNumber),
                        recentAssignedItem.Regularity, recentAssignedItem.Regular, 0, TabletConnectionCommand.SelectAux);
                    recentNode.AddChild(new AuxAuthoriseMenuNode(menuItem));
                }
            }
            // The properties are replaced with freshly built nodes, so readers holding an older
            // node keep seeing the old tree.
            RecentAuxSelections = recentNode;

            // Top-level menu...a choice of levels to specify paths for.
            // Aux sources
            var auxSources = CreateAuxNode("Accept with");

            // Split path lists to manageable sizes.
            var pathsPerGroup = PathsPerGroup;

            foreach (var inputRegularity in regularities.Distinct().ToArray())
            {
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(inputRegularity);
                var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(inputRegularity);

                var regularityNode = CreateAuxNode(inputRegularity.FullDisplayName());
                // The loop runs over the visible count and reads visible display numbers by
                // position. For example 30 paths give groups 1-12, 13-24 and 25-30.
                for (int j = 0, numPaths = visibleDisplayNumbers.Count; j < numPaths; j += pathsPerGroup)
                {
                    var groupEnd = j + pathsPerGroup;
                    var first = j + 1;
                    var to = Math.Min(numPaths, groupEnd);

                    // The paths are packaged in sets of 12, keeping the TEC menu readable.
                    var currentMenuNode = CreateAuxNode(first + "-" + to);
                    for (var k = first; k <= to; k++)
                    {
                        var displayNumber = visibleDisplayNumbers[k - 1];
                        var regular = displayToRegular[displayNumber];
                        var menuItem = new AuxSelectionMenuItem(GetPathDisplayName(inputRegularity, regular, displayNumber),
                            inputRegularity, k, 0, TabletConnectionCommand.SelectAux);
                        currentMenuNode.AddChild(new AuxAuthoriseMenuNode(menuItem));
                    }

                    regularityNode.AddChild(currentMenuNode);
                }

                auxSources.AddChild(regularityNode);
            }
            AuxBranch = auxSources;
        }

        /// <summary>
        /// Menu rebuilt
        /// </summary>
        public event EventHandler rootCategory;

        /// <summary>
        /// Announce a rebuilt menu.
        /// </summary>
        private void OnMenuRebuilt()
        {
            // Copying the delegate first means a handler removed on another thread cannot leave a
            // null between the check and the call.
            var handler = rootCategory;
            handler?.Invoke(this, EventArgs.Empty);
        }

        private sealed class RegularityBatchHandler
        {
            public Batcher<AssignerRegularity> Batcher;

            internal void OnEvent(object sender, AssignerRegularityEventArgs e)
            {
                Batcher.AddData(e.Regularity);
            }
        }

        private sealed class PathLabelBatchHandler
        {
            public Batcher<PathSpecifierEventArgs> Batcher;

            internal void OnEvent(object sender, PathSpecifierEventArgs e)
            {
                Batcher.AddData(e);
            }
        }
    }
}
