/*
 * Work item created by DeploymentQueue.TestDrive; DeleteStore asks the deployment queue to find
 * the node with the stored guid in the stored root's tree and report its children.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    class ClientEditor : QueueConverter
    {
        public ClientEditor(RootNodeType rootNodeType, int nodeGuid)
            : base()
        {
            RootNodeType = rootNodeType;
            NodeGuid = nodeGuid;
        }
        private RootNodeType RootNodeType { get; set; }
        private int NodeGuid { get; set; }

        public void DeleteStore()
        {
            Singleton<DeploymentQueue>.Instance.JoinQueue(RootNodeType, NodeGuid);
        }
    }
}
