namespace ViewModel
{
    using System.Linq;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Fixed, ordered lists of regularities and auto sections; the lists are static and mutable, so
    /// any change made to them is seen by every reader.
    /// </summary>
    internal class AssignerLists
    {
        /// <summary>
        ///     The listed regularities.
        /// </summary>
        public static readonly System.Collections.Generic.List<AssignerRegularity> Regularities =
            new() { AssignerRegularity.M1, AssignerRegularity.M1R, AssignerRegularity.M2,
             AssignerRegularity.M2R, AssignerRegularity.RSPA, AssignerRegularity.M3R, AssignerRegularity.M4, AssignerRegularity.M4R, AssignerRegularity.M5A,
             AssignerRegularity.M5B, AssignerRegularity.M5C, AssignerRegularity.M5D, AssignerRegularity.M6,
             AssignerRegularity.M6R, AssignerRegularity.M7, AssignerRegularity.M7R, AssignerRegularity.RSPAD,
             AssignerRegularity.M8R, AssignerRegularity.M10, AssignerRegularity.MA1RM, AssignerRegularity.MA1RS,
             AssignerRegularity.MA1RR, AssignerRegularity.MA1RF, AssignerRegularity.M3RR, AssignerRegularity.M3RD,
             AssignerRegularity.M3RF, AssignerRegularity.M3RM, AssignerRegularity.M3RFR, AssignerRegularity.M3RRR,
             AssignerRegularity.M3RMR, AssignerRegularity.M3RSR, AssignerRegularity.MA2MR, AssignerRegularity.MA2RR,
             AssignerRegularity.MA2FL, AssignerRegularity.MA2M, AssignerRegularity.MA2RD, AssignerRegularity.MA2PL,
             AssignerRegularity.MA2PR, AssignerRegularity.PLUGIN, AssignerRegularity.RPTRM, AssignerRegularity.RPTRR,
             AssignerRegularity.RPTRF, AssignerRegularity.EBM, AssignerRegularity.EMPTY, AssignerRegularity.MA3M,
             AssignerRegularity.MA3R, AssignerRegularity.MA3RD, AssignerRegularity.MA3RR, AssignerRegularity.M9A,
             AssignerRegularity.M9B, AssignerRegularity.M9C, AssignerRegularity.M9D, AssignerRegularity.WALLOPS,
             AssignerRegularity.PLAYBACK, AssignerRegularity.TB1M, AssignerRegularity.S0A, AssignerRegularity.S0C,
             AssignerRegularity.S0E, AssignerRegularity.S1A, AssignerRegularity.S1C, AssignerRegularity.S1E,
             AssignerRegularity.S2A
            };

        /// <summary>
        ///     The listed auto sections.
        /// </summary>
        public static readonly System.Collections.Generic.List<AutoSection> AutoSections = new()
        {
            AutoSection.A,
            AutoSection.B,
            AutoSection.A1,
            AutoSection.A2,
            AutoSection.B1,
            AutoSection.B2,
            AutoSection.I,
            AutoSection.II,
            AutoSection.E,
            AutoSection.E1,
            AutoSection.E1Out,
            AutoSection.F,
            AutoSection.F1,
            AutoSection.F1Out,
            AutoSection.System,
            AutoSection.D,
            AutoSection.D1,
            AutoSection.D1Out,
            AutoSection.D2,
            AutoSection.D2Out,
            AutoSection.C,
            AutoSection.C1,
            AutoSection.C2,
            AutoSection.C3,
            AutoSection.C3Out,
            AutoSection.C1Out,
            AutoSection.L,
            AutoSection.L1,
            AutoSection.L2,
            AutoSection.L2R,
            AutoSection.L3,
            AutoSection.PA1,
            AutoSection.v0A,
            AutoSection.v0B,
            AutoSection.v0C,
            AutoSection.v0D,
            AutoSection.v1A,
            AutoSection.v1B,
            AutoSection.v1C,
            AutoSection.v1D,
            AutoSection.v2A,
            AutoSection.v2B,
            AutoSection.v3,
            AutoSection.v5A,
            AutoSection.v5B,
            AutoSection.v4A,
            AutoSection.v4B
        };
    }

