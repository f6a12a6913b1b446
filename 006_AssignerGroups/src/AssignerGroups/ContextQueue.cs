/*
 * Work item created by DeploymentQueue.OpenCommand; DeleteStore asks the deployment queue to build
 * the stored root's tree if needed and report its root node.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    class ContextQueue : QueueConverter
    {
        public ContextQueue(RootNodeType rootNodeType)
            : base()
        {
            RootNodeType = rootNodeType;
        }
        private RootNodeType RootNodeType { get; set; }

        public void DeleteStore()
        {
            Singleton<DeploymentQueue>.Instance.ConnectImage(RootNodeType);
        }
    }
}
