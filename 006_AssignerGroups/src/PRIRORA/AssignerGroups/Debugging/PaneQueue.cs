namespace PRIRORA.AssignerGroups.Debugging
{
    using UtilsLib;

    /// <summary>
    /// Request for a basic Group tree
    /// </summary>
    internal class PaneQueue : BookmarkHelper
    {
        /// <summary>
        /// Gets type of Group tree requested
        /// </summary>
        private RootNodeType categoryHeader;

        /// <summary>
        /// Initializes a new instance of the <see cref="PaneQueue"/> class.
        /// GroupTreeRootWork constructor
        /// </summary>
        /// <param name="categoryHeader">Type of group tree root node requested</param>
        public PaneQueue(RootNodeType categoryHeader)
        {
            // Stored at construction; the request is handled later on the worker thread.
            RootNodeType = categoryHeader;
        }

        /// <summary>
        /// Gets the type of Group tree requested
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
        /// Sends a basic group tree
        /// </summary>
        public void LoadActivity()
        {
            // Builds the tree on first use, then sends only the root node's guid and type.
            Singleton<FormDesigner>.Instance.HideDriveAndClonePane(RootNodeType);
        }
    }
}
