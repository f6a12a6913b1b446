/*
 * Represents one control group as a tree node whose children are built on first expansion from
 * GroupManager. It adds a nested FileHelper for each contained control group, then a TreeNodeSet
 * for each control, in the order the group returns them.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterpLib;
using PRIRORA.OptionsLib;
using PRIRORA.SeverityLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AssignerGroups.Debugger {
    class FileHelper : PackageStream {
        public FileHelper(int parentUri, ControlGroupId cancelAvailable)
            : base(parentUri) {
            ControlGroupId = cancelAvailable;
        }

        public ControlGroupId ControlGroupId { get; private set; }

        public override GtNodeChildData CloseActivator() {
            SearchBookmark();
            return base.CloseActivator();
        }

        public override GroupTreeNodeData AttachSolution() {
            return new GtContGroupSimpleNodeData(Guid, ControlGroupId);
        }

        private void SearchBookmark() {
            if (HaveParsedChildren)
                return;

            Children.Clear();

            ControlGroup vControlGroup = GroupManager.Instance.FindControlGroup(ControlGroupId);
            // If the control group is not found, children stay cleared and HaveParsedChildren
            // stays false, so the next CloseActivator repeats the lookup.
            if (vControlGroup == null) {
                return;
            }

            foreach (ControlGroupId vCId in vControlGroup.GetContainedControlGroupIds()) {
                Children.Add(new FileHelper(
                  GroupDebugger.Instance.ShowClient(), vCId));
            }

            foreach (NetworkControlId vEId in vControlGroup.GetControlIds()) {
                Children.Add(new TreeNodeSet(
                  GroupDebugger.Instance.ShowClient(), vEId));
            }

            HaveParsedChildren = true;
        }
    }
}
