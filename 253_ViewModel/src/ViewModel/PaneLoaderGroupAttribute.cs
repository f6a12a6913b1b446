/*
 * Builds two menu trees for choosing aux sources. One is a "Recent" list made from the recently
 * assigned selections. The other is an "Accept with" tree that groups each regularity's visible
 * paths into pages of twelve. The constructor routes path label changes and path number map
 * changes through batchers, whose callbacks get arrays of collected data. Each callback rebuilds
 * both trees and then raises timerMap. UpdateBitmap does the same directly after recording a new
 * recent selection.
 */
using Options;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Auxes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace ViewModel
{
    internal sealed class PaneLoaderGroupAttribute
    {
        public PaneLoaderGroupAttribute()
        {
            // Must exist before the first RebuildMenus call, which reads the recent items.
            recentItems = new RecentAssignedItems();

            SubscribeToPathLabelChanges();
            SubscribeToPathNumberMapChanges();

            // The field is static, so each new instance replaces the set for all instances; dry
            // paths add DanteMixedSource to the unmixed source.
            regularities = Options.Options.HasDryPaths
                ? new List<AssignerRegularity> { AssignerRegularity.DanteUnmixedSource, AssignerRegularity.DanteMixedSource }.ToArray()
                : new List<AssignerRegularity> { AssignerRegularity.DanteUnmixedSource }.ToArray();

            // Registers with the label monitor the same regularities that RebuildMenus iterates.
            PathLabelsMonitor.MonitorRegularities(regularities);

            // The first build fills AuxBranch and RecentAuxSelections without raising timerMap.
            RebuildMenus();
        }

        private const int PageSize = 12;
        /// <summary>
        /// Passed to both batchers as their interval.
        /// </summary>
        private const int BatchInterval = 500;
        private static AssignerRegularity[] regularities;
        private readonly RecentAssignedItems recentItems;

        private AuxAuthoriseMenuNode auxBranch;
        private AuxAuthoriseMenuNode recentAuxSelections;

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("AuxMenuBuilder");

        /// <summary>
        /// Container node; its item carries only text, with default regularity, zero numbers and
        /// default command.
        /// </summary>
        private static AuxAuthoriseMenuNode CreateHeaderNode(string text)
        {
            return new AuxAuthoriseMenuNode(new AuxSelectionMenuItem(
                text,
                default(AssignerRegularity), 0, 0,
                default(ClientConnectionCommand)));
        }

        public AuxAuthoriseMenuNode AuxBranch
        {
            get
            {
                return auxBranch;
            }

            private set
            {
                auxBranch = value;
            }
        }

        public AuxAuthoriseMenuNode RecentAuxSelections
        {
            get
            {
                return recentAuxSelections;
            }

            private set
            {
                recentAuxSelections = value;
            }
        }

        /// <summary>
        /// The forwarder holds the batcher, so each MapChanged event queues its regularity and the
        /// batcher later calls OnPathNumberMapChanged with the collected array.
        /// </summary>
        private void SubscribeToPathNumberMapChanges()
        {
            var forwarder = new PathNumberMapChangeForwarder();

            var batcherName = GetType().Name + ".PathNumberMapChange";
            forwarder.Batcher = new Batcher<AssignerRegularity>(
                    batcherName,
                    Trace,
                    (data) => OnPathNumberMapChanged(data),
                    BatchInterval);

            // Subscribed only after Batcher is set, since Forward dereferences it.
            PathNumMapViewModel.Instance.MapChanged += forwarder.Forward;
        }

        /// <summary>
        /// The changed regularities are ignored; every batch triggers a full rebuild.
        /// </summary>
        private void OnPathNumberMapChanged(AssignerRegularity[] changedRegularities)
        {
            RebuildMenus();
            OnMenusChanged();
        }

        private void SubscribeToPathLabelChanges()
        {
            var forwarder = new PathLabelChangeForwarder();

            var batcherName = GetType().Name + ".PathLabelChange";
            forwarder.Batcher = new Batcher<PathSpecifierEventArgs>(
                    batcherName,
                    Trace,
                    (data) => OnPathLabelsChanged(data),
                    BatchInterval);

            PathLabelsMonitor.PathLabelChanged += forwarder.Forward;
        }

        private void OnPathLabelsChanged(PathSpecifierEventArgs[] changes)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", changes.Length);
            RebuildMenus();
            OnMenusChanged();
        }

        /// <summary>
        /// Falls back to the display number when the monitor has no label, so display number 7
        /// yields "7".
        /// </summary>
        private static string GetLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            return PathLabelsMonitor.GetPathLabel(regularity, regular)
                ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Records a selection as recent, rebuilds and raises the change notification.
        /// </summary>
        public void UpdateBitmap(RegularAndRegularity selection)
        {
            // Order matters: the item is recorded, the trees are rebuilt, and only then are
            // listeners notified, so they see the new trees.
            recentItems.AddNewElement(selection);
            RebuildMenus();
            OnMenusChanged();
        }

        private void RebuildMenus()
        {
            var recentNode = CreateHeaderNode("Recent");

            foreach (var recentDanteSource in recentItems.GetCopyOfRecentItems())
            {
                var visibleToRegularDictionary = PathNumMapViewer.TheViewer.GetDisplayToRegular(recentDanteSource.Regularity);
                var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(recentDanteSource.Regularity);
                // Regular is a 1-based position in the visible list; with 5 visible paths a recent
                // Regular of 0 or 6 is skipped silently.
                if (recentDanteSource.Regular - 1 >= 0 && recentDanteSource.Regular - 1 < visibleNumbers.Count)
                {
                    var displayNumber = visibleNumbers[recentDanteSource.Regular - 1];
                    // The mapped regular is used only to look up the label; the item keeps the
                    // position Regular.
                    var hdRegular = visibleToRegularDictionary[displayNumber];
                    var toggleMenuItem = new AuxSelectionMenuItem(
                        GetLabel(recentDanteSource.Regularity, hdRegular, displayNumber),
                        recentDanteSource.Regularity,
                        recentDanteSource.Regular,
                        0,
                        ClientConnectionCommand.SelectAssignerAux);
                    recentNode.AddChild(new AuxAuthoriseMenuNode(toggleMenuItem));
                }
            }

            // Replaced as a whole once built, so readers never see a partly filled node.
            RecentAuxSelections = recentNode;

            var acceptNode = CreateHeaderNode("Accept with");

            // Distinct keeps a repeated regularity from producing duplicate submenus.
            foreach (var regularity in regularities.Distinct().ToArray())
            {
                var visibleToRegularDictionary = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                var visibleNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
                var regularityNode = CreateHeaderNode(AssignerRegularityNamesHelper.FullDisplayName(regularity));
                // Pages cover twelve entries each; with 30 visible paths the pages are 1-12, 13-24
                // and 25-30, and an empty list yields no pages.
                for (int count = visibleNumbers.Count, pageOffset = 0; pageOffset < count; pageOffset += PageSize)
                {
                    int end = pageOffset + PageSize;
                    int start = pageOffset + 1;

                    // With 30 paths and pageOffset 24: start 25, end 36, pageLast 30, giving
                    // header "25-30".
                    int pageLast = Math.Min(count, end);

                    var pageNode = CreateHeaderNode(start + "-" + pageLast);
                    for (int regular = start; regular <= pageLast; regular++)
                    {
                        // The 1-based position passed as the item's Regular is the same form the
                        // recent list checks.
                        var displayNumber = visibleNumbers[regular - 1];
                        var hdRegular = visibleToRegularDictionary[displayNumber];
                        var toggleMenuItem = new AuxSelectionMenuItem(
                            GetLabel(regularity, hdRegular, displayNumber),
                            regularity,
                            regular,
                            0,
                            ClientConnectionCommand.SelectAssignerAux);

                        pageNode.AddChild(new AuxAuthoriseMenuNode(toggleMenuItem));
                    }

                    regularityNode.AddChild(pageNode);
                }

                acceptNode.AddChild(regularityNode);
            }

            // Assigned last, after every regularity subtree is complete.
            AuxBranch = acceptNode;
        }

        /// <summary>
        /// Raised by OnMenusChanged with empty args once both trees are rebuilt.
        /// </summary>
        public event EventHandler timerMap;

        /// <summary>
        /// Raised after batched rebuilds and recent selections, once the new trees are in place.
        /// </summary>
        private void OnMenusChanged()
        {
            // Does nothing when there are no subscribers.
            timerMap?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adapts MapChanged to the batcher by forwarding only the event's regularity.
        /// </summary>
        private sealed class PathNumberMapChangeForwarder
        {
            public Batcher<AssignerRegularity> Batcher;

            internal void Forward(object sender, AssignerRegularityEventArgs e)
            {
                this.Batcher.AddData(e.Regularity);
            }
        }

        /// <summary>
        /// Forwards whole label change args, which OnPathLabelsChanged receives as an array and
        /// counts for tracing.
        /// </summary>
        private sealed class PathLabelChangeForwarder
        {
            public Batcher<PathSpecifierEventArgs> Batcher;

            internal void Forward(object sender, PathSpecifierEventArgs e)
            {
                this.Batcher.AddData(e);
            }
        }
    }
}
