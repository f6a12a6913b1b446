namespace PRIRORA.AssignerGroups.Debugging
{
    using UtilsLib;

    /// <summary>
    /// Request for configuration data
    /// </summary>
    internal class MemoryContext : BookmarkHelper
    {
        /// <summary>
        /// Gets type of Group tree requested
        /// </summary>
        private RootNodeType categoryHeader;

        /// <summary>
        /// Gets node id whose child data is requested
        /// </summary>
        private int containerInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryContext"/> class.
        /// GroupTreeChildWork constructor
        /// </summary>
        /// <param name="categoryHeader">Type of group tree requested</param>
        /// <param name="containerInstance">Node id of node whose child data is requested</param>
        public MemoryContext(RootNodeType categoryHeader, int containerInstance)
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
        /// Gets node id of node whose child data is requested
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
        /// Sends the child data of the requested node
        /// </summary>
        public void LoadActivity()
        {
            // Looks the node up in an already built tree; if that tree has not been built yet,
            // only status messages are sent.
            Singleton<FormDesigner>.Instance.EnableConfigAndClonePane(RootNodeType, NodeGuid);
        }
    }
}