    /// <summary>
    /// Builds the recent and accept-with menu trees and rebuilds them whenever path numbers, path
    /// labels or the recent items change.
    /// </summary>
    internal sealed class
        AuxMenuBuilder
    {
        /// <summary>
        /// The maximum number of rows to display per branch.
        /// </summary>
        private const int ItemsPerGroup = 12;

        /// <summary>
        ///     The batching interval.
        /// </summary>
        private const int BatchInterval = 500;

        /// <summary>
        ///     The trace source.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Tracer =
            new("AuxMenuBuilder");

        /// <summary>
        ///     The regularities shown in the menu.
        /// </summary>
        private static AssignerRegularity[] regularities;

        /// <summary>
        ///     The recently assigned items.
        /// </summary>
        private readonly PRIRORA.ViewModel.Auxes.RecentAssignedItems recentItems;

        /// <summary>
        ///     The aux branch.
        /// </summary>
        private PRIRORA.ViewModel.Auxes.AuxAuthoriseMenuNode auxBranch;

        /// <summary>
        ///     The recent selections submenu.
        /// </summary>
        private PRIRORA.ViewModel.Auxes.AuxAuthoriseMenuNode recentAuxSelections;

        public AuxMenuBuilder()
        {
            // The recent items must exist before RebuildMenu runs at the end of the constructor,
            // because it reads them.
            recentItems = new PRIRORA.ViewModel.Auxes.RecentAssignedItems();
            // Both monitors subscribe to static events and are never unsubscribed, so the handlers
            // keep this builder reachable for as long as those event sources live.
            InitialisePathLabelMonitor();
            InitialisePathNumberMapMonitor();

            // RSPA is always offered; RSPAD is added only when the options report dry paths.
            var regularityCollection = new System.Collections.Generic.List<AssignerRegularity>();
            var assignerRegularity = AssignerRegularity.RSPA;
            regularityCollection.Add(assignerRegularity); // Always displayed.
            if (Options.Options.HasDryPaths)
            {
                var item = AssignerRegularity.RSPAD;
                regularityCollection.Add(item); // Also display DRY streams.
            }

            // The array is static, so each new builder replaces the set used by every instance's
            // later rebuild.
            regularities = regularityCollection.ToArray();
            // Registers these regularities with the label monitor so their label changes are
            // reported.
            PRIRORA.DisplayUtils.PathLabelsMonitor.MonitorRegularities(regularities);
            // The initial build raises no MenuChanged; batched path changes and new recent items do.
            RebuildMenu();
        }

        /// <summary>
        ///     Creates a menu node that only shows the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The menu node.</returns>
        private static PRIRORA.ViewModel.Auxes.AuxAuthoriseMenuNode CreateTextNode(string text) => new(
            new PRIRORA.NetworkTypes.MiscAssignerArgs.AuxSelectionMenuItem(text, AssignerRegularity.EMPTY, 0, 0,
                ClientConnectionCommand.SEAM));

        /// <summary>
        ///     Gets the aux branch.
        /// </summary>
        public PRIRORA.ViewModel.Auxes.AuxAuthoriseMenuNode AuxBranch
        {
            get => auxBranch;

            private set => auxBranch = value;
        }

        /// <summary>
        ///     Gets the recent aux selections node.
        /// </summary>
        public PRIRORA.ViewModel.Auxes.AuxAuthoriseMenuNode RecentAuxSelections
        {
            get => recentAuxSelections;

            private set => recentAuxSelections = value;
        }

        /// <summary>
        ///     Initialises the path number map monitor.
        /// </summary>
        private void InitialisePathNumberMapMonitor()
        {
            // Map changes are collected by the batcher and handled at most once per BatchInterval,
            // so a burst of changes causes one rebuild rather than one per change.
            var monitor = new PathNumberMapMonitor
                { Batcher = new PRIRORA.UtilsLib.Batcher<AssignerRegularity>(GetType().Name + ".PathNumberMapChange", Tracer, HandlePathNumberMapChanges, BatchInterval) };
            PRIRORA.ViewModel.PathNumMapViewModel.Instance.MapChanged += monitor.OnMapChanged;
        }

        /// <summary>
        /// Handles the batch of path number map changes.
        /// </summary>
        /// <param name="changedRegularities">The changed regularities.</param>
        private void HandlePathNumberMapChanges(AssignerRegularity[] changedRegularities)
        {
            // The changed regularities are not inspected; any change rebuilds the whole menu.
            RebuildMenu();
            OnMenuChanged();
        }

        /// <summary>
        /// Initialises the label monitor.
        /// </summary>
        private void InitialisePathLabelMonitor()
        {
            // Label changes are batched the same way as map changes, using the same interval and
            // tracer.
            var monitor = new PathLabelMonitor
                { Batcher = new PRIRORA.UtilsLib.Batcher<PRIRORA.DisplayUtils.PathSpecifierEventArgs>(GetType().Name + ".PathLabelChange", Tracer, HandlePathLabelChanges, BatchInterval) };
            PRIRORA.DisplayUtils.PathLabelsMonitor.PathLabelChanged += monitor.OnPathLabelChanged;
        }

        /// <summary>
        /// Handles the batch of path label specifier changes.
        /// </summary>
        /// <param name="changes">The changes.</param>
        private void HandlePathLabelChanges(PRIRORA.DisplayUtils.PathSpecifierEventArgs[] changes)
        {
            // The count logged is the number of label events merged into this single rebuild.
            Tracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "Handling {0} batched path label changes.", changes.Length);
            RebuildMenu();
            OnMenuChanged();
        }

