/*
 * Builds two menu trees for choosing aux paths: a "Recent" list of paths used before, and an
 * "Accept with" tree with one submenu per path kind, split into runs of 12 visible paths. Both
 * trees are rebuilt from scratch by the constructor, after batched path-number map changes, after
 * batched path label changes and after each DisconnectPackage call. Every rebuild except the
 * constructor's then raises previousName. The path kinds live in a static array that each new
 * instance overwrites, so all instances share it.
 */
namespace ViewModel
{
    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.TabletBridge;
    using PRIRORA.Severity;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.Auxes;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;

    internal sealed class SelectionEventArgsToolbarProvider
    {

        /// <summary>
        /// 30 visible paths give the submenus 1-12, 13-24 and 25-30.
        /// </summary>
        const int SectionSize = 12;

        /// <summary>
        /// Passed to both Batchers as their interval, so bursts of change events lead to one
        /// rebuild per batch.
        /// </summary>
        const int BatchInterval = 500;

        static readonly SeverityTraceSource Trace = new SeverityTraceSource("AuxMenuBuilder");

        /// <summary>
        /// Headers reuse the path item type, but with default regularity, zero numbers and the
        /// default command in place of a real path.
        /// </summary>
        static AuxAuthoriseMenuNode CreateHeader(string name)
        {
            return new AuxAuthoriseMenuNode(
                new MiscAssignerArgs.AuxSelectionMenuItem(
                    name,
                    default(AssignerRegularity),
                    0,
                    0,
                    default(TabletConnectionCommand)));
        }

        /// <summary>
        /// Static and set again by every constructor; it holds StreamingPath beside MicPath only
        /// when Options.HasDryPaths is true.
        /// </summary>
        static AssignerRegularity[] pathRegularities;

        readonly RecentAssignedItems recentItems;

        /// <summary>
        /// Set to a newly built tree on each rebuild and not changed afterwards, so a caller
        /// holding the old node keeps the old menu.
        /// </summary>
        AuxAuthoriseMenuNode auxBranch;

        public AuxAuthoriseMenuNode AuxBranch
        {
            get
            {
                return this.auxBranch;
            }

            private set
            {
                this.auxBranch = value;
            }
        }

        AuxAuthoriseMenuNode recentAuxSelections;

        public AuxAuthoriseMenuNode RecentAuxSelections
        {
            get
            {
                return this.recentAuxSelections;
            }

            private set
            {
                this.recentAuxSelections = value;
            }
        }

        public SelectionEventArgsToolbarProvider()
        {
            this.recentItems = new RecentAssignedItems();
            // Both subscriptions are made before pathRegularities is set and the first build runs.
            this.SubscribePathLabelChanges();
            this.SubscribePathNumberMapChanges();
            pathRegularities = Options.Options.HasDryPaths
                             ? new List<AssignerRegularity>
                               {
                                   AssignerRegularity.MicPath,
                                   AssignerRegularity.StreamingPath,
                               }.ToArray()
                             : new List<AssignerRegularity> { AssignerRegularity.MicPath }.ToArray();

            // Label change events are asked for only for the kinds that get menus here.
            PathLabelsMonitor.MonitorRegularities(pathRegularities);

            // The first build raises no event, since nothing could have subscribed yet.
            this.RebuildMenus();
        }

        void SubscribePathNumberMapChanges()
        {
            string changeHandlerName = this.GetType().Name + ".PathNumberMapChange";
            Batcher<AssignerRegularity> batcher = new Batcher<AssignerRegularity>(
                changeHandlerName, Trace, this.OnPathNumberMapChanged, BatchInterval);
            // Each map event adds its regularity to the batch; the handler ignores the batch
            // contents and rebuilds every menu.
            PathNumMapViewModel.Instance.MapChanged += (sender, e) => batcher.AddData(e.Regularity);
        }

        void OnPathNumberMapChanged(AssignerRegularity[] regularities)
        {
            this.RebuildMenus();
            this.OnMenusChanged();
        }


        void SubscribePathLabelChanges()
        {
            string changeHandlerName = this.GetType().Name + ".PathLabelChange";
            Batcher<PathSpecifierEventArgs> batcher =
                new Batcher<PathSpecifierEventArgs>(
                    changeHandlerName, Trace, this.OnPathLabelsChanged, BatchInterval);
            // Label changes are batched the same way, and their contents are used only for the
            // count in the trace message.
            PathLabelsMonitor.PathLabelChanged += (sender, e) => batcher.AddData(e);
        }

        void OnPathLabelsChanged(PathSpecifierEventArgs[] changes)
        {
            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Handling {0} batched path label changes.",
                changes.Length);

