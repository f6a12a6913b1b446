/*
 * Keeps the server's access levels, keyed by Guid, together with two maps from surface slot number
 * to the level each slot uses: a local map that goes to XML, and a remote map that
 * OnXmlDeserialization refills with the Default level. InitialiseDefaults sets up a fresh
 * configuration and CreateFromOldFormat converts an older AccessControlConfig, and both finish by
 * filling the remote slots. The slot maps hold the same AccessControlDetail objects as the level
 * dictionary, so methods that replace a level object also re-point the slots that used it.
 * levelsSync guards the level dictionary, and wherever it is nested with a mapping lock it is
 * taken first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AccessControlArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.AccessControl
{
    public class AccessControlConfiguration : FileSerializableObject<AccessControlConfiguration>, IXmlDeserializationCallback
    {
        readonly object levelsSync = new object();
        readonly object localMappingSync = new object();
        /// <summary>
        /// Per-name counters for GetUniqueName while an old configuration is imported;
        /// CreateFromOldFormat clears them at the end.
        /// </summary>
        readonly Dictionary<string, int> nameCounts = new Dictionary<string, int>();
        const string BlankName = "Blank";
        static readonly SeverityTraceSource trace = new SeverityTraceSource("AccessControlConfiguration");

        public const int CurrentVersion = 1;

        int version;
        SerializableDictionary<Guid, AccessControlDetail> accessControlLevels;
        SerializableDictionary<int, AccessControlDetail> localCurrentMappedAccessLevels;
        Dictionary<int, AccessControlDetail> remoteCurrentMappedAccessLevels;

        readonly object remoteMappingSync = new object();

        /// <summary>
        /// Starts with empty levels and maps. InitialiseDefaults, CreateFromOldFormat and XML load
        /// fill them with Add, so they expect these collections to be empty.
        /// </summary>
        public AccessControlConfiguration()
        {
            AccessControlLevels = new SerializableDictionary<Guid, AccessControlDetail>();
            LocalCurrentMappedAccessLevels = new SerializableDictionary<int, AccessControlDetail>();
            RemoteCurrentMappedAccessLevels = new Dictionary<int, AccessControlDetail>();
            Version = CurrentVersion;
        }

        public int Version { get => version; set => version = value; }

        public SerializableDictionary<Guid, AccessControlDetail> AccessControlLevels { get => accessControlLevels; set => accessControlLevels = value; }

        public SerializableDictionary<int, AccessControlDetail> LocalCurrentMappedAccessLevels
        {
            get => localCurrentMappedAccessLevels;
            set => localCurrentMappedAccessLevels = value;
        }

        /// <summary>
        /// Kept out of XML, so saved files carry only local slots. The map is empty after
        /// construction and EnsureRemoteMappings fills it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<int, AccessControlDetail> RemoteCurrentMappedAccessLevels
        {
            get => remoteCurrentMappedAccessLevels;
            set => remoteCurrentMappedAccessLevels = value;
        }

        /// <summary>
        /// Exposes each level as its AccessControlValues, in the dictionary's enumeration order.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IEnumerable<AccessControlLevelValues> AccessControlLevelValues
        {
            get
            {
                lock (levelsSync)
                {
                    return AccessControlLevels.Values.Select(level => level.AccessControlValues);
                }
            }
        }

        /// <summary>
        /// Brings the Admin level in line with the full set from GetAccessLevelFeatures("Admin").
        /// It is rebuilt when it is missing, lacks any of those features or has any feature turned
        /// off. Its password is carried over, and is empty when Admin did not exist. Returns true
        /// when it rebuilt the level, so callers know the configuration changed.
        /// </summary>
        public bool EnsureAdminHasAllFeaturesEnabled()
        { // This should help minimise the risk of locking the owner out of the server
            var shouldChange = false;
            var adminPassword = string.Empty;
            lock (levelsSync)
            {
                var levelFeatures = AccessControlFeatures.GetAccessLevelFeatures("Admin");
                if (AccessControlLevels.TryGetValue(AccessControlFeatures.AdminId, out var adminAccessLevel))
                {
                    // For example, Admin storing any feature set to false, or the canonical list
                    // holding a feature Admin does not store, triggers a rebuild. Extra stored
                    // features that are all true do not.
                    if (levelFeatures.Keys.Any(feature => !adminAccessLevel.Features.ContainsKey(feature))
                        || adminAccessLevel.Features.Any(feature => !feature.Value))
                    {
                        shouldChange = true;
                    }

                    if (shouldChange)
                    {
                        adminPassword = adminAccessLevel.Password;
                        // Removed so the Add below can put the rebuilt level under the same
                        // AdminId key.
                        AccessControlLevels.Remove(AccessControlFeatures.AdminId);
                    }
                }
                else
                {
                    shouldChange = true;
                }

                if (shouldChange)
                {
                    var newAccessLevel = new AccessControlDetail(AccessControlFeatures.AdminId,
                        "Admin", adminPassword, levelFeatures);
                    AccessControlLevels.Add(AccessControlFeatures.AdminId, newAccessLevel);
                    // Slots still point at the old Admin object, so each slot whose level id is
                    // AdminId is re-pointed to the new one. The loop reads keys from the minimum
                    // slot number up to Count, so it expects slot numbers to run without gaps.
                    lock (localMappingSync)
                    {
                        for (var index = AssignerRegularityHelper.Min(AssignerRegularity.PerLocalAutomatedSurface);
                             index <= LocalCurrentMappedAccessLevels.Count;
                             index++)
                        {
                            if (LocalCurrentMappedAccessLevels[index].Id == AccessControlFeatures.AdminId)
                            {
                                LocalCurrentMappedAccessLevels[index] = newAccessLevel;
                            }
                        }
                    }

                    lock (remoteMappingSync)
                    {
                        for (int index = AssignerRegularityHelper.Min(AssignerRegularity.PerRemoteAutomatedSurface);
                             index <= RemoteCurrentMappedAccessLevels.Count;
                             index++)
                        {
                            if (RemoteCurrentMappedAccessLevels[index].Id == AccessControlFeatures.AdminId)
                            {
                                RemoteCurrentMappedAccessLevels[index] = newAccessLevel;
                            }
                        }
                    }
                }
            }

            return shouldChange;
        }

        /// <summary>
        /// Puts Admin first and Default second in AccessControlLevels and keeps the other levels in
        /// their enumeration order. Returns true only when it rebuilt the dictionary. Fewer than
        /// two levels, an order that already matches, or a missing Admin or Default (the caught
        /// KeyNotFoundException) all return false and leave the dictionary as it was. For example,
        /// keys Default, X, Admin become Admin, Default, X.
        /// </summary>
        public bool EnsureFixedLevelsAreInOrder()
        {
            lock (levelsSync)
            {
                if (AccessControlLevels.Count < 2)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "Insufficient number of access levels in the dictionary");
                    return false;
                }

                // Looks at the first two entries in the dictionary's enumeration order.
                if (AccessControlLevels.ElementAt(0).Key == AccessControlFeatures.AdminId)
                {
                    if (AccessControlLevels.ElementAt(1).Key == AccessControlFeatures.DefaultId)
                    { // We don't need to do anything as we managed a complete match.
                        return false;
                    }
                }

                try
                {
                    var orderedLevels = new SerializableDictionary<Guid, AccessControlDetail>(AccessControlLevels.Count);
                    AccessControlDetail mandatoryEntry1 = AccessControlLevels[AccessControlFeatures.AdminId];
                    orderedLevels.Add(mandatoryEntry1.Id, mandatoryEntry1);
                    AccessControlDetail mandatoryEntry2 = AccessControlLevels[AccessControlFeatures.DefaultId];
                    orderedLevels.Add(mandatoryEntry2.Id, mandatoryEntry2);
                    foreach (var item in AccessControlLevels)
                    {
                        if (item.Key == AccessControlFeatures.AdminId || item.Key == AccessControlFeatures.DefaultId)
                        {
                            continue;
                        }

                        orderedLevels.Add(item.Key, item.Value);
                    }

                    // Copied into a fresh dictionary. The slot maps still hold the same detail
                    // objects, so they need no update.
                    AccessControlLevels = new SerializableDictionary<Guid, AccessControlDetail>(orderedLevels);
                }
                catch (KeyNotFoundException exception)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unable to reset to correct column order - " + exception.Message);
                    return false;
                }

                return true;
            }
        }

        public void OnXmlDeserialization(object serializer)
        {
            EnsureRemoteMappings();
        }

        /// <summary>
        /// Converts an older AccessControlConfig. Each descriptor becomes a level with a unique
        /// name and its enabled features. The per-surface Guid array becomes local slots 1, 2, ...,
        /// numbered as array index plus one. Levels named Admin and Default take the fixed AdminId
        /// and DefaultId, levels whose ids clash with those fixed ids move to new Guids, and slot
        /// entries are translated through the same renames.
        /// </summary>
        public void CreateFromOldFormat(AccessControlConfig accessControlConfig)
        {
            var adminId = Guid.Empty;
            var defaultId = Guid.Empty;
            var additionalIdMap = new List<Tuple<Guid, Guid>>();

            lock (levelsSync)
            {
                // ToDictionary throws ArgumentException if two descriptors share an Id.
                var nameMap = accessControlConfig.AccessLevelDescriptors
                    .ToDictionary(descriptor => descriptor.Id, descriptor => descriptor.Name);
                foreach (AccessLevelDescriptor level in accessControlConfig.AccessLevelDescriptors)
                {
                    var newName = GetUniqueName(level.Name, level.Id, nameMap);

                    var accessControlDetail = new AccessControlDetail(level.Id, newName, level.Password);
                    foreach (AccessControlledFeature feature in level.EnabledAccessControlledFeatures)
                    {
                        accessControlDetail.SetFeatureEnabled(feature);
                    }

                    // A descriptor that already holds AdminId or DefaultId but has another name
                    // gets a new Guid. This frees the fixed id for the level that carries the
                    // matching name. The old-to-new pair is kept for the slot translation below.
                    if ((level.Id == AccessControlFeatures.AdminId && !newName.Equals("Admin"))
                        || (level.Id == AccessControlFeatures.DefaultId && !newName.Equals("Default")))
                    {
                        var oldId = level.Id;
                        accessControlDetail.Id = Guid.NewGuid();
                        additionalIdMap.Add(new Tuple<Guid, Guid>(oldId, accessControlDetail.Id));
                    }

                    // The name decides the fixed id: a level named exactly Admin takes AdminId
                    // whatever its old id was, and that old id is remembered so slots pointing at
                    // it follow. With duplicate names, GetUniqueName leaves only the first plain,
                    // e.g. Admin then Admin_1, so only one level takes each fixed id.
                    if (newName.Equals("Admin"))
                    {
                        adminId = level.Id;
                        accessControlDetail.Id = AccessControlFeatures.AdminId;
                    }
                    else
                    {
                        if (newName.Equals("Default"))
                        {
                            defaultId = level.Id;
                            accessControlDetail.Id = AccessControlFeatures.DefaultId;
                        }
                    }

                    AccessControlLevels.Add(accessControlDetail.Id, accessControlDetail);
                }

                for (int index = 0; index < accessControlConfig.FppToAccessLevelMapping.Length; index++)
                {
                    // Each slot's old Guid becomes its new id: the old Admin id maps to AdminId,
                    // the old Default id to DefaultId, and renamed ids go through additionalIdMap.
                    // Any other id is used as is.
                    var guidFromMapping = accessControlConfig.FppToAccessLevelMapping[index];

                    if (guidFromMapping == adminId)
                    {
                        guidFromMapping = AccessControlFeatures.AdminId;
                    }
                    else
                    {
                        if (guidFromMapping == defaultId)
                        {
                            guidFromMapping = AccessControlFeatures.DefaultId;
                        }
                        else
                        {
                            if (additionalIdMap.Count > 0)
                            {
                                foreach (var idMap in additionalIdMap)
                                {
                                    if (guidFromMapping == idMap.Item1)
                                    {
                                        guidFromMapping = idMap.Item2;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // A slot whose id names no imported level is skipped, so that slot number is
                    // absent from the local map.
                    if (AccessControlLevels.TryGetValue(guidFromMapping, out var accessControlDetail))
                    {
                        lock (localMappingSync)
                        {
                            LocalCurrentMappedAccessLevels.Add(index + 1, accessControlDetail);
                        }
                    }
                }
            }

            // The old format has no remote slots, so every remote slot starts on Default.
            EnsureRemoteMappings();
            if (trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
            {
                DumpAccessLevels();
            }

            // Reset so a later import numbers duplicate names from zero again.
            nameCounts.Clear();
        }

        /// <summary>
        /// Re-points an existing local slot to a known level. An unknown slot number or level id is
        /// ignored without error, so this never adds slots.
        /// </summary>
        public void SetLocalMappedAccessLevel(int fppIndex, Guid levelId)
        {
            lock (localMappingSync)
            {
                if (LocalCurrentMappedAccessLevels.ContainsKey(fppIndex) && AccessControlLevels.ContainsKey(levelId))
                {
                    LocalCurrentMappedAccessLevels[fppIndex] = AccessControlLevels[levelId];
                }
            }
        }

        /// <summary>
        /// Same rule as SetLocalMappedAccessLevel, applied to the remote map.
        /// </summary>
        public void SetRemoteMappedAccessLevel(int remoteFppIndex, Guid levelId)
        {
            lock (remoteMappingSync)
            {
                if (RemoteCurrentMappedAccessLevels.ContainsKey(remoteFppIndex) && AccessControlLevels.ContainsKey(levelId))
                {
                    RemoteCurrentMappedAccessLevels[remoteFppIndex] = AccessControlLevels[levelId];
                }
            }
        }

        /// <summary>
        /// Builds a fresh configuration with four levels. Admin and Default get their fixed ids and
        /// empty passwords. Senior Operator and Operator get new Guids and non-empty preset
        /// passwords. Each level takes the feature set GetAccessLevelFeatures gives for its name,
        /// and every local slot from the minimum to the maximum surface number starts on Default.
        /// Add throws if any key already exists, so this needs an empty configuration.
        /// </summary>
        public void InitialiseDefaults()
        {
            lock (levelsSync)
            {
                var adminLevel = new AccessControlDetail(AccessControlFeatures.AdminId, "Admin", string.Empty,
                    AccessControlFeatures.GetAccessLevelFeatures("Admin"));
                AccessControlLevels.Add(AccessControlFeatures.AdminId, adminLevel);

                var defaultLevel = new AccessControlDetail(AccessControlFeatures.DefaultId, "Default", string.Empty,
                    AccessControlFeatures.GetAccessLevelFeatures("Default"));
                AccessControlLevels.Add(AccessControlFeatures.DefaultId, defaultLevel);

                var seniorOperatorLevel = new AccessControlDetail(Guid.NewGuid(), "Senior Operator", "SO",
                    AccessControlFeatures.GetAccessLevelFeatures("Senior Operator"));
                AccessControlLevels.Add(seniorOperatorLevel.Id, seniorOperatorLevel);

                var operatorLevel = new AccessControlDetail(Guid.NewGuid(), "Operator", "O",
                    AccessControlFeatures.GetAccessLevelFeatures("Operator"));
                AccessControlLevels.Add(operatorLevel.Id, operatorLevel);

                lock (localMappingSync)
                {
                    for (int index = AssignerRegularityHelper.Min(AssignerRegularity.PerLocalAutomatedSurface); index <= AssignerRegularityHelper.Max(AssignerRegularity.PerLocalAutomatedSurface); index++)
                    {
                        LocalCurrentMappedAccessLevels.Add(index, defaultLevel);
                    }
                }
            }

            EnsureRemoteMappings();
        }

        /// <summary>
        /// Replaces the whole level set with the supplied values. Each level is rebuilt with every
        /// feature in AllAccessLevelFeatures set as the values report, so features outside that
        /// list are dropped. Duplicate ids make Add throw before any slot is touched. Slots keep
        /// their level by id and now point at the new object.
        /// </summary>
        public void UpdateAccessLevels(List<AccessControlLevelValues> accessControlLevels)
        {
            lock (levelsSync)
            {
                var newAccessControlLevels = new SerializableDictionary<Guid, AccessControlDetail>();
                foreach (var level in accessControlLevels)
                {
                    var accessControlDetail = new AccessControlDetail(level.Id, level.Name, level.Password);
                    foreach (var feature in AccessControlFeatures.AllAccessLevelFeatures)
                    {
                        accessControlDetail.UpdateFeature(feature.Key, level.IsFeatureEnabled(feature.Key));
                    }
                    newAccessControlLevels.Add(accessControlDetail.Id, accessControlDetail);
                }

                lock (localMappingSync)
                {
                    for (int index = AssignerRegularityHelper.Min(AssignerRegularity.PerLocalAutomatedSurface); index <= LocalCurrentMappedAccessLevels.Count; index++)
                    {
                        // A slot whose level is missing from the new list falls back to Default;
                        // for example, slot 3 on level X becomes Default if X is gone. The list
                        // must then contain DefaultId, or the indexer throws KeyNotFoundException.
                        if (newAccessControlLevels.TryGetValue(LocalCurrentMappedAccessLevels[index].Id, out var detail))
                        {
                            LocalCurrentMappedAccessLevels[index] = detail;
                        }
                        else
                        {
                            LocalCurrentMappedAccessLevels[index] = newAccessControlLevels[AccessControlFeatures.DefaultId];
                        }
                    }
                }

                lock (remoteMappingSync)
                {
                    for (int index = AssignerRegularityHelper.Min(AssignerRegularity.PerRemoteAutomatedSurface); index <= RemoteCurrentMappedAccessLevels.Count; index++)
                    {
                        if (newAccessControlLevels.TryGetValue(RemoteCurrentMappedAccessLevels[index].Id, out var detail))
                        {
                            RemoteCurrentMappedAccessLevels[index] = detail;
                        }
                        else
                        {
                            RemoteCurrentMappedAccessLevels[index] = newAccessControlLevels[AccessControlFeatures.DefaultId];
                        }
                    }

                    // The new set becomes current only after both slot maps point into it.
                    AccessControlLevels = newAccessControlLevels;
                }
            }
        }

        /// <summary>
        /// Puts one remote slot back on Default, creating the Default level first if it is missing.
        /// Slot numbers outside the map are ignored.
        /// </summary>
        public void ResetRemoteMapping(int slotNumber)
        {
            lock (levelsSync)
            lock (remoteMappingSync)
            {
                // Only slots 1 to Count, the remote slots EnsureRemoteMappings makes, pass this check.
                if (slotNumber > 0 && slotNumber <= RemoteCurrentMappedAccessLevels.Count)
                {
                    if (!AccessControlLevels.TryGetValue(AccessControlFeatures.DefaultId, out AccessControlDetail defaultLevel))
                    {
                        defaultLevel = new AccessControlDetail(AccessControlFeatures.DefaultId,
    "Default", string.Empty,
    AccessControlFeatures.GetAccessLevelFeatures("Default"));
                        AccessControlLevels.Add(AccessControlFeatures.DefaultId, defaultLevel);
                    }
                    RemoteCurrentMappedAccessLevels[slotNumber] = defaultLevel;
                }
            }
        }

        /// <summary>
        /// Gives every remote slot, from the minimum to the maximum remote surface number, the
        /// Default level, adding Default to the levels first if needed. Slots are added, not
        /// assigned, so the remote map must be empty; a second call on a filled map throws
        /// ArgumentException.
        /// </summary>
        void EnsureRemoteMappings()
        {
            lock (levelsSync)
            {
                if (!AccessControlLevels.TryGetValue(AccessControlFeatures.DefaultId, out AccessControlDetail defaultLevel))
                {
                    defaultLevel = new AccessControlDetail(AccessControlFeatures.DefaultId,
                        "Default", string.Empty,
                        AccessControlFeatures.GetAccessLevelFeatures("Default"));
                    AccessControlLevels.Add(AccessControlFeatures.DefaultId, defaultLevel);
                }

                lock (remoteMappingSync)
                {
                    for (int index = AssignerRegularityHelper.Min(AssignerRegularity.PerRemoteAutomatedSurface); index <= AssignerRegularityHelper.Max(AssignerRegularity.PerRemoteAutomatedSurface); index++)
                    {
                        RemoteCurrentMappedAccessLevels.Add(index, defaultLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a new name using the provided root name if it is not already taken by another access level
        /// Appends a sequence number to the end of root name if it is already taken, starting at 1 for the second
        /// ex: If there's already an access level called 'menswear' when you call it with menswear the return value
        ///     would be:  menswear_1
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="nameMap"></param>
        /// <returns></returns>
        string GetUniqueName(
            string name,
            Guid id,
            IDictionary<Guid, string> nameMap)
        {
            // avoid string.Empty
            string newName = string.IsNullOrWhiteSpace(name) ? BlankName : name;

            // determine if a duplicate of name exists
            if (nameMap.Where(pair => pair.Value.Equals(newName))
                .Any(pair => !pair.Key.Equals(id)))
            {
                // we have a another acl with this name
                var count = GetNameCount(newName);

                // only add if not first
                if (count > 0)
                    return $"{newName}_{count}";
            }

            return newName;
        }

        // This can only be called from a region that is already locked
        int GetNameCount(string name)
        {
            // The first time a name is seen it records 0 and returns 0, and each later call raises
            // and returns the count. A name met three times therefore yields 0, 1 and 2.
            if (nameCounts.TryGetValue(name, out var currentCount))
            {
                currentCount++;
                nameCounts[name] = currentCount;
            }
            else
            {
                nameCounts.Add(name, currentCount);
            }

            return currentCount;
        }

        /// <summary>
        /// Writes every level to the trace at Verbose level. CreateFromOldFormat calls it only when
        /// that level is enabled.
        /// </summary>
        void DumpAccessLevels()
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Dump of Access Control Levels");
            if (AccessControlLevels == null || AccessControlLevels.Count == 0)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "No access levels in the dictionary");
            }

            foreach (var accessControlDetail in AccessControlLevelValues)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, $"{accessControlDetail}");
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "End of dump of Access Control Levels");
        }
    }
}
