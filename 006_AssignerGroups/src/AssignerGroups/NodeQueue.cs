/*
 * A queued request holding a tree type. When the worker runs it, ActivityHelper builds that tree
 * if needed and publishes its root.
 */
using PRIRORA.AssignerGroups;

namespace PRIRORA.AssignerGroups
{
    internal class NodeQueue : MethodAttribute
    {
        private RootNodeType _rootNodeType;

        public NodeQueue(RootNodeType rootNodeType)
        {
            RootNodeType = rootNodeType;
        }

        private RootNodeType RootNodeType
        {
            get => _rootNodeType;
            set => _rootNodeType = value;
        }

        public void LoadEditor()
        {
            ActivityHelper.Instance.GetRootNode(RootNodeType);
        }
    }
}
