/*
 * Represents a function group as a tree node that builds its children lazily and tracks an error
 * state. CheckGroup, run from NavigateMemory, adds one ViewAttribute for each contained function
 * group and subscribes to its error event, then adds an AspectStream for each function.
 * AttachComponent recomputes this node's own error and recurses into the children already built. A
 * change to either error flag raises handlerLength, so a child's change updates its parent's
 * InsertGroup and can carry on up the tree.
 */
using System;
using System.Linq;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkServiceManager;
using System.Net.NetworkInformation;

namespace AssignerGroups.Debugger
{
  internal class ViewAttribute : StoreEditor, StoreTable, LineOptions
  {
    public ViewAttribute(int id, FunctionGroupId functionGroupId, string swapPointKey)
      : base(id)
    {
      FunctionGroupId = functionGroupId;
      SwapPointKey = swapPointKey;
    }

    public FunctionGroupId FunctionGroupId
    {
      get { return functionGroupId; }
      private set { functionGroupId = value; }
    }

    public string SwapPointKey
    {
      get { return swapPointKey; }
      private set { swapPointKey = value; }
    }

    public int JoinXmlFile
    {
      get { return GetNumFunctionGroups(); }
    }

    /// <summary>
    /// Looks up the group once and caches the count, including the 0 used when the group is not
    /// found, so later reads never query GroupManager again.
    /// </summary>
    private int GetNumFunctionGroups()
    {
      if (!haveNumFunctionGroups)
      {
        FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
        numFunctionGroups = fg != null ? fg.NumFunctionGroups : 0;
        haveNumFunctionGroups = true;
      }
      return numFunctionGroups;
    }

    public int FindPane
    {
      get { return GetNumFunctions(); }
    }

    /// <summary>
    /// Uses the same one-time caching as GetNumFunctionGroups, for the function count.
    /// </summary>
    private int GetNumFunctions()
    {
      if (!haveNumFunctions)
      {
        FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
        numFunctions = fg != null ? fg.NumFunctions : 0;
        haveNumFunctions = true;
      }
      return numFunctions;
    }

    public event EventHandler handlerLength;

    /// <summary>
    /// Set only from OnChildErrorStateChanged, and the event fires only when the value actually
    /// changes.
    /// </summary>
    public bool InsertGroup
    {
      get { return childHasError; }
      private set
      {
        if (value != childHasError)
        {
          childHasError = value;
          OnErrorStateChanged();
        }
      }
    }

    public bool SearchPath
    {
      get { return hasError; }
      private set
      {
        if (value != hasError)
        {
          hasError = value;
          OnErrorStateChanged();
        }
      }
    }

    /// <summary>
    /// True when this node or any StoreTable child reports an error.
    /// </summary>
    public bool EditDomain()
    {
      return (childHasError || hasError);
    }

    /// <summary>
    /// Resets this node's own error, then flags it when the group is missing or when any of its
    /// control groups has a NumControlGroups or NumControls count that differs from the group's
    /// NumFunctionGroups or NumFunctions. Only children that CheckGroup has already built are
    /// visited.
    /// </summary>
    public void AttachComponent()
    {
      SearchPath = false;
      FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
      if (fg == null)
      {
        SearchPath = true;
      }
      else
      {
        SearchPath |= fg.GetControlGroups().Any(flag => flag.NumControlGroups != fg.NumFunctionGroups);
        SearchPath |= fg.GetControlGroups().Any(flag => flag.NumControls != fg.NumFunctions);
      }

      foreach (StoreTable child in Children.OfType<StoreTable>())
      {
        child.AttachComponent();
      }
    }

    public override GtNodeChildData NavigateMemory()
    {
      CheckGroup();
      return base.NavigateMemory();
    }

    public override GroupTreeNodeData UncheckProject()
    {
      return new GtFuncGroupSimpleNodeData(Guid, FunctionGroupId);
    }

    /// <summary>
    /// Falls back to the simple node data when the group cannot be found.
    /// </summary>
    public override GroupTreeNodeData CleanOutline()
    {
      FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
      if (fg != null)
      {
        return new GtFuncGroupDetailedNodeData(Guid, fg, SwapPointKey);
      }
      return UncheckProject();
    }

    private void CheckGroup()
    {
      if (HaveParsedChildren)
      {
        return;
      }

      Children.Clear();

      FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
      if (fg == null)
      {
        return;
      }

      // index counts the contained groups so that each child gets the swap point key at its
      // position, for example GetSwapPointKeyForIndex(2) for the third subgroup.
      int index = 0;
      foreach (FunctionGroupId childId in fg.GetContainedFunctionGroupIds())
      {
        ViewAttribute after = new ViewAttribute(Singleton<GroupDebugger>.Instance.TogglePackage(), childId, fg.GetSwapPointKeyForIndex(index));
        after.handlerLength += OnChildErrorStateChanged;
        Children.Add(after);
        ++index;
      }

      foreach (NetworkFunctionId functionId in fg.GetFunctionIds())
      {
        Children.Add(new AspectStream(Singleton<GroupDebugger>.Instance.TogglePackage(), functionId));
      }

      HaveParsedChildren = true;
    }

    private void OnErrorStateChanged()
    {
      // The handler is copied to a local so that the null check and the call see the same
      // delegate. The EventArgs passed is null.
      EventHandler temp = handlerLength;
      if (temp != null)
        temp(this, null);
    }

    private void OnChildErrorStateChanged(object sender, EventArgs e)
    {
      this.InsertGroup = Children.OfType<StoreTable>().Any(child => child.EditDomain());
    }

    private FunctionGroupId functionGroupId;
    private string swapPointKey;
    private bool haveNumFunctionGroups;
    private int numFunctionGroups;
    private bool haveNumFunctions;
    private int numFunctions;
    private bool childHasError;
    private bool hasError;
  }
}
