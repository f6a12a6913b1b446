/*
 * Leaf node for one network control, created by ActivatorQueue for each control in a group.
 * ReducePlugin describes it by the node Guid and the control id, and it has no children of its
 * own.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
namespace PRIRORA.AssignerGroups
{
    internal class TextFileTree : StubDesigner
    {
        private NetworkControlId networkControlId;

        public TextFileTree (int nodeId, NetworkControlId networkControlId) : base (nodeId)
        {
            NetworkControlId = networkControlId;
        }

        public NetworkControlId NetworkControlId
        {
            get { return networkControlId; }
            private set { networkControlId = value; }
        }

        public override GroupTreeNodeData ReducePlugin ()
        {
            return new GtContSimpleNodeData (Guid, NetworkControlId);
        }
    }
}
