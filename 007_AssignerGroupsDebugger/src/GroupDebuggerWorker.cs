/*
 * Three request objects for the group debugger's work queue. Each records a tree type at
 * construction, and two of them also record a node guid. CheckComponent forwards those values to
 * the matching GroupDebugger Send method. GroupDebugger's Request methods create these objects and
 * add them to its queue, and its worker loop calls CheckComponent on each dequeued PackageQueue in
 * arrival order. The tree is therefore built and searched on that thread rather than the caller's.
 */
using PRIRORA.UtilsLib;
using RootNodeType = PRIRORA.AssignerGroups.RootNodeType;

namespace AssignerGroups.Debugger
{
    internal class RootNodeRequest : PackageQueue
    {
        private RootNodeType m_rootNodeType;

        public RootNodeRequest(RootNodeType rootNodeType)
        {
            RootNodeType = rootNodeType;
        }

        private RootNodeType RootNodeType
        {
            get => m_rootNodeType;
            set => m_rootNodeType = value;
        }

        public void CheckComponent()
        {
            Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.SendRootNode(RootNodeType);
        }
    }


    internal class ChildrenRequest : PackageQueue
    {
        private RootNodeType m_rootNodeType;
        /// <summary>
        /// Guid of a ToolboxProvider node, as issued by GroupDebugger.GetNextGuid. A guid that
        /// matches no node is only traced as an error when the request runs.
        /// </summary>
        private int m_nodeGuid;

        public ChildrenRequest(RootNodeType rootNodeType, int nodeGuid)
        {
            RootNodeType = rootNodeType;
            NodeGuid = nodeGuid;
        }

        private RootNodeType RootNodeType
        {
            get => m_rootNodeType;
            set => m_rootNodeType = value;
        }

        private int NodeGuid
        {
            get => m_nodeGuid;
            set => m_nodeGuid = value;
        }

        public void CheckComponent()
        {
            Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.SendChildren(RootNodeType, NodeGuid);
        }
    }


    internal class DetailedDataRequest : PackageQueue
    {
        private RootNodeType m_rootNodeType;
        private int m_nodeGuid;

        public DetailedDataRequest(RootNodeType rootNodeType, int nodeGuid)
        {
            RootNodeType = rootNodeType;
            NodeGuid = nodeGuid;
        }

        private RootNodeType RootNodeType
        {
            get => m_rootNodeType;
            set => m_rootNodeType = value;
        }

        private int NodeGuid
        {
            get => m_nodeGuid;
            set => m_nodeGuid = value;
        }

        public void CheckComponent()
        {
            Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.SendDetailedData(RootNodeType, NodeGuid);
        }
    }
}
