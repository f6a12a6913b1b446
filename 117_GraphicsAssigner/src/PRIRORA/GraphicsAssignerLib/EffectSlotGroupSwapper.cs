/*
 * Swaps the content of one effects rack slot's parent function group to match the effect type
 * currently in that slot. The constructor registers an event-driven assigner control on
 * "FXRackSlotContent" for the slot. Prepare events record validity and blank the slot when output
 * is invalid, and display events then pick a group by EffectsRackType. Group lookups through
 * GroupManager happen lazily on the first swap and are cached, and the blank group is used
 * whenever no specific group applies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
  public class EffectSlotGroupSwapper
  {
    /// <summary>
    /// Only names are kept here; FindGroups looks the groups up later, each as its name with
    /// PerRackSlot, slotRegular and 0.
    /// </summary>
    public EffectSlotGroupSwapper(
             string parentGroupName,
             string swapPoint,
             int slotRegular,
             FunctionGroupId blankGroupId,
             // looked up by string but to be saved here as group+slotRegular pairs
             Dictionary<EffectsRackType, string>
               groupNamesToSwapIn)
    {
      parentDataGroupName = parentGroupName;
      this.swapPoint = swapPoint;
      this.slotRegular = slotRegular;
      this.blankGroupId = blankGroupId;
      activeNames = groupNamesToSwapIn;

      // The control is bound to the same PerRackSlot regularity and slot as the groups it swaps,
      // so its events describe this slot's content.
      AssignerLib.EventAssignerControl eventAssignerControl =
        new AssignerLib.EventAssignerControl(
          parentGroupName + ".EffectSlotGroupSwapperContentControl",
          parentData,
          slotRegular,
          0);

      eventAssignerControl.PrepareChanged +=
                           new EventHandler<PrepareEventArgs>(
                                 HandleSlotContentPrepare);
      eventAssignerControl.DisplayChanged +=
                           new EventHandler<ValueEventArgs>(
                                 HandleSlotContentDisplay);
      AssignerLib.Assigner.TheAssigner.AssignByName(
        eventAssignerControl,
        "FXRackSlotContent",
        parentData,
        slotRegular,
        0,
        AssignerFunctionLocation.Here);
    }
    #region private
    private static readonly SeverityTraceSource TraceSource =
      new SeverityTraceSource("EffectSlotGroupSwapper");
    private static AssignerRegularity parentData =
      AssignerRegularity.PerRackSlot;

    private void HandleSlotContentPrepare(object sender, PrepareEventArgs e)
    {
      // Kept so the display handler can tell whether the latest prepare left the output valid.
      lastPrepareEvent = e;
      if (e.OutputValid != OutputValidity.OutputValid)
      {
        SwapInGroupNamed(null);
      }
    }

    private void HandleSlotContentDisplay(object sender, ValueEventArgs e)
    {
      // Display values are acted on only after a valid prepare; before any prepare,
      // lastPrepareEvent is null and the value is ignored.
      if (
        lastPrepareEvent != null &&
        lastPrepareEvent.OutputValid == OutputValidity.OutputValid)
      {
        // Any other value type cannot name a rack type, so the slot falls back to the blank group.
        EffectsRackSlotContentValueEventArgs effect =
          e as EffectsRackSlotContentValueEventArgs;
        if (effect == null)
        {
          TraceSource.TraceEvent(
            TraceEventType.Error, 0,
            "HandleSlotContentDisplay received unsupported value type " +
            "{0} for slot {1}", e.GetType(),
            slotRegular);
          SwapInGroupNamed(null);
        }
        else
        {
          SwapInGroupNamed(effect.EffectsRackType);
        }
      }
    }

    /// <summary>
    /// A null type, or a type with no resolved group, selects blankGroup.
    /// </summary>
    private void SwapInGroupNamed(EffectsRackType? type)
    {
      FindGroups();

      FunctionGroup groupToSwapIn;
      if (type.HasValue)
      {
        if (!groupsToSwapIn.TryGetValue(type.Value, out groupToSwapIn))
        {
          groupToSwapIn = blankGroup;
          TraceSource.TraceEvent(
            TraceEventType.Error, 0,
            "DoSwap has no group to swap into \"{0}\" for " +
            "rack type {1}",
            parentDataGroupName, type);
        }
      }
      else
      {
        groupToSwapIn = blankGroup;
      }

      // Either group may be null if its lookup failed, and then no swap is made.
      if (theParentGroup != null && groupToSwapIn != null)
      {
        theParentGroup.Swap(swapPoint, groupToSwapIn);
      }
    }

    private void FindGroups()
    {
      // groupsToSwapIn doubles as the resolved flag; it is assigned at the end even when some
      // lookups fail, so every lookup runs once per instance.
      if (groupsToSwapIn == null)
      {
        theParentGroup =
          Singleton<GroupManager>.Instance.FindFunctionGroup(
            new FunctionGroupId(
              parentDataGroupName,
              parentData,
              slotRegular,
              0));

        if (theParentGroup == null)
        {
          TraceSource.TraceEvent(
            TraceEventType.Error, 0,
            "Failed to find parent group \"{0}\", slot {1}.",
            parentDataGroupName, slotRegular);
        }

        blankGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(blankGroupId);
        if (blankGroup == null)
        {
          TraceSource.TraceEvent(
            TraceEventType.Error, 0,
            "Failed to find blank group {0}.", blankGroupId);
        }

        Dictionary<EffectsRackType, FunctionGroup> toSwapIn =
          new Dictionary<EffectsRackType, FunctionGroup>(
            activeNames.Count);

        foreach (
          KeyValuePair<EffectsRackType, string> entry in
          activeNames)
        {
          FunctionGroup swapinGroup =
            Singleton<GroupManager>.Instance.FindFunctionGroup(
              new FunctionGroupId(
                entry.Value,
                parentData,
                slotRegular,
                0));
          // Unfound groups are left out of the map, so SwapInGroupNamed falls back to blankGroup
          // for their type.
          if (swapinGroup == null)
          {
            TraceSource.TraceEvent(
              TraceEventType.Error, 0,
              "Failed to find group for type {0}: \"{1}\", slot {2}.",
              entry.Key, entry.Value, slotRegular);
          }
          else
          {
            toSwapIn.Add(entry.Key, swapinGroup);
          }
        }
        groupsToSwapIn = toSwapIn;
      }
    }

    /// <summary>
    /// The full id is this name with parentData, slotRegular and 0, matching what FindGroups
    /// builds.
    /// </summary>
    readonly string parentDataGroupName; // + slotRegular + 0
    FunctionGroup theParentGroup;
    readonly string swapPoint;
    readonly int slotRegular;
    FunctionGroup blankGroup;
    readonly FunctionGroupId blankGroupId;
    Dictionary<EffectsRackType, FunctionGroup> groupsToSwapIn;
    readonly Dictionary<EffectsRackType, string> activeNames;

    // remember if the slot has changed (or been unstuffed) since
    // the current active group was swapped in.
    PrepareEventArgs lastPrepareEvent;
    #endregion
  }
}
