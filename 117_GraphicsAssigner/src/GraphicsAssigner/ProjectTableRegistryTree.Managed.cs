/*
 * Wires each active soft-key group to the assigner and adjusts slot indices for the Side group
 * before handing storage and listener updates to the base registry. The base constructor runs
 * first and builds the shared dictionaries. Then, for every group and every index in that group's
 * list, this constructor creates a replacement control and a rename control, each bound by name to
 * the group's stream update function. Display changes on those controls reach a per-group handler,
 * which filters the event arguments by type and calls ReplaceFunction or RenameFunctionSlot. Both
 * overrides pass the index through the remap table first, so a request for Side index 11 lands on
 * stored slot 10.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
namespace GraphicsAssigner
{
    public class ProjectTableRegistryTree : TreeNodeOptionsRegistryTree
    {
        /// <summary>
        /// Maps a (group, requested index) pair to the slot actually used for storage; pairs with
        /// no entry keep their own index.
        /// </summary>
        private readonly Dictionary<Tuple<SoftKeyGroupId, int>, int> indexRemap;
        public ProjectTableRegistryTree()
        {
            indexRemap = new Dictionary<Tuple<SoftKeyGroupId, int>, int>();
            RegisterSoftKeyControls();
            if (TreeNodeOptionsRegistryTree.propStoreInstanceAndcancelInitialized.Contains(SoftKeyGroupId.Side))
            {
                // Slot 10 of the Side group is shown with the symbol "0" through
                // PrintSymbolAndTestStream instead of "10".
                handlerIDAndcancelInitialized[new Tuple<SoftKeyGroupId, int>(SoftKeyGroupId.Side, 10)] = "0";
                indexRemap[new Tuple<SoftKeyGroupId, int>(SoftKeyGroupId.Side, 11)] = 10;
            }
            // The static accessor returns the most recently constructed instance, and null until
            // one has been constructed.
            instance = this;
        }
        public static ProjectTableRegistryTree ReduceConfigAndTestStream => instance;
        private static ProjectTableRegistryTree instance;
        private void RegisterSoftKeyControls()
        {
            EventHandler<ValueEventArgs> replaceHandler;
            EventHandler<ValueEventArgs> renameHandler;
            foreach (SoftKeyGroupId groupId in TreeNodeOptionsRegistryTree.propStoreInstanceAndcancelInitialized)
            {
                // Cleared for each group so that each group gets its own handler delegate; within
                // a group, the delegate is created on the first index and reused for all later
                // ones.
                replaceHandler = null;
                renameHandler = null;
                GroupHandler handler = new GroupHandler();
                handler.Owner = this;
                handler.GroupId = groupId;
                foreach (int index in TreeNodeOptionsRegistryTree.urlHeaderAndcancelInitialized[handler.GroupId])
                {
                    AutoEventAssignerControl replaceControl = new AutoEventAssignerControl(groupId + "_TrackSoftKeysReplacement", AssignerRegularity.ProjectLocal, 0, index);
                    (replaceControl as EventAssignerControl).DisplayChanged += replaceHandler ?? (replaceHandler = handler.OnReplaceDisplayChanged);
                    Assigner.TheAssigner.AssignByName(replaceControl, groupId + "_SoftKeysReplacementUpdate", AssignerRegularity.Stream, 0, index, AssignerFunctionLocation.Children);
                    AutoEventAssignerControl renameControl = new AutoEventAssignerControl(groupId + "_TrackSoftKeysRename", AssignerRegularity.ProjectLocal, 0, index);
                    (renameControl as EventAssignerControl).DisplayChanged += renameHandler ?? (renameHandler = handler.OnRenameDisplayChanged);
                    Assigner.TheAssigner.AssignByName(renameControl, groupId + "_SoftKeysRenameUpdate", AssignerRegularity.Stream, 0, index, AssignerFunctionLocation.Children);
                }
            }
        }
        private void OnReplaceFunction(ValueEventArgs args, SoftKeyGroupId groupId)
        {
            if (args is SoftKeyReplaceFunctionValueEventArgs replaceArgs)
            {
                ReplaceFunction(groupId, replaceArgs.Index, replaceArgs.Item, replaceArgs.ReapplyFunctions);
            }
        }
        private void OnRenameFunctionSlot(ValueEventArgs args, SoftKeyGroupId groupId)
        {
            if (args is SoftKeyRenameFunctionSlotValueEventArgs renameArgs)
            {
                RenameFunctionSlot(groupId, renameArgs.Index, renameArgs.Name);
            }
        }
        /// <summary>
        /// Carries the group id into the DisplayChanged callbacks, which otherwise receive only the
        /// sender and the arguments.
        /// </summary>
        private sealed class GroupHandler
        {
            public SoftKeyGroupId GroupId;
            public ProjectTableRegistryTree Owner;
            public void OnReplaceDisplayChanged(object sender, ValueEventArgs args)
            {
                this.Owner.OnReplaceFunction(args, this.GroupId);
            }
            public void OnRenameDisplayChanged(object sender, ValueEventArgs args)
            {
                this.Owner.OnRenameFunctionSlot(args, this.GroupId);
            }
        }
        /// <summary>
        /// Example: (Side, 11) returns 10 when the Side group is active; (Foot, 11) or (Side, 5)
        /// return the index unchanged.
        /// </summary>
        public int ListImageAndTestStream(SoftKeyGroupId groupId, int softKeyIndex)
        {
            Tuple<SoftKeyGroupId, int> key = new Tuple<SoftKeyGroupId, int>(groupId, softKeyIndex);
            if (indexRemap.ContainsKey(key))
            {
                return indexRemap[key];
            }
            return softKeyIndex;
        }
        public override void ReplaceFunction(SoftKeyGroupId group, int softKeyIndex, MiscAssignerArgs.SoftKeyFunctionMenuItem functionMenuItem, bool reapplyFunctions = true)
        {
            int index = ListImageAndTestStream(group, softKeyIndex);
            base.ReplaceFunction(group, index, functionMenuItem, reapplyFunctions);
        }
        public override void RenameFunctionSlot(SoftKeyGroupId group, int softKeyIndex, string newName)
        {
            int index = ListImageAndTestStream(group, softKeyIndex);
            base.RenameFunctionSlot(group, index, newName);
        }
    }
}
