namespace PRIRORA.GraphicsAssignerLib.SoftKeys
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.SoftKeysAssignerArgs;

    /// <summary>
    /// Assigner function to poll the replacements of soft keys
    /// </summary>
    public class SoftKeyReplacementsTallyFunction : AssignerFunction
    {
        /// <summary>
        /// The replaced functions per soft key group and slot index.
        /// </summary>
        private readonly Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>> groupAssignments = new Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftKeyReplacementsTallyFunction"/> class.
        /// </summary>
        /// <param name="functionId">
        /// The function id.
        /// </param>
        public SoftKeyReplacementsTallyFunction(FunctionId functionId)
            : base(
                functionId, 
                DisplayAs.DisplayAsSoftKeyReplacementsTally, 
                null, 
                InputValidity.InputValid, 
                OutputValidity.OutputValid, 
                DisplayUnits.DisplayUnitsUnknown, 
                LedColourType.NotSet, 
                true)
        {
            // Registers one replacer per valid group and gives each group an empty slot map, so
            // ReplaceSlot and ClearGroup find an entry only for these groups.
            foreach (SoftKeyGroupId group in SoftKeyGroupIdUtils.ValidSoftKeyGroups)
            {
                SoftKeyFunctionGroupManager.TheInstance.AddSoftKeyFunctionGroups(group, new GroupReplacer(this, group));
                groupAssignments.Add(group, new Dictionary<int, NetworkFunctionId>());
            }
        }

        /// <summary>
        /// Clear a function with its group
        /// </summary>
        /// <param name="group">the SoftKeyGroup it belonged to</param>
        private void ClearGroup(SoftKeyGroupId group)
        {
            // An unknown group is ignored. Clearing a known group always resends, even if it was
            // already empty.
            if (groupAssignments.ContainsKey(group))
            {
                groupAssignments[group].Clear();
                BuildAssembly();
            }
        }

        /// <summary>
        /// Replaces a slots function
        /// </summary>
        /// <param name="index">the slot index</param>
        /// <param name="group">the soft key group</param>
        /// <param name="newId">the new function</param>
        private void ReplaceSlot(int index, SoftKeyGroupId group, NetworkFunctionId newId)
        {
            // Calls for groups never registered in the constructor are dropped without sending.
            if (groupAssignments.TryGetValue(group, out Dictionary<int, NetworkFunctionId> grpDictTypeFids))
            {
                bool isUpdated = false;
                if (newId == null)
                {
                    // A null id means the slot goes back to its default. Removing a slot that was
                    // never replaced sends nothing.
                    isUpdated = grpDictTypeFids.Remove(index);
                }
                // Adding to the dictionary or changing a dictionary value if required
                else if (!grpDictTypeFids.ContainsKey(index) || !grpDictTypeFids[index].Equals(newId))
                {
                    // Sets the slot only if it is new or holds a different id, so an unchanged id
                    // sends nothing.
                    grpDictTypeFids[index] = newId;
                    isUpdated = true;
                }

                if (isUpdated)
                {
                    this.BuildAssembly();
                }
            }
        }

        /// <summary>
        /// build an assembly to send
        /// </summary>
        private void BuildAssembly()
        {
            // Sends every group in one message each time, not just the group that changed.
            SoftKeyFunctionAssignmentsValueEventArgs argsAssm = new SoftKeyFunctionAssignmentsValueEventArgs(groupAssignments);
            this.SendToDisplays(argsAssm);
        }

        /// <summary>
        /// Not applicable to this class (no input)
        /// </summary>
        /// <param name="e">does not matter</param>
        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Wrapper class for this function that implements IReplaceFunction - so we don't propagate the funciton info
        /// throughout multiple sectors
        /// </summary>
        private class GroupReplacer : IReplaceFunction
        {
            /// <summary>
            /// The outer class.
            /// </summary>
            private readonly SoftKeyReplacementsTallyFunction outer;

            /// <summary>
            /// The soft key group.
            /// </summary>
            private readonly SoftKeyGroupId group;

            /// <summary>
            /// Initializes a new instance of the <see cref="GroupReplacer"/> class.
            /// </summary>
            /// <param name="outer">
            /// The outer.
            /// </param>
            /// <param name="group">
            /// The group.
            /// </param>
            public GroupReplacer(SoftKeyReplacementsTallyFunction outer, SoftKeyGroupId group)
            {
                this.outer = outer;
                this.group = group;
            }

            /// <summary>
            /// Clear the group
            /// </summary>
            public void Clear()
            {
                this.outer.ClearGroup(this.group);
            }

            /// <summary>
            /// Replace the function. We currently don't support renaming functions
            /// </summary>
            /// <param name="index">
            /// The index.
            /// </param>
            /// <param name="newId">
            /// The new id.
            /// </param>
            /// <param name="reapplyFunctions">
            /// The reapply functions.
            /// </param>
            public void ReplaceFunction(int index, FunctionId newId, bool reapplyFunctions = true)
            {
                NetworkFunctionId netId = newId as NetworkFunctionId;
                // A plain FunctionId is wrapped into a NetworkFunctionId, and null stays null so
                // the slot is removed.
                if (newId != null && netId == null)
                {
                    netId = new NetworkFunctionId(newId);
                }

                this.outer.ReplaceSlot(index, this.group, netId);
            }

            /// <summary>
            /// We currently don't support renaming functions
            /// </summary>
            /// <param name="index">
            /// The index.
            /// </param>
            /// <param name="functionLabel">
            /// The function label.
            /// </param>
            public void RenameFunction(int index, string functionLabel)
            {
            }
        }
    }
}
