/*
 * Keeps one rack slot's parent group pointing at a child group that matches the effect type loaded
 * in that slot. The constructor assigns a content control for the slot to the FXRackSlotContent
 * function; its prepare events record output validity and its display events carry the effect
 * type. Both feed DoSwap, which resolves the parent, blank and per-type groups on first use and
 * registers the chosen child under the context. Invalid output, values of another type and types
 * without a group all fall back to the blank group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    ///     Swaps the group registered in a rack slot's parent group depending on the type of effect loaded in the slot.
    /// </summary>
    public class SolutionScope
    {
        #region Static Members
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EffectSlotGroupSwapper", true);
        #endregion

        #region Private/Protected Member Variables
        private readonly string parentGroupName;
        private readonly Dictionary<EffectsRackType, string> groupNamesByType;
        private static AssignerRegularity slotContentRegularity = AssignerRegularity.FXRackSlotContent;
        private readonly FunctionGroupId blankGroupId;
        private readonly int slot;
        private ComponentSet parentGroup;
        private readonly string contextName;
        private Dictionary<EffectsRackType, ComponentSet> groupsByType;
        private ComponentSet blankGroup;
        /// <summary>
        /// Latest prepare event; display values are acted on only while it reports Good output, and
        /// none are acted on before the first prepare arrives.
        /// </summary>
        private PrepareEventArgs lastPrepare;
        #endregion

        #region Constructors
        /// <summary>
        ///     Constructor, registers a control for the rack slot content with the Assigner
        /// </summary>
        /// <param name="parentGroupName">
        ///     The name of the parent group to swap groups into.
        /// </param>
        /// <param name="contextName">
        ///     The context the swapped group is registered under.
        /// </param>
        /// <param name="slot">
        ///     The index of the rack slot.
        /// </param>
        /// <param name="blankGroupId">
        ///     The group used when the slot holds no known effect.
        /// </param>
        /// <param name="groupNamesByType">
        ///     The group names to use for each rack type.
        /// </param>
        public SolutionScope(string parentGroupName, string contextName, int slot, FunctionGroupId blankGroupId, Dictionary<EffectsRackType, string> groupNamesByType)
        {

            {
                this.parentGroupName = parentGroupName;
                this.contextName = contextName;
                this.slot = slot;
                this.blankGroupId = blankGroupId;
                this.groupNamesByType = groupNamesByType;
                EventAssignerControl contentControl;
                contentControl = new EventAssignerControl("EffectSlotGroupSwapperContentControl", slotContentRegularity, slot);
                contentControl.PrepareChanged += HandlePrepareChanged;
                contentControl.DisplayChanged += HandleSlotContentDisplay;
                Assigner.TheAssigner.AssignByName(contentControl, "FXRackSlotContent",
                    AssignerRegularity.FXRackSlotContent, slot, 0, AssignerFunctionLocation.Options);
            }
        }
        #endregion

        #region Event Handlers
        private void HandlePrepareChanged(object sender, PrepareEventArgs e)
        {
            lastPrepare = e;
            if (e.OutputValid != OutputValidity.Good)
            {
                // Invalid output shows the blank group in place of a group for content that is no
                // longer valid.
                DoSwap(null);
            }
        }

        private void HandleSlotContentDisplay(object sender, ValueEventArgs e)
        {
            if (lastPrepare == null || lastPrepare.OutputValid != OutputValidity.Good)
                return;

            var effectsRackSlotContentValueEventArgs = e as EffectsRackSlotContentValueEventArgs;
            if (effectsRackSlotContentValueEventArgs == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "HandleSlotContentDisplay received unsupported value type {0} for slot {1}", e.GetType(),
                    slot);
                DoSwap(null);
                return;
            }
            // Example: a type mapped in groupNamesByType swaps in that type's group for this slot;
            // an unmapped type logs an error and uses the blank group.
            DoSwap(effectsRackSlotContentValueEventArgs.EffectsRackType);
        }

        private void DoSwap(EffectsRackType? rackType)
        {
            EnsureGroups();

            ComponentSet childGroup;
            if (rackType == null)
            {
                childGroup = blankGroup;
            }
            else if (!groupsByType.TryGetValue(rackType.Value, out childGroup))
            {
                childGroup = blankGroup;
                trace.TraceEvent(TraceEventType.Error, 0,
                    "DoSwap has no group to swap into \"{0}\" for rack type {1}", parentGroupName,
                    rackType);
            }
            // If the parent or the chosen child could not be resolved, nothing is registered and
            // the previous registration stays.
            if (parentGroup != null && childGroup != null)
            {
                parentGroup.RegisterContext(contextName, childGroup);
            }
        }
        #endregion

        #region Methods - Private/Protected
        private void EnsureGroups()
        {
            // Runs once, on the first swap; groupsByType is assigned even when some lookups
            // failed, so missing groups are not looked up again by this instance.
            if (groupsByType == null)
            {
                // Parent and per-type groups are looked up with this slot's regularity and index,
                // giving each slot its own instances; the blank group uses blankGroupId as given.
                parentGroup = Singleton<ToolbarStack>.Instance.UncheckWindow(new FunctionGroupId(parentGroupName, slotContentRegularity, slot));
                if (parentGroup == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to find parent group \"{0}\", slot {1}.",
                        parentGroupName, slot);
                }
                blankGroup = Singleton<ToolbarStack>.Instance.UncheckWindow(blankGroupId);
                if (blankGroup == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to find blank group {0}.", blankGroupId);
                }
                var groups = new Dictionary<EffectsRackType, ComponentSet>(groupNamesByType.Count);
                foreach (var groupName in groupNamesByType)
                {
                    var group =
                        Singleton<ToolbarStack>.Instance.UncheckWindow(new FunctionGroupId(groupName.Value,
                            slotContentRegularity, slot));
                    if (group == null)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to find group for type {0}: \"{1}\", slot {2}.",
                            groupName.Key, groupName.Value, slot);
                        // Types whose group is missing are left out of the map, so DoSwap falls
                        // back to the blank group for them.
                        continue;
                    }
                    groups.Add(groupName.Key, group);
                }
                groupsByType = groups;
            }
        }
        #endregion
    }
}
