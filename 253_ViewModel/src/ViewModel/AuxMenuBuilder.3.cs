/*
 * Builds two menu trees: a Recent branch from recently assigned items, and an "Accept with" branch
 * holding one sub-branch per aux regularity. Each sub-branch groups the visible display numbers
 * into ranges of twelve. The constructor picks the regularities from the dry-path option and
 * subscribes to path label and path number map changes through batchers. It then builds both
 * trees. Each later rebuild, whether after batched changes or AddRecentSelection, replaces both
 * trees whole and then raises MenusChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using Options;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Auxes;
using static System.Math;

namespace ViewModel
{
    /// <summary>
    /// Builds the Aux menu's view model.
    /// </summary>
    internal sealed class AuxMenuBuilder
    {
        /// <summary>
        /// This is the number of items per range sub-branch. For example, 30 visible paths give
        /// ranges 1-12, 13-24 and 25-30.
        /// </summary>
        private const int RangeSize = 12;
        /// <summary>
        /// This value is passed to each Batcher as its interval for grouping change events before a
        /// single rebuild.
        /// </summary>
        private const int BatchInterval = 500;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("AuxMenuBuilder");

        private static AuxAuthoriseMenuNode CreateBranch(string title)
        {
            // Branch nodes reuse the selection item type with a default regularity, zero numbers
            // and a default command, so only the title carries meaning.
            return new AuxAuthoriseMenuNode(new AuxSelectionMenuItem(title, default(AssignerRegularity), 0, 0, default(ClientConnectionCommand)));
        }

        /// <summary>
        /// The field is static but set by every constructor call, so the most recently constructed
        /// builder's choice applies to all instances.
        /// </summary>
        private static PRIRORA.NetworkTypes.AssignerRegularity[] auxRegularities;
        private readonly RecentAssignedItems recentItems;

        /// <summary>
        /// Initialises a new instance of the <see cref="AuxMenuBuilder"/> class.
        /// </summary>
        public AuxMenuBuilder()
        {
            recentItems = new RecentAssignedItems();
            SubscribeToPathLabelChanges();
            SubscribeToPathNumberMapChanges();

            // With dry paths enabled, both AuxPath and IpAuxPath get a sub-branch under "Accept
            // with". Otherwise only AuxPath does.
            auxRegularities = Options.HasDryPaths
                ? new List<AssignerRegularity> { AssignerRegularity.AuxPath, AssignerRegularity.IpAuxPath }.ToArray()
                : new List<AssignerRegularity> {AssignerRegularity.AuxPath}.ToArray();

            PathLabelsMonitor.MonitorRegularities(auxRegularities);
            // This first build raises no MenusChanged, but it leaves AuxBranch and
            // RecentAuxSelections set by the time construction returns.
            RebuildMenus();
        }

        private AuxAuthoriseMenuNode auxBranch;

        public AuxAuthoriseMenuNode AuxBranch
        {
            get { return auxBranch; }
            private set { auxBranch = value; }
        }

        private AuxAuthoriseMenuNode recentAuxSelections;

        public AuxAuthoriseMenuNode RecentAuxSelections
        {
            get { return recentAuxSelections; }
            private set { recentAuxSelections = value; }
        }

        private void SubscribeToPathNumberMapChanges()
        {
            // The handler object holds the batcher, so each event passes its regularity into the
            // batcher and the grouped array reaches OnPathNumberMapChanged.
            var handler = new MapChangeHandler();
            var batchSource = GetType().Name + ".PathNumberMapChange";
            handler.batcher = new Batcher<AssignerRegularity>(batchSource, Log, OnPathNumberMapChanged, BatchInterval);
            PRIRORA.ViewModel.PathNumMapViewModel.Instance.MapChanged += handler.Handle;
        }

        private void OnPathNumberMapChanged(AssignerRegularity[] regularities)
        {
            // The regularities are not inspected: any map change rebuilds both menus in full.
            RebuildMenus();
            RaiseMenusChanged();
        }

        private void SubscribeToPathLabelChanges()
        {
            var handler = new LabelChangeHandler();
            var batchSource = GetType().Name + ".PathLabelChange";

            handler.batcher = new Batcher<PathSpecifierEventArgs>(
                batchSource, Log, OnPathLabelsChanged, BatchInterval);
            PathLabelsMonitor.PathLabelChanged += handler.Handle;
        }

        private void OnPathLabelsChanged(PathSpecifierEventArgs[] changes)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.",
                changes.Length);

            RebuildMenus();
            RaiseMenusChanged();
        }

        private static string GetLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // A missing label falls back to the display number. For example, an unlabelled regular
            // 7 shown as display number 3 gets "3".
            var label =
                PathLabelsMonitor.GetPathLabel(regularity, regular) ??
                displayNumber.ToString(CultureInfo.InvariantCulture);
            return label;
        }

        public void AddRecentSelection(RegularAndRegularity selection)
        {
            recentItems.AddNewElement(selection);
            // Like the label and map handlers, this raises MenusChanged after a rebuild.
            RebuildMenus();
            RaiseMenusChanged();
        }

        private void RebuildMenus()
        {
            var recent = CreateBranch("Recent");

            foreach (var item in recentItems.GetCopyOfRecentItems())
            {
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(item.Regularity);
                var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(item.Regularity);
                // item.Regular is read as a 1-based position in the visible list. An item whose
                // position no longer exists, such as 5 with only 4 visible, is left out of Recent
                // but is not removed from recentItems.
                if (item.Regular - 1 < 0 || item.Regular - 1 >= visibleDisplayNumbers.Count)
                    continue;

                var displayNumber = visibleDisplayNumbers[item.Regular - 1];
                var regularNumber = displayToRegular[displayNumber];
                // The label uses the mapped regular number, but the item keeps item.Regular, the
                // display position, just as the "Accept with" items do.
                var selection = new AuxSelectionMenuItem(GetLabel(item.Regularity, regularNumber, displayNumber),
                    item.Regularity, item.Regular, 0, ClientConnectionCommand.AcceptClientAuxSelection);
                recent.AddChild(new AuxAuthoriseMenuNode(selection));
            }

            // The branch is replaced rather than updated, so anyone holding the old node keeps the
            // old tree.
            RecentAuxSelections = recent;

            var auxMenu = CreateBranch("Accept with");

            // Distinct stops a repeated regularity from producing two identical sub-branches.
            foreach (var assignerRegularity in auxRegularities.Distinct().ToArray())
            {
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(assignerRegularity);
                var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(assignerRegularity);
                var assignerRegularityBranch = CreateBranch(assignerRegularity.FullDisplayName());

                // The loop is bounded by the visible list's count, which it indexes; hidden paths
                // get no entry.
                var maxIndex = visibleDisplayNumbers.Count;
                // With no visible numbers the loop never runs, and the regularity's branch is
                // still added, empty.
                for (var startIndex = 0; startIndex < maxIndex; startIndex += RangeSize)
                {
                    var farEnd = startIndex + RangeSize;
                    var lowerDisplayIndex = startIndex + 1;
                    // Min clips the last range. With 30 visible, startIndex 24 gives 25-30 rather
                    // than 25-36.
                    var upperDisplayIndex = Min(maxIndex, farEnd);

                    var rangeBranch = CreateBranch(lowerDisplayIndex + "-" + upperDisplayIndex);
                    for (var displayIndex = lowerDisplayIndex; displayIndex <= upperDisplayIndex; ++displayIndex)
                    {
                        // displayIndex is 1-based, so it is reduced by one to index the list. The
                        // display number found there then maps to the regular number used for the
                        // label.
                        var displayNumber = visibleDisplayNumbers[displayIndex - 1];
                        var regularNumber = displayToRegular[displayNumber];
                        // This item carries the 1-based display position, as Recent items do.
                        var selection = new AuxSelectionMenuItem(
                            GetLabel(assignerRegularity, regularNumber, displayNumber), assignerRegularity,
                            displayIndex, 0,
                            ClientConnectionCommand.AcceptClientAuxSelection);
                        rangeBranch.AddChild(new AuxAuthoriseMenuNode(selection));
                    }

                    assignerRegularityBranch.AddChild(rangeBranch);
                }

                auxMenu.AddChild(assignerRegularityBranch);
            }

            AuxBranch = auxMenu;
        }

        /// <summary>
        /// Raised when the menus have been rebuilt after a path label or path number map change.
        /// </summary>
        public event EventHandler MenusChanged;

        private void RaiseMenusChanged()
        {
            // With no subscribers, the null-conditional call does nothing.
            MenusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The handler instance stays reachable through the event subscription, and with it its
        /// batcher.
        /// </summary>
        private sealed class MapChangeHandler
        {
            public Batcher<AssignerRegularity> batcher;

            internal void Handle(object sender, AssignerRegularityEventArgs e) =>
                batcher.AddData(e.Regularity);
        }

        private sealed class LabelChangeHandler
        {
            public Batcher<PathSpecifierEventArgs> batcher;

            internal void Handle(object sender, PathSpecifierEventArgs e) =>
                batcher.AddData(e);
        }
    }
}
