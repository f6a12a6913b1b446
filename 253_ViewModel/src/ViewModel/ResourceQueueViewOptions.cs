/*
 * Builds one path selection menu tree per configured regularity and keeps these trees current. The
 * constructor wires two batchers: path number map changes rebuild the affected regularity trees,
 * and path label changes relabel nodes in trees already built. Both batched handlers finish by
 * raising PathMenusChanged. The enabledMenus dictionary is the state shared by rebuilds, label
 * updates and TreeFor. Until BuildEnabledTree or a map change fills it, TreeFor returns an empty
 * root and label updates do nothing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.PathAssignmentMenu;
using PRIRORA.ViewModel.MenuLists;

using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace ViewModel
{
    internal class ResourceQueueViewOptions : XmlFileViewOptions
    {
        public ResourceQueueViewOptions(AssignerRegularity[] regularities)
        {
            this.regularities = regularities;
            this.RegisterPathLabelChangeHandler();
            this.RegisterPathViewHandler();
        }

        // No translations for this!
        public static readonly MenuListNode NoneString = new PathAssignmentMenuListNode(new PathAssignmentMenuItem("None",
                                                                                                                    AssignerRegularity.Unrestricted,
                                                                                                                    0, 0, ""));

        private static readonly SeverityTraceSource log = new SeverityTraceSource("PathAssignmentMenuBuilder");

        /// <summary>
        /// Passed to FragmentNodeItems as the group size used to split a regularity's flat path
        /// list.
        /// </summary>
        public const int numPathsPerNode = 12;

        /// <summary>
        /// Delay passed to both batchers, so a quick run of events is collected and handled
        /// together rather than causing one rebuild per event.
        /// </summary>
        private const int batchDelay = 500;

        /// <summary>
        /// Registers the regularities with PathLabelsMonitor and then builds every tree; unlike the
        /// batched handlers, this does not raise PathMenusChanged.
        /// </summary>
        public void BuildEnabledTree()
        {
            PathLabelsMonitor.MonitorRegularities(regularities);
            this.BuildAllResourceMenus();
        }

        public void BuildAllResourceMenus()
        {
            foreach(var regularity in regularities)
            {
                this.BuildMenuTree(regularity);
            }
        }

        private void BuildMenuTreesForSome(AssignerRegularity[] regularity)
        {
            // A burst may name the same regularity several times; for example, three map changes
            // for one regularity give a single rebuild, and the log reports both the raw count and
            // the distinct set.
            var resets = regularity.Distinct().ToArray();

            if (log.Switch.ShouldTrace(TraceEventType.Information))
            {
                log.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path number map changes across regularities: {1}.",
                                                                  regularity.Length, resets.AsString());
            }

            foreach (var singleRegularity in resets)
            {
                this.BuildMenuTree(singleRegularity);
            }
            this.PublishEnabledTreeBuilt();
        }

        private void RegisterPathViewHandler()
        {
            // Map change events only queue their regularity; the batcher later hands the collected
            // array to BuildMenuTreesForSome.
            var bursts = new Batcher<AssignerRegularity>(GetType().Name + ".PathNumberMapChange", log,
                                      this.BuildMenuTreesForSome, batchDelay);

            PathNumMapViewModel.Instance.MapChanged += (sender, e) =>
            {
                bursts.AddData(e.Regularity);
            };
        }

        private void RegisterPathLabelChangeHandler()
        {
            // Label change events are queued whole, because each carries both the regularity and
            // the regular path number needed to relabel one node.
            var bursts = new Batcher<PathSpecifierEventArgs>(GetType().Name + ".PathLabelChange", log,
                                                        this.HandleBatchedPathLabelChanges, batchDelay);
            PathLabelsMonitor.PathLabelChanged += (sender, e) =>
            {
                bursts.AddData(e);
            };
        }

        private void UpdatePathLabel(AssignerRegularity regularity, int regular)
        {
            var label = PathLabelsMonitor.GetPathLabel(regularity, regular);
            MenuListNode menuTree;
            // Only regularities already built have a tree, so a label change for any other
            // regularity is dropped.
            if (enabledMenus.TryGetValue(regularity, out menuTree))
            {
                menuTree.UpdatePathSelectContextDisplay(regular, label);
            }
        }

        private string FindDisplayName(AssignerRegularity regularity, int regular, int display)
        {
            // Falls back to the display number in invariant culture when no label exists; for
            // example, display 7 with no label shows "7".
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? display.ToString(CultureInfo.InvariantCulture);
        }

        private void BuildMenuTree(AssignerRegularity regularity)
        {
            // Map change events may name regularities this instance was not given; ignoring them
            // keeps enabledMenus limited to the configured ones.
            if (!regularities.Contains(regularity))
            {
                return;
            }

            var topNode = XmlFileViewOptions.SaveClient(regularity.LongLabel());

            var display2RegularPathNumberMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibles = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
            var numPaths = visibles.Count;

            // The loop walks positions 1..numPaths of the visible list and maps each visible
            // display number to its regular path. For example, with visibles [3, 5] and a map of
            // 3→10 and 5→11, the items carry regular 10 and 11, and with no label they show "3"
            // and "5".
            for (int displayNumber = 1; displayNumber <= numPaths; displayNumber++)
            {
                var display = visibles[displayNumber - 1];
                int regularPath = display2RegularPathNumberMap[display];
                var mami = new PathAssignmentMenuItem(FindDisplayName(regularity, regularPath, display), regularity, regularPath, 0, "");
                topNode.AddChild(new PathAssignmentMenuListNode(mami));
            }

            // Replaces any earlier tree for this regularity, so a rebuild discards the previous
            // nodes instead of adding to them.
            enabledMenus[regularity] = topNode.FragmentNodeItems(visibles, ResourceQueueViewOptions.numPathsPerNode);
        }

        /// <summary>
        /// Builds a fresh root on each call and attaches trees in the order of the configured
        /// regularities, leaving out any tree whose root has no children.
        /// </summary>
        public MenuListNode TreeFor()
        {
            var pathSelect = XmlFileViewOptions.SaveClient("Path Select");
            foreach (var regularity in regularities)
            {
                MenuListNode menuTree;
                if (enabledMenus.TryGetValue(regularity, out menuTree))
                {
                    if(menuTree.ReadOnlyChildren.Count > 0)
                    {
                        pathSelect.AddChild(menuTree);
                    }
                }
            }
            return pathSelect;
        }

        private void HandleBatchedPathLabelChanges(PathSpecifierEventArgs[] changeEvents)
        {
            if (log.Switch.ShouldTrace(TraceEventType.Information))
            {
                log.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.",
                                                                  changeEvents.Length);
            }

            foreach (var e in changeEvents)
            {
                UpdatePathLabel(e.Regularity, e.Regular);
            }
            this.PublishEnabledTreeBuilt();
        }

        public event EventHandler PathMenusChanged;

        private void PublishEnabledTreeBuilt()
        {
            // Copying the delegate first avoids a race where the last subscriber detaches between
            // the null check and the call.
            var handler = PathMenusChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// If ResourceQueueViewOptions does not support a given regularity,
        /// enabledMenus will not have an entry for the regularity.
        /// Use TryGetValue not indexer.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, MenuListNode> enabledMenus = new Dictionary<AssignerRegularity, MenuListNode>();
        private readonly AssignerRegularity[] regularities;
    }
}

namespace PRIRORA.ViewModel.PathAssignmentMenu
{
    public static class Extension
    {
        public static void UpdatePathSelectDisplayName (this PathAssignmentMenuListNode branch,
                                                        int regular, string displayName)
        {
            // Pushes the new display name down to each direct child; the Cast throws if any child
            // is not a PathAssignmentMenuListNode.
            foreach (PathAssignmentMenuListNode entry in branch.ReadOnlyChildren.Cast<PathAssignmentMenuListNode>())
            {
                entry.UpdatePathSelectDisplayName(regular, displayName);
            }
        }
    }
}
