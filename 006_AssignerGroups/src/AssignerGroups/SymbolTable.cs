/*
 * Represents one function group, found by FunctionGroupId through GroupManager, as a tree node
 * whose children are built lazily on the first ConnectForm call. Each contained function group
 * becomes a nested SymbolTable and each function becomes a StreamSite. CleanPath sets this node's
 * own flag and then recurses into the children. A change to either flag raises activePropStore,
 * and the parent listens to that event to recompute its child flag, so flags travel up the tree.
 */
namespace PRIRORA.AssignerGroups
{
  using System;
  using System.Linq;

  using PRIRORA;
  using PRIRORA.AssignerGroups;
  using PRIRORA.NetworkTypes;
  using PRIRORA.UtilsLib;

  internal class SymbolTable : ConditionLayout, ImageSet, ActivatorCollection
  {
    #region Construction and Destruction

    public SymbolTable(int handlerCount,  FunctionGroupId generatorList,  string propStoreLength) : base(handlerCount)
    {
      this.FunctionGroupId = generatorList;
      this.SwapPointKey    = propStoreLength;
    }

    #endregion

    #region Properties

    public FunctionGroupId FunctionGroupId
    {
      get { return this.functionGroupId; }
      private set { this.functionGroupId = value; }
    }
    private FunctionGroupId functionGroupId;

    public string SwapPointKey
    {
      get { return this.swapPointKey; }
      private set { this.swapPointKey = value; }
    }
    private string swapPointKey;

    public int BatchBuild
    {
      get { return this.GetNumFunctionGroups(); }
    }

    /// <summary>
    /// The lookup happens once and the result is cached. A missing group caches 0 and is not looked
    /// up again, even if the group appears later.
    /// </summary>
    private int GetNumFunctionGroups()
    {
      if (!this.numFunctionGroupsRead)
      {
        var functionGroup         = Singleton<GroupManager>.Instance.FindFunctionGroup(this.FunctionGroupId);
        this.numFunctionGroups    = functionGroup != null ? functionGroup.NumFunctionGroups : 0;
        this.numFunctionGroupsRead = true;
      }

      return this.numFunctionGroups;
    }
    private bool numFunctionGroupsRead;
    private int  numFunctionGroups;

    public int EditClient
    {
      get { return this.GetNumFunctions(); }
    }

    /// <summary>
    /// Uses the same cache-once rule as GetNumFunctionGroups, keeping its own read flag.
    /// </summary>
    private int GetNumFunctions()
    {
      if (!this.numFunctionsRead)
      {
        var functionGroup     = Singleton<GroupManager>.Instance.FindFunctionGroup(this.FunctionGroupId);
        this.numFunctions     = functionGroup != null ? functionGroup.NumFunctions : 0;
        this.numFunctionsRead = true;
      }

      return this.numFunctions;
    }
    private bool numFunctionsRead;
    private int  numFunctions;

    public event EventHandler activePropStore;

    #region ImageSet interface

    public bool QuoteComponent
    {
      get { return this.childFlagged; }
      // The event is raised only on a real change, so assigning the current value does not notify
      // the parent.
      private set
      {
        if (value != this.childFlagged)
        {
          this.childFlagged = value;
          this.RaiseActivePropStore();
        }
      }
    }
    private bool childFlagged;

    public bool PublishDialog
    {
      get { return this.selfFlagged; }
      private set
      {
        if (value != this.selfFlagged)
        {
          this.selfFlagged = value;
          this.RaiseActivePropStore();
        }
      }
    }
    private bool selfFlagged;

    /// <summary>
    /// True when this node or any ImageSet descendant below it is flagged.
    /// </summary>
    public bool OrderStub()
    {
      return this.childFlagged || this.selfFlagged;
    }

    public void CleanPath()
    {
      // The flag is cleared before it is recomputed. A node that ends up flagged therefore raises
      // the event twice, once on the clear and once on the set.
      this.PublishDialog = false;

      var functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(this.FunctionGroupId);
      if (functionGroup == null) 
      {
        this.PublishDialog = true; 
      }
      else
      {
        // A control group is flagged when its counts differ from the group's counts. For example,
        // if the group has 3 function groups and a control group reports 2, PublishDialog becomes
        // true.
        this.PublishDialog |= functionGroup.GetControlGroups().Any(controlGroup => controlGroup.NumControlGroups != functionGroup.NumFunctionGroups);
        this.PublishDialog |= functionGroup.GetControlGroups().Any(controlGroup => controlGroup.NumControls != functionGroup.NumFunctions);
      }

      foreach (var child in this.Children.OfType<ImageSet>()) { child.CleanPath(); }
    }

    #endregion

    #region ConditionLayout overrides

    public override GtNodeChildData ConnectForm()
    {
      // Children must exist before the base builds the child data.
      this.ParseChildren();
      return base.ConnectForm();
    }

    public override GroupTreeNodeData RebuildDisk()
    {
      return new GtFuncGroupSimpleNodeData(this.Guid, this.FunctionGroupId);
    }

    public override GroupTreeNodeData FreeVector()
    {
      var functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(this.FunctionGroupId);

      // Falls back to the simple node data when the group is not found.
      return functionGroup != null ? new GtFuncGroupDetailedNodeData(this.Guid, functionGroup, this.SwapPointKey) : RebuildDisk();
    }

    private void ParseChildren()
    {
      if (this.HaveParsedChildren) { return; }

      this.Children.Clear();

      var functionGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(this.FunctionGroupId);
      // An unknown group leaves Children empty and HaveParsedChildren false, so a later call tries
      // again.
      if (functionGroup == null) { return; }

      // The index pairs each contained group with the swap point key at the same position.
      var index = 0;
      foreach (var childData in functionGroup.GetContainedFunctionGroupIds())
      {
        var node = new SymbolTable(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), childData, functionGroup.GetSwapPointKeyForIndex(index));
        // Only nested SymbolTable children are subscribed. StreamSite children never trigger a
        // recompute.
        node.activePropStore += this.OnChildActivePropStore;

        this.Children.Add(node);

        index++;
      }

      foreach (var childData in functionGroup.GetFunctionIds()) { this.Children.Add(new StreamSite(Singleton<ActivityType>.Instance.AllocateAssistantAndClearServer(), childData)); }

      this.HaveParsedChildren = true;
    }

    private void RaiseActivePropStore()
    {
      var handler = this.activePropStore;
      // The handler is read into a local before the null check, and it is invoked with null event
      // args.
      if (handler != null) { handler(this, null); }
    }

    private void OnChildActivePropStore(object sender,  EventArgs e)
    {
      // Recomputes the flag from all ImageSet children rather than from the sender alone, so a
      // child that clears its flag can clear this one too.
      this.QuoteComponent = this.Children.OfType<ImageSet>().Any(child => child.OrderStub());
    }

    #endregion 

  #endregion
  }
}
