/*
 * Represents a control group as a tree node whose children are built on first navigation.
 * NavigateMemory runs CheckGroup before handing over to the base, so Children is filled from the
 * GroupManager's control group: nested control groups become QueueProvider nodes and controls
 * become MemoryStack nodes, each given a fresh id from GroupDebugger.TogglePackage.
 */
using System;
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
  internal class QueueProvider : StoreEditor
  {
    public QueueProvider(int id, ControlGroupId controlGroupId) : base(id)
    {
      ControlGroupId = controlGroupId;
    }

    public ControlGroupId ControlGroupId
    {
      get { return controlGroupId; }
      private set { controlGroupId = value; }
    }

    public override GtNodeChildData NavigateMemory()
    {
      CheckGroup();
      return base.NavigateMemory();
    }

    public override GroupTreeNodeData UncheckProject()
    {
      return new GtContGroupSimpleNodeData(Guid, ControlGroupId);
    }

    private void CheckGroup()
    {
      if (HaveParsedChildren)
      {
        return;     // Have already parsed
      }

      Children.Clear();
      ControlGroup cg = Singleton<GroupManager>.Instance.FindControlGroup(ControlGroupId);
      // If the group is not found, Children stays empty and HaveParsedChildren stays false, so the
      // next navigation looks the group up again.
      if (cg == null)
      {
        return;
      }

      foreach (ControlGroupId childId in cg.GetContainedControlGroupIds())
      {
        Children.Add(new QueueProvider(Singleton<GroupDebugger>.Instance.TogglePackage(), childId));
      }

      foreach (NetworkControlId controlId in cg.GetControlIds())
      {
        Children.Add(new MemoryStack(Singleton<GroupDebugger>.Instance.TogglePackage(), controlId));
      }

      HaveParsedChildren = true;
    }

    private ControlGroupId controlGroupId;
  }

}
