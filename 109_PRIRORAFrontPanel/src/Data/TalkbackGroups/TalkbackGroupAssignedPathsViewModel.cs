/*
 * Keeps the sorted list of label entries for the paths assigned to one talkback group.
 * HandleDisplay replaces the set of assigned (regularity, regular) pairs from the incoming path
 * list and rebuilds Paths, while HandlePrepare empties Paths. A rebuild is also queued on the UI
 * when any talkback-capable bus map viewer changes or when a path in the set is relabelled. Each
 * rebuild looks up every pair's label and display number and sorts the entries with the shared
 * comparer.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.DisplayUtils;

namespace PRIRORA.FrontPanel.Data.TalkbackGroups {
    public class TalkbackGroupAssignedPathsViewModel : AssignerControlViewModel {
        public RangeEnabledObservableCollection<PathLabelInfo> Paths { get; } = new RangeEnabledObservableCollection<PathLabelInfo>();

        /// <summary>
        /// Set of the group's current paths; it drops duplicate pairs and is the only input
        /// UpdateMappedPathNames reads.
        /// </summary>
        readonly HashSet<RegularAndRegularity> m_groupAssignedRegularAndRegularities = new HashSet<RegularAndRegularity>();
        private static readonly PathLabelInfoComparer s_pathLabelInfoComparer = new PathLabelInfoComparer();

        public TalkbackGroupAssignedPathsViewModel() {
            ConnectEventHandlers();
        }

        private void ConnectEventHandlers() {
            PathLabelsMonitor.PathLabelChanged += PathLabelsMonitorOnPathLabelChanged;

            // Subscribes only to bus routing destination regularities that support talkback group
            // assignment; map changes for other regularities never trigger a rebuild.
            var busRegularities = PathRegularityConfig.AllBusRoutingDestRegularities.Where(r => PathRegularityConfig.HasTalkbackGroupAssign(r));
            foreach (var regularity in busRegularities) {
                var mapViewerControl = (AssignerLib.FunctionViewer.FunctionViewerControl)PathNumMapViewModel.Instance.GetMapViewerControl(regularity);
                mapViewerControl.ValueChanged += MapViewerControlOnValueChanged;
            }
        }

        private void MapViewerControlOnValueChanged(object sender, System.EventArgs eventArgs) {
            // Display numbers come from the path number map, so a map change can alter any
            // MappedIndex and the whole list is rebuilt.
            UpdateUI(UpdateMappedPathNames, false);
        }

        
        private void PathLabelsMonitorOnPathLabelChanged(object sender, PathSpecifierEventArgs e) {
            UpdateUI(() => {
                var updatedPath = new RegularAndRegularity(e.Regularity, e.Regular);
                // Label changes for paths outside this group are ignored.
                if (m_groupAssignedRegularAndRegularities.Contains(updatedPath)) {
                    UpdateMappedPathNames();
                }
            }, false);
        }

        protected override void HandleDisplay(ValueEventArgs e) {
            var pathListValueEventArgs = e as PathListValueEventArgs;
            // Cleared first so paths dropped from the group no longer appear.
            m_groupAssignedRegularAndRegularities.Clear();
            foreach (var pathId in pathListValueEventArgs.PathIds) {
                m_groupAssignedRegularAndRegularities.Add(
                    new RegularAndRegularity(pathId.Regularity, pathId.Regular));
            }
            UpdateMappedPathNames();
        }

        protected override void HandlePrepare(PrepareEventArgs e) {
            Paths.Clear();
        }

        private void UpdateMappedPathNames() {
            var renamedTalkbackGroups = new List<PathLabelInfo>();
            foreach (var regularAndRegularity in m_groupAssignedRegularAndRegularities) {
                GetPathNameFromPathRegularityRegular(regularAndRegularity.Regularity,
                    regularAndRegularity.Regular,
                    renamedTalkbackGroups);
            }

            // Sorted by regularity, then display number: two entries of the same regularity
            // numbered 5 and 2 come out as 2 then 5.
            var sortedTalkbackGroups =
                renamedTalkbackGroups.OrderBy(i => i, s_pathLabelInfoComparer);
            // Replaces the collection contents in one step rather than editing entries in place.
            Paths.ClearAndAddRange(sortedTalkbackGroups);
        }

        private void GetPathNameFromPathRegularityRegular(AssignerRegularity regularity, int regular,
            List<PathLabelInfo> namesList) {
            var pathLabel = PathLabelsMonitor.GetPathLabel(regularity, regular);
            var mappedIndex = PathNumMapViewModel.Instance.GetDisplayNumber(regularity, regular);
            var talkbackGroupData = new PathLabelInfo(regularity, mappedIndex, pathLabel);
            namesList.Add(talkbackGroupData);
        }
    }
}
