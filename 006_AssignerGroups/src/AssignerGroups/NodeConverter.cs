/*
 * A leaf tree node for one network control. It keeps the NetworkControlId passed to the
 * constructor and does not override AddDeployment, so it adds no children. Its only output is
 * FindDrive, which wraps the node's Guid and that id.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal class NodeConverter : OptionsScope
    {
        private NetworkControlId networkControlId;

        public NetworkControlId NetworkControlId
        {
            get
            {
                return networkControlId;
            }
            private set
            {
                networkControlId = value;
            }
        }

        public NodeConverter(int guid, NetworkControlId networkControlId)
            : base(guid)
        {
            NetworkControlId = networkControlId;
        }

        public override GroupTreeNodeData FindDrive()
        {
            return new GtContSimpleNodeData(Guid, NetworkControlId);
        }
    }
}
