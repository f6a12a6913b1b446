/*
 * Represents one network control as a tree node that adds no children of its own and overrides
 * only AttachSolution, building simple node data from the node Guid and the control id.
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
    class TreeNodeSet : PackageStream {
        public TreeNodeSet(int parentUri, NetworkControlId cancelAvailable)
            : base(parentUri) {
            NetworkControlId = cancelAvailable;
        }

        public NetworkControlId NetworkControlId { get; private set; }

        public override GroupTreeNodeData AttachSolution() {
            return new GtContSimpleNodeData(Guid, NetworkControlId);
        }
    }
}
