using System.Collections.Generic;

namespace UIFramework.Assignment
{
  /// <summary>
  /// Provides a mechanism to work with node trees
  /// </summary>
  internal abstract class Node
  {
    /// <summary>
    /// The protected constructor for Node. It is used to ensure that the
    /// class cannot be instantiated outside of the class or its subclasses.
    /// </summary>
    protected Node()
    {
    }

    /// <summary>
    /// Returns a list of all child nodes of this node.
    /// </summary>
    /// <returns>
    /// A list of nodes that are children to this node.
    /// </returns>
    public virtual IEnumerable<Node> Children
    {
      get
      {
        // Base nodes have no children; only GroupNode overrides this.
        yield break;
      }
    }
  }
}
