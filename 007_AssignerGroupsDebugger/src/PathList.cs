namespace AssignerGroups.Debugger
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.UtilsLib;

    /// <summary>Request that hides a node in the group debugger.</summary>
    internal class PathList : DatabaseAttribute
    {
        private RootNodeType _rootNodeType;
        private int _nodeGuid;

        /// <summary>
        /// <c>PathList</c> constructor
        /// </summary>
        /// <param name="a_rootNodeType">Root type of the node</param>
        /// <param name="a_nodeGuid">Guid of the node</param>
        public PathList(RootNodeType a_rootNodeType, int a_nodeGuid)
        {
            // Both values are fixed at construction and only read back when the request is
            // published, so a queued request keeps the target it was created with.
            RootNodeType = a_rootNodeType;
            NodeGuid = a_nodeGuid;
        }

        private RootNodeType RootNodeType
        {
            get { return _rootNodeType; }
            set { _rootNodeType = value; }
        }

        private int NodeGuid
        {
            get { return _nodeGuid; }
            set { _nodeGuid = value; }
        }

        public void PublishSelection()
        {
            // The request holds only the root type and id; the shared debugger instance decides
            // what hiding means, and nothing here checks that the id exists.
            Singleton<GroupDebugger>.Instance.HideTeltanex(RootNodeType, NodeGuid);
        }
    }
}
