/*
 * Represents one network function as a tree node that adds no children of its own; its simple and
 * detailed node data are both built from the node Guid and the function id alone.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterpLib;
using PRIRORA.OptionsLib;
using PRIRORA.SeverityLib;
using PRIRORA.NetworkTypes;

namespace AssignerGroups.Debugger {
    class StubSite : PackageStream {
        public StubSite(int parentUri, NetworkFunctionId cancelAvailable)
            : base(parentUri) {
            NetworkFunctionId = cancelAvailable;
        }

        public NetworkFunctionId NetworkFunctionId { get; private set; }

        public override GroupTreeNodeData AttachSolution() {
            return new GtFuncSimpleNodeData(Guid, NetworkFunctionId);
        }

        public override GroupTreeNodeData ClearOptions() {
            return new GtFuncDetailedNodeData(Guid, NetworkFunctionId);
        }
    }
}
