/*
 * Builds a "Path Select" menu with one branch for each of four fixed path regularities. Each
 * branch lists the visible path numbers with their labels from a shared PathLabelsMonitor.
 * PublishDockingPane builds the label assigner controls and every branch. After that, path number
 * map changes rebuild whole branches, while path label changes only rename items. Both kinds of
 * change arrive through batchers that hand over arrays of collected events. Every batch ends by
 * raising queryCache so that the owner can call FormatDomain again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.ProductionAutomation;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.AssignerLib;

using UICommon = UIConfig.ImageEditorStubLoader;

namespace ViewModel
{
    class ProjectScopeStubLoader : ClientLayoutStubLoader
    {
        readonly PathLabelsMonitor pathLabels;
        /// <summary>
        /// Passed as the interval of both batchers.
        /// </summary>
        const int BatchInterval = 500;
        /// <summary>
        /// Evaluates to 12 and is passed to FragmentNodeItems for each path branch.
        /// </summary>
        public const int cancelInitialized = 8+2+2;
        readonly Dictionary<AssignerRegularity, MenuListNode> pathSelectBranches = new Dictionary<AssignerRegularity, MenuListNode>();
        /// <summary>
        /// Fixed order of the four path regularities; FormatDomain lists branches in this order,
        /// and BuildPathSelectBranch ignores any other regularity.
        /// </summary>
        static readonly PRIRORA.NetworkTypes.AssignerRegularity[] pathRegularities = Enumerable.Empty<PRIRORA.NetworkTypes.AssignerRegularity>()
            .Concat(new[] { AssignerRegularity.assignerRegularityProductionAutomationDestination })
            .Concat(new[] { AssignerRegularity.assignerRegularityMixSnapshot })
            .Concat(new[] { AssignerRegularity.assignerRegularityFader })
            .Concat(new[] { AssignerRegularity.assignerRegularityPanner })
            .ToArray();
        static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("ChannelSelectProductionAutomationMenuBuilder",
                true);
        public ProjectScopeStubLoader(PathLabelsMonitor urlList)
            : base()
        {
            this.pathLabels = urlList;

            // Subscriptions are set up here, before PublishDockingPane builds any branch, so label
            // changes that arrive earlier find no branch and change nothing.
            SubscribePathLabelChanges();
            SubscribePathNumberMapChanges();
        }

        public void PublishDockingPane()
        {
            pathLabels.BuildPathLabelAssignerControls(pathRegularities);
            BuildAllPathSelectBranches();
        }

        private void BuildAllPathSelectBranches()
        {
            foreach (AssignerRegularity regularity in pathRegularities)
            {
                BuildPathSelectBranch(regularity);
            }
        }

        void OnPathNumberMapChanges(AssignerRegularity[] changes)
        {
            // Distinct collapses repeats, so a batch of three Fader events and one Panner event
            // rebuilds two branches, while the trace still reports the raw count of four.
            var regularities = changes.Distinct().ToArray();
            if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "Handling {0} batched path number map changes across regularities: {1}.",
                    changes.Length, regularities.DetachBookmark(false, true, " "));
            }
            foreach (AssignerRegularity regularity in regularities)
            {
                BuildPathSelectBranch(regularity);
            }
            // Raised after every batch, even when the guards skipped every regularity in it.
            RaiseChanged();
        }

        private void SubscribePathNumberMapChanges()
        {
            var batcher = new DockingPaneHelperStubLoader<AssignerRegularity>(GetType().Name + ".PathNumberMapChange", traceSource, new Action<AssignerRegularity[]>(OnPathNumberMapChanges), BatchInterval);
            PRIRORA.ViewModel.PathNumMapViewModel.Instance.MapChanged += ((object _, AssignerRegularityEventArgs args) =>
            {
                batcher.LoadWindow(args.Regularity);
            });
        }

        private void SubscribePathLabelChanges()
        {
            var batcher = new DockingPaneHelperStubLoader<PathSpecifierEventArgs>(GetType().Name + ".PathLabelChange", traceSource, new Action<PathSpecifierEventArgs[]>(OnPathLabelChanges), BatchInterval);
            pathLabels.PathLabelChanged += ((object _, PathSpecifierEventArgs args) =>
            {
                batcher.LoadWindow(args);
            });
        }

        void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            var label = this.pathLabels.GetPathLabel(regularity, regular);
            MenuListNode branch;
            // Regularities with no built branch are skipped, and the label passed on may be null.
            if (pathSelectBranches.TryGetValue(regularity, out branch))
            {
                branch.UpdatePathSelectDisplayName(regular, label);
            }
        }

        private String GetDisplayName(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // Falls back to the display number formatted in invariant culture, for example "5",
            // when the monitor has no label.
            return this.pathLabels.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        void BuildPathSelectBranch(AssignerRegularity regularity)
        {
            if (!(pathRegularities.Contains(regularity))) return;
            // When any guard returns early, an earlier branch for this regularity stays in the
            // dictionary unchanged.
            if (!UICommon.ResolveXmlFile(regularity)) return;
            if (UICommon.NavigateVector(regularity)) return;
            if (UICommon.UpdateConfig(regularity)) return;
            if (UICommon.FormatOptions(regularity)) return;
            var mainmenu = AllocateCommand(regularity.LongLabel());
            var rackToMenuIndexes = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleDisplayNumbers = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            // The loop length comes from the visible display numbers, which indexing uses.
            int visibleDefinedCount = visibleDisplayNumbers.Count;
            // Example: visible display numbers 2 and 5, with the map sending 5 to 9, give a second
            // item for regular 9, named by its label or else "5".
            for (int menuIndex = 1; menuIndex <= visibleDefinedCount; ++menuIndex)
            {
                int rackToMenuIndex = visibleDisplayNumbers[menuIndex - 1];
                int regular = rackToMenuIndexes[rackToMenuIndex];
                String displayName = GetDisplayName(regularity, regular, rackToMenuIndex);
                var item = new MiscAssignerArgs.ProductionAutomationDestMenuItem(displayName, regularity, regular, 0, "");
                mainmenu.AddChild(new ProductionAutomationDestMenuListNode(item));
            }
            // Replaces any previous branch, so a rebuild drops items for path numbers that are no
            // longer visible.
            pathSelectBranches[regularity] = mainmenu.FragmentNodeItems(cancelInitialized);
        }

        public MenuListNode FormatDomain()
        {
            var selectMenu = AllocateCommand("Path Select");
            MenuListNode branch;
            foreach (var regularity in pathRegularities)
            {
                var gotMenu = pathSelectBranches.TryGetValue(regularity, out branch);
                // Branches that were never built, or that have no children, are left out, so
                // before PublishDockingPane the returned menu is empty.
                if (gotMenu && branch.ReadOnlyChildren.Count > 0) selectMenu.AddChild(branch);
            }
            return selectMenu;
        }

        private void OnPathLabelChanges(PathSpecifierEventArgs[] changes)
        {
            if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "Handling {0} batched path label changes.", changes.Length);
            }
            // Each change is applied by regularity and regular only; the label is read again from
            // the monitor rather than taken from the event.
            foreach (var change in changes) UpdatePathLabel(change.Regularity, change.Regular);
            RaiseChanged();
        }

        public event EventHandler queryCache;

        private void RaiseChanged()
        {
            EventHandler handler = queryCache;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
