namespace PRIRORA.AssignerGroups
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Thread safe queueable work item that handles the fetching of detailed node data and sends it to the client.
    /// </summary>
    class WindowSite : PathLayout
    {
        private RootNodeType outputID;

        private int firstLog;

        public WindowSite(RootNodeType outputID, int firstLog)
        {
            this.RootNodeType = outputID;
            this.NodeGuid = firstLog;
        }

        /// <summary>
        /// Gets or sets the root node type to get the root data from
        /// </summary>
        private RootNodeType RootNodeType
        {
            get { return this.outputID; }
            set { this.outputID = value; }
        }

        /// <summary>
        /// Gets or sets the guid of the node to get the child data for
        /// </summary>
        private int NodeGuid
        {
            get { return this.firstLog; }
            set { this.firstLog = value; }
        }

        public void EnableQueue()
        {
            Singleton<DialogFactory>.Instance.DisableTextFile(this.RootNodeType, this.NodeGuid);
        }
    }
}
