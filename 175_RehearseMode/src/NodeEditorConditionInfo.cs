/*
 * Models numbered bypass channels, one for each InputGain regularity number, all created once by
 * the static constructor. Each instance owns an EventAssignerControl. GenerateContext stores a
 * path and its send/return pair, reassigns the control, and then raises activeLine with the old
 * and new pairs. The control is assigned to the path's function when the rehearse-mode option is
 * on and a path is set, otherwise to no function. ClosePage forwards switch values through the
 * control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
  internal sealed class NodeEditorConditionInfo
  {
    public const string activeManager = "RecordReturnIn";

    private static readonly NodeEditorConditionInfo[] allInstances;

    private readonly int number;

    private readonly object syncRoot = new Object();

    private readonly EventAssignerControl control;
    private PathId pathId;
    private AspectAttributeConditionInfo pathSendReturnComponentPair;

    static NodeEditorConditionInfo()
    {
      Int32 first = AssignerRegularityHelper.Min(AssignerRegularity.InputGain);

      // Example: if Min is 1 and Max is 128, count is 128 and instances are numbered 1 through
      // 128.
      Int32 count = AssignerRegularityHelper.Max(AssignerRegularity.InputGain)-first+1;

      allInstances =
        Enumerable.Range(first, count)
           .Select(n => new NodeEditorConditionInfo(n)).ToArray();
    }

    private NodeEditorConditionInfo(int number)
    {
      this.number = number;

      control = new EventAssignerControl(activeManager, AssignerRegularity.InputGain, CloseAspect, 0);

      // pathId is still null here, so a new instance is always assigned to NoFunction.
      UpdateAssignment();
    }

    // ReSharper disable UnusedMember.Global
    public static uint ListPane => (uint) allInstances.Length;

    public static IEnumerable<NodeEditorConditionInfo> AddMenu => allInstances;
    // ReSharper restore UnusedMember.Global

    // ReSharper disable UnusedMember.Global
    public Int32 CloseAspect => number;
    // ReSharper restore UnusedMember.Global

    // ReSharper disable UnusedMember.Global
    public AspectAttributeConditionInfo PathSendReturnComponentPair
    {
        get => pathSendReturnComponentPair;
        private set => pathSendReturnComponentPair = value;
    }
    // ReSharper restore UnusedMember.Global

    public void GenerateContext(PathId path, AspectAttributeConditionInfo pair)
    {
      ComponentListConditionInfo args;
      lock (syncRoot)
      {
        // An equal pair returns at once, leaving pathId unchanged and raising no event, even when
        // the path argument differs.
        if (PathSendReturnComponentPair != null && PathSendReturnComponentPair.Equals(pair)) return;

        pathId = path;

        args = new ComponentListConditionInfo {OldPathIO = PathSendReturnComponentPair, NewPathIO = pair};

        PathSendReturnComponentPair = pair;

        UpdateAssignment();
      }

      // Raised outside the lock so handlers can call back into this instance without holding
      // syncRoot.
      OnPathChanged(args);
    }

    private void UpdateAssignment()
    {
      if (Options.Options.RecorderRehearseModeDrivesPathInput && pathId != null)
      {
        NetworkFunctionId nfid = pathId.BuildFunctionId();
        Assigner.TheAssigner.AssignById(control, nfid, nfid.Location);
      }
      else
        Assigner.TheAssigner.Assign(control, Assigner.TheAssigner.NoFunction);
    }

    public void ClosePage(SwitchValueEventArgs args) { control.Send(args); }

    // ReSharper disable UnusedMember.Global
    public event EventHandler<ComponentListConditionInfo> activeLine;

    // ReSharper restore UnusedMember.Global
    private void OnPathChanged(ComponentListConditionInfo args)
    {
      // Copies the delegate first so an unsubscribe between the null check and the call cannot
      // cause a null invocation.
      EventHandler<ComponentListConditionInfo> handler = activeLine;
      handler?.Invoke(this, args);
    }
  }
}
