namespace PRIRORA.AssignerGroups
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Thread safe queueable work item that handles the fetching of root node data and sends it to the client.
    /// </summary>
    class StreamList : PathLayout
    {
        private RootNodeType outputID;

        public StreamList(RootNodeType outputID)
        {
            this.RootNodeType = outputID;
        }

        /// <summary>
        /// Gets or sets the root node type to get the root data from
        /// </summary>
        private RootNodeType RootNodeType
        {
            get { return this.outputID; }
            set { this.outputID = value; }
        }

        public void EnableQueue()
        {
            Singleton<DialogFactory>.Instance.QuoteGroup(this.RootNodeType);
        }
    }
}
