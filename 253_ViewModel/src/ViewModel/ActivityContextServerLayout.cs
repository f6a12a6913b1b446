/*
 * Builds two menu trees for aux selection. One is a "Recent" tree of recently assigned items. The
 * other is an "Accept with" tree that splits each applicable regularity's visible path numbers
 * into rows of twelve buttons. Both trees are rebuilt in full after a new pick, a path number map
 * change or path label changes, and handlerDisposed is raised after each rebuild. Map and label
 * events pass through CommandTypeServerLayout handlers, which deliver them as arrays. The
 * constructor registers both handlers before it builds the path label controls and the first
 * trees.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using MiscAssignerArgs = PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Auxes;
using PRIRORA.ViewModel.SoftKeys;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    internal sealed class ActivityContextServerLayout
    {
        /// <summary>
        /// Sets the row width: each row node in the "Accept with" tree holds at most this many
        /// buttons.
        /// </summary>
        public const int ButtonsPerRow = 12;
        /// <summary>
        /// Queue size passed to both event handlers created below.
        /// </summary>
        private const int MaxQueueSize = 500;
        private static readonly SeverityTraceSource Tracing = new SeverityTraceSource("AuxMenuBuilder", true);

        /// <summary>
        ///     Currently these are the only inputs that need to be pathable.
        ///     If input path routing is implemented in the future then this must be changed.
        /// </summary>
        private static readonly AssignerRegularity[] ApplicableRegularities = Enumerable.Empty<AssignerRegularity>().Concat(
            new[] {AssignerRegularity.PathableOutput, AssignerRegularity.WorldClocks}).ToArray();
        private readonly PathLabelsMonitor pathLabelsMonitor;
        /// <summary>
        /// Read only by UpdateDisplayLabel; a regularity with no entry gets no label update there.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, AuxAuthoriseMenuNode> regularityToMenuItem = new Dictionary<AssignerRegularity, AuxAuthoriseMenuNode>();
        private readonly RecentAssignedItems selections;

        private AuxAuthoriseMenuNode auxBranch;
        private AuxAuthoriseMenuNode recentAuxSelections;

        public ActivityContextServerLayout(PathLabelsMonitor pathLabelsMonitor)
        {
            selections = new RecentAssignedItems();
            this.pathLabelsMonitor = pathLabelsMonitor;

            // The handlers are hooked up before the first build, so events raised during
            // construction are routed too.
            RegisterSettingChange();
            RegisterSettingLocation();

            pathLabelsMonitor.BuildPathLabelAssignerControls(ApplicableRegularities);
            RegenerateAuxViewModel();
        }

        public static AuxAuthoriseMenuNode GenerateDockingPane(string name)
        {
            var item = new MiscAssignerArgs.AuxSelectionMenuItem(name, AssignerRegularity.Input, 0, 0, ClientConnectionCommand.None);
            return new AuxAuthoriseMenuNode(item);
        }

        public AuxAuthoriseMenuNode AuxBranch { get { return auxBranch; } private set { auxBranch = value; } }
        public AuxAuthoriseMenuNode RecentAuxSelections { get { return recentAuxSelections; } private set { recentAuxSelections = value; } }

        private void RegisterSettingLocation()
        {
            // Each map change is forwarded by regularity; OnNumberMapChanged ignores the array's
            // contents because any change rebuilds both trees in full.
            var handler = new CommandTypeServerLayout<AssignerRegularity>(GetType().Name + ".PathNumberMapChange", Tracing, OnNumberMapChanged, MaxQueueSize);
            PathNumMapViewModel.Instance.MapChanged += (s, e) => handler.ExitActivator(e.Regularity);
        }

        private void OnNumberMapChanged(AssignerRegularity[] regularityInstances)
        {
            RegenerateAuxViewModel();
            NotifyChange();
        }

        private void RegisterSettingChange()
        {
            var handler = new CommandTypeServerLayout<PathSpecifierEventArgs>(GetType().Name + ".PathLabelChange", Tracing, OnPathLabelChanged, MaxQueueSize);
            pathLabelsMonitor.PathLabelChanged += (s, e) => handler.ExitActivator(e);
        }

        private void OnPathLabelChanged(PathSpecifierEventArgs[] argsList)
        {
            Tracing.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", argsList.Length);

            // Labels on existing nodes are patched first, then the trees are rebuilt anyway from
            // current labels.
            foreach (PathSpecifierEventArgs e in argsList)
                UpdateDisplayLabel(e.Regularity, e.Regular);
            RegenerateAuxViewModel();
            NotifyChange();
        }

        private void UpdateDisplayLabel(AssignerRegularity regularity, int regular)
        {
            string label = pathLabelsMonitor.GetPathLabel(regularity, regular);
            AuxAuthoriseMenuNode node;
            if (regularityToMenuItem.TryGetValue(regularity, out node))
                NavigateDialog(node, regular, label);
        }

        private string InsertSymbol(AssignerRegularity regularity, int regular, int device)
        {
            // Falls back to the display number in invariant culture, so display number 7 with no
            // label shows "7".
            return pathLabelsMonitor.GetPathLabel(regularity, regular) ?? device.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Records a pick, rebuilds the trees and raises the change event.
        /// </summary>
        public void CheckMenuItem(RegularAndRegularity selection)
        {
            selections.AddNewElement(selection);
            RegenerateAuxViewModel();
            NotifyChange();
        }
        /// <summary>
        /// Walks the whole subtree depth first and renames every item whose Regular matches,
        /// whatever its regularity.
        /// </summary>
        public void NavigateDialog(AuxAuthoriseMenuNode node, int regular, string label)
        {
            MiscAssignerArgs.AuxSelectionMenuItem item = node.Item;

            if (item.Regular == regular)
                item.DisplayName = label;

            foreach (AuxAuthoriseMenuNode child in node.ReadOnlyChildren)
                NavigateDialog(child, regular, label);
        }

        private void RegenerateAuxViewModel()
        {
            // ReSharper disable once UseObjectOrCollectionInitializer
            var newRecentAuxSelectionsTree = GenerateDockingPane("Recent");

            // Iterates a copy of the recent items, so later picks do not change this pass.
            List<RegularAndRegularity> listOfRecents = selections.GetCopyOfRecentItems();

            for (int i = 0; i < listOfRecents.Count; i++)
            {
                Dictionary<int, int> displayToActual = PathNumMapViewer.TheViewer.GetDisplayToRegular(listOfRecents[i].Regularity);
                List<int> visibleRoomNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(listOfRecents[i].Regularity);

                // Regular is a 1-based visible position; with 5 visible numbers, Regular 6 gives
                // index 5, which is not below 5, so that entry is skipped.
                if (listOfRecents[i].Regular - 1 >= 0 && listOfRecents[i].Regular - 1 < visibleRoomNumbers.Count)
                {
                    // Maps position to display number, then display number to actual path number;
                    // a display number missing from the dictionary makes the indexer throw
                    // KeyNotFoundException.
                    int device = visibleRoomNumbers[listOfRecents[i].Regular - 1];
                    int actualRoomNumber = displayToActual[device];
                    string label = InsertSymbol(listOfRecents[i].Regularity, actualRoomNumber, device);

                    // The item keeps the visible position, not the actual path number, while its
                    // label comes from the actual number.
                    var newItem = new MiscAssignerArgs.AuxSelectionMenuItem(label, listOfRecents[i].Regularity, listOfRecents[i].Regular, 0, ClientConnectionCommand.AuxSelect);
                    newRecentAuxSelectionsTree.AddChild(new AuxAuthoriseMenuNode(newItem));
                }
            }

            // The finished tree replaces the old one in a single assignment, so readers never see
            // a half-built tree.
            RecentAuxSelections = newRecentAuxSelectionsTree;

            // ReSharper disable once UseObjectOrCollectionInitializer
            var newAuxBranch = GenerateDockingPane("Accept with");

            // Distinct keeps a repeated regularity from producing a duplicate branch.
            var distinctRegularities = ApplicableRegularities.Distinct().ToArray();
            foreach (AssignerRegularity regularity in distinctRegularities)
            {
                Dictionary<int, int> displayToActual = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                List<int> visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
                var regularityParent = GenerateDockingPane(AssignerRegularityNamesHelper.FullDisplayName(regularity));

                // By one row of buttons
                for (int i = 0, count = visibleDisplayNumbers.Count; i < count; i += ButtonsPerRow)
                {
                    // With 30 visible numbers, rows start at i = 0, 12 and 24 and are labelled
                    // "1-12", "13-24" and "25-30"; with none, the regularity node stays empty.
                    int next = i + ButtonsPerRow;
                    int start = i + 1;
                    int end = Math.Min(count, next);

                    string label = start + "-" + end;
                    var childNode = GenerateDockingPane(label);

                    for (int j = start; j <= end; j++)
                    {
                        // j is 1-based, so j - 1 indexes the visible list.
                        int device = visibleDisplayNumbers[j - 1];
                        int actualRoomNumber = displayToActual[device];
                        string label2 = InsertSymbol(regularity, actualRoomNumber, device);
                        // Like the Recent items, these items carry the 1-based visible position
                        // j rather than the actual path number.
                        var item = new MiscAssignerArgs.AuxSelectionMenuItem(label2, regularity, j, 0, ClientConnectionCommand.AuxSelect);
                        childNode.AddChild(new AuxAuthoriseMenuNode(item));
                    }

                    regularityParent.AddChild(childNode);
                }
                newAuxBranch.AddChild(regularityParent);
            }

            AuxBranch = newAuxBranch;
        }

        #region Notify change

        /// <summary>
        /// NotifyChange raises this after each rebuild of both trees.
        /// </summary>
        public event EventHandler handlerDisposed;
        private void NotifyChange()
        {
            EventHandler handler = handlerDisposed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
