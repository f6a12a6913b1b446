/*
 * Work item created by DeploymentQueue.QuoteProject; DeleteStore asks the deployment queue to find
 * the node with the stored guid in the stored root's tree and report its detailed data.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    class PartitionConverter : QueueConverter
    {
        public PartitionConverter(RootNodeType rootNodeType, int nodeGuid)
            : base()
        {
            RootNodeType = rootNodeType;
            NodeGuid = nodeGuid;
        }
        private RootNodeType RootNodeType { get; set; }
        private int NodeGuid { get; set; }

        public void DeleteStore()
        {
            Singleton<DeploymentQueue>.Instance.AttachCondition(RootNodeType, NodeGuid);
        }
    }
}