        /// <summary>
        /// Retrieves the display name for the specified regular.
        /// </summary>
        /// <param name="regularity">The regularity.</param>
        /// <param name="regular">The regular.</param>
        /// <param name="displayNumber">The display number used when there is no label.</param>
        /// <returns>The name.</returns>
        private static string GetDisplayName(AssignerRegularity regularity, int regular, int displayNumber) =>
            PRIRORA.DisplayUtils.PathLabelsMonitor.GetPathLabel(regularity, regular) ??
            displayNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Adds a recent item and rebuilds the menu.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void AddRecentItem(RegularAndRegularity item)
        {
            // Adding a recent item rebuilds the menu and raises MenuChanged, so listeners learn of
            // the new RecentAuxSelections at once.
            recentItems.AddNewElement(item);
            RebuildMenu();
            OnMenuChanged();
        }

        /// <summary>
        /// Rebuilds the recent selections and the aux branch.
        /// </summary>
        private void RebuildMenu()
        {
            // Each rebuild creates fresh nodes and swaps them in whole, so holders of the previous
            // nodes keep a consistent tree.
            var recentNode = CreateTextNode("Recent");
            foreach (var item in recentItems.GetCopyOfRecentItems())
            {
                var displayToRegular = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(item.Regularity);
                var visibleDisplayNumbers = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(item.Regularity);
                // Regular is a 1-based position in the visible display list, so 0 or anything past
                // the count would index outside it; such recent items are skipped rather than
                // shown.
                if (item.Regular - 1 < 0 || item.Regular - 1 >= visibleDisplayNumbers.Count)
                {
                    continue;
                }

                // The position maps to a display number, and the display number maps to the
                // regular used for the label; the menu item carries the stored position, as it
                // was sent.
                var displayNumber = visibleDisplayNumbers[item.Regular - 1];
                var regular = displayToRegular[displayNumber];
                var menuItem = new PRIRORA.NetworkTypes.MiscAssignerArgs.AuxSelectionMenuItem(
                    GetDisplayName(item.Regularity, regular,
                        displayNumber), item.Regularity, item.Regular, 0, ClientConnectionCommand.TAKE_STREAM);
                recentNode.AddChild(new PRIRORA.ViewModel.Auxes.AuxAuthoriseMenuNode(menuItem));
            }

            // Assigned before the accept branch is built, so for a moment a reader can see the new
            // recent list with the old aux branch.
            RecentAuxSelections = recentNode;
            var acceptNode = CreateTextNode("Accept with");
            // Distinct keeps each regularity to a single submenu even if it appears twice in the
            // array.
            foreach (var regularity in regularities.Distinct().ToArray())
            {
                var displayToRegular = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                var visibleDisplayNumbers = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
                var regularityNode = CreateTextNode(PRIRORA.DisplayUtils.AssignerRegularityNamesHelper.FullDisplayName(regularity));
                // Splits the paths into groups of ItemsPerGroup; with 30 entries this gives groups
                // 1-12, 13-24 and 25-30, and with none the regularity node has no children.
                for (int count = visibleDisplayNumbers.Count, start = 0; start < count; start += ItemsPerGroup)
                {
                    // End is exclusive and clamped to count, while first and last are 1-based
                    // inclusive labels, so the last group may be shorter than ItemsPerGroup.
                    int end = start + ItemsPerGroup, first = start + 1, last = System.Math.Min(count, end);
                    var groupNode = CreateTextNode(first + "-" + last);
                    for (int index = first; index <= last; index++)
                    {
                        // The loop runs to visibleDisplayNumbers.Count and indexes it.
                        var displayNumber = visibleDisplayNumbers[index - 1];
                        var regular = displayToRegular[displayNumber];
                        // Like the recent list, this item carries the 1-based position index
                        // rather than the mapped regular.
                        var menuItem = new PRIRORA.NetworkTypes.MiscAssignerArgs.AuxSelectionMenuItem(
                            GetDisplayName(
                                regularity,
                                regular, displayNumber),
                            regularity,
                            index,
                            0,
                            ClientConnectionCommand.TAKE_STREAM);

                        groupNode.AddChild(new PRIRORA.ViewModel.Auxes.AuxAuthoriseMenuNode(menuItem));
                    }

                    regularityNode.AddChild(groupNode);
                }

                acceptNode.AddChild(regularityNode);
            }

            AuxBranch = acceptNode;
        }

