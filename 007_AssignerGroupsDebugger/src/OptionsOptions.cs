/*
 * Leaf tree node for a single network function with two views: EditSymbol builds the simple node
 * data and CheckEmulator the detailed one, both from the Guid and NetworkFunctionId.
 */
using System;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace AssignerGroups.Debugger
{
    class OptionsOptions : ToolboxProvider
    {

        public OptionsOptions(int id, NetworkFunctionId functionId)
            : base(id)
        {
            NetworkFunctionId = functionId;
        }

        public NetworkFunctionId NetworkFunctionId { get; private set; }

        public override GroupTreeNodeData EditSymbol()
        {
            return new GtFuncSimpleNodeData(Guid, NetworkFunctionId);
        }

        public override GroupTreeNodeData CheckEmulator()
        {
            return new GtFuncDetailedNodeData(Guid, NetworkFunctionId);
        }
    }
}
