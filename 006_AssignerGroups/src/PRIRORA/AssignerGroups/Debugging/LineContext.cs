namespace PRIRORA.AssignerGroups.Debugging
{
    using PRIRORA.AssignerGroups;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Node representing an AssignerGroups.Group
    /// </summary>
    internal class LineContext
    {
        /// <summary>
        /// Id for this node
        /// </summary>
        private int colorCollection;

        /// <summary>
        /// Children of this node (the owned groups)
        /// </summary>
        private List<LineContext> cancel;

        /// <summary>
        /// Whether child nodes have been parsed or not
        /// </summary>
        private bool previousGenerator;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineContext"/> class.
        /// </summary>
        /// <param name="categoryHeader">Guid for this node</param>
        public LineContext(int categoryHeader)
        {
            Guid = categoryHeader;
            // A node starts with no children; they are added later through DisposeOutline.
            Children = new List<LineContext>();
            HaveParsedChildren = false;
        }

        /// <summary>
        /// Gets or sets the Guid for this node
        /// </summary>
        public int Guid
        {
            get
            {
                return colorCollection;
            }

            private set
            {
                colorCollection = value;
            }
        }

        /// <summary>
        /// Gets or sets the children of this node (the owned groups)
        /// </summary>
        public List<LineContext> Children
        {
            get
            {
                return cancel;
            }

            private set
            {
                cancel = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether child nodes have been parsed or not
        /// </summary>
        protected bool HaveParsedChildren
        {
            get
            {
                return previousGenerator;
            }

            set
            {
                previousGenerator = value;
            }
        }

        /// <summary>
        /// Adds a child node to the list of children
        /// </summary>
        /// <param name="categoryHeader">node to add</param>
        public void DisposeOutline(LineContext categoryHeader)
        {
            // No check for duplicates or cycles; a cycle would make GenerateFunction recurse
            // without end.
            Children.Add(categoryHeader);
        }

        /// <summary>
        /// Searches for a node with a particular guid, and returns it if found.
        /// </summary>
        /// <param name="categoryHeader">The guid to search for</param>
        /// <returns>The node with the searched for guid, or null if it wasn't found</returns>
        public LineContext GenerateFunction(int categoryHeader)
        {
            // Returns the first match in depth-first order; guids are expected to be unique across
            // the tree.
            if (Guid == categoryHeader)
            {
                return this;
            }

            foreach (LineContext child in Children)
            {
                LineContext containerInstance = child.GenerateFunction(categoryHeader);
                if (containerInstance != null)
                {
                    return containerInstance;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a new AssignerGroups.GtNodeChildData containing information about this node and its children.
        /// </summary>
        /// <returns>A new AssignerGroups.GtNodeChildData containing information about this node and its children</returns>
        public virtual GtNodeChildData RemoveAspect()
        {
            // Select is lazy: the child entries are made when the result is enumerated, not at
            // this call, and a child added in between is included.
            return new GtNodeChildData(Guid, Children.Select(containerInstance => containerInstance.ChangeDomain()));
        }

        /// <summary>
        /// Returns an instance of AssignerGroups.GroupTreeNodeData for this node
        /// </summary>
        /// <returns>An instance of AssignerGroups.GroupTreeNodeData for this node</returns>
        public virtual GroupTreeNodeData ChangeDomain()
        {
            return new GroupTreeNodeData(Guid);
        }

        /// <summary>
        /// Returns an instance of AssignerGroups.GroupTreeNodeData for this node
        /// </summary>
        /// <returns>An instance of AssignerGroups.GroupTreeNodeData for this node</returns>
        public virtual GroupTreeNodeData CloseResource()
        {
            // The base class gives no detail beyond its guid; derived nodes override this to add
            // more.
            return ChangeDomain();
        }
    }
}
