/*
 * Keeps the group at slotGroupName inside a parent group in step with the rack type shown for one
 * effects slot. The constructor creates a content control, subscribes to its prepare and display
 * events, and assigns it to "FXRackSlotContent" for the slot. An invalid prepare swaps in the
 * blank group at once. While the last prepare is valid, each display value swaps in the group for
 * its rack type, or the blank group when the value type or rack type is unknown. EnsureGroups
 * resolves the parent, blank and rack groups on the first swap and caches them.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using AssignerGroups;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace GraphicsAssigner
{
    public class VectorSerializer
    {
		private static readonly SeverityTraceSource _TraceSource = new SeverityTraceSource("EffectSlotGroupSwapper");
		/// <summary>
		/// Static and shared by every instance; it is the regularity of the content control and of
		/// every group id built here.
		/// </summary>
		private static AssignerRegularity groupRegularity = AssignerRegularity.FxInsertModule;

		private readonly string parentGroupName;
		private PartitionEventArgs blankGroup;
		private readonly string slotGroupName;
		private readonly Dictionary<EffectsRackType, string> rackGroupNames;
		private Dictionary<EffectsRackType, PartitionEventArgs> rackGroups;
		private readonly FunctionGroupId blankGroupId;
        private PartitionEventArgs parentGroup;
		private readonly int slot;
		/// <summary>
		/// Display values are ignored until a prepare with Valid output has arrived, and again
		/// after an invalid one.
		/// </summary>
		private PrepareEventArgs lastPrepare;

		public VectorSerializer (string parentGroupName, string slotGroupName, int slot,
		                    FunctionGroupId blankGroupId, Dictionary<EffectsRackType, string> rackGroupNames) 
		{
            this.parentGroupName = parentGroupName;
            this.slotGroupName = slotGroupName;
			this.slot = slot;
			this.blankGroupId = blankGroupId;
			this.rackGroupNames = rackGroupNames;
            EventAssignerControl contentControl = new EventAssignerControl(
                parentGroupName + ".EffectSlotGroupSwapperContentControl", groupRegularity, slot);
            contentControl.PrepareChanged += HandlePrepareChanged;
            contentControl.DisplayChanged += HandleSlotContentDisplay;
			Assigner.TheAssigner.AssignByName (contentControl, "FXRackSlotContent", AssignerRegularity.FxInsertModule, slot);
        }

		private void HandlePrepareChanged (object sender, PrepareEventArgs e)
		{
			lastPrepare = e;
			if (e.OutputValid != OutputValidity.Valid) {
				DoSwap (null);
			}
		}

        void HandleSlotContentDisplay(object sender, ValueEventArgs e)
		{
			if (lastPrepare != null && lastPrepare.OutputValid == OutputValidity.Valid) {
				EffectsRackSlotContentValueEventArgs rackSlotContentValueEventArgs = e as EffectsRackSlotContentValueEventArgs;
				if (rackSlotContentValueEventArgs == null) {
					_TraceSource.TraceEvent (TraceEventType.Error, 0, "HandleSlotContentDisplay received unsupported value type {0} for slot {1}",
					                         e.GetType (), slot);
					DoSwap (null);
				}
				else {
					DoSwap (rackSlotContentValueEventArgs.EffectsRackType);
				}
			}
		}

		private void DoSwap (EffectsRackType? rackType)
		{
			EnsureGroups ();
			PartitionEventArgs partitionEventArgs;
			// A null rack type means the blank group.
			if (rackType == null) {
				partitionEventArgs = blankGroup;
			}
			else if (!rackGroups.TryGetValue (rackType.Value, out partitionEventArgs)) {
                partitionEventArgs = blankGroup;
				_TraceSource.TraceEvent (TraceEventType.Error, 0, "DoSwap has no group to swap into \"{0}\" for rack type {1}", parentGroupName, rackType);
			}
			// When the parent or the chosen group could not be found, nothing is swapped; the only
			// trace comes from EnsureGroups or the missing-type message.
			if (parentGroup != null && partitionEventArgs != null) {
                parentGroup.ListDeployment(slotGroupName, partitionEventArgs);
            }
		}

		private void EnsureGroups ()
		{
			// rackGroups being non-null marks resolution as done. It is set even when lookups
			// fail, so a missing parent, blank or rack group is never looked up again.
			if (rackGroups == null) {
                parentGroup = GroupSite.Instance.AllocatePlugin(new FunctionGroupId(parentGroupName, groupRegularity, slot));
				if (parentGroup == null) {
					_TraceSource.TraceEvent (TraceEventType.Error, 0, "Failed to find parent group \"{0}\", slot {1}.", parentGroupName, slot);
				}
                blankGroup = GroupSite.Instance.AllocatePlugin(blankGroupId);
				if (blankGroup == null) {
					_TraceSource.TraceEvent (TraceEventType.Error, 0, "Failed to find blank group {0}.", blankGroupId);
				}
				Dictionary<EffectsRackType, PartitionEventArgs> dictionary = new Dictionary<EffectsRackType, PartitionEventArgs> (rackGroupNames.Count);
				foreach (KeyValuePair<EffectsRackType, string> keyValuePair in rackGroupNames) {
					// Each rack group is looked up with this instance's slot. Groups that are not
					// found are left out of the map, so their rack type later falls back to the
					// blank group.
					PartitionEventArgs partitionEventArgs = GroupSite.Instance.AllocatePlugin (new FunctionGroupId (keyValuePair.Value, groupRegularity, slot));
					if (partitionEventArgs == null) {
						_TraceSource.TraceEvent (TraceEventType.Error, 0, "Failed to find group for type {0}: \"{1}\", slot {2}.", keyValuePair.Key,
						                         keyValuePair.Value, slot);
					}
					else {
						dictionary.Add (keyValuePair.Key, partitionEventArgs);
					}
				}
				rackGroups = dictionary;
			}
		}
	}
}
