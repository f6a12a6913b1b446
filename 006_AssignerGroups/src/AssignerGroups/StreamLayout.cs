/*
 * Queued work item for PageInfo's worker thread that builds the requested root tree if needed and
 * publishes its root node data.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal class StreamLayout : VectorTable
    {
        private RootNodeType activeManager;

        #region Construction

        public StreamLayout(RootNodeType activeManager)
        {
            RootNodeType = activeManager;
        }

        #endregion

        private RootNodeType RootNodeType
        {
            get { return activeManager; }
            set { activeManager = value; }
        }

        public void ReplaceControl()
        {
            Singleton<PageInfo>.Instance.AllocateSolutionAndDisconnectNetwork(RootNodeType);
        }
    }
}
