/*
 * Tracks, separately for the Store and Recall filters, which devices, sections and per-device
 * automation ids are flagged as being edited, and answers queries about those flags. Single
 * toggles go through CloneOutline for sections and OrderMenu for ids, with id -1 routed to
 * ReduceAddin for a whole-device flag; a forced toggle also records or drops the item in
 * m_runDragIds or m_autoStoreIdRanges. When a per-filter bulk flag is on, a forced toggle first
 * runs ReplaceDomain or AddEditor. These pull the current data from the injected interface, toggle
 * every item not already recorded, publish through the interface and flip that bulk flag.
 * PrintOutline prunes the recorded ids of one device for both filters, and ReduceForm clears every
 * flag of one filter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;

namespace ViewModel
{
    /// <summary>
    /// Every map below is seeded with exactly Store and Recall, so passing any other filter value
    /// makes the dictionary indexers throw KeyNotFoundException.
    /// </summary>
    internal class ActionInfoReferenceToken
    {
        #region Constructor

        /// <summary>
        /// Callbacks supplied by the owner: a trace source for error logging, and a fetch of the
        /// current data whose Store maps each device to its sections and their automation ids. It
        /// also supplies a publish call made after each completed bulk toggle for the given filter.
        /// </summary>
        public interface ReferenceSettingsReferenceToken
        {
            SeverityTraceSource Trace { get; }
            SceneFilterValueEventArgs BatchBuildImageAndPublishLine();
            bool InsertClientAndPublishLine(AutomationStoreRecallFilterViewModelBase.FilterType filter);
        }
        
        /// <summary>
        /// The interface instance is kept for the object's lifetime and is used for logging and by
        /// every bulk method.
        /// </summary>
        public ActionInfoReferenceToken(ReferenceSettingsReferenceToken dbm)
        {
            m_dbm = dbm;
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// True when any whole-device, section or per-id flag of the filter is set, combining the
        /// checks of CleanClient and ListStream; failures are logged and rethrown, so callers still
        /// see the exception.
        /// </summary>
        public bool AllocateStore(AutomationStoreRecallFilterViewModelBase.FilterType filter)
        {
            try
            {
                // check the left column for any expanded columns
                return m_attachedCollapsed[filter].Values.Contains(true) // these are a subset of Store
                       || m_deviceCollapsed[filter].Values.Contains(true) // these are a subset of Store too
                       || m_endeditH[filter].Values.Any(perDeviceCollapsedStreams => perDeviceCollapsedStreams.Values.Any(isCollapsed => isCollapsed == true)); // selected stream is a part of Store, downloaded stream is a part of Recall
            }
            catch(Exception ex)
            {
                m_dbm.Trace.TraceEvent(TraceEventType.Error, 0,"AnyEdits failed because {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Same as AllocateStore without the per-id map: only whole-device and section flags count.
        /// </summary>
        public bool CleanClient(AutomationStoreRecallFilterViewModelBase.FilterType filter)
        {
            try
            {
                return m_attachedCollapsed[filter].Values.Contains(true) // these are a subset of Store
                       || m_deviceCollapsed[filter].Values.Contains(true); // these are a subset of Store too
            }
            catch (Exception ex)
            {
                m_dbm.Trace.TraceEvent(TraceEventType.Error, 0, "AnyColumnOrRowEdits failed because {0}", ex);
                throw;
            }
        }

       
        /// <summary>
        /// Only per-id flags count; a device whose ids were all reset by ReduceForm keeps its
        /// entry, but with every value false it adds nothing.
        /// </summary>
        public bool ListStream(AutomationStoreRecallFilterViewModelBase.FilterType filter)
        {
            try
            {
                return m_endeditH != null &&  m_endeditH[filter].Values.Any(perDeviceCollapsedStreams => perDeviceCollapsedStreams.Values.Contains(true)); // selected stream is a part of Store, downloaded stream is a part of Recall
            }
            catch (Exception ex)
            {
                m_dbm.Trace.TraceEvent(TraceEventType.Error, 0, "AnyExpandedRowEdits failed because {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Toggles the edit flag of one section and returns the new value. With force set, the
        /// section is also added to or removed from m_runDragIds to match, and if the filter's bulk
        /// section flag is on, ReplaceDomain runs first and the result is pinned to true instead of
        /// toggled.
        /// </summary>
        public bool CloneOutline(AutomationStoreRecallFilterViewModelBase.FilterType filter, AutoSection section, bool force = false)
        {
            var sectionCollapsedDic = m_deviceCollapsed[filter];
            // A missing section starts as false, so the first plain toggle turns it on.
            if (!sectionCollapsedDic.ContainsKey(section))
                sectionCollapsedDic.Add(section, false); // This shouldn't be needed but there are cases with backweards compatibility where it no longer sets up sections correctly when a new section should be added down the line...
            bool to_be_edited;
            // ReplaceDomain calls back into this method without force, so this branch cannot
            // recurse, and on success it flips the bulk flag so later forced calls toggle
            // normally. Example: flag on, section A false and unrecorded: ReplaceDomain toggles A
            // to true, this sets it true again, and A is recorded below.
            if (force && m_storeCopySpecialSectionExpanded[filter])
            {
                ReplaceDomain(filter);
                to_be_edited = true;
            }
            else
                to_be_edited = !sectionCollapsedDic[section];
            
            // The recorded list must follow the flag because ReplaceDomain skips every section in
            // m_runDragIds.
            if (force)
            {
                if (to_be_edited)
                {
                    if (!m_runDragIds[filter].Contains(section))
                        m_runDragIds[filter].Add(section);       
                }
                else
                {
                    if(m_runDragIds[filter].Contains(section))
                        m_runDragIds[filter].Remove(section);      
                }
            }
            return sectionCollapsedDic[section] = to_be_edited;
        }

        // This updates m_attachedCollapsed, m_endeditH, and m_autoStoreIdRanges all together so make sure you sync those properly
        public bool OrderMenu(AutomationStoreRecallFilterViewModelBase.FilterType filter, AssignerRegularity device, int automationId, bool force = false)
        {
            // An id of -1 means the whole device and is handled by ReduceAddin; any other id
            // toggles its per-id flag in m_endeditH and, when forced, keeps m_autoStoreIdRanges in
            // step.
            if (automationId == -1) // special case, this is for storeranges
                return ReduceAddin(filter, device, force);

            // Algorithm to set all entries to being edited or no if forced (vs compute a hueristic just to toggle)
            if(!m_endeditH[filter].ContainsKey(device))
                m_endeditH[filter].Add(device, new Dictionary<int, bool>());
            // Both levels are created on demand with a new id starting as false, so ReduceDisk
            // reports the device after its first per-id toggle even if the flag is turned off
            // again.
            if (!m_endeditH[filter][device].ContainsKey(automationId))
                m_endeditH[filter][device].Add(automationId, false);
            bool to_be_edited;
            // AddEditor toggles ids through this method without force, so it never re-enters here;
            // it flips m_shouldAttacheditorUpdate when it completes.
            if (force && m_shouldAttacheditorUpdate[filter])
            {
                AddEditor(filter);
                to_be_edited = true;
            }
            else
                to_be_edited = !m_endeditH[filter][device][automationId];

            // The recorded list per device holds no duplicates, and removing an id that was never
            // recorded changes nothing.
            if (force) // column logic
            {
                var currentRange = m_autoStoreIdRanges[filter];
                if (to_be_edited)
                {
                    if (!currentRange.ContainsKey(device))
                        currentRange.Add(device, new List<int>());

                    if (!currentRange[device].Contains(automationId))
                        currentRange[device].Add(automationId);
                }
                else if (currentRange.ContainsKey(device) && currentRange[device].Contains(automationId))
                    currentRange[device].Remove(automationId);
            }

            return m_endeditH[filter][device][automationId] = to_be_edited;
        }

        /// <summary>
        /// Whole-device counterpart of OrderMenu: toggles m_attachedCollapsed for the device and,
        /// when forced, records -1 in m_autoStoreIdRanges, using the same bulk flag and AddEditor
        /// pass as per-id toggles.
        /// </summary>
        private bool ReduceAddin(AutomationStoreRecallFilterViewModelBase.FilterType filter, AssignerRegularity device, bool force)
        {
            var deviceCollapsed = m_attachedCollapsed[filter];
            if (!deviceCollapsed.ContainsKey(device))
                deviceCollapsed.Add(device, false); // This shouldn't be needed but there are cases with backweards compatibility where it no longer sets up sections correctly when a new section should be added down the line...
            bool to_be_edited;
            if (force && m_shouldAttacheditorUpdate[filter])
            {
                AddEditor(filter);
                to_be_edited = true;
            }
            else
                to_be_edited = !deviceCollapsed[device];

            if (force) // column logic
            {
                var currentRange = m_autoStoreIdRanges[filter];
                if (to_be_edited)
                {
                    if (!currentRange.ContainsKey(device))
                        currentRange.Add(device, new List<int>());

                    // Recording -1 marks the whole device, so AddEditor's pass leaves its
                    // whole-device flag untouched and IncreaseForm never prunes it.
                    if(!currentRange[device].Contains(-1))
                        currentRange[device].Add(-1);
                }
                else if (currentRange.ContainsKey(device) && currentRange[device].Contains(-1))
                    currentRange[device].Remove(-1);
            }

            return deviceCollapsed[device] = to_be_edited;
        }

        /// <summary>
        /// Toggles, without force, every section in the current data that is not in m_runDragIds,
        /// each only once even when several devices list it, then publishes and flips the bulk
        /// section flag.
        /// </summary>
        public void ReplaceDomain(AutomationStoreRecallFilterViewModelBase.FilterType filter)
        {
            try
            {
                m_attachsSpecialIDs.Clear();
                var reactOutput = m_dbm.BatchBuildImageAndPublishLine();
                // Returning here leaves the bulk flag unflipped, so the next forced CloneOutline
                // tries the pass again.
                if (reactOutput == null)
                    return;

                foreach (var kvp in reactOutput.Store)
                foreach (var autoKvp in kvp.Value)
                {
                    var id = autoKvp.Key;
                    // m_attachsSpecialIDs only dedupes within this pass, which is why it is
                    // cleared at the start.
                    if (m_attachsSpecialIDs.Contains(id) || m_runDragIds[filter].Contains(id))
                        continue;

                    m_attachsSpecialIDs.Add(id);
                    CloneOutline(filter, id);
                }

                m_dbm.InsertClientAndPublishLine(filter);
                m_storeCopySpecialSectionExpanded[filter] = !m_storeCopySpecialSectionExpanded[filter];
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; toggles already made stay, and the bulk flag is
                // not flipped.
                m_dbm.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", ex);
            }
        }

        /// <summary>
        /// Sets every whole-device, section and per-id flag of the filter to false while keeping
        /// all keys, the recorded lists and both bulk flags as they are.
        /// </summary>
        public void ReduceForm(AutomationStoreRecallFilterViewModelBase.FilterType filter)
        {
            if (m_attachedCollapsed[filter].Values.Contains(true))
            {
                var dic = m_attachedCollapsed[filter];
                // A snapshot of the keys is iterated so that values can be assigned inside the
                // loop.
                foreach (var key in dic.Keys.ToList())
                    dic[key] = false;
            }

            if (m_deviceCollapsed[filter].Values.Contains(true))
            {
                var dic = m_deviceCollapsed[filter];
                foreach (var key in dic.Keys.ToList())
                    dic[key] = false;
            }

            if (m_endeditH[filter].Any(kvp => kvp.Value.Values.Contains(true)))
            {
                var dic = m_endeditH[filter];
                foreach (var device in dic.Keys.ToList())
                foreach (var automationId in dic[device].Keys.ToList())
                    dic[device][automationId] = false;
            }
        }

        /// <summary>
        /// For each device in the current data, the private OrderMenu toggles the whole-device flag
        /// and every automation id not already recorded in m_autoStoreIdRanges; then the filter is
        /// published and m_shouldAttacheditorUpdate flipped.
        /// </summary>
        public void AddEditor(AutomationStoreRecallFilterViewModelBase.FilterType filter)
        {
            try
            {
                var reactOutput = m_dbm.BatchBuildImageAndPublishLine();
                // A null result skips publishing and leaves m_shouldAttacheditorUpdate unflipped,
                // so a later forced toggle retries the pass.
                if (reactOutput == null)
                    return;

                foreach (var pastedStreamKvp in reactOutput.Store)
                    OrderMenu(filter, pastedStreamKvp.Key, pastedStreamKvp.Value);

                m_dbm.InsertClientAndPublishLine(filter);
                m_shouldAttacheditorUpdate[filter] = !m_shouldAttacheditorUpdate[filter];
            }
            catch (Exception ex)
            {
                m_dbm.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", ex);
            }
        }

        /// <summary>
        /// Collects, for one device, the automation ids for which PathNumMapViewModel's
        /// GetDisplayNumber does not return -1. It then drops every other id from that device's
        /// recorded list in both Store and Recall.
        /// </summary>
        public void PrintOutline(AssignerRegularity device)
        {
            try
            {
                var reactOutput = m_dbm.BatchBuildImageAndPublishLine();
                if (reactOutput == null)
                    return;

                m_currentSingleStrings.Clear(); // reuse this list, make sure to clear after using it again
                // Only the first entry whose key equals the device is used; if none matches, the
                // list stays empty and IncreaseForm removes every recorded id of the device except
                // -1.
                foreach (var deviceKvp in reactOutput.Store.Where(pair => device == pair.Key))
                {
                    foreach (var scenarioIdKvp in deviceKvp.Value)
                    foreach (var idKvp in scenarioIdKvp.Value)
                        if (PathNumMapViewModel.Instance.GetDisplayNumber(deviceKvp.Key, idKvp.Key) != -1)
                            if (!m_currentSingleStrings.Contains(idKvp.Key))
                                m_currentSingleStrings.Add(idKvp.Key);
                    break;
                }

                // The same collected list serves both filters, so it must not be cleared between
                // these two calls.
                IncreaseForm(AutomationStoreRecallFilterViewModelBase.FilterType.Store, device, m_currentSingleStrings);
                IncreaseForm(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, device, m_currentSingleStrings);
            }
            catch (Exception ex)
            {
                m_dbm.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", ex);
            }
        }

        # endregion


        /// <summary>
        /// Removes recorded ids not in automationIds. It iterates a copy because it removes from
        /// the live list. The whole-device -1 entry is kept.
        /// </summary>
        private void IncreaseForm(AutomationStoreRecallFilterViewModelBase.FilterType filter, AssignerRegularity device, ICollection<int> automationIds)
        {
            if (!m_autoStoreIdRanges[filter].ContainsKey(device))
                return;

            // Example: recorded [-1, 3, 7] with automationIds {3} leaves [-1, 3].
            foreach (var curAutoId in m_autoStoreIdRanges[filter][device].ToArray())
                if (curAutoId != m_idForAddins && !automationIds.Contains(curAutoId))
                    m_autoStoreIdRanges[filter][device].Remove(curAutoId);
        }

        /// <summary>
        /// The whole-device flag is toggled only if -1 is not recorded for the device, and each
        /// distinct id across all sections is toggled once unless recorded; all toggles are
        /// unforced, so nothing new is recorded here.
        /// </summary>
        private void OrderMenu(AutomationStoreRecallFilterViewModelBase.FilterType filter, AssignerRegularity device, Dictionary<AutoSection, Dictionary<int, bool>> reactIds)
        {
            const int cIdForAddins = -1;
            if (!UnregisterSelection(filter, device, cIdForAddins))
                OrderMenu(filter, device, cIdForAddins);

            // The list is shared with PrintOutline, and nothing called from the loop below touches
            // it, so its contents hold for the whole loop.
            m_currentSingleStrings.Clear(); // reuse this list, make sure to clear after using it again
            // ToArray materializes the filter first; the Contains check on m_currentSingleStrings
            // is evaluated before any Add, so duplicates within reactIds are skipped in the loop.
            foreach (var id in reactIds.SelectMany(idEnums => idEnums.Value.Keys).Where(id => !m_currentSingleStrings.Contains(id)).Where(id => !UnregisterSelection(filter, device, id)).ToArray())
            {
                if (m_currentSingleStrings.Contains(id))
                    continue;
                m_currentSingleStrings.Add(id);
                OrderMenu(filter, device, id);
            }
        }

        /// <summary>
        /// True only when the id is in the device's recorded list; a device with no list yields
        /// false rather than throwing.
        /// </summary>
        private bool UnregisterSelection(AutomationStoreRecallFilterViewModelBase.FilterType filter, AssignerRegularity device, int automationId)
        {
            return m_autoStoreIdRanges[filter].ContainsKey(device) && m_autoStoreIdRanges[filter][device].Contains(automationId);
        }

        #region Private Helper Methods

        // Used for Column Selection Header Checkbox UI
        public bool BuildFile(AutomationStoreRecallFilterViewModelBase.FilterType filter, AssignerRegularity device, AutoSection stream)
        {
            // True when the device is flagged as a whole or the section is flagged, with false
            // passed as the default for a missing key.
            return m_attachedCollapsed[filter].TryGetValueOrDefault(device, false) || m_deviceCollapsed[filter].TryGetValueOrDefault(stream, false);
        }

        // Checks for if a device is a part of the edited filter
        public bool ReduceDisk(AutomationStoreRecallFilterViewModelBase.FilterType filter, AssignerRegularity device)
        {
            // True once the device has a per-id map, whatever its values; entries are never
            // removed here, so this stays true after ReduceForm.
            return m_endeditH[filter].ContainsKey(device);
        }

        // Checks for if a specific stream from a device is a part of the edited filter
        public bool SplitQueue(AutomationStoreRecallFilterViewModelBase.FilterType filter, AssignerRegularity device, int automationId)
        {
            // The device check comes first so that a device without a map returns false instead of
            // throwing.
            return m_endeditH[filter].ContainsKey(device) && m_endeditH[filter][device].TryGetValueOrDefault(automationId, false);
        }

        // Checks for if a stream type is in the set of filters
        public bool ReducePackage(AutomationStoreRecallFilterViewModelBase.FilterType filter, AutoSection stream)
        {
            // Section flag only, independent of any device.
            return m_deviceCollapsed[filter].TryGetValueOrDefault(stream, false);
        }

        public bool BuildTextFile(AutomationStoreRecallFilterViewModelBase.FilterType filter, AssignerRegularity device)
        {
            // Whole-device flag only; per-id flags are not consulted.
            return m_attachedCollapsed[filter].TryGetValueOrDefault(device, false);
        }
        #endregion
        /// <summary>
        /// Marks the whole-device entry in m_autoStoreIdRanges; it equals the -1 that OrderMenu
        /// routes to ReduceAddin and the cIdForAddins used by the private OrderMenu.
        /// </summary>
        public const int m_idForAddins = -1;
        private readonly ReferenceSettingsReferenceToken m_dbm;
        /// <summary>
        /// Per filter, whether the next forced CloneOutline runs ReplaceDomain first; each
        /// completed ReplaceDomain flips it.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> m_storeCopySpecialSectionExpanded = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>{{ AutomationStoreRecallFilterViewModelBase.FilterType.Store, false }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false } };
        /// <summary>
        /// Per filter, whether the next forced OrderMenu or ReduceAddin runs AddEditor first; each
        /// completed AddEditor flips it.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> m_shouldAttacheditorUpdate = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>{{ AutomationStoreRecallFilterViewModelBase.FilterType.Store, false }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false } };
        /// <summary>
        /// Whole-device flags per filter, keyed by device.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> m_attachedCollapsed = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>{{ AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>() }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>() }};
        /// <summary>
        /// Per-id flags per filter, keyed by device and then automation id.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> m_endeditH = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>{{ AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() }};
        /// <summary>
        /// Section flags per filter, keyed by section.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> m_deviceCollapsed = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>{{ AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>() }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>() }};
        /// <summary>
        /// Sections recorded by forced CloneOutline calls, which ReplaceDomain does not toggle.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> m_runDragIds = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> { { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>() }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>() } };
        /// <summary>
        /// Automation ids recorded by forced toggles, per filter and device, with -1 standing for
        /// the whole device; the bulk pass skips them and PrintOutline prunes them.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>> m_autoStoreIdRanges = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>{{ AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>() }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>() }};
        /// <summary>
        /// Scratch list that dedupes sections within one ReplaceDomain pass.
        /// </summary>
        private readonly List<AutoSection> m_attachsSpecialIDs = new List<AutoSection>();
        /// <summary>
        /// Scratch list of ids shared by the private OrderMenu and PrintOutline; each clears it
        /// before use.
        /// </summary>
        private readonly List<int> m_currentSingleStrings = new List<int>();
    }
}
