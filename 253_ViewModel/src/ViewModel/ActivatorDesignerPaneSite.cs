/*
 * Tracks, separately for Store and Recall, which filter tree nodes are switched on: whole
 * sections, the network level of an assigner (code -1), and single item codes under an assigner.
 * FindDockingPane and the public CleanTextFile flip one flag. The bulk toggles Exit and
 * ToggleConnection walk the model that the host returns from GenerateComponent, flip every node
 * the user has not picked directly, then call SplitTemplate and invert a bulk flag kept for each
 * filter type. A user toggle made while that bulk flag is set first runs the bulk toggle, then
 * forces the clicked node on. User picks are kept in firstVersion and nameLength so that bulk
 * toggles skip them, and UncheckAddin prunes those picks against the codes of an assigner that
 * still get a display number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.ViewModel;

namespace ViewModel
{
    internal class ActivatorDesignerPaneSite
    {
        #region declarations
        /// <summary>
        /// Same value as the item code the methods use for an assigner's network-level entry, both
        /// in the CleanTextFile dispatch and as the marker stored in nameLength.
        /// </summary>
        public const int childHandler = -1;

        /// <summary>
        /// Host that supplies the trace source, the model for bulk walks and the callback run after
        /// each bulk toggle.
        /// </summary>
        private readonly PaneStreamPaneSite activeCancel;
        /// <summary>
        /// Every map below is seeded with only the Store and Recall keys, so indexing with any
        /// other filter type throws KeyNotFoundException. This one is the bulk flag for sections:
        /// each completed Exit inverts it, and FindDockingPane reads it.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> sessionPosition =
            new Dictionary
                <AutomationStoreRecallFilterViewModelBase.FilterType, bool>
            {{AutomationStoreRecallFilterViewModelBase.FilterType.Store, false}, {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false}};

        /// <summary>
        /// Bulk flag for assigners and codes: each completed ToggleConnection inverts it, and the
        /// public CleanTextFile and UnregisterProcess read it.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> idInstance =
            new Dictionary
                <AutomationStoreRecallFilterViewModelBase.FilterType, bool>
            {{AutomationStoreRecallFilterViewModelBase.FilterType.Store, false}, {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false}};

        /// <summary>
        /// Network-level flag of each assigner, written by UnregisterProcess when the code is -1.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> userDataAvailable =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
            {{AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>()}, {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>()}};

        /// <summary>
        /// Per-code flags under each assigner. Entries are added on first toggle and never removed,
        /// so a key set to false means the code was toggled off again.
        /// </summary>
        private readonly Dictionary
            <AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
            containerInstance =
                new Dictionary
                    <AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
                {{AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>()}, {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>()}};

        /// <summary>
        /// Flag for each section, written by FindDockingPane.
        /// </summary>
        private readonly Dictionary
            <AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> nameHandle =
                new Dictionary
                    <AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
                {{AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>()}, {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>()}};

        /// <summary>
        /// Sections the user turned on directly. Exit leaves these alone.
        /// </summary>
        private readonly Dictionary
            <AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> firstVersion =
                new Dictionary
                    <AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
                {{AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>()}, {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>()}};

        /// <summary>
        /// Codes the user turned on directly under each assigner, with -1 for the network level.
        /// The private CleanTextFile skips these, and IncreasePane prunes them.
        /// </summary>
        private readonly Dictionary
            <AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
            nameLength =
                new Dictionary
                    <AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
                {{AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>()}, {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>()}};

        /// <summary>
        /// Scratch list for Exit, so a section listed under several assigners is flipped only once
        /// per walk.
        /// </summary>
        private readonly List<AutoSection> namesList = new List<AutoSection>();
        /// <summary>
        /// Shared scratch list for UncheckAddin, the private CleanTextFile and OrderDisk. Each
        /// caller clears it first, so its contents hold only within one call.
        /// </summary>
        private readonly List<int> firstOptions = new List<int>();
        #endregion

        #region constructor
        public ActivatorDesignerPaneSite(PaneStreamPaneSite childHandler)
        {
            // Not null-checked, so a null host fails on the first model fetch or log write.
            activeCancel = childHandler;
        }
        #endregion

        public interface PaneStreamPaneSite
        {
            /// <summary>
            /// Error sink for ChangeMethod and for every bulk-toggle failure.
            /// </summary>
            SeverityTraceSource Trace { get; }
            /// <summary>
            /// A null result makes the bulk toggles and UncheckAddin return without changing any
            /// flag.
            /// </summary>
            SceneFilterValueEventArgs GenerateComponent();
            /// <summary>
            /// Called after a bulk walk finishes and before its bulk flag is inverted; the result
            /// is ignored here.
            /// </summary>
            bool SplitTemplate(AutomationStoreRecallFilterViewModelBase.FilterType childHandler);
        }

        /// <summary>
        /// Does any store or recall tree point contain a row or group or site override?
        /// </summary>
        /// <param name="childHandler">For Store or Recall</param>
        public bool ChangeMethod(AutomationStoreRecallFilterViewModelBase.FilterType childHandler)
        {
            // True if any assigner flag, section flag or per-code flag is set; || stops at the
            // first map that has one.
            try
            {
                return userDataAvailable[childHandler].Values.Contains(true) ||
                       nameHandle[childHandler].Values.Contains(true) ||
                       containerInstance[childHandler].Values.Any(ChangeNetwork);
            }
            catch (Exception failure)
            {
                // Unlike the toggles, this method logs the failure and rethrows it, and throw;
                // keeps the original stack.
                activeCancel.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", failure);
                throw;
            }
        }

        /// <summary>
        /// Toggles filter for a given store or recall section tree node.
        /// </summary>
        /// <param name="childHandler">For Store, Recall</param>
        /// <param name="sessionPosition">Store, Recall subsection</param>
        /// <param name="idInstance">update edit state for potential children? (parameter state poorly designed)</param>
        public bool FindDockingPane(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AutoSection sessionPosition, bool idInstance = false)
        {
            bool pendingFlag;
            // An unseen section starts off, so its first plain toggle turns it on.
            Dictionary<AutoSection, bool> sectionDictionary = nameHandle[childHandler];
            if (!sectionDictionary.ContainsKey(sessionPosition))
                sectionDictionary.Add(sessionPosition, false);

            // A user click while the section bulk flag is on reruns Exit, which flips every
            // section the user has not picked and clears the bulk flag; the clicked section is
            // then forced on. E.g. bulk on with A and B on: clicking A flips both off, then sets A
            // on.
            if (idInstance && this.sessionPosition[childHandler])
            {
                Exit(childHandler);
                pendingFlag = true;
            }
            else
            {
                // Plain toggle: invert the stored value.
                pendingFlag = !sectionDictionary[sessionPosition];
            }

            // Only user clicks change firstVersion. Exit passes false, so bulk passes never add or
            // remove picks.
            if (idInstance)
            {
                if (pendingFlag)
                {
                    // A pick that is turned on is recorded, so later Exit walks leave it
                    // unchanged.
                    if (!firstVersion[childHandler].Contains(sessionPosition))
                        firstVersion[childHandler].Add(sessionPosition);
                }
                else
                {
                    // An untoggled pick is removed, so the next Exit flips it again.
                    if (firstVersion[childHandler].Contains(sessionPosition))
                        firstVersion[childHandler].Remove(sessionPosition);
                }
            }

            // Stores the new value and returns it in one assignment.
            return sectionDictionary[sessionPosition] = pendingFlag;
        }

        /// <summary>
        /// Toggles filter for a given store or recall tree node non-network property of ISSRouteable or IRoutingTarget type.
        /// </summary>
        /// <param name="childHandler">For Store, Recall</param>
        /// <param name="sessionPosition">Store, Recall subsection</param>
        /// <param name="idInstance">property code</param>
        /// <param name="userDataAvailable">update edit state for potential children? (parameter state poorly designed)</param>
        public bool CleanTextFile(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition, int idInstance, bool userDataAvailable = false)
        {
            Dictionary<AssignerRegularity, Dictionary<int, bool>> containerMap = containerInstance[childHandler];
            // Code -1 addresses the assigner itself, kept in userDataAvailable, so this branch
            // runs before any per-code entry is created.
            if (idInstance == -1)
                return UnregisterProcess(childHandler, sessionPosition, userDataAvailable);
            // Missing maps are created with the code set off, so the first plain toggle turns it
            // on.
            if (!containerMap.ContainsKey(sessionPosition))
                containerMap.Add(sessionPosition, new Dictionary<int, bool>());
            if (!containerMap[sessionPosition].ContainsKey(idInstance))
                containerMap[sessionPosition].Add(idInstance, false);

            bool pendingFlag;
            // A user click while the assigner bulk flag is on runs ToggleConnection, which flips
            // every unpicked assigner and code flag in the model and clears that flag. This code
            // is then forced on.
            if (userDataAvailable && this.idInstance[childHandler])
            {
                ToggleConnection(childHandler);
                pendingFlag = true;
            }
            else
            {
                pendingFlag = !containerMap[sessionPosition][idInstance];
            }

            // The user's pick is recorded in nameLength so later ToggleConnection passes skip the
            // code; untoggling removes it and makes the code eligible again.
            if (userDataAvailable)
            {
                Dictionary<AssignerRegularity, List<int>> mapMap = nameLength[childHandler];
                if (pendingFlag)
                {
                    if (!mapMap.ContainsKey(sessionPosition))
                        mapMap.Add(sessionPosition, new List<int>());
                    if (!mapMap[sessionPosition].Contains(idInstance))
                        mapMap[sessionPosition].Add(idInstance);
                }
                else
                {
                    if (mapMap.ContainsKey(sessionPosition))
                    {
                        if (mapMap[sessionPosition].Contains(idInstance))
                            mapMap[sessionPosition].Remove(idInstance);
                    }
                }
            }

            // Stores the new value and returns it in one assignment.
            return containerMap[sessionPosition][idInstance] = pendingFlag;
        }

        /// <summary>
        /// Toggles filter for a given store or recall tree node network property of INetworkPropertyReference type.
        /// </summary>
        /// <param name="childHandler">For Store, Recall</param>
        /// <param name="sessionPosition">Store, Recall subsection</param>
        /// <param name="idInstance">update edit state for potential children? (parameter state poorly designed)</param>
        private bool UnregisterProcess(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition, bool idInstance)
        {
            bool pendingFlag;
            Dictionary<AssignerRegularity, bool> assignerMap = userDataAvailable[childHandler];
            if (!assignerMap.ContainsKey(sessionPosition))
                assignerMap.Add(sessionPosition, false);

            // Same pattern as the per-code path, applied to the assigner's network-level flag.
            if (idInstance && this.idInstance[childHandler])
            {
                ToggleConnection(childHandler);
                pendingFlag = true;
            }
            else
            {
                pendingFlag = !assignerMap[sessionPosition];
            }

            // The network-level pick is stored as -1 in the same list as item codes;
            // DisconnectBookmark looks for it there in the private CleanTextFile.
            if (idInstance)
            {
                Dictionary<AssignerRegularity, List<int>> mapMap = nameLength[childHandler];
                if (pendingFlag)
                {
                    if (!mapMap.ContainsKey(sessionPosition))
                        mapMap.Add(sessionPosition, new List<int>());
                    if (!mapMap[sessionPosition].Contains(-1))
                        mapMap[sessionPosition].Add(-1);
                }
                else
                {
                    if (mapMap.ContainsKey(sessionPosition))
                    {
                        if (mapMap[sessionPosition].Contains(-1))
                            mapMap[sessionPosition].Remove(-1);
                    }
                }
            }

            return assignerMap[sessionPosition] = pendingFlag;
        }

        /// <summary>
        /// Toggles filter for all store or recall tree assigners.
        /// </summary>
        /// <param name="childHandler">For Store, Recall</param>
        public void Exit(AutomationStoreRecallFilterViewModelBase.FilterType childHandler)
        {
            try
            {
                // Cleared on each run, so the duplicate check covers only this walk.
                namesList.Clear();
                SceneFilterValueEventArgs model = activeCancel.GenerateComponent();
                if (null == model)
                    return;

                // Sections are read from the model's Store map whichever filter type is passed.
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>
                             assignerKvp in model.Store)
                {
                    foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> sectionKvp in assignerKvp.Value)
                    {
                        // A section under several assigners is flipped once. User picks are
                        // skipped and keep their state.
                        if (!namesList.Contains(sectionKvp.Key) && !firstVersion[childHandler].Contains(sectionKvp.Key))
                        {
                            namesList.Add(sectionKvp.Key);
                            // Passes no user flag, so FindDockingPane neither reruns Exit nor
                            // edits firstVersion.
                            FindDockingPane(childHandler, sectionKvp.Key);
                        }
                    }
                }

                activeCancel.SplitTemplate(childHandler);
                // The bulk flag is inverted only after a full walk. A null model or an exception
                // leaves it unchanged, even if the exception came after some sections were
                // flipped.
                sessionPosition[childHandler] = !sessionPosition[childHandler];
            }
            catch (Exception failure)
            {
                // Errors are logged and swallowed, so the caller gets no failure signal.
                activeCancel.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", failure);
            }
        }

        /// <summary>
        /// Toggles filter for all store or recall tree non-network properties of ISSRouteable or IRoutingTarget type.
        /// </summary>
        /// <param name="childHandler">For Store, Recall</param>
        public void ToggleConnection(AutomationStoreRecallFilterViewModelBase.FilterType childHandler)
        {
            try
            {
                SceneFilterValueEventArgs model = activeCancel.GenerateComponent();
                if (null == model)
                    return;

                // Each assigner goes with its sections to the private CleanTextFile overload,
                // which does the flipping.
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> assignerKvp in model.Store)
                    CleanTextFile(childHandler, assignerKvp.Key, assignerKvp.Value);

                activeCancel.SplitTemplate(childHandler);
                // Inverted only after the walk succeeds; the catch leaves it unchanged.
                idInstance[childHandler] = !idInstance[childHandler];
            }
            catch (Exception failure)
            {
                activeCancel.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", failure);
            }
        }

        /// <summary>
        /// Toggles all cues for a given store assigner tree point.
        /// </summary>
        /// <param name="childHandler">for cues of a assigner-cue-collection pair in a store tree tttree</param>
        public void UncheckAddin(AssignerRegularity childHandler)
        {
            SceneFilterValueEventArgs model;

            try
            {
                model = activeCancel.GenerateComponent();
                if (null == model)
                    return;

                // Will hold the distinct codes of this assigner that get a display number.
                firstOptions.Clear();
                foreach (KeyValuePair
                             <AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> assignerKvp in
                         model.Store.Where(entry => entry.Key == childHandler))
                {
                    foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> sectionKvp in assignerKvp.Value)
                    {
                        foreach (KeyValuePair<int, bool> kvp in sectionKvp.Value)
                        {
                            // Codes for which GetDisplayNumber returns -1 stay out of the list, so
                            // IncreasePane drops their picks.
                            int idInstance = PathNumMapViewModel.Instance.GetDisplayNumber(assignerKvp.Key, kvp.Key);
                            if (-1 == idInstance) continue;

                            // A code found in several sections is listed once.
                            if (!firstOptions.Contains(kvp.Key))
                                firstOptions.Add(kvp.Key);
                        }
                    }

                    break;
                }

                // Both Store and Recall picks are pruned against the same code list. A stored -1
                // assigner marker is kept, although the list only holds item codes.
                IncreasePane(AutomationStoreRecallFilterViewModelBase.FilterType.Store, childHandler, firstOptions);
                IncreasePane(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, childHandler, firstOptions);
            }
            catch (Exception failure)
            {
                activeCancel.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", failure);
            }
        }

        /// <summary>
        /// Drops from one assigner's picks every code missing from the given collection, but keeps
        /// the -1 marker. Only nameLength changes; the per-code flags stay as they are. E.g. picks
        /// [3, -1, 7] checked against {3} become [3, -1].
        /// </summary>
        private void IncreasePane(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition, ICollection<int> idInstance)
        {
            // No picks for this assigner, so there is nothing to prune.
            if (!nameLength[childHandler].ContainsKey(sessionPosition)) return;

            // ToArray copies the list, because removing from a List<int> while enumerating it
            // throws InvalidOperationException.
            foreach (int item in nameLength[childHandler][sessionPosition].ToArray())
            {
                if (item != -1 && !idInstance.Contains(item))
                    nameLength[childHandler][sessionPosition].Remove(item);
            }
        }

        /// <summary>
        /// Handles one assigner for ToggleConnection. It flips the network-level flag unless the
        /// user picked it, then flips each distinct unpicked code found in any of the assigner's
        /// sections once.
        /// </summary>
        private void CleanTextFile(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition, Dictionary<AutoSection, Dictionary<int, bool>> idInstance)
        {
            bool pendingFlag;
            // -1 in nameLength means the user picked the network level, so that flag is left
            // alone.
            pendingFlag = DisconnectBookmark(childHandler, sessionPosition, -1);

            if (pendingFlag == false)
            {
                // The user flag is false, so the public overload cannot call ToggleConnection
                // again.
                CleanTextFile(childHandler, sessionPosition, -1, false);
            }

            // Cleared before reuse, because UncheckAddin fills the same list.
            firstOptions.Clear();
            // ToArray runs the whole query before the loop adds anything, so OrderDisk sees an
            // empty list and filters nothing; the check below drops duplicates. E.g. code 5 under
            // sections A and B gives [5, 5]: the first 5 is flipped and recorded, the second
            // skipped.
            foreach (int idMap in idInstance.SelectMany(entry => SearchServer(childHandler, sessionPosition, entry)).ToArray())
            {
                if (firstOptions.Contains(idMap)) continue;
                firstOptions.Add(idMap);
                CleanTextFile(childHandler, sessionPosition, idMap, false);   
            }
        }

        /// <summary>
        /// Lazy sequence of one section's codes that pass OrderDisk and are not among the user's
        /// picks for this assigner.
        /// </summary>
        private IEnumerable<int> SearchServer(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition, KeyValuePair<AutoSection, Dictionary<int, bool>> idInstance)
        {
            return idInstance.Value.Keys.Where(OrderDisk).Where(key => RebuildStore(childHandler, sessionPosition, key));
        }

        #region helper functions
        /// <summary>
        /// True only when the code, or -1 for the network level, is among the user's picks for that
        /// assigner.
        /// </summary>
        private bool DisconnectBookmark(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition, int idInstance)
        {
            return nameLength[childHandler].ContainsKey(sessionPosition) &&
                   nameLength[childHandler][sessionPosition].Contains(idInstance);
        }
        /// <summary>
        /// Assigner-level result OR section result; the section lookup is skipped when the first is
        /// true.
        /// </summary>
        public bool ExtractToolbar(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition, AutoSection idInstance)
        {
            return userDataAvailable[childHandler].LoadMenuItem(sessionPosition, false) ||
                   nameHandle[childHandler].LoadMenuItem(idInstance, false); 
        }
        /// <summary>
        /// True once any item code under the assigner has been toggled, since containerInstance
        /// never loses entries. It does not show whether any code is on.
        /// </summary>
        public bool OrderTreeNode(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition)
        {
            return containerInstance[childHandler].ContainsKey(sessionPosition);
        }
        /// <summary>
        /// &amp;&amp; skips the inner lookup when the assigner has no code map yet.
        /// </summary>
        public bool DisableBookmark(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition, int idInstance)
        {
            return containerInstance[childHandler].ContainsKey(sessionPosition) &&
                   containerInstance[childHandler][sessionPosition].LoadMenuItem(idInstance, false);
        }
        /// <summary>
        /// Reads the section flag that FindDockingPane maintains.
        /// </summary>
        public bool FreeNode(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AutoSection sessionPosition)
        {
            return nameHandle[childHandler].LoadMenuItem(sessionPosition, false);
        }
        /// <summary>
        /// Reads the network-level flag that UnregisterProcess maintains.
        /// </summary>
        public bool FormatIcon(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition)
        {
            return userDataAvailable[childHandler].LoadMenuItem(sessionPosition, false);
        }
        /// <summary>
        /// Predicate for SearchServer that excludes codes already gathered in firstOptions.
        /// </summary>
        private bool OrderDisk(int childHandler)
        {
            return !firstOptions.Contains(childHandler);
        }
        /// <summary>
        /// Negates DisconnectBookmark so that SearchServer's Where keeps only codes the user has
        /// not picked.
        /// </summary>
        private bool RebuildStore(AutomationStoreRecallFilterViewModelBase.FilterType childHandler, AssignerRegularity sessionPosition, int idInstance)
        {
            return !DisconnectBookmark(childHandler, sessionPosition, idInstance);
        }
        /// <summary>
        /// Applied by ChangeMethod through Any to each assigner's code map.
        /// </summary>
        private static bool ChangeNetwork(Dictionary<int, bool> childHandler)
        {
            return childHandler.Values.Contains(true);
        }
        #endregion
    }
}
