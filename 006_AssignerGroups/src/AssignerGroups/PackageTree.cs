/*
 * A tree node for one network function. It keeps the NetworkFunctionId passed to the constructor
 * and offers two views of it, both tagged with the node's Guid: FindDrive returns simple node data
 * and PrintCommand returns detailed node data.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    internal class PackageTree : OptionsScope
    {
        private NetworkFunctionId networkFunctionId;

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

        public PackageTree(int guid, NetworkFunctionId networkFunctionId)
            : base(guid)
        {
            NetworkFunctionId = networkFunctionId;
        }

        public override GroupTreeNodeData FindDrive()
        {
            return new GtFuncSimpleNodeData(Guid, NetworkFunctionId);
        }

        public override GroupTreeNodeData PrintCommand()
        {
            return new GtFuncDetailedNodeData(Guid, NetworkFunctionId);
        }
    }
}
