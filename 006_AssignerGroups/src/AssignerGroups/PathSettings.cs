/*
 * Leaf tree node for one network control. It overrides only GenerateSymbol, which builds a
 * GtContSimpleNodeData from the node's Guid and control id.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    class PathSettings : TeltanexConverter
    {
        public NetworkControlId NetworkControlId { get; private set; }

        public PathSettings(int id, NetworkControlId networkControlId)
            : base(id){NetworkControlId = networkControlId;}

        public override GroupTreeNodeData GenerateSymbol()
        {
            return new GtContSimpleNodeData(Guid, NetworkControlId);
        }
    }
}
