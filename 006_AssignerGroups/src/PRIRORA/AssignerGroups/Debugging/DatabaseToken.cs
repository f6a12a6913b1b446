namespace PRIRORA.AssignerGroups.Debugging
{
    using UtilsLib;

    /// <summary>
    /// Request for detailed data of a node
    /// </summary>
    internal class DatabaseToken : BookmarkHelper
    {
        /// <summary>
        /// Gets type of Group tree requested
        /// </summary>
        private RootNodeType categoryHeader;

        /// <summary>
        /// Gets node id whose detailed data is requested
        /// </summary>
        private int containerInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseToken"/> class.
        /// GroupTreeDetailedWork constructor
        /// </summary>
        /// <param name="categoryHeader">Type of group tree requested</param>
        /// <param name="containerInstance">Node id of node whose detailed data is requested</param>
        public DatabaseToken(RootNodeType categoryHeader, int containerInstance)
        {
            // Both values are kept until the worker thread takes this request from the queue.
            RootNodeType = categoryHeader;
            NodeGuid = containerInstance;
        }

        /// <summary>
        /// Gets type of group tree requested
        /// </summary>
        private RootNodeType RootNodeType
        {
            get
            {
                return categoryHeader;
            }

            set
            {
                categoryHeader = value;
            }
        }

        /// <summary>
        /// Gets node id of node whose detailed data is requested
        /// </summary>
        private int NodeGuid
        {
            get
            {
                return containerInstance;
            }

            set
            {
                containerInstance = value;
            }
        }

        /// <summary>
        /// Sends the detailed data of the requested node
        /// </summary>
        public void LoadActivity()
        {
            // Sends the node's detailed data together with the tree type; an unknown guid is only
            // logged.
            Singleton<FormDesigner>.Instance.EnableBitmapAndClonePane(RootNodeType, NodeGuid);
        }
    }
}
