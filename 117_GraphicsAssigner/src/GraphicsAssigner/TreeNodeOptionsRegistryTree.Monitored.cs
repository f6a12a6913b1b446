/*
 * Keeps the assigned function, an optional custom name and a display symbol for each soft-key
 * group and slot index, and pushes every change to the listeners registered for that group.
 * Replacing or renaming a slot updates the stored values under one lock, sets the changed flag and
 * works out the slot label. It then sends the function id and label to each listener under the
 * listener lock. Registering a listener resets all listeners of its group and replays every stored
 * function of that group. Labels come from a non-empty custom name when one is set, otherwise from
 * the function item's fields, with a fixed fallback list for the live family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using MiscAssignerArgs = PRIRORA.NetworkTypes.MiscAssignerArgs;
namespace GraphicsAssigner
{
    public abstract class TreeNodeOptionsRegistryTree
    {
        /// <summary>
        /// The active groups depend on the product family and are fixed at type initialization;
        /// outside both families the array is empty, so no listener lists exist and indexing the
        /// listener table with any group throws.
        /// </summary>
        protected static readonly SoftKeyGroupId[] propStoreInstanceAndcancelInitialized =
            Options.Options.IsLiveFamily ? new SoftKeyGroupId[] { SoftKeyGroupId.Foot, SoftKeyGroupId.Side } :
            Options.Options.IsBroadcastFamily ? new SoftKeyGroupId[] { SoftKeyGroupId.FootBroadcast, SoftKeyGroupId.QuadLeftBroadcast, SoftKeyGroupId.QuadRightBroadcast } :
            new SoftKeyGroupId[0];
        /// <summary>
        /// Slot indices per group, starting at 1: Foot and Side 1 to 10, FootBroadcast 1 to 4,
        /// QuadLeftBroadcast 1 to 5, QuadRightBroadcast 1 to 10.
        /// </summary>
        protected static readonly System.Collections.Generic.Dictionary<SoftKeyGroupId, System.Collections.Generic.List<int>> urlHeaderAndcancelInitialized =
            new System.Collections.Generic.Dictionary<SoftKeyGroupId, System.Collections.Generic.List<int>>
            {
                {
                    SoftKeyGroupId.Foot, System.Linq.Enumerable.ToList(System.Linq.Enumerable.Range(1, 10))
                },
                {
                    SoftKeyGroupId.Side, System.Linq.Enumerable.ToList(System.Linq.Enumerable.Range(1, 10))
                },
                {
                    SoftKeyGroupId.FootBroadcast, System.Linq.Enumerable.ToList(System.Linq.Enumerable.Range(1, 4))
                },
                {
                    SoftKeyGroupId.QuadLeftBroadcast, System.Linq.Enumerable.ToList(System.Linq.Enumerable.Range(1, 5))
                },
                {
                    SoftKeyGroupId.QuadRightBroadcast, System.Linq.Enumerable.ToList(System.Linq.Enumerable.Range(1, 10))
                }
            };
        /// <summary>
        /// Listener lists keyed by active group; the dictionary object itself is the lock for
        /// listener access.
        /// </summary>
        protected readonly System.Collections.Generic.Dictionary<SoftKeyGroupId, System.Collections.Generic.List<NetworkHelperRegistryTree>> nodeCountAndcancelInitialized;
        /// <summary>
        /// Set to true by every replace or rename call.
        /// </summary>
        protected bool variableMap;
        protected System.Collections.Generic.Dictionary<System.Tuple<SoftKeyGroupId, int>, MiscAssignerArgs.SoftKeyFunctionMenuItem> containerTokenAndcancelInitialized;
        /// <summary>
        /// Lock that guards the function and custom-name tables; the symbol table is read without
        /// it.
        /// </summary>
        public readonly object variableInitializedAndcancelInitialized;
        protected System.Collections.Generic.Dictionary<System.Tuple<SoftKeyGroupId, int>, string> currentKeywordsAndcancelInitialized;
        /// <summary>
        /// Display symbols shown instead of a slot's index number.
        /// </summary>
        protected System.Collections.Generic.Dictionary<System.Tuple<SoftKeyGroupId, int>, string> handlerIDAndcancelInitialized;
        protected TreeNodeOptionsRegistryTree()
        {
            SoftKeyGroupId[] groups = propStoreInstanceAndcancelInitialized;
            // Each active group gets its own empty listener list, built by the two selector
            // methods at the end of the class.
            nodeCountAndcancelInitialized = System.Linq.Enumerable.ToDictionary(groups, SelectGroup, CreateListenerList);
            containerTokenAndcancelInitialized = new System.Collections.Generic.Dictionary<System.Tuple<SoftKeyGroupId, int>, MiscAssignerArgs.SoftKeyFunctionMenuItem>();
            variableInitializedAndcancelInitialized = new object();
            currentKeywordsAndcancelInitialized = new System.Collections.Generic.Dictionary<System.Tuple<SoftKeyGroupId, int>, string>();
            handlerIDAndcancelInitialized = new System.Collections.Generic.Dictionary<System.Tuple<SoftKeyGroupId, int>, string>();
        }
        /// <summary>
        /// Returns the stored custom name for the slot, or an empty string when none is stored.
        /// </summary>
        public string ChangeGroupAndTestStream(SoftKeyGroupId groupId, int index)
        {
            System.Tuple<SoftKeyGroupId, int> key = System.Tuple.Create(groupId, index);
            lock (variableInitializedAndcancelInitialized)
            {
                return currentKeywordsAndcancelInitialized.ContainsKey(key) ? currentKeywordsAndcancelInitialized[key] : "";
            }
        }
        public MiscAssignerArgs.SoftKeyFunctionMenuItem LoadNodeAndTestStream(SoftKeyGroupId groupId, int index)
        {
            System.Tuple<SoftKeyGroupId, int> key = new System.Tuple<SoftKeyGroupId, int>(groupId, index);
            lock (variableInitializedAndcancelInitialized)
            {
                return containerTokenAndcancelInitialized.ContainsKey(key) ? containerTokenAndcancelInitialized[key] : null;
            }
        }
        /// <summary>
        /// Label priority is a non-empty custom name, then a label built from the item, then a
        /// fixed default for the live family. Example: with no custom name, Regularity FaderTrim,
        /// ContextDisplay "Ch 3" and DisplayName "Gain", the label is "FX: Ch 3 Gain". A null item
        /// returns an empty string even when a custom name is stored, so clearing a function also
        /// clears its shown label.
        /// </summary>
        public string ChangeMethodAndTestStream(SoftKeyGroupId groupId, int index, MiscAssignerArgs.SoftKeyFunctionMenuItem functionMenuItem)
        {
            if (functionMenuItem == null)
            {
                return string.Empty;
            }
            string label;
            System.Tuple<SoftKeyGroupId, int> key = System.Tuple.Create(groupId, index);
            // Monitor locks are re-entrant, so CloneNetworkAndTestStream can call this while it
            // already holds this lock.
            lock (variableInitializedAndcancelInitialized)
            {
                if (!currentKeywordsAndcancelInitialized.TryGetValue(key, out label))
                {
                    label = BuildLabel(functionMenuItem);
                }
                else if (label.Equals(""))
                {
                    label = BuildLabel(functionMenuItem);
                }
            }
            if (Options.Options.IsLiveFamily && label.Equals(""))
            {
                label = GetLiveDefaultLabel(functionMenuItem);
            }
            return label;
        }
        private string GetLiveDefaultLabel(MiscAssignerArgs.SoftKeyFunctionMenuItem functionMenuItem)
        {
            string name = functionMenuItem.Name;
            int regular = functionMenuItem.Regular;
            // Only Regular values 1 to 6 give a tap tempo label; TapTempoFunction.TempoDelay with
            // Regular 7 falls through to the switch and yields an empty string.
            for (int rack = 1; rack <= 6; rack++)
            {
                if (name.Equals("TapTempoFunction.TempoDelay") && regular == rack)
                {
                    return $"Rack {rack} Tap Tempo";
                }
            }
            switch (name)
            {
                case "ScreenPageRootItem.Automation":
                    return "Automation";
                case "ScreenPageRootItem.Overview":
                    return "Overview";
                case "ScreenPageRootItem.Effects":
                    return "Effects";
                case "ScreenPageRootItem.Matrix":
                    return "Matrix";
                default:
                    return "";
            }
        }
        /// <summary>
        /// The regularity checks come before the context check, so a HarmonyAdjustment item is Fire
        /// even when its ContextDisplay is empty, which yields " Fire".
        /// </summary>
        private LabelKind GetLabelKind(MiscAssignerArgs.SoftKeyFunctionMenuItem functionMenuItem)
        {
            if (functionMenuItem.Regularity == AssignerRegularity.HarmonyAdjustment)
            {
                return LabelKind.Fire;
            }
            if (functionMenuItem.Regularity == AssignerRegularity.FunctionAdjustment)
            {
                return LabelKind.Event;
            }
            if (functionMenuItem.Regularity == AssignerRegularity.FaderTrim)
            {
                return LabelKind.Effect;
            }
            if (!string.IsNullOrEmpty(functionMenuItem.ContextDisplay))
            {
                return LabelKind.WithContext;
            }
            return LabelKind.Plain;
        }
        private string BuildLabel(MiscAssignerArgs.SoftKeyFunctionMenuItem functionMenuItem)
        {
            switch (GetLabelKind(functionMenuItem))
            {
                case LabelKind.Plain:
                    return functionMenuItem.DisplayName;
                case LabelKind.WithContext:
                    return functionMenuItem.ContextDisplay + " " + functionMenuItem.DisplayName;
                case LabelKind.Fire:
                    return functionMenuItem.ContextDisplay + " Fire";
                case LabelKind.Event:
                    return functionMenuItem.ContextDisplay + " Event";
                case LabelKind.Effect:
                    return "FX: " + functionMenuItem.ContextDisplay + " " + functionMenuItem.DisplayName;
                default:
                    return "";
            }
        }
        private enum LabelKind
        {
            Plain,
            WithContext,
            Fire,
            Event,
            Effect
        }
        /// <summary>
        /// Example: with (Side, 10) mapped to "0" this returns "0"; an unmapped index 3 returns
        /// "3", formatted with the invariant culture.
        /// </summary>
        public string PrintSymbolAndTestStream(SoftKeyGroupId groupId, int index)
        {
            System.Tuple<SoftKeyGroupId, int> key = System.Tuple.Create(groupId, index);
            if (!handlerIDAndcancelInitialized.ContainsKey(key))
            {
                return index.ToString(CultureInfo.InvariantCulture);
            }
            return handlerIDAndcancelInitialized[key];
        }
        /// <summary>
        /// Calls FreeAddin on every listener of the group; the group must be active, because
        /// indexing the listener table with any other group throws.
        /// </summary>
        protected void RebuildMenuItemAndTestStream(SoftKeyGroupId groupId)
        {
            lock (nodeCountAndcancelInitialized)
            {
                foreach (NetworkHelperRegistryTree listener in nodeCountAndcancelInitialized[groupId])
                {
                    listener.FreeAddin();
                }
            }
        }
        /// <summary>
        /// Resets the group's listeners, then sends each stored function of the group again with
        /// its current label and with reapply set to true.
        /// </summary>
        protected void CloneNetworkAndTestStream(SoftKeyGroupId groupId)
        {
            int index;
            MiscAssignerArgs.SoftKeyFunctionMenuItem item;
            string label;
            GroupFilter filter = new GroupFilter();
            filter.GroupId = groupId;
            RebuildMenuItemAndTestStream(filter.GroupId);
            // The function lock is taken before the listener lock here; the other methods take
            // these two locks one after the other, never nested.
            lock (variableInitializedAndcancelInitialized)
            {
                foreach (var entry in containerTokenAndcancelInitialized.Where(filter.Matches))
                {
                    index = entry.Key.Item2;
                    item = entry.Value;
                    label = ChangeMethodAndTestStream(filter.GroupId, index, item);
                    lock (nodeCountAndcancelInitialized)
                    {
                        if (nodeCountAndcancelInitialized.ContainsKey(filter.GroupId))
                        {
                            foreach (NetworkHelperRegistryTree listener in nodeCountAndcancelInitialized[filter.GroupId])
                            {
                                listener.CloseNetwork(index, item.GetFunctionId(), true);
                                listener.ExitIcon(index, label, true);
                            }
                        }
                    }
                }
            }
        }
        private sealed class GroupFilter
        {
            public SoftKeyGroupId GroupId;
            public bool Matches(KeyValuePair<System.Tuple<SoftKeyGroupId, int>, MiscAssignerArgs.SoftKeyFunctionMenuItem> entry)
            {
                return entry.Key.Item1 == this.GroupId;
            }
        }
        /// <summary>
        /// A null name removes the custom name, so the label falls back to the one built from the
        /// assigned function; with no function assigned, the label is empty. Listeners receive only
        /// the new label, always with reapply set to true.
        /// </summary>
        public virtual void RenameFunctionSlot(SoftKeyGroupId groupId, int index, string newName)
        {
            System.Tuple<SoftKeyGroupId, int> key = System.Tuple.Create(groupId, index);
            MiscAssignerArgs.SoftKeyFunctionMenuItem item;
            lock (variableInitializedAndcancelInitialized)
            {
                if (newName != null)
                {
                    currentKeywordsAndcancelInitialized[key] = newName;
                }
                else
                {
                    currentKeywordsAndcancelInitialized.Remove(key);
                }
                containerTokenAndcancelInitialized.TryGetValue(key, out item);
            }
            variableMap = true;
            string label = ChangeMethodAndTestStream(groupId, index, item);
            lock (nodeCountAndcancelInitialized)
            {
                foreach (NetworkHelperRegistryTree listener in nodeCountAndcancelInitialized[groupId])
                {
                    listener.ExitIcon(index, label, true);
                }
            }
        }
        /// <summary>
        /// Adds the listener and replays the group's state, which also calls FreeAddin on listeners
        /// already registered; adding the same listener twice makes it receive every call twice.
        /// </summary>
        public void CloseTemplateAndTestStream(SoftKeyGroupId groupId, NetworkHelperRegistryTree listener)
        {
            lock (nodeCountAndcancelInitialized)
            {
                nodeCountAndcancelInitialized[groupId].Add(listener);
            }
            CloneNetworkAndTestStream(groupId);
        }
        /// <summary>
        /// A null item removes both the function and the custom name and sends a null function id;
        /// a non-null item keeps any existing custom name. The reapplyFunctions flag is passed to
        /// the listeners unchanged.
        /// </summary>
        public virtual void ReplaceFunction(SoftKeyGroupId groupId, int index, MiscAssignerArgs.SoftKeyFunctionMenuItem functionMenuItem, bool reapplyFunctions = true)
        {
            System.Tuple<SoftKeyGroupId, int> key;
            lock (variableInitializedAndcancelInitialized)
            {
                key = System.Tuple.Create(groupId, index);
                if (functionMenuItem != null)
                {
                    containerTokenAndcancelInitialized[key] = functionMenuItem;
                }
                else
                {
                    containerTokenAndcancelInitialized.Remove(key);
                    currentKeywordsAndcancelInitialized.Remove(key);
                }
            }
            variableMap = true;
            string label = ChangeMethodAndTestStream(groupId, index, functionMenuItem);
            lock (nodeCountAndcancelInitialized)
            {
                foreach (NetworkHelperRegistryTree listener in nodeCountAndcancelInitialized[groupId])
                {
                    if (functionMenuItem == null)
                    {
                        // Clear any functions for this softkey
                        listener.CloseNetwork(index, null, reapplyFunctions);
                    }
                    else
                    {
                        listener.CloseNetwork(index, functionMenuItem.GetFunctionId(), reapplyFunctions);
                    }
                    listener.ExitIcon(index, label, reapplyFunctions);
                }
            }
        }
        /// <summary>
        /// Key selector for the listener table; ToDictionary requires unique keys, and the group
        /// arrays hold no duplicates.
        /// </summary>
        private static SoftKeyGroupId SelectGroup(SoftKeyGroupId groupId)
        {
            return groupId;
        }
        /// <summary>
        /// Creates a new list for each group, so groups never share listeners.
        /// </summary>
        private static System.Collections.Generic.List<NetworkHelperRegistryTree> CreateListenerList(SoftKeyGroupId groupId)
        {
            return new System.Collections.Generic.List<NetworkHelperRegistryTree>();
        }
    }
}
