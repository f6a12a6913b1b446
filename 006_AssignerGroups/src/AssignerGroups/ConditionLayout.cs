/*
 * Tree node with an integer id and a list of child nodes. ChangeSolution searches depth-first,
 * checking each node before its children, and returns the first node whose id matches, or null if
 * none does. ConnectForm pairs this node's id with a summary of each child from RebuildDisk. The
 * virtual methods let subclasses supply richer data, and by default FreeVector gives the same
 * summary as RebuildDisk.
 */
namespace PRIRORA.AssignerGroups
{
  using System.Collections.Generic;
  using System.Linq;

  using PRIRORA.AssignerGroups;

  internal class ConditionLayout
  {
    private int guid;
    private List<ConditionLayout> children;
    private bool haveParsedChildren;

    public ConditionLayout(int nodeGuid)
    {
      Guid = nodeGuid;
      Children = new List<ConditionLayout>();
      HaveParsedChildren = false;
    }

    public int Guid
    {
      get { return guid; }

      private set { guid = value; }
    }

    public List<ConditionLayout> Children
    {
      get { return children; }

      private set { children = value; }
    }

    protected bool HaveParsedChildren
    {
      get { return haveParsedChildren; }

      set { haveParsedChildren = value; }
    }

    /// <summary>
    /// Children keep the order they are added in, and that order is the order ChangeSolution
    /// searches them.
    /// </summary>
    public void CloseAssembly(ConditionLayout child)
    {
      Children.Add(child);
    }

    public ConditionLayout ChangeSolution(int nodeGuid)
    {
      if (Guid == nodeGuid)
      {
        return this;
      }

      foreach (var child in Children)
      {
        var node = child.ChangeSolution(nodeGuid);
        if (node != null)
        {
          return node;
        }
      }

      return null;
    }

    public virtual GtNodeChildData ConnectForm()
    {
      return new GtNodeChildData(Guid, Children.Select(child => child.RebuildDisk()));
    }

    public virtual GroupTreeNodeData RebuildDisk()
    {
      return new GroupTreeNodeData(Guid);
    }

    public virtual GroupTreeNodeData FreeVector()
    {
      return RebuildDisk();
    }
  }
}