        /// <summary>
        ///     Raised when the menu has been rebuilt after a path change.
        /// </summary>
        public event System.EventHandler MenuChanged;

        /// <summary>
        ///     Notifies the change.
        /// </summary>
        private void OnMenuChanged() => MenuChanged?.Invoke(this, System.EventArgs.Empty);

        /// <summary>
        ///     A path number map monitor.
        /// </summary>
        private sealed class PathNumberMapMonitor
        {
            /// <summary>
            ///     The batcher.
            /// </summary>
            public PRIRORA.UtilsLib.Batcher<AssignerRegularity> Batcher;

            /// <summary>
            ///     Event handler. Called for path number map changes.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The event data.</param>
            internal void OnMapChanged(object sender, AssignerRegularityEventArgs e) => Batcher.AddData(e.Regularity);
        }

        /// <summary>
        ///     A path label monitor. This class cannot be inherited.
        /// </summary>
        private sealed class PathLabelMonitor
        {
            /// <summary>
            ///     The batcher.
            /// </summary>
            public PRIRORA.UtilsLib.Batcher<PRIRORA.DisplayUtils.PathSpecifierEventArgs> Batcher;

            /// <summary>
            ///     Event handler. Called for path label changes.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The event data.</param>
            internal void OnPathLabelChanged(object sender, PRIRORA.DisplayUtils.PathSpecifierEventArgs e) => Batcher.AddData(e);
        }
    }

    /// <summary>
    /// Cue edit operations, each given a list of integers to act on.
    /// </summary>
    internal interface ICueEditor
    {
        /// <summary>
        ///     Copies the cue.
        /// </summary>
        /// <param name="editList">The edit list.</param>
        void CopyCue(System.Collections.Generic.List<int> editList);

        /// <summary>
        ///     Moves the cue.
        /// </summary>
        /// <param name="editList">The edit list.</param>
        void MoveCue(System.Collections.Generic.List<int> editList);

        /// <summary>
        ///     Deletes the cue.
        /// </summary>
        /// <param name="editList">The edit list.</param>
        void DeleteCue(System.Collections.Generic.List<int> editList);
    }

    /// <summary>
    /// Creates the port view model for one port number.
    /// </summary>
    internal delegate PRIRORA.ViewModel.IO.DeviceBulkIOPortViewModel BulkIOPortViewModelFactory(short portNumber);
}
