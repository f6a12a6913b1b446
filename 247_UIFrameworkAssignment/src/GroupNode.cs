using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
  /// <summary>
  ///  Represents a node in the node tree that has a control group id, a function group id and child nodes.
  /// </summary>
  internal class GroupNode : Node
  {
    /// <summary>
    /// Stays null until the first child is added, so leaf-only groups allocate no list.
    /// </summary>
    [CanBeNull]
    private List<Node> children;
    private readonly ControlGroupId controlGroupId;
    private readonly FunctionGroupId functionGroupId;

    /// <summary>
    /// Creates a new group node with the given control and function group ids.
    /// </summary>
    /// <param name="controlGroupId">The control group id</param>
    /// <param name="functionGroupId">The function group id</param>
    public GroupNode(
      [NotNull] ControlGroupId controlGroupId,
      [CanBeNull] FunctionGroupId functionGroupId = null )
    {
      this.controlGroupId = controlGroupId;
      // May be null; the null is passed unchanged to the FunctionGroup built from this node when
      // the tree is walked.
      this.functionGroupId = functionGroupId;
    }

    /// <summary>
    /// Gets the control group id.
    /// </summary>
    public ControlGroupId ControlGroupId
    {
      get { return controlGroupId; }
    }

    /// <summary>
    /// Gets the function group id.
    /// </summary>
    public FunctionGroupId FunctionGroupId
    {
      get { return functionGroupId; }
    }

    /// <summary>
    /// Adds the provided node to the list of child nodes.
    /// </summary>
    /// <param name="child">The node to add to the list of child nodes.</param>
    public void AddChild( [NotNull] Node child )
    {
      // Lazy creation; Children falls back to an empty sequence while this is still null.
      if ( children == null )
      {
        children = new List<Node>();
      }

      // Children keep insertion order, which is the order they are added to the groups later.
      children.Add( child );
    }

    /// <summary>
    /// Returns the list of child nodes registered in this node.
    /// </summary>
    /// <returns>
    /// The list of child nodes or an empty list if none are registered.
    /// </returns>
    public override IEnumerable<Node> Children
      => children ?? Enumerable.Empty<Node>();
  }
}
