using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Concrete store that maps soft key indices to slots before the base class stores anything.
    /// </summary>
    public class SoftKeyAssignments : SoftKeyAssignmentsBase
    {
        private static SoftKeyAssignments instance;

        // Soft key indices that address a different slot
        private readonly Dictionary<Tuple<SoftKeyGroupId, int>, int> slotRemap = new Dictionary<Tuple<SoftKeyGroupId, int>, int>();
		
        public SoftKeyAssignments()
        {
            // Hook up the replace and rename controls of every slot
            RegisterControls();

            // Pitch key 11 drives slot 10, which is labelled "0"
            if (supportedGroups.Contains(SoftKeyGroupId.LivePitch))
            {
                // Label and remap must stay paired, so pitch key 11 shows and edits slot 10 as
                // "0".
                slotLabels[new Tuple<SoftKeyGroupId, int>(SoftKeyGroupId.LivePitch, 10)] = "0";
                slotRemap[new Tuple<SoftKeyGroupId, int>(SoftKeyGroupId.LivePitch, 11)] = 10;
            }

            // Each new instance replaces the one Instance returns.
            instance = this;
        }

        // The most recently created instance
        public static SoftKeyAssignments Instance
        {
            get { return instance; }
        }

        // Creates the replace and rename controls for each slot of each group
        private void RegisterControls()
        {
            foreach (var groupId in supportedGroups)
            {
                foreach (var index in slotIndices[groupId])
                {
                    // The control names are built from the group name, so they must match the
                    // names used by SoftKeyReplacementFunction.
                    var replaceControl = new PRIRORA.AssignerLib.AutoEventAssignerControl(groupId + "_TrackSoftKeysReplacement", AssignerRegularity.RACK_SOFTKEY_INDEX, 0, index);
                    // groupId is declared inside the loop, so each handler keeps its own group.
                    replaceControl.DisplayChanged += (n, e) => OnReplaceFunction(e, groupId);
                    PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(replaceControl, groupId + "_SoftKeysReplacementUpdate", AssignerRegularity.META_OBJECT, 0, index, AssignerFunctionLocation.META_OBJECT);

                    var renameControl = new PRIRORA.AssignerLib.AutoEventAssignerControl(groupId + "_TrackSoftKeysRename", AssignerRegularity.RACK_SOFTKEY_INDEX, 0, index);
                    renameControl.DisplayChanged += (n, e) => OnRenameFunctionSlot(e, groupId);
                    PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(renameControl, groupId + "_SoftKeysRenameUpdate", AssignerRegularity.META_OBJECT, 0, index, AssignerFunctionLocation.META_OBJECT);
                }
            }
        }

        // Applies a function replacement sent by a replace control
        private void OnReplaceFunction(ValueEventArgs args, SoftKeyGroupId groupId)
        {
            // Events of any other argument type are ignored.
            if (args as SoftKeyReplaceFunctionValueEventArgs != null)
            {
                var functionMenuItemValue = args as SoftKeyReplaceFunctionValueEventArgs;
                ReplaceFunction(groupId, functionMenuItemValue.Index, functionMenuItemValue.Item, functionMenuItemValue.ReapplyFunctions);
            }
        }

        // Applies a slot rename sent by a rename control
        private void OnRenameFunctionSlot(ValueEventArgs args, SoftKeyGroupId groupId)
        {
            if (args as SoftKeyRenameFunctionSlotValueEventArgs != null)
            {
                var functionNameValue = args as SoftKeyRenameFunctionSlotValueEventArgs;
                RenameFunctionSlot(groupId, functionNameValue.Index, functionNameValue.Name);
            }
        }

        // Returns the slot a soft key index addresses
        public int MapSoftKeyIndex(SoftKeyGroupId groupId, int index)
        {
            var key = new Tuple<SoftKeyGroupId, int>(groupId, index);

            // Indices without a remap entry address the slot of the same number.
            return slotRemap.ContainsKey(key) ? slotRemap[key] : index;
        }

        // Assigns a function to the slot the soft key addresses
        public override void ReplaceFunction(SoftKeyGroupId group, int softKeyIndex, SoftKeyFunctionMenuItem functionMenuItem, bool reapplyFunctions = true)
        {
            // The mapped index is what gets stored and sent to the views.
            var index = MapSoftKeyIndex(group, softKeyIndex);

            base.ReplaceFunction(group, index, functionMenuItem, reapplyFunctions);
        }

        // Renames the slot the soft key addresses
        public override void RenameFunctionSlot(SoftKeyGroupId group, int softKeyIndex, string newName)
        {
            var index = MapSoftKeyIndex(group, softKeyIndex);
            base.RenameFunctionSlot(group, index, newName);
        }
    }
}
