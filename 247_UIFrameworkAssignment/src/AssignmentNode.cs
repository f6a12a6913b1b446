namespace UIFramework.Assignment
{
    using System.Collections.Generic;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents a generalized tree node.
    /// </summary>
    internal abstract class AssignmentNode : DisposableObject
    {
        /// <inheritdoc/>
        protected AssignmentNode()
        {
        }

        /// <summary>
        /// Gets the direct <see cref="AssignmentNode"/> children of the this <see cref="AssignmentNode"/>.
        /// </summary>
        public virtual IEnumerable<AssignmentNode> Children
        {
            get
            {
                // Leaf nodes inherit this empty sequence; only group nodes override it with real
                // children.
                yield break;
            }
        }
    }
}
