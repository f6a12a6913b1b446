/*
 * Tree node for one network function: GenerateSymbol returns GtFuncSimpleNodeData and
 * UnregisterPane returns GtFuncDetailedNodeData, both built from the node's Guid and function id.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    class ViewDesigner : TeltanexConverter
    {
        public NetworkFunctionId NetworkFunctionId { get; private set; }

        public ViewDesigner(int id, NetworkFunctionId networkFunctionId)
            : base(id){NetworkFunctionId = networkFunctionId;}

        public override GroupTreeNodeData GenerateSymbol()
        {
            return new GtFuncSimpleNodeData(Guid, NetworkFunctionId);
        }

        /// <summary>
        /// Each call builds a new data object; nothing is cached.
        /// </summary>
        public override GroupTreeNodeData UnregisterPane()
        {
            return new GtFuncDetailedNodeData(Guid, NetworkFunctionId);
        }
    }
}
