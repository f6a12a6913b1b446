/*
 * Tree node for a single function in the group view. It is given its function id once, at
 * construction, and builds simple node data or detailed node data from its Guid and that id.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Class that represents a single function
    /// </summary>
    internal class StreamSite : ConditionLayout
    {
        private NetworkFunctionId networkFunctionId;

        public StreamSite(int nodeId, NetworkFunctionId functionId)
            : base(nodeId)
        {
            NetworkFunctionId = functionId;
        }

        public NetworkFunctionId NetworkFunctionId
        {
            get
            {
                return networkFunctionId;
            }
            private set
            {
                networkFunctionId = value;
            }
        }

        public override GroupTreeNodeData RebuildDisk()
        {
            return new GtFuncSimpleNodeData(Guid, NetworkFunctionId);
        }

        /// <summary>
        /// This differs from RebuildDisk only in the type of data returned, and the same two values
        /// go into it.
        /// </summary>
        public override GroupTreeNodeData FreeVector()
        {
            return new GtFuncDetailedNodeData(Guid, NetworkFunctionId);
        }
    }
}
