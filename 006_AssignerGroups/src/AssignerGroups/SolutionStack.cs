/*
 * Queued work item for PageInfo's worker thread. When it runs, it asks PageInfo to publish
 * detailed data for the node with guid NodeGuid in the tree that RootNodeType selects, and
 * PageInfo logs an error if no such node exists.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal class SolutionStack : VectorTable
    {
        private RootNodeType activeManager;
        private int wrapperSet;

        #region Construction

        public SolutionStack(RootNodeType activeManager, int wrapperSet)
        {
            RootNodeType = activeManager;
            NodeGuid = wrapperSet;
        }

        #endregion

        private RootNodeType RootNodeType
        {
            get { return activeManager; }
            set { activeManager = value; }
        }

        private int NodeGuid
        {
            get { return wrapperSet; }
            set { wrapperSet = value; }
        }

        public void ReplaceControl()
        {
            Singleton<PageInfo>.Instance.UpdateServerAndDisconnectNetwork(RootNodeType, NodeGuid);
        }
    }
}
