using System;
using System.Globalization;
using System.Collections.Generic;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Auxes;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace ViewModel {
    /// <summary>
    /// Class to manage
    /// - recent selections for aux
    /// - aux selection menu
    /// </summary>
    internal sealed class AuxMenuBuilder {


        /// <summary>Number of entries per subfolder</summary>
        private const int entriesPerFolder = 12;

        /// <summary>
        /// Time in ms for which to hold off an action during a rapid succession
        /// of similar messages, delaying until no further change for this time.
        /// </summary>
        private const int batchDelay = 500;

        /// <summary>
        /// Types of aux output to list as well as recent aux.
        /// </summary>
        private static AssignerRegularity[] auxRegularities;

        /// <summary>Recent cues to save</summary>
        private readonly RecentAssignedItems recentItems;

        #region Constructors

        /// <summary>
        /// The order matters. Both batchers are subscribed before the first build, so a change that
        /// arrives during construction still leads to a rebuild. auxRegularities must be set before
        /// RebuildMenus, which loops over it. It is static, so every new instance overwrites the
        /// value used by all instances.
        /// </summary>
        public AuxMenuBuilder() {
            // Create structures to hold menus and recent selections
            recentItems = new RecentAssignedItems();

            // Label and numbering changes each get their own batcher, and each batcher coalesces
            // its own burst.
            MonitorPathLabelChanges();
            MonitorPathNumberMapChanges();

            // With dry paths the menu lists bridge outputs as well as aux outputs; without them it
            // lists aux outputs only.
            auxRegularities = !Options.Options.HasDryPaths
                ? new List<AssignerRegularity> {
                    AssignerRegularity.AuxOut,
                }.ToArray()
                : new List<AssignerRegularity> {
                    AssignerRegularity.AuxOut,
                    AssignerRegularity.BridgeOut
                }.ToArray();
            // Only these regularities are registered with the label monitor.
            PathLabelsMonitor.MonitorRegularities(auxRegularities);
            RebuildMenus();
        }

        #endregion

        #region Construction

        /// <summary>Source for tracing</summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AuxMenuBuilder");

        /// <summary>Returns a generic menu folder or item.</summary>
        private static AuxAuthoriseMenuNode MakeFolder(string name)
            => new AuxAuthoriseMenuNode(
                new AuxSelectionMenuItem(name, AssignerRegularity.Input, 0, 0, ClientConnectionCommand.assignAux)
            );

        /// <summary>Gets the menu tree for the select aux menu.</summary>
        public AuxAuthoriseMenuNode AuxBranch { get; private set; }

        /// <summary>Gets the menu tree for the recent aux selection menu.</summary>
        public AuxAuthoriseMenuNode RecentAuxSelections { get; private set; }

        /// <summary>
        /// Constructs event to monitor Path number map changes with batching to handle
        /// successions of changes, such as for auto configuration or full load.
        /// </summary>
        private void MonitorPathNumberMapChanges() {
            // Each batcher is named after the class and the event it handles, which keeps the
            // trace output of the two batchers apart.
            var batcherName = GetType().Name + ".PathNumberMapChange";
            var batcher = new Batcher<AssignerRegularity>(batcherName, trace,
                                                          OnPathNumberMapChanges, batchDelay);
            // The handler never unsubscribes, so the singleton keeps this builder alive for as
            // long as it runs.
            PathNumMapViewModel.Instance.MapChanged += (sender, regularityEventArgs) => batcher.AddData(regularityEventArgs.Regularity);
        }

        /// <summary>
        /// Handles a single event update, or a batch where need to handle only once.
        /// </summary>
        /// <param name="regularities">Unused regularities.</param>
        private void OnPathNumberMapChanges(AssignerRegularity[] regularities) {
            // The batched regularities are ignored and both menus are rebuilt in full.
            RebuildMenus();
            RaiseMenusChanged();
        }

        // Each queue stall is some kind of configuration load, where at least
        // one regularity has been affected.  Maybe more than one has been changed,
        // and the change for one may have been followed by a second change to
        // another regularity.  It's overkill to check which were changed, and
        // an initial/full configuration load will have every regularity
        // changing if anything of this sort.  Batching the requests a little
        // should reduce the number of times the lists should be redone.

        /// <summary>
        /// Constructs event to monitor Path labels with batching to handle
        /// successions of changes, such as for auto configuration or full load.
        /// </summary>
        private void MonitorPathLabelChanges() {
            var batcherName = GetType().Name + ".PathLabelChange";
            var batcher = new Batcher<PathSpecifierEventArgs>(batcherName, trace,
                                                              OnPathLabelChanges, batchDelay);
            PathLabelsMonitor.PathLabelChanged += (sender, eventArgs) => batcher.AddData(eventArgs);
        }

        /// <summary>
        /// Handles a single event update, or a batch where need to handle only once.
        /// </summary>
        /// <param name="changes">Path labels changed.</param>
        private void OnPathLabelChanges(PathSpecifierEventArgs[] changes) {
            // The count shows how many changes were folded into this one rebuild.
            trace.TraceEvent(TraceEventType.Information, 0,
                             "Handling {0} batched path label changes.", changes.Length);
            RebuildMenus();
            RaiseMenusChanged();
        }

        /// <summary>
        /// Gets the current label for a Path, or else the display number.
        /// </summary>
        private static string GetLabel(AssignerRegularity regularity, int regularNumber, int displayNumber)
            => PathLabelsMonitor.GetPathLabel(regularity, regularNumber)
            ?? displayNumber.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Wrapper to add a new aux selection to the list.
        /// </summary>
        /// <param name="selection">Aux connection just selected.</param>
        public void AddRecentSelection(RegularAndRegularity selection) {
            // The menus are rebuilt and MenusChanged is raised, so subscribers see the new recent
            // list at once.
            recentItems.AddNewElement(selection);

            RebuildMenus();
            RaiseMenusChanged();
        }

        /// <summary>Remakes the recent and aux menus.</summary>
        private void RebuildMenus() {
            // Each rebuild makes new trees and swaps them in whole; existing trees are never
            // changed in place.
            var recent = MakeFolder("Recent");
            // The loop works over a copy of the recent items, so adding a selection while it runs
            // does not disturb it.
            foreach (var item in recentItems.GetCopyOfRecentItems()) {
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(item.Regularity);
                var labelsDisplayed = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(item.Regularity);

                // Make sure that this item still exists to add a connection to
                if (item.Regular - 1 < 0 || item.Regular - 1 >= labelsDisplayed.Count)
                    continue;

                // The stored Regular is used as a 1-based position among the visible display
                // numbers. A recent pick can therefore point at a different path after
                // renumbering.
                var displayNumber = labelsDisplayed[item.Regular - 1];

                // The display number is mapped back to the regular number, which is then used for
                // the label; the command carries the 1-based position, as the aux menu's items do.
                var regularNumber = displayToRegular[displayNumber];

                var allocation = new AuxSelectionMenuItem(
                    GetLabel(item.Regularity, regularNumber, displayNumber),
                    item.Regularity,
                    item.Regular,
                    0,
                    ClientConnectionCommand.setRecentAux
                );

                recent.AddChild(new AuxAuthoriseMenuNode(allocation));
            }

            // The recent menu is published before the aux menu is built, so for a short time the
            // two can come from different rebuilds.
            RecentAuxSelections = recent;

            var auxMenu = MakeFolder("Accept with");
            // Distinct stops a regularity that is listed twice from getting two top-level folders.
            var members = auxRegularities.Distinct().ToArray();
            // Multiple top-level folders, one for each aux type
            foreach (var regularity in members) {
                var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                var labelsDisplayed = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
                // A regularity with no entries still gets an empty folder.
                var homeFolder = MakeFolder(AssignerRegularityNamesHelper.FullDisplayName(regularity));
                // Multiple 2nd-level subfolders, yielding up to entriesPerFolder entries per folder
                var count = labelsDisplayed.Count;
                // Folders hold entriesPerFolder entries each. With 30 entries this gives 1-12,
                // 13-24 and 25-30.
                for (var start = 0; start < count; start += entriesPerFolder) {
                    var firstPosition = start + 1;
                    // The last folder is cut short at count.
                    var lastPosition = Math.Min(count, start + entriesPerFolder);   // Inclusive
                    var subFolder = MakeFolder(firstPosition + "-" + lastPosition);
                    // Each entry is reached through visible display numbers up to count, where
                    // count comes from the visible list; hidden paths get no entry.
                    for (var position = firstPosition; position <= lastPosition; position++) {
                        var displayNumber = labelsDisplayed[position - 1];
                        var regularNumber = displayToRegular[displayNumber];

                        // The item carries the 1-based position, not the regular number. The
                        // recent list stores this same position back, which fits the lookup made
                        // for recent items.
                        var allocation = new AuxSelectionMenuItem(
                            GetLabel(regularity, regularNumber, displayNumber),
                            regularity,
                            position,
                            0,
                            ClientConnectionCommand.setRecentAux
                        );

                        subFolder.AddChild(new AuxAuthoriseMenuNode(allocation));
                    }

                    homeFolder.AddChild(subFolder);
                }

                auxMenu.AddChild(homeFolder);
            }

            // The aux menu is published only after its whole tree is built.
            AuxBranch = auxMenu;
        }

        /// <summary>Published when the menus change.</summary>
        public event EventHandler MenusChanged;

        /// <summary>Publishes updates to the menus.</summary>
        private void RaiseMenusChanged()
            => MenusChanged?.Invoke(this, EventArgs.Empty);

        # endregion
    }
}
