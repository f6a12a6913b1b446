/*
 * Gathers a set of control group ids under one tree node and splits it on expansion by the first
 * field on which the ids differ, checked in the order Name, Regularity, Regular, Index.
 * ProcessDialog picks that field at construction and records the shared or distinct values for
 * display. SearchBookmark then creates one child per distinct value, in sorted order: a FileHelper
 * for a single id, or a new PartitionProvider for several, which in turn splits on a later field.
 * For example, ids A/r1/0/1, A/r1/0/2 and B/r2/1/1 split by name into a FileHelper for B and a
 * PartitionProvider for the two A ids, which splits by Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterpLib;
using PRIRORA.OptionsLib;
using PRIRORA.SeverityLib;
using PRIRORA.AssignerGroups;

namespace AssignerGroups.Debugger {
    class PartitionProvider : PackageStream {
        /// <summary>
        /// Chooses the field SearchBookmark splits on: parentUri means none, cancelAvailable Name,
        /// containerDisposed Regularity, sessionPosition Regular and generatorInstance Index.
        /// </summary>
        private enum DriveList {
            parentUri,
            cancelAvailable,
            containerDisposed,

            sessionPosition,
            generatorInstance
        }

        public PartitionProvider(int parentUri, IEnumerable<ControlGroupId> cancelAvailable)
            : base(parentUri) {
            ProcessDialog(cancelAvailable);
        }

        public List<ControlGroupId> ControlGroupIds { get; private set; }

        public string Name { get; private set; }

        public HashSet<AssignerRegularity> Regularities { get; private set; }

        public HashSet<int> Regulars { get; private set; }

        public HashSet<int> Indices { get; private set; }

        private DriveList UnfoldPoint { set; get; }

        public override GtNodeChildData CloseActivator() {
            SearchBookmark();
            return base.CloseActivator();
        }

        public override GroupTreeNodeData AttachSolution() {
            return new GtContGroupsSimpleNodeData(
              Guid, Name, Regularities, Regulars, Indices);
        }

        private void ProcessDialog(IEnumerable<ControlGroupId> parentUri) {
            // ToList takes a snapshot, so later changes to the passed sequence do not affect this
            // node.
            ControlGroupIds = parentUri.ToList();
            UnfoldPoint = DriveList.parentUri;

            // For an empty set, Regularities, Regulars and Indices remain null and UnfoldPoint
            // stays parentUri, so AttachSolution passes null sets and expansion adds no children.
            if (ControlGroupIds.Count == 0) {
                Name = "*none*";
                return;
            }

            ControlGroupId vControlGroup0 = ControlGroupIds.First();

            // Check for same group Name.
            if (ControlGroupIds.All(x => x.Name == vControlGroup0.Name))
                Name = vControlGroup0.Name;
            else {
                Name = "*multiple*";
                UnfoldPoint = DriveList.cancelAvailable;
            }
            // Check for same group Regularity.
            if (ControlGroupIds.All(x => x.Regularity == vControlGroup0.Regularity))
                Regularities = new HashSet<AssignerRegularity> { vControlGroup0.Regularity };
            else {
                Regularities = new HashSet<AssignerRegularity>(ControlGroupIds.Select(x => x.Regularity));
                // Only the first differing field sets UnfoldPoint; later checks still fill their
                // value sets for display but leave the choice alone.
                if (UnfoldPoint == DriveList.parentUri)
                    UnfoldPoint = DriveList.containerDisposed;
            }
            // Check for same Regular.
            if (ControlGroupIds.All(x => x.Regular == vControlGroup0.Regular))
                Regulars = new HashSet<int> { vControlGroup0.Regular };
            else {
                Regulars = new HashSet<int>(ControlGroupIds.Select(x => x.Regular));
                if (UnfoldPoint == DriveList.parentUri)
                    UnfoldPoint = DriveList.sessionPosition;
            }
            // Check for same Index.
            if (ControlGroupIds.All(x => x.Index == vControlGroup0.Index))
                Indices = new HashSet<int> { vControlGroup0.Index };
            else {
                Indices = new HashSet<int>(ControlGroupIds.Select(x => x.Index));
                if (UnfoldPoint == DriveList.parentUri)
                    UnfoldPoint = DriveList.generatorInstance;
            }
        }

        private void SearchBookmark() {
            if (HaveParsedChildren)
                return;

            // When every field matches or the set is empty, no case runs: Children is left as it
            // was and the node still counts as parsed.
            switch (UnfoldPoint) {
                case DriveList.cancelAvailable: {
                        Children.Clear();

                        // Get Names from selection list.
                        HashSet<string> vNames = new HashSet<string>(ControlGroupIds.Select(x => x.Name));
                        // Distinct names sorted with the default string comparer fix the child
                        // order, while the ids under each name keep their original order.
                        List<string> vNameList = vNames.ToList();
                        vNameList.Sort();

                        // A name held by one id becomes a FileHelper; several ids become a
                        // PartitionProvider whose names all match, so it splits on Regularity,
                        // Regular or Index instead.
                        foreach (List<ControlGroupId> vContentNames in vNameList.Select(UpdateReference)) {
                            if (vContentNames.Count == 1)
                                Children.Add(new FileHelper(GroupDebugger.Instance.ShowClient(), vContentNames[0]));
                            else
                                Children.Add(new PartitionProvider(GroupDebugger.Instance.ShowClient(), vContentNames));
                        }

                        break;
                    }
                case DriveList.containerDisposed: {
                        Children.Clear();

                        // Get Regularities from selection list.
                        HashSet<AssignerRegularity> vAssignerRegularitys = new HashSet<AssignerRegularity>(ControlGroupIds.Select(x => x.Regularity));
                        List<AssignerRegularity> vAssignerRegularityList = vAssignerRegularitys.ToList();
                        // Regularity values are ordered by their type's default comparer.
                        vAssignerRegularityList.Sort();

                        foreach (List<ControlGroupId> vContentRegularitys in vAssignerRegularityList.Select(FreeOutline)) {
                            if (vContentRegularitys.Count == 1)
                                Children.Add(new FileHelper(GroupDebugger.Instance.ShowClient(), vContentRegularitys[0]));
                            else
                                Children.Add(new PartitionProvider(GroupDebugger.Instance.ShowClient(), vContentRegularitys));
                        }

                        break;
                    }
                case DriveList.sessionPosition: {
                        Children.Clear();

                        // Get Regulars from selection list.
                        HashSet<int> vRegulars = new HashSet<int>(ControlGroupIds.Select(x => x.Regular));
                        List<int> vRegularList = vRegulars.ToList();
                        vRegularList.Sort();

                        foreach (List<ControlGroupId> vContentRegulars in vRegularList.Select(UncheckReference)) {
                            if (vContentRegulars.Count == 1)
                                Children.Add(new FileHelper(GroupDebugger.Instance.ShowClient(), vContentRegulars[0]));
                            else
                                Children.Add(new PartitionProvider(GroupDebugger.Instance.ShowClient(), vContentRegulars));
                        }

                        break;
                    }
                case DriveList.generatorInstance: {
                        Children.Clear();

                        // Get Indexes from selection list.
                        SortedList<int, ControlGroupId> vContentIds = new SortedList<int, ControlGroupId>(ControlGroupIds.Count);
                        foreach (ControlGroupId vCId in ControlGroupIds)
                            vContentIds.Add(vCId.Index, vCId);

                        foreach (KeyValuePair<int, ControlGroupId> vKeyValue in vContentIds)
                            Children.Add(new FileHelper(GroupDebugger.Instance.ShowClient(), vKeyValue.Value));
                        break;
                    }
            }
            HaveParsedChildren = true;
        }

        /// <summary>
        /// Each selector scans the whole list for one value, so a split costs one pass over the ids
        /// per distinct value.
        /// </summary>
        private List<ControlGroupId> UpdateReference(string parentUri) {
            return ControlGroupIds.Where(
              x => x.Name == parentUri
              ).ToList();
        }

        private List<ControlGroupId> FreeOutline(AssignerRegularity parentUri) {
            return ControlGroupIds.Where(
              x => x.Regularity == parentUri
              ).ToList();
        }

        private List<ControlGroupId> UncheckReference(int parentUri) {
            return ControlGroupIds.Where(
              x => x.Regular == parentUri
              ).ToList();
        }
    }
}
