/*
 * Builds two aux-selection menu trees and rebuilds both whenever path data changes. The "Recent"
 * tree lists remembered selections, and the "Accept with" tree splits each chosen regularity's
 * visible paths into submenus of up to twelve entries. The constructor subscribes batchers to
 * label and path-number-map events, picks the regularities, registers them with the label monitor
 * and does a first build. Each rebuild creates fresh trees and then swaps them into AuxBranch and
 * RecentAuxSelections. The batched handlers and JoinMemory then raise variableToken so that
 * listeners re-read both properties.
 */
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
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Auxes;

namespace ViewModel
{
    internal sealed class ConfigStackMemoryResolver
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AuxMenuBuilder");

        /// <summary>
        /// Entries per submenu. For example, 30 visible paths give the groups 1-12, 13-24 and
        /// 25-30.
        /// </summary>
        private const int GroupSize = 12;

        /// <summary>
        /// Static, so every instance shares it, and each constructor overwrites it.
        /// </summary>
        private static AssignerRegularity[] auxRegularities;

        /// <summary>
        /// Passed as the delay to both batchers.
        /// </summary>
        private const int BatchDelay = 500;                              // milliseconds

        private readonly RecentAssignedItems recentItems;

        private AuxAuthoriseMenuNode auxBranch;
        private AuxAuthoriseMenuNode recentAuxSelections;

        public ConfigStackMemoryResolver()
        {
            recentItems = new RecentAssignedItems();

            SubscribeToPathLabelChanges();
            SubscribeToPathNumberMapChanges();

            // MicA is always included, and Ch1A is added only when the dry-paths option is set.
            auxRegularities = !Options.Options.HasDryPaths
                                              ? new List<AssignerRegularity> {AssignerRegularity.MicA}.ToArray()
                                              : new List<AssignerRegularity> {AssignerRegularity.MicA, AssignerRegularity.Ch1A}.ToArray();

            // Registers the chosen regularities with the label monitor before the first build
            // reads labels through GetLabel.
            PathLabelsMonitor.MonitorRegularities(auxRegularities);
            RebuildMenus();
        }

        private static AuxAuthoriseMenuNode CreateHeaderNode(string text)
        {
            // Header items carry no regularity, zero numbers and command 0. Selectable entries use
            // command 2.
            return new AuxAuthoriseMenuNode(new AuxSelectionMenuItem(text, AssignerRegularity.None, 0, 0, (ClientConnectionCommand)0));
        }

        public AuxAuthoriseMenuNode AuxBranch
        {
            get => auxBranch;
            private set => auxBranch = value;
        }

        public AuxAuthoriseMenuNode RecentAuxSelections
        {
            get => recentAuxSelections;
            private set => recentAuxSelections = value;
        }

        private void SubscribeToPathNumberMapChanges()
        {
            // The batcher collects the regularity from each map change, but OnPathNumberMapChanged
            // rebuilds every menu regardless of which regularities arrived.
            var mapBatcher = new Batcher<AssignerRegularity>(GetType().Name + ".PathNumberMapChange", traceSource, OnPathNumberMapChanged, BatchDelay);
            PathNumMapViewModel.Instance.MapChanged += (sender, args) => mapBatcher.AddData(args.Regularity);
        }

        private void OnPathNumberMapChanged(AssignerRegularity[] regularities)
        {
            RebuildMenus();
            RaiseMenusChanged();
        }

        private void SubscribeToPathLabelChanges()
        {
            // Label changes are batched the same way. The handler only uses the batch size, for
            // tracing.
            var labelBatcher = new Batcher<PathSpecifierEventArgs>(GetType().Name + ".PathLabelChange", traceSource, OnPathLabelsChanged, BatchDelay);
            PathLabelsMonitor.PathLabelChanged += (sender, args) => labelBatcher.AddData(args);
        }

        private void OnPathLabelsChanged(PathSpecifierEventArgs[] changes)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", changes.Length);
            RebuildMenus();
            RaiseMenusChanged();
        }

        private static string GetLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // Falls back to the display number in invariant culture. For example, an unlabelled
            // path shown as 7 gets "7".
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Records a recent selection and rebuilds. Like the batched handlers, it raises the
        /// change event.
        /// </summary>
        public void JoinMemory(RegularAndRegularity previousKeywords)
        {
            recentItems.AddNewElement(previousKeywords);
            RebuildMenus();
            RaiseMenusChanged();
        }

        private void RebuildMenus()
        {
            var recentNode = CreateHeaderNode("Recent");

            foreach (var recentItem in recentItems.GetCopyOfRecentItems())
            {
                // The map from display number to regular is used only to look up the label.
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(recentItem.Regularity);
                // We're looking for the n-th visible display number.
                var displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(recentItem.Regularity);
                // The stored Regular is a 1-based position in the visible list. An entry whose
                // position no longer fits, such as 9 after the visible count drops to 8, is
                // skipped here but stays in recentItems.
                if (recentItem.Regular - 1 >= 0 && recentItem.Regular - 1 < displayNumbers.Count)
                {
                    // For example, Regular 3 with visible numbers [1, 2, 5, 6] picks display
                    // number 5, and displayToRegular[5] then gives the number used for the label.
                    var displayNumber = displayNumbers[recentItem.Regular - 1];
                    var actualNumber = displayToRegular[displayNumber];
                    var item = new AuxSelectionMenuItem(GetLabel(recentItem.Regularity, actualNumber, displayNumber), recentItem.Regularity, recentItem.Regular, 0, (ClientConnectionCommand)2);
                    recentNode.AddChild(new AuxAuthoriseMenuNode(item));
                }
            }

            RecentAuxSelections = recentNode;

            var acceptNode = CreateHeaderNode("Accept with");

            // Distinct drops repeated regularities, so each one gets a single header.
            foreach (var regularity in auxRegularities.Distinct().ToArray())
            {
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

                var regularityNode = CreateHeaderNode(AssignerRegularityNamesHelper.FullDisplayName(regularity));

                // Groups are sized from the visible list, which their entries are indexed through;
                // hidden paths get no entry.
                var count = visibleDisplayNumbers.Count;
                // With a count of zero, no groups are made, and the regularity header stays empty.
                for (var groupStart = 0; groupStart < count; groupStart += GroupSize)
                {
                    var groupEnd = groupStart + GroupSize;
                    var first = groupStart + 1;

                    // Clamps the final group. With 30 visible paths and groupStart 24, first is
                    // 25, last is 30, and the header reads "25-30".
                    var last = Math.Min(count, groupEnd);

                    var groupNode = CreateHeaderNode(first + "-" + last);

                    for (var position = first; position <= last; position++)
                    {
                        // Position is 1-based, so the visible list is indexed at position - 1.
                        var displayNumber = visibleDisplayNumbers[position - 1];
                        var regular = displayToRegular[displayNumber];

                        // The item stores the 1-based position, not the mapped regular. The recent
                        // menu stores the same position.
                        var item = new AuxSelectionMenuItem(GetLabel(regularity, regular, displayNumber), regularity, position, 0, (ClientConnectionCommand)2);
                        groupNode.AddChild(new AuxAuthoriseMenuNode(item));
                    }

                    regularityNode.AddChild(groupNode);
                }
                acceptNode.AddChild(regularityNode);
            }

            // The new tree is published only after it is fully built.
            AuxBranch = acceptNode;
        }

        /// <summary>
        /// Raised after every rebuild except the one in the constructor.
        /// </summary>
        public event EventHandler variableToken;
        private void RaiseMenusChanged()
        {
            variableToken?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
