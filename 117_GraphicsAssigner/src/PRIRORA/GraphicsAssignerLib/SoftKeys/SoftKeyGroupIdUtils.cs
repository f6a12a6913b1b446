namespace PRIRORA.GraphicsAssignerLib.SoftKeys
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// A series of helper functions to do with SoftKeyGroupIds
    /// </summary>
    public static class SoftKeyGroupIdUtils
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SoftKeyGroupIdUtils", SourceLevels.Information);

        /// <summary>
        /// The display names of the groups.
        /// </summary>
        private static readonly Dictionary<SoftKeyGroupId, string> groupNames = new Dictionary<SoftKeyGroupId, string>
            {
                { SoftKeyGroupId.Menu, "MenuKeypad" },
                { SoftKeyGroupId.MuteUser, "MuteUserKeys" },
                { SoftKeyGroupId.ChannelViewUserKeys, "ChannelViewUserKeys" },
                { SoftKeyGroupId.ControlUser, "ControlUserKeys" },
                { SoftKeyGroupId.MasterUser, "MasterUserKeys" },
                { SoftKeyGroupId.SmallScreen, "SmallScreen" },
                { SoftKeyGroupId.Ts300UserA, "Ts300UserA" },
                { SoftKeyGroupId.Ts300UserB, "Ts300UserB" },
                { SoftKeyGroupId.Ts300UserC, "Ts300UserC" }
            };

        /// <summary>
        /// The number of soft keys in each valid group.
        /// </summary>
        private static readonly Dictionary<SoftKeyGroupId, int> softKeyCounts = new Dictionary<SoftKeyGroupId, int>
            {
                { SoftKeyGroupId.MuteUser, 10 }, // 10 keys
                { SoftKeyGroupId.Menu, 12 }, // 12 keys
                { SoftKeyGroupId.ChannelViewUserKeys, 16 }, // 16 keys
            };

        /// <summary>
        /// The soft key indices that differ from their configuration index.
        /// </summary>
        private static readonly Dictionary<Tuple<SoftKeyGroupId, int>, int> indexOverrides = new Dictionary<Tuple<SoftKeyGroupId, int>, int>();

        /// <summary>
        /// The display names that differ from the soft key index.
        /// </summary>
        private static readonly Dictionary<Tuple<SoftKeyGroupId, int>, string> displayNameOverrides = new Dictionary<Tuple<SoftKeyGroupId, int>, string>();

        /// <summary>
        /// Initializes static members of the <see cref="SoftKeyGroupIdUtils"/> type.
        /// </summary>
        static SoftKeyGroupIdUtils()
        {
            // Runs after the field initializers above, so softKeyCounts is already filled when
            // ApplyAmendments checks it for MenuKeypad.
            ApplyAmendments();
        }

        /// <summary>
        /// Gets the valid soft key groups
        /// </summary>
        public static SoftKeyGroupId[] ValidSoftKeyGroups
        {
            get
            {
                // Only groups with a key count are valid, so names-only groups such as SmallScreen
                // or Ts300UserA are left out. A new array is built on every call, so callers may
                // change it freely.
                return softKeyCounts.Keys.ToArray();
            }
        }

        /// <summary>
        /// Gets an enumerable of SoftKeyGroupIds and how many keys in that group with default
        /// values
        /// </summary>
        public static IEnumerable<KeyValuePair<SoftKeyGroupId, int>> SoftKeyGroupCountEnumerable
        {
            get
            {
                // Returns the live dictionary as an enumerable; a caller that casts it back could
                // change the counts for everyone.
                return softKeyCounts;
            }
        }

        /// <summary>
        /// Gets a dictionary mapping the soft key group to a list of default soft key indices
        /// </summary>
        public static Dictionary<SoftKeyGroupId, List<int>> SoftKeySlotIndices
        {
            get
            {
                // Slots are numbered from 1, so a group of 12 keys gives 1..12. A new set of lists
                // is built on every call.
                return SoftKeyGroupCountEnumerable.ToDictionary(pair => pair.Key, pair => Enumerable.Range(1, pair.Value).ToList());
            }
        }

        /// <summary>
        /// Get a display name for the given group
        /// </summary>
        /// <param name="group">the soft key group to get the name for</param>
        /// <returns>the name of the group</returns>
        public static string GetGroupName(SoftKeyGroupId group)
        {
            // Throws KeyNotFoundException for a group that has no entry in groupNames.
            return groupNames[group];
        }

        /// <summary>
        /// give the number of soft keys for a group
        /// </summary>
        /// <param name="groupId">the group in question</param>
        /// <returns>the number of soft keys in that group</returns>
        public static int NumberOfSoftKeys(SoftKeyGroupId groupId)
        {
            int count;
            // An unknown group is only traced, not thrown, and the method then returns 0, so
            // callers see an empty group.
            if (!softKeyCounts.TryGetValue(groupId, out count))
            {
                // Every group should have a count in the dictionary
                trace.TraceEvent(TraceEventType.Error, 0, "Unable to locate the number of soft keys for the group: {0}", groupId);
            }

            return count;
        }

        /// <summary>
        /// Get the default index for the given button
        /// </summary>
        /// <param name="group">the soft key group the button lives in</param>
        /// <param name="configurationIndex">the configuration index of the button</param>
        /// <returns>the index for the given button</returns>
        public static int GetSoftKeyIndexForConfigurationIndex(SoftKeyGroupId group, int configurationIndex)
        {
            Tuple<SoftKeyGroupId, int> groupSlot = Tuple.Create(group, configurationIndex);
            // With no override the configuration index is returned unchanged, e.g. MenuKeypad 3
            // gives 3.
            if (indexOverrides.ContainsKey(groupSlot))
            {
                return indexOverrides[groupSlot];
            }

            return configurationIndex;
        }

        /// <summary>
        /// Gets the display name for the given group/index
        /// </summary>
        /// <param name="group">the soft key group we want the index for</param>
        /// <param name="index">the soft key group we want</param>
        /// <returns>the display name for the given group/index</returns>
        public static string GetDisplayNameForIndex(SoftKeyGroupId group, int index)
        {
            Tuple<SoftKeyGroupId, int> groupIdentifier = Tuple.Create(group, index);
            if (!displayNameOverrides.ContainsKey(groupIdentifier))
            {
                // With no override the label is the index as invariant-culture digits, e.g. 7
                // gives "7".
                return index.ToString(CultureInfo.InvariantCulture);
            }

            return displayNameOverrides[groupIdentifier];
        }

        /// <summary>
        /// Make all amendments for a specific group, ignore the rest
        /// </summary>
        private static void ApplyAmendments()
        {
            if (ValidSoftKeyGroups.Contains(SoftKeyGroupId.Menu))
            {
                // MenuKeypad configuration index 10 maps to soft key 11, which is then labelled
                // "0" below, so both maps must change together. No entry maps onto index 10 here,
                // so on MenuKeypad the default lookup never yields 10.
                indexOverrides[Tuple.Create(SoftKeyGroupId.Menu, 10)] = 11;
                displayNameOverrides[Tuple.Create(SoftKeyGroupId.Menu, 11)] = "0";
            }
        }
    }
}
