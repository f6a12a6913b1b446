/*
 * Keeps per-slot soft-key function replacements and slot renames in step with displays and with
 * the saved project. Each ReplaceFunction or RenameFunctionSlot call first updates the base
 * manager and then broadcasts the change through the tracker function that belongs to that group
 * and slot. The load, clear and refresh paths walk the stored maps and push the same broadcasts,
 * reading or swapping the maps under m_editedFunctionsLock. On save, both maps are copied into a
 * memento. On load, the manager accepts its own memento or, for the live family, an older tile
 * memento whose group IDs it converts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using GraphicsAssigner;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib.SoftKeys
{
    /// <summary>
    /// The most recently constructed instance becomes TheInstance.
    /// </summary>
    public class SoftKeyFunctionGroupManager : BaseSoftKeyFunctionGroupManager,
                                               IProjectItem
    {
        /// <summary>
        /// Written into each saved memento. CheckValidDataVersion accepts any stored major version
        /// up to this value.
        /// </summary>
        const int CurrentIProjectItemMajorVersion = 2;
        const int CurrentIProjectItemMinorVersion = 1;

        /// <summary>
        /// Serialized snapshot of both maps, keyed by (group, slot index). The constructor
        /// registers it for DataContract LZ4 serialization.
        /// </summary>
        [DataContract]
        public class SoftKeyFunctionGroupsMemento : ProjectMemento
        {
            [DataMember]
            public Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem> ReplacedFunctions { get; set; }

            [DataMember]
            public Dictionary<Tuple<SoftKeyGroupId, int>, string> RenamedFunctions { get; set; }
        }

        /// <summary>
        /// Appended to a group ID to name that group's tracker functions, one suffix for each kind
        /// of update.
        /// </summary>
        public const string SoftKeyReplacementTrackerNameSuffix = "_SoftKeysReplacementUpdate";
        public const string SoftKeyRenameTrackerNameSuffix = "_SoftKeysRenameUpdate";

        static SoftKeyFunctionGroupManager s_theSoftKeyFunctionGroupManager;

        /// <summary>
        /// Slot contents filled by AddDefaultFunction. Clear and loads of old mementos start from a
        /// copy of this map, so later edits leave the defaults unchanged.
        /// </summary>
        readonly Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem> m_defaultFunctions =
            new Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem>();

        /// <summary>
        /// Built once per instance: one tracker for every slot index of every valid group, so a
        /// group with slots 0 to 3 gets four trackers. Changes to slots outside this grid are not
        /// broadcast.
        /// </summary>
        readonly Dictionary<SoftKeyGroupId, Dictionary<int, SoftKeyReplacementTrackerAssignerFunction>>
            m_softKeyReplacementTrackerFunctions =
                SoftKeyGroupIdUtils.ValidSoftKeyGroups.ToDictionary(group => group,
                                                                    group =>
                                                                    SoftKeyGroupIdUtils.SoftKeySlotIndices[group]
                                                                        .ToDictionary(index => index,
                                                                                      index =>
                                                                                      new SoftKeyReplacementTrackerAssignerFunction
                                                                                          (group, index)));

        readonly Dictionary<SoftKeyGroupId, Dictionary<int, SoftKeyRenameTrackerAssignerFunction>>
            m_softKeyRenameTrackerFunctions =
                SoftKeyGroupIdUtils.ValidSoftKeyGroups.ToDictionary(group => group,
                                                                    group =>
                                                                    SoftKeyGroupIdUtils.SoftKeySlotIndices[group]
                                                                        .ToDictionary(index => index,
                                                                                      index =>
                                                                                      new SoftKeyRenameTrackerAssignerFunction
                                                                                          (group, index)));

        /// <summary>
        /// Registration with the project happens only when a client already exists; without one,
        /// the instance still becomes TheInstance but is not added as a project item. The tile
        /// memento type is registered as well, so legacy data can be deserialized.
        /// </summary>
        public SoftKeyFunctionGroupManager()
        {
            if (Singleton<Project>.Instance.Client != null)
            {
                Singleton<Project>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.DataContractLz4);

                Singleton<Project>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type>
                {
                    typeof (SoftKeyFunctionGroupsMemento),
                    typeof (FrontPanel.AssignerConfig.TilesSoftKeyFunctionGroupManager.TileSoftKeyFunctionGroupsMemento),
                });
            }

            s_theSoftKeyFunctionGroupManager = this;
        }

        /// <summary>
        /// Asserts that some instance has been constructed before returning it.
        /// </summary>
        public static SoftKeyFunctionGroupManager TheInstance
        {
            get
            {
                PriroraAssert.Assert(s_theSoftKeyFunctionGroupManager != null);

                return s_theSoftKeyFunctionGroupManager;
            }
        }

        static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource(@"SoftKeyFunctionGroupManager", SourceLevels.Information);

        /// <summary>
        /// Clears each stored replacement whose item is neither in functionMenuItems nor in the
        /// optional keep set. It re-sends every other stored replacement with reapply set,
        /// refreshing context labels on the way.
        /// </summary>
        public void RefreshFunctions(SoftKeyFunctionMenuItem[] functionMenuItems,
                                     Dictionary<Tuple<AssignerRegularity, int>, string> contextLabels,
                                     HashSet<SoftKeyFunctionMenuItem> functionMenuItemsNotToRemove = null)
        {
            // Kept items are re-sent only after the lock is released.
            var functionsToRedo = new Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem>();

            lock (m_editedFunctionsLock)
            {
                // ToArray copies the entries, so calls made inside the loop can change the map
                // without breaking the enumeration.
                foreach (var keyValuePair in m_replacedFunctions.ToArray())
                {
                    var key = keyValuePair.Key;
                    var funct = keyValuePair.Value;
                    // Example: items {A}, keep set {B}, and stored slots 0:A, 1:B, 2:C give this
                    // result: slot 2 is cleared, and slots 0 and 1 are re-sent. With a null keep
                    // set, slot 1 would be cleared too.
                    if (!functionMenuItems.Contains(funct) &&
                        ((functionMenuItemsNotToRemove == null) || !functionMenuItemsNotToRemove.Contains(funct)))
                    {
                        ReplaceFunction(key.Item1, key.Item2, null);
                    }
                    else
                    {
                        // Only items that show a path number or have no regularity set get their
                        // ContextDisplay recomputed. Other items keep their current label.
                        if (funct.IsDisplayNumber || (funct.Regularity == AssignerRegularity.NotSet)
                            || (funct.Regularity == AssignerRegularity.NotSet))
                        {
                            SoftKeyFunctionMenuItemExtensions.UpdateContextDisplay(funct, contextLabels);
                        }
                        functionsToRedo[key] = funct;
                    }
                }
            }

            foreach (KeyValuePair<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem> keyValuePair in functionsToRedo)
            {
                // Passes each kept item, with its refreshed label, back through the base manager
                // and on to its tracker.
                ReplaceFunction(keyValuePair.Key.Item1, keyValuePair.Key.Item2, keyValuePair.Value, true);
            }
        }

        /// <summary>
        /// A later call for the same group and slot overwrites the earlier default.
        /// </summary>
        public void AddDefaultFunction(SoftKeyGroupId group, int index, SoftKeyFunctionMenuItem functionMenuItem)
        {
            m_defaultFunctions[Tuple.Create(group, index)] = functionMenuItem;
        }

        /// <summary>
        /// The tracker broadcast follows the base update, so displays receive the change after the
        /// base manager has handled it.
        /// </summary>
        public override void ReplaceFunction(SoftKeyGroupId groupId, int index, SoftKeyFunctionMenuItem functionMenuItem,
                                             bool reapplyFunctions = true)
        {
            base.ReplaceFunction(groupId, index, functionMenuItem, reapplyFunctions);
            SendReplaceToTrackerFunction(groupId, index, functionMenuItem, reapplyFunctions);
        }

        public override void RenameFunctionSlot(SoftKeyGroupId groupId, int index, string newName)
        {
            base.RenameFunctionSlot(groupId, index, newName);
            SendRenameToTrackerFunction(groupId, index, newName);
        }

        /// <summary>
        /// Does nothing for a group or index without a tracker. The event carries the slot index,
        /// the item (null for a cleared slot) and the reapply flag.
        /// </summary>
        void SendReplaceToTrackerFunction(SoftKeyGroupId groupId, int index, SoftKeyFunctionMenuItem functionMenuItem, bool reapplyFunctions = true)
        {
            if (m_softKeyReplacementTrackerFunctions.ContainsKey(groupId) &&
                m_softKeyReplacementTrackerFunctions[groupId].ContainsKey(index))
            {
                m_softKeyReplacementTrackerFunctions[groupId][index].SendToDisplays(new SoftKeyReplaceFunctionValueEventArgs(index, functionMenuItem, reapplyFunctions));
            }
        }

        void SendRenameToTrackerFunction(SoftKeyGroupId groupId, int index, string newName)
        {
            if (m_softKeyRenameTrackerFunctions.ContainsKey(groupId) &&
                m_softKeyRenameTrackerFunctions[groupId].ContainsKey(index))
            {
                m_softKeyRenameTrackerFunctions[groupId][index].SendToDisplays(
                    new SoftKeyRenameFunctionSlotValueEventArgs(index, newName));
            }
        }

        /// <summary>
        /// Sends the stored state of every slot in a group to its trackers. TryGetValue leaves null
        /// for a slot missing from a map, so that slot is sent a null function or name.
        /// </summary>
        void UpdateAllTrackerFunctions(SoftKeyGroupId groupId)
        {
            foreach (int index in SoftKeyGroupIdUtils.SoftKeySlotIndices[groupId])
            {
                Tuple<SoftKeyGroupId, int> key = Tuple.Create(groupId, index);
                // Both lookups and both sends for a slot happen under one lock, so they see the
                // same pair of maps.
                lock (m_editedFunctionsLock)
                {
                    SoftKeyFunctionMenuItem function;
                    m_replacedFunctions.TryGetValue(key, out function);
                    SendReplaceToTrackerFunction(groupId, index, function);
                    string newName;
                    m_renamedFunctionSlot.TryGetValue(key, out newName);
                    SendRenameToTrackerFunction(groupId, index, newName);
                }
            }
        }

        /// <summary>
        /// The file name reuses this same string.
        /// </summary>
        string IProjectItem.Name()
        {
            return "TileSoftKeyFunctionGroups";
        }

        string IProjectItem.FileName()
        {
            return ((IProjectItem)this).Name();
        }

        int IProjectItem.DataMajorVersion()
        {
            return CurrentIProjectItemMajorVersion;
        }

        int IProjectItem.DataMinorVersion()
        {
            return CurrentIProjectItemMinorVersion;
        }

        bool IProjectItem.UnsavedData()
        {
            return m_unsavedData;
        }

        void IProjectItem.ClearUnsavedDataFlag()
        {
            m_unsavedData = false;
        }

        /// <summary>
        /// The copies are made under the lock, so later edits leave the memento unchanged. The menu
        /// items themselves are shared, not cloned. The current unsaved flag goes into the item
        /// memento.
        /// </summary>
        void IProjectItem.Save(out ProjectItemMemento itemMemento)
        {
            SoftKeyFunctionGroupsMemento memento;

            lock (m_editedFunctionsLock)
            {
                memento = new SoftKeyFunctionGroupsMemento
                {
                    ReplacedFunctions = new Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem>(m_replacedFunctions),
                    RenamedFunctions = new Dictionary<Tuple<SoftKeyGroupId, int>, string>(m_renamedFunctionSlot)
                };
            }

            IProjectItem idle = this;
            itemMemento = new ProjectItemMemento(memento, idle.Name(), idle.FileName(),
                                                 idle.DataMajorVersion(), idle.DataMinorVersion(), idle.UnsavedData());
        }

        /// <summary>
        /// A tile memento of version 1.3, or of any major version above 1, keeps its stored
        /// functions with converted group IDs. Version 1.2 or older falls back to the defaults.
        /// ToDictionary throws if two converted keys collide.
        /// </summary>
        Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem> GetLegacyReplacedFunctions(ProjectItemMemento itemMemento, FrontPanel.AssignerConfig.TilesSoftKeyFunctionGroupManager.TileSoftKeyFunctionGroupsMemento legacyLiveMemento)
        {
            Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem> replacedFunctions;
            if (itemMemento.MementoMajorVersion > 1 || itemMemento.MementoMinorVersion > 2)
            {
                replacedFunctions = legacyLiveMemento.FunctionGroups.ToDictionary(curKeyValuePair => new Tuple<SoftKeyGroupId, int>(FrontPanel.AssignerConfig.TilesSoftKeyFunctionGroupManager.ConvertLegacyToCurrentGroups(curKeyValuePair.Key.Item1), curKeyValuePair.Key.Item2), curKeyValuePair => curKeyValuePair.Value);
            }
            else
            {
                replacedFunctions = new Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem>(m_defaultFunctions);
            }

            return replacedFunctions;
        }

        Dictionary<Tuple<SoftKeyGroupId, int>, string> GetLegacyRenamedFunctions(ProjectItemMemento itemMemento, FrontPanel.AssignerConfig.TilesSoftKeyFunctionGroupManager.TileSoftKeyFunctionGroupsMemento legacyLiveMemento)
        {
            Dictionary<Tuple<SoftKeyGroupId, int>, string> renamedFunctions;
            // Renames are read from version 1.2 on, or from any major version above 1. A 1.1
            // memento yields no renames.
            if (itemMemento.MementoMajorVersion > 1 || itemMemento.MementoMinorVersion > 1)
            {
                renamedFunctions = legacyLiveMemento.RenamedFunctionSlots.ToDictionary(curKeyValuePair => new Tuple<SoftKeyGroupId, int>(FrontPanel.AssignerConfig.TilesSoftKeyFunctionGroupManager.ConvertLegacyToCurrentGroups(curKeyValuePair.Key.Item1), curKeyValuePair.Key.Item2), curKeyValuePair => curKeyValuePair.Value);
            }
            else
            {
                renamedFunctions = new Dictionary<Tuple<SoftKeyGroupId, int>, string>();
            }

            return renamedFunctions;
        }

        /// <summary>
        /// Replaces both maps from the memento, then re-broadcasts every valid group. A null
        /// memento inside the item throws NullReferenceException. An unrecognized memento type
        /// throws InvalidCastException.
        /// </summary>
        void IProjectItem.Load(ProjectItemMemento itemMemento)
        {
            // A missing item memento only logs a warning. The current maps are kept and still
            // re-broadcast below.
            if (itemMemento == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                                   "No project data for project item {0}", ((IProjectItem)this).Name());
            }
            else
            {
                if (itemMemento.Memento == null)
                {
                    throw new NullReferenceException(@"Memento is null.");
                }
                var newMemento = itemMemento.Memento as SoftKeyFunctionGroupsMemento;
                if (newMemento != null)
                {
                    lock (m_editedFunctionsLock)
                    {
                        // Copying means the manager and the memento do not share dictionaries.
                        m_replacedFunctions = new Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem>(newMemento.ReplacedFunctions);
                        m_renamedFunctionSlot = new Dictionary<Tuple<SoftKeyGroupId, int>, string>(newMemento.RenamedFunctions);
                    }
                }
                else if (Options.Options.IsLiveFamily &&
                         itemMemento.Memento as FrontPanel.AssignerConfig.TilesSoftKeyFunctionGroupManager.
                             TileSoftKeyFunctionGroupsMemento != null)
                {
                    // The legacy tile memento is accepted only for the live family. Outside it,
                    // the memento falls through to the InvalidCastException below.
                    var legacyLiveMemento =
                        itemMemento.Memento as
                        FrontPanel.AssignerConfig.TilesSoftKeyFunctionGroupManager.TileSoftKeyFunctionGroupsMemento;
                    lock (m_editedFunctionsLock)
                    {
                        m_replacedFunctions = GetLegacyReplacedFunctions(itemMemento, legacyLiveMemento);
                        m_renamedFunctionSlot = GetLegacyRenamedFunctions(itemMemento, legacyLiveMemento);
                    }
                }
                else
                {
                    throw new InvalidCastException(
                        string.Format(@"Memento is of type {0}, but expected {1}.",
                                      itemMemento.Memento.GetType(), typeof(SoftKeyFunctionGroupsMemento)));
                }
            }
            // Runs after every load path that does not throw, so each group is notified and its
            // trackers resend all slots.
            foreach (SoftKeyGroupId group in SoftKeyGroupIdUtils.ValidSoftKeyGroups)
            {
                NotifySoftKeyGroups(group);
                UpdateAllTrackerFunctions(group);
            }
        }

        void IProjectItem.WaitForLoadCompletion()
        {
        }

        /// <summary>
        /// Resets to a copy of the defaults with no renames, then re-broadcasts every group as Load
        /// does.
        /// </summary>
        void IProjectItem.Clear()
        {
            lock (m_editedFunctionsLock)
            {
                lock (m_editedFunctionsLock)
                {
                    m_replacedFunctions = new Dictionary<Tuple<SoftKeyGroupId, int>, SoftKeyFunctionMenuItem>(m_defaultFunctions);
                    m_renamedFunctionSlot = new Dictionary<Tuple<SoftKeyGroupId, int>, string>();
                }
            }

            foreach (SoftKeyGroupId group in SoftKeyGroupIdUtils.ValidSoftKeyGroups)
            {
                NotifySoftKeyGroups(group);
                UpdateAllTrackerFunctions(group);
            }
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        /// <summary>
        /// Only the major version is compared. With a current major of 2, stored versions 1 and 2
        /// pass and 3 fails. Minor versions are ignored.
        /// </summary>
        bool IProjectItem.CheckValidDataVersion(int dataMajorVer)
        {
            return (dataMajorVer <= ((IProjectItem)this).DataMajorVersion());
        }
    }
}
