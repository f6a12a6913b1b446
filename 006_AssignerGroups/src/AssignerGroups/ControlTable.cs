/*
 * Leaf node for a single network function that builds no children of its own. ReducePlugin and
 * ListAspect both identify it by the node Guid and the function id; the first returns the simple
 * node data and the second the detailed form.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
namespace PRIRORA.AssignerGroups
{
    internal class ControlTable : StubDesigner
    {
        private PRIRORA.NetworkTypes.NetworkFunctionId networkFunctionId;

        public ControlTable (int nodeId, NetworkFunctionId networkFunctionId) : base (nodeId)
        {
            NetworkFunctionId = networkFunctionId;
        }

        public NetworkFunctionId NetworkFunctionId
        {
            get { return networkFunctionId; }
            private set { networkFunctionId = value; }
        }

        public override GroupTreeNodeData ReducePlugin ()
        {
            return new GtFuncSimpleNodeData (Guid, NetworkFunctionId);
        }

        public override GroupTreeNodeData ListAspect ()
        {
            return new GtFuncDetailedNodeData (Guid, NetworkFunctionId);
        }
    }
}