            this.RebuildMenus();
            this.OnMenusChanged();
        }

        static string GetPathLabel(AssignerRegularity regularity, int pathNumber, int displayNumber)
        {
            // When a path has no label, its display number is shown as text instead.
            return PathLabelsMonitor.GetPathLabel(regularity, pathNumber)
                   ?? displayNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Raised after each rebuild done at runtime, with empty arguments.
        /// </summary>
        public event EventHandler previousName;

        /// <summary>
        /// Each call adds the path to the recent list, rebuilds the menus and notifies listeners,
        /// as after map or label changes.
        /// </summary>
        public void DisconnectPackage(RegularAndRegularity recentPath)
        {
            this.recentItems.AddNewElement(recentPath);
            this.RebuildMenus();
            this.OnMenusChanged();
        }

        void RebuildMenus()
        {
            AuxAuthoriseMenuNode recentHeader = CreateHeader("Recent");

            // Working on a copy leaves the loop untouched if the recent list changes during the
            // build.
            RegularAndRegularity[] recentPaths = this.recentItems.GetCopyOfRecentItems();

            foreach (RegularAndRegularity recentPath  in recentPaths)
            {
                Dictionary<int,int> pathMapping = PathNumMapViewer.TheViewer.GetDisplayToRegular(recentPath.Regularity);
                IReadOnlyList<int> displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(recentPath.Regularity);

                // Regular is a 1-based position in the visible list, so 0, or 13 when only 12
                // paths are visible, is skipped instead of failing.
                if (recentPath.Regular - 1 < 0 || recentPath.Regular - 1 >= displayNumbers.Count)
                {
                    continue;
                }

                int displayNumber = displayNumbers[recentPath.Regular - 1];
                // The Dictionary indexer throws KeyNotFoundException if the display number has no
                // entry in the mapping.
                int pathNumber = pathMapping[displayNumber];
                

                MiscAssignerArgs.AuxSelectionMenuItem testMenuItem = new MiscAssignerArgs.AuxSelectionMenuItem(

                    GetPathLabel(recentPath.Regularity, pathNumber, displayNumber),
                    recentPath.Regularity,
                    recentPath.Regular,
                    0,
                    TabletConnectionCommand.AuxConnect);

                recentHeader.AddChild(new AuxAuthoriseMenuNode(testMenuItem));
            }

            this.RecentAuxSelections = recentHeader;

            //Now the normal paths
            AuxAuthoriseMenuNode normalHeader = CreateHeader("Accept with");

            // Distinct keeps a kind listed twice from getting two submenus.
            foreach (AssignerRegularity pathRegularity in pathRegularities.Distinct().ToArray())
            {
                Dictionary<int, int> pathMapping = PathNumMapViewer.TheViewer.GetDisplayToRegular(pathRegularity);
                IReadOnlyList<int> displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(pathRegularity);

                AuxAuthoriseMenuNode path = CreateHeader(AssignerRegularityNamesHelper.FullDisplayName(pathRegularity));

                // The page count comes from the visible list, which items are read from.
                int total = displayNumbers.Count;

                // With 0 visible paths no sections are made, and the kind's submenu stays empty.
                for (int i = 0; i < total; i += SectionSize)
                {
                    int next = i + SectionSize;
                    int begin = i + 1;
                    int end = Math.Min(total, next);

                    AuxAuthoriseMenuNode section = CreateHeader(begin + "-" + end);

                    for (int j = begin; j <= end; j++)
                    {
                        // j is 1-based like Regular in the recent entries, so j - 1 indexes the
                        // visible list.
                        int displayNumber = displayNumbers[j - 1];
                        int pathNumber = pathMapping[displayNumber];

                        MiscAssignerArgs.AuxSelectionMenuItem argsPathoutput = new MiscAssignerArgs.AuxSelectionMenuItem(

                            GetPathLabel(pathRegularity, pathNumber, displayNumber),
                            pathRegularity,
                            j,
                            0,
                            TabletConnectionCommand.AuxConnect);

                        section.AddChild(new AuxAuthoriseMenuNode(argsPathoutput));

                    }
                    path.AddChild(section);
                }
                normalHeader.AddChild(path);
            }
            this.AuxBranch = normalHeader;

        }

        void OnMenusChanged()
        {
            // Copying to a local keeps a handler removed after the null test from causing a null
            // call.
            EventHandler eventLogger = this.previousName;
            if (eventLogger != null)
            {
                eventLogger(this, EventArgs.Empty);
            }
        }
    }
}
