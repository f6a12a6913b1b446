/*
 * Keeps the latest crossfade settings snapshot from the server, together with the previous one,
 * and derives lookup data from it. Each call to SetNewDataArgs moves the current snapshot to
 * previous and rebuilds, under the shared lock, the set of regularities, the set of non-empty
 * sections and the visible path count for each regularity. The change flags and getters then
 * answer from those derived values. GetCrossFadeSettingsForFilterItem resolves one filter item
 * either to an exact entry or to the field-wise maximum of the visible entries.
 */
#nullable enable
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Holds the latest server data as well as a number of generated comparison data and the lock object itself.
    /// </summary>
    public class CrossfadeFilterServerDataCache
    {
        // lock this whole class by using it instances lock.

        private CrossfadeFilterValueEventArgs? m_CurrentArgs;
        /// <summary>
        /// Kept only so RegularityCountChanged can compare against the snapshot before the current
        /// one.
        /// </summary>
        private CrossfadeFilterValueEventArgs? m_PreviousArgs;

        /// <summary>
        /// Replaced by a new set on each rebuild rather than cleared, so a list returned earlier by
        /// AllRegularities is unaffected.
        /// </summary>
        private HashSet<AssignerRegularity> m_allRegularities = new();
        private readonly HashSet<AutoSection> m_allAutoSections = new();
        /// <summary>
        /// Also replaced on each rebuild; the old dictionary is kept briefly by the rebuild to
        /// compute PathCountsChanged.
        /// </summary>
        private Dictionary<AssignerRegularity, int> m_CountForregularity = new();

        private readonly object m_Lock = new object();
        public object Lock => m_Lock;

        public CrossfadeFilterServerDataCache()
        {

        }

        public void SetNewDataArgs(CrossfadeFilterValueEventArgs args)
        {
            // The shift and the rebuild happen under one lock, so readers never see new args with
            // the old derived sets.
            lock (Lock)
            {
                m_PreviousArgs = m_CurrentArgs;
                m_CurrentArgs = args;
                BatchBuildEmulator();
            }
        }

        public bool RegularityCountChanged
        {
            get
            {
                lock (Lock)
                {
                    // With fewer than two snapshots received, the count is reported as changed.
                    if (m_PreviousArgs is null || m_CurrentArgs is null) return true;

                    // Only the number of regularity keys is compared, so swapping one regularity
                    // for another with the same total reports no change.
                    if (m_CurrentArgs.Settings.Count != m_PreviousArgs.Settings.Count) return true;

                    return false;
                }
            }
        }

        public CrossfadeFilterValueEventArgs? CurrentServerArgs
        {
            get
            {
                lock (Lock)
                {
                    return m_CurrentArgs;
                }
            }
        }

        public KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, CrossfadeSettings>>> GetKvpForRegularity(AssignerRegularity regularity)
        {
            // Returns the default pair when there are no args or the regularity is absent. The
            // lookup is a linear scan rather than a dictionary lookup.
            return CurrentServerArgs?.Settings?.FirstOrDefault(kvp => kvp.Key == regularity) ?? default;
        }

        /// <summary>
        /// Evaluates if the regularity is currently in the cache. (not necessarily has any settings)
        /// </summary>
        /// <param name="reg">The regularity</param>
        /// <returns>Is cached</returns>
        public bool CurrentArgsContainRegularity(AssignerRegularity reg)
        {
            lock (Lock)
            {
                return m_allRegularities.Contains(reg);
            }
        }

        /// <summary>
        /// Evaluates if the autosection is currently in the cache. (not necessarily has any settings)
        /// </summary>
        /// <param name="section">The autosection</param>
        /// <returns>Is cached</returns>
        public bool AutoSectionIsEnabled(AutoSection section)
        {
            lock (Lock)
            {
                return m_allAutoSections.Contains(section);
            }
        }

        public bool PathCountsChanged { get; private set; }

        public bool SectionCountChanged { get; private set; }

        /// <summary>
        /// Runs only from SetNewDataArgs, which already holds the lock.
        /// </summary>
        private void BatchBuildEmulator()
        {
            if (m_CurrentArgs is null) return;
            AutomationPathNamesStore.Instance.AddRegularities(m_CurrentArgs.Settings.Keys);
            m_allRegularities = m_CurrentArgs.Settings.Select(kvp => kvp.Key).ToHashSet();
            // Only the old count is kept, so SectionCountChanged detects a different number of
            // sections, not a different set.
            int oldAllSectionsCount = m_allAutoSections.Count;
            m_allAutoSections.Clear();

            var oldCountDict = m_CountForregularity;
            m_CountForregularity = new();
            foreach (var kvp in m_CurrentArgs.Settings)
            {
                var reg = kvp.Key;
                m_CountForregularity.Add(reg, 0);
                
                var regularsOfRegularity = PathNumMapViewer.TheViewer.GetVisibleRegulars(reg).ToHashSet();
                
                foreach (var dictKvp in kvp.Value)
                {
                    // Sections with no entries are left out of m_allAutoSections, and they do not
                    // touch the count.
                    if (dictKvp.Value.Count > 0)
                    {
                        m_allAutoSections.Add(dictKvp.Key);
                        int count = 0;
                        foreach (var valueKvp in dictKvp.Value)
                        {
                            if (regularsOfRegularity.Contains(valueKvp.Key)) count++;
                        }

                        // Each non-empty section assigns its own count, so the value left is that
                        // of the last non-empty section enumerated. A regularity with no non-empty
                        // section stays 0.
                        m_CountForregularity[reg] = count;
                    }
                }
            }
            
            SectionCountChanged = oldAllSectionsCount != m_allAutoSections.Count;
            
            bool countForAnyRegularityChanged = false;
            foreach (var reg in m_CountForregularity.Keys)
            {
                // Only regularities present in both the old and the new data are compared. With
                // old {A:2} and new {A:3, B:1} the flag is true; with old {A:2} and new {B:5} it
                // is false.
                if (oldCountDict.TryGetValue(reg, out var count))
                {
                    if (m_CountForregularity[reg] != count) countForAnyRegularityChanged = true;
                }
            }

            PathCountsChanged = countForAnyRegularityChanged;
        }

        public int GetPathCountForRegularity(AssignerRegularity regularity)
        {
            lock (Lock)
            {
                // An unknown regularity yields 0, the same as a known one with no visible paths.
                return m_CountForregularity.TryGetValue(regularity, out var count) ? count : 0;
            }
        }

        public IReadOnlyList<AssignerRegularity> AllRegularities()
        {
            lock (Lock)
            {
                // Returns a copy, so callers can enumerate it without holding the lock.
                return m_allRegularities.ToList();
            }
        }
        
        public IReadOnlyList<AutoSection> AllAutoSections()
        {
            lock (Lock)
            {
                return m_allAutoSections.ToList();
            }
        }
        
        public List<ItemAndSettings> GetItemAndSettingsListForFilterItemList(IReadOnlyList<FilterUpdateItem> items)
        {
            var list = new List<ItemAndSettings>();
            // The nested call takes the same lock again, which Monitor allows on the same thread.
            // The whole list is therefore built from one snapshot.
            lock (Lock)
            {
                foreach (var filterItem in items)
                {
                    // Items that resolve to no settings are skipped, so the result can be shorter
                    // than the input.
                    if (GetCrossFadeSettingsForFilterItem(filterItem) is { } settings)
                    {
                        list.Add(new ItemAndSettings(filterItem, settings));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Get the cross fade settings to use for a given item. <br/>
        /// If the item has no path/regular specified, the combined max settings of the visible paths will be returned.
        /// </summary>
        /// <param name="item">The filter update item</param>
        /// <returns>The cross fade settings</returns>
        public CrossfadeSettings? GetCrossFadeSettingsForFilterItem(FilterUpdateItem item)
        {
            CrossfadeSettings? retVal = null;
            lock (Lock)
            {
                if (m_CurrentArgs is not null && m_CurrentArgs.Settings.TryGetValue(item.Regularity, out var dict))
                {
                    if (dict.TryGetValue(item.Section, out var sectionDict))
                    {
                        double maxStartTime = 0.0;
                        double maxDuration = 0.0;
                        double maxSwitchTime = 0.0;
                        // With an explicit raw regular, only an exact match is returned. If it is
                        // missing the result is null, with no fallback to the maximum.
                        if (item.RawRegular.HasValue)
                        {
                            if (sectionDict.TryGetValue(item.RawRegular.Value, out var rawRegularSettings))
                            {
                                return rawRegularSettings;
                            }
                        }
                        else
                        {
                            bool computedSettings = false;
                            foreach (var numSettingsKVP in sectionDict)
                            {
                                // A display number of -1 marks an entry that is left out of the
                                // maximum.
                                if (PathNumMapViewModel.Instance.GetDisplayNumber(item.Regularity, numSettingsKVP.Key) != -1)
                                {
                                    computedSettings = true;
                                    // Each field is maximised on its own, so the result may match
                                    // no single entry. Entries (1, 2, 0.5) and (3, 1, 0.2) give
                                    // (3, 2, 0.5). Because the maxima start at 0.0, negative
                                    // values come out as 0.
                                    if (numSettingsKVP.Value.StartTime > maxStartTime) maxStartTime = numSettingsKVP.Value.StartTime;
                                    if (numSettingsKVP.Value.Duration > maxDuration) maxDuration = numSettingsKVP.Value.Duration;
                                    if (numSettingsKVP.Value.SwitchAt > maxSwitchTime) maxSwitchTime = numSettingsKVP.Value.SwitchAt;
                                }
                            }

                            // When no entry is visible the result stays null, not an all-zero
                            // setting.
                            if (computedSettings)
                            {
                                retVal = new CrossfadeSettings()
                                {
                                    StartTime = maxStartTime,
                                    Duration = maxDuration,
                                    SwitchAt = maxSwitchTime
                                };
                            }
                        }
                        
                    }
                }
            }
            return retVal;
        }
    }
}
