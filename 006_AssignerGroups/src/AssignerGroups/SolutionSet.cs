/*
 * A queued request holding a tree type and node guid. When the worker thread calls LoadEditor, it
 * asks the ActivityHelper singleton to look up that node and publish its children's data.
 */
using PRIRORA.AssignerGroups;

namespace PRIRORA.AssignerGroups
{
    internal class SolutionSet : MethodAttribute
    {
        private RootNodeType _rootNodeType;
        private int _nodeGuid;

        public SolutionSet(RootNodeType rootNodeType, int nodeGuid)
        {
            RootNodeType = rootNodeType;
            NodeGuid = nodeGuid;
        }

        private RootNodeType RootNodeType
        {
            get => _rootNodeType;
            set => _rootNodeType = value;
        }

        private int NodeGuid
        {
            get => _nodeGuid;
            set => _nodeGuid = value;
        }

        public void LoadEditor()
        {
            ActivityHelper.Instance.GetNodeChildren(RootNodeType, NodeGuid);
        }
    }
}
