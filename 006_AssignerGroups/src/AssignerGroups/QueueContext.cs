/*
 * Represents a function group, looked up by id through the GroupManager singleton, as a tree node
 * whose children are built lazily from that group. Each contained group becomes a child
 * QueueContext given the swap point key at its position, and each function becomes a
 * MethodCollection. Mismatch state is kept in two flags: the node's own, set by NavigatePane, and
 * its children's. A change to either raises childFilter, which the parent subscribed to when it
 * built this child, so changes travel up the tree.
 */
using System;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups {
  internal class QueueContext : LineContext, SelectionStack, FileStack {
    public QueueContext(int queueId, FunctionGroupId runConfiguration, string logCount) : base(queueId) {
      this.FunctionGroupId = runConfiguration;
      this.SwapPointKey = logCount;
    }

    public FunctionGroupId FunctionGroupId {
      get { return functionGroupId; }
      private set { functionGroupId = value; }
    }

    public string SwapPointKey {
      get { return swapPointKey; }
      private set { swapPointKey = value; }
    }

    public int ConnectCondition {
      get { return GetNumFunctionGroups(); }
    }

    /// <summary>
    /// The count is read once and cached, including 0 when the group is not found, so later changes
    /// to the group are not seen here.
    /// </summary>
    private int GetNumFunctionGroups() {
      if (!numFunctionGroupsLoaded) {
        FunctionGroup runConfiguration = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
        numFunctionGroups = runConfiguration != null ? runConfiguration.NumFunctionGroups : 0;
        numFunctionGroupsLoaded = true;
      }
      return numFunctionGroups;
    }

    public int UnregisterPartition {
      get { return GetNumFunctions(); }
    }

    private int GetNumFunctions() {
      if (!numFunctionsLoaded) {
        FunctionGroup runConfiguration = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
        numFunctions = runConfiguration != null ? runConfiguration.NumFunctions : 0;
        numFunctionsLoaded = true;
      }
      return numFunctions;
    }

    public event EventHandler childFilter;

    public bool DeleteReference {
      get { return childMismatch; }
      private set {
        if (value != childMismatch) {
          childMismatch = value;
          RaiseMismatchChanged();
        }
      }
    }

    public bool DeployComponent {
      get { return ownMismatch; }
      private set {
        if (value != ownMismatch) {
          ownMismatch = value;
          RaiseMismatchChanged();
        }
      }
    }

    public Boolean DetachGroup() {
      return childMismatch || ownMismatch;
    }

    public void NavigatePane() {
      // Reset first, then OR in each check, so the flag ends true if the group is missing or any
      // control group's counts differ from the group's counts. When the result stays true, this
      // can raise childFilter twice.
      DeployComponent = false;
      FunctionGroup runConfiguration = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
      if (runConfiguration == null) {
        DeployComponent = true;
      } else {
        DeployComponent |= runConfiguration.GetControlGroups().Any(
          affiliateGroup => affiliateGroup.NumControlGroups != runConfiguration.NumFunctionGroups);
        DeployComponent |= runConfiguration.GetControlGroups().Any(
          affiliateGroup => affiliateGroup.NumControls != runConfiguration.NumFunctions);
      }
      // Recurses into each child that is a SelectionStack, so the whole built subtree is checked.
      foreach (SelectionStack selectionLine in Children.OfType<SelectionStack>()) {
        selectionLine.NavigatePane();
      }
    }

    public override GtNodeChildData RemoveAspect() {
      // Children must exist before the base class gathers child data.
      ParseChildren();
      return base.RemoveAspect();
    }

    public override GroupTreeNodeData ChangeDomain() {
      return new GtFuncGroupSimpleNodeData(Guid, FunctionGroupId);
    }

    public override GroupTreeNodeData CloseResource() {
      FunctionGroup runConfiguration = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
      if (runConfiguration != null) {
        return new GtFuncGroupDetailedNodeData(Guid, runConfiguration, SwapPointKey);
      }
      // If the group no longer exists, the simple node data is returned.
      return ChangeDomain();
    }

    private void ParseChildren() {
      // Parsing runs once. A missing group returns before the flag is set, so a later call clears
      // and retries.
      if (HaveParsedChildren) {
        return;
      }
      Children.Clear();
      FunctionGroup runConfiguration = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
      if (runConfiguration == null) {
        return;
      }
      // Position among contained groups, e.g. the third contained group gets
      // GetSwapPointKeyForIndex(2).
      int otherReferences = 0;
      foreach (FunctionGroupId childFunctionGroupId in runConfiguration.GetContainedFunctionGroupIds()) {
        QueueContext group = new QueueContext(Singleton<FormDesigner>.Instance.CloseImageAndClonePane(), childFunctionGroupId,
                                         runConfiguration.GetSwapPointKeyForIndex(otherReferences));
        // Links the child's mismatch changes to this node's DeleteReference.
        group.childFilter += OnChildMismatchChanged;
        Children.Add(group);
        otherReferences++;
      }
      foreach (NetworkFunctionId childFunctionId in runConfiguration.GetFunctionIds()) {
        Children.Add(new MethodCollection(Singleton<FormDesigner>.Instance.CloseImageAndClonePane(), childFunctionId));
      }
      HaveParsedChildren = true;
    }

    private void RaiseMismatchChanged() {
      childFilter?.Invoke(this, null);
    }

    private void OnChildMismatchChanged(object sender, EventArgs e) {
      // Recomputed over all SelectionStack children rather than only the sender, so one child
      // clearing its mismatch does not hide another's.
      DeleteReference = Children.OfType<SelectionStack>().Any(childGroup => childGroup.DetachGroup());
    }

    private FunctionGroupId functionGroupId;
    private string swapPointKey;
    private bool numFunctionGroupsLoaded;
    private int numFunctionGroups;
    private bool numFunctionsLoaded;
    private int numFunctions;
    private bool childMismatch;
    private bool ownMismatch;
  }
}
