/*
 * Tracks, for the Store and Recall filter types, which filter-console columns (AutoSection), rows
 * (AssignerRegularity) and single cells (a row plus a signal index) are toggled, and which of them
 * the user picked by hand. The toggle methods flip a stored flag, create it as false the first
 * time, and return the new value; the query methods read those flags back and treat a missing key
 * as false. The bulk toggle-all methods read the current layout from the provider and flip every
 * column, or every row and cell that was not picked by hand. They then notify the provider and
 * flip the matching toggle-all flag. A manual toggle made while that flag is on first runs the
 * bulk toggle again, which clears the flag, and then forces the clicked item on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;

namespace ViewModel
{

    /// <summary>
    /// This is a helper class to support multiple selected rows and columns in the filter console
    /// </summary>
    internal class ConditionTreeMemoryResolver
    {

        /// <summary>
        /// Host callbacks the resolver depends on: a trace sink for logged failures, a source of
        /// the current filter layout and a notification sent after each bulk toggle.
        /// </summary>
        public interface PackageProviderMemoryResolver
        {
            /// <summary>
            /// Receives the error events written when a query or bulk toggle throws.
            /// </summary>
            PRIRORA.Severity.SeverityTraceSource Trace { get; }
            /// <summary>
            /// Returns the current layout, whose Store maps each row to its sections and each
            /// section to its signal indices; a null result makes every bulk method return without
            /// changing anything.
            /// </summary>
            SceneFilterValueEventArgs DeleteToolbarAndJoinDirectory();
            /// <summary>
            /// Called once after each completed bulk toggle with the affected filter type; its
            /// return value is ignored here.
            /// </summary>
            bool RegisterComponentAndJoinDirectory(AutomationStoreRecallFilterViewModelBase.FilterType previousKeywords);
        }

        /// <summary>
        /// If something is selected, the selection ends to _packageProvider
        /// </summary>
        private readonly PackageProviderMemoryResolver packageProvider;

        /// <summary>
        /// Manages _toggleAllColumnstate
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> toggleAllColumnState =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
                {
                    {AutomationStoreRecallFilterViewModelBase.FilterType.Store, false},
                    {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false}
                };

        /// <summary>
        /// Manages _toggleAllRowstate
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> toggleAllRowState =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
                {
                    {AutomationStoreRecallFilterViewModelBase.FilterType.Store, false},
                    {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false}
                };

        /// <summary>
        /// Contains all dirty regularities
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> dirtyRegularities =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
                {
                    {AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>()},
                    {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>()}
                };

        /// <summary>
        /// Contains all dirty Reg to Sig
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
            dirtyRegularitySignals =
                new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
                    {
                        {
                            AutomationStoreRecallFilterViewModelBase.FilterType.Store,
                            new Dictionary<AssignerRegularity, Dictionary<int, bool>>()
                        },
                        {
                            AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
                            new Dictionary<AssignerRegularity, Dictionary<int, bool>>()
                        }
                    };

        /// <summary>
        /// Contains all dirty Sig
        /// </summary>
        private readonly
            Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
            dirtySignals =
                new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
                    {
                        {AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>()},
                        {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>()}
                    };

        /// <summary>
        /// Columns toggled by hand per filter type; SaveView skips these so that a bulk column
        /// toggle leaves user choices alone.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> manualColumns =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
                {
                    {AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>()},
                    {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>()}
                };

        /// <summary>
        /// Comtains all uris of selected variables
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
            selectedIndices =
                new Dictionary<
                    AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
                    {
                        {
                            AutomationStoreRecallFilterViewModelBase.FilterType.Store,
                            new Dictionary<AssignerRegularity, List<int>>()
                        },
                        {
                            AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
                            new Dictionary<AssignerRegularity, List<int>>()
                        }
                    };

        /// <summary>
        /// Scratch list used only inside SaveView, so that a section listed under several rows is
        /// flipped just once per bulk toggle.
        /// </summary>
        private readonly List<AutoSection> toggledColumns = new List<AutoSection>();

        /// <summary>
        /// Scratch list shared by DisposeSelection and ToggleAllIndices; each clears it before use,
        /// so its contents mean nothing between calls.
        /// </summary>
        private readonly List<int> handledIndices = new List<int>();

        /// <summary>
        /// Signal index sentinel meaning "the whole row"; CheckAddin routes it to the row flags,
        /// and selectedIndices stores it as the whole-row selection marker.
        /// </summary>
        public const int previousKeywords = -1;

        /// <summary>
        /// The provider is stored as given and is needed by every bulk method and by error logging.
        /// </summary>
        public ConditionTreeMemoryResolver(ConditionTreeMemoryResolver.PackageProviderMemoryResolver packageProvider)
        {
            this.packageProvider = packageProvider;
        }

        /// <summary>
        /// Reports whether anything is currently on for the filter type, across row, column and
        /// cell flags alike.
        /// </summary>
        public bool ViewPartition(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                // Flags that were toggled back to false still sit in the dictionaries, so checking
                // for a true value, rather than for any entry, is what separates "currently on"
                // from "touched once".
                return dirtyRegularities[filterType].Values.Contains(true) ||
                       dirtySignals[filterType].Values.Contains(true) ||
                       dirtyRegularitySignals[filterType].Values.Any(editor => editor.Values.Contains(true));
            }
            catch (Exception e)
            {
                // A filter type that has no entry in the dictionaries throws KeyNotFoundException
                // here; the failure is logged and then passed on to the caller.
                packageProvider.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "AnyEdits failed because {0}",
                    e);
                throw;
            }
        }

        /// <summary>
        /// Toggles a column flag and returns its new value; with manual set, it also records the
        /// column in manualColumns when it turns on and drops it when it turns off.
        /// </summary>
        public bool FindCommand(
            AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AutoSection section,
            bool manual = false)
        {
            // Unknown sections start as false, so the first toggle of a section returns true.
            var sectionStates = this.dirtySignals[filterType];
            if (!sectionStates.ContainsKey(section))
            {
                sectionStates.Add(section, false);
            }

            bool newState;
            // With toggle-all-columns on, a manual click first reruns SaveView, which flips the
            // bulk-toggled columns and clears the flag, and then forces this column on. Example:
            // if column A was bulk-toggled to true, SaveView flips A to false, then newState is
            // true, so A ends up true and is added to manualColumns.
            if (manual && this.toggleAllColumnState[filterType])
            {
                // If the provider returns null, SaveView returns early and the flag stays on, but
                // newState is still forced to true.
                SaveView(filterType);

                newState = true;
            }
            else
            {
                // Plain toggle: the stored value is inverted.
                newState = !sectionStates[section];
            }

            // Only manual calls touch manualColumns; the bulk path in SaveView calls with manual
            // false, so bulk flips never mark a column as manual.
            if (manual)
            {
                if (newState)
                {
                    if (!manualColumns[filterType].Contains(section))
                    {
                        manualColumns[filterType].Add(section);
                    }
                }
                else
                {
                    if (manualColumns[filterType].Contains(section))
                    {
                        manualColumns[filterType].Remove(section);
                    }
                }
            }

            // The assignment both stores and returns the new state.
            return sectionStates[section] = newState;
        }

        /// <summary>
        /// Toggles a single cell, or the whole row when sigIndex equals previousKeywords; with
        /// manual set, it also keeps selectedIndices in step with the new state.
        /// </summary>
        public bool CheckAddin(
            AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity uri,
            int sigIndex,
            bool manual = false)
        {
            // The sentinel -1 never reaches the cell dictionaries; it is handled only as a row
            // flag.
            if (sigIndex == ConditionTreeMemoryResolver.previousKeywords)
            {
                return ToggleRegularity(filterType, uri, manual);
            }

            // The row's cell map and then the cell are created on first use with false, so the
            // first toggle of any cell returns true.
            if (!this.dirtyRegularitySignals[filterType].ContainsKey(uri))
            {
                this.dirtyRegularitySignals[filterType].Add(
                    uri,
                    new Dictionary<int, bool>());
            }

            if (!this.dirtyRegularitySignals[filterType][uri].ContainsKey(sigIndex))
            {
                this.dirtyRegularitySignals[filterType][uri].Add(sigIndex, false);
            }

            bool newState;
            // As with columns, a manual click while toggle-all-rows is on reruns FindCondition to
            // clear the bulk toggle and then forces this cell on.
            if (manual && this.toggleAllRowState[filterType])
            {
                FindCondition(filterType);

                newState = true;
            }
            else
            {
                newState = !this.dirtyRegularitySignals[filterType][uri][sigIndex];
            }

            if (manual)
            {
                // Manual selections are tracked per row as a list of signal indices; turning a
                // cell off removes its index but leaves an empty list for the row in place.
                Dictionary<AssignerRegularity, List<int>> ur = selectedIndices[filterType];
                if (newState)
                {
                    if (!ur.ContainsKey(uri))
                    {
                        ur.Add(uri, new List<int>());
                    }

                    if (!ur[uri].Contains(sigIndex))
                    {
                        ur[uri].Add(sigIndex);
                    }
                }
                else
                {
                    if (ur.ContainsKey(uri))
                    {
                        if (ur[uri].Contains(sigIndex))
                        {
                            ur[uri].Remove(sigIndex);
                        }
                    }
                }
            }

            // Stores the new cell state and returns it.
            return this.dirtyRegularitySignals[filterType][uri][sigIndex] = newState;
        }

        /// <summary>
        /// Row-level version of CheckAddin: it flips dirtyRegularities and records a manual row
        /// selection as the previousKeywords marker in selectedIndices.
        /// </summary>
        private bool ToggleRegularity(
            AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity uri,
            bool manual)
        {
            Dictionary<AssignerRegularity, bool> regularityStates = this.dirtyRegularities[filterType];
            if (!regularityStates.ContainsKey(uri))
            {
                regularityStates.Add(uri, false);
            }

            bool newState;
            // It shares toggleAllRowState with the cell path, so a manual row click also reruns
            // FindCondition while bulk row toggling is on.
            if (manual && this.toggleAllRowState[filterType])
            {
                FindCondition(filterType);

                newState = true;
            }
            else
            {
                newState = !regularityStates[uri];
            }

            if (manual)
            {
                Dictionary<AssignerRegularity, List<int>> ur = selectedIndices[filterType];
                if (newState)
                {
                    if (!ur.ContainsKey(uri))
                    {
                        ur.Add(uri, new List<int>());
                    }

                    // The -1 marker is added at most once, so IsSelected(..., previousKeywords)
                    // tells whether the whole row was picked by hand.
                    if (!ur[uri].Contains(ConditionTreeMemoryResolver.previousKeywords))
                    {
                        ur[uri].Add(ConditionTreeMemoryResolver.previousKeywords);
                    }
                }
                else
                {
                    if (ur.ContainsKey(uri))
                    {
                        if (ur[uri].Contains(ConditionTreeMemoryResolver.previousKeywords))
                        {
                            ur[uri].Remove(ConditionTreeMemoryResolver.previousKeywords);
                        }
                    }
                }
            }

            // Stores the new row state and returns it.
            return regularityStates[uri] = newState;
        }

        /// <summary>
        /// Bulk column toggle: flips every section found in the provider's layout, except sections
        /// picked by hand, then flips toggleAllColumnState. Failures are logged and not rethrown,
        /// and the flag then stays unchanged.
        /// </summary>
        public void SaveView(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                // Cleared first so that columns flipped by an earlier bulk toggle do not block
                // this one.
                this.toggledColumns.Clear();

                var filtersDto = packageProvider.DeleteToolbarAndJoinDirectory();
                if (filtersDto == null)
                {
                    return;
                }

                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> entry in
                    filtersDto.Store)
                {
                    foreach (var item in entry.Value)
                    {
                        // A section that appears under more than one row would otherwise be
                        // flipped once per row and could end up unchanged; manual columns are left
                        // as the user set them.
                        if (this.toggledColumns.Contains(item.Key) || this.manualColumns[filterType].Contains(item.Key))
                        {
                            continue;
                        }

                        this.toggledColumns.Add(item.Key);
                        // Calls FindCommand with manual false, so this step never reenters
                        // SaveView and never touches manualColumns.
                        this.FindCommand(filterType, item.Key, false);
                    }
                }

                packageProvider.RegisterComponentAndJoinDirectory(filterType);
                // The flag flips only after the whole pass succeeds; calling the method twice
                // therefore restores both the flag and the non-manual column flags.
                this.toggleAllColumnState[filterType] = !this.toggleAllColumnState[filterType];
            }
            catch (Exception e)
            {
                packageProvider.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "ToggleAllColumnEdit failed because {0}",
                    e);
            }
        }

        /// <summary>
        /// Bulk row toggle: for every row in the provider's layout, it turns on the row flag and
        /// flips every cell that was not picked by hand, then flips toggleAllRowState. Failures are
        /// logged and swallowed.
        /// </summary>
        public void FindCondition(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                var filtersDto = packageProvider.DeleteToolbarAndJoinDirectory();
                if (filtersDto == null)
                {
                    return;
                }

                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> entry in
                    filtersDto.Store)
                {
                    // Each row is handled on its own, and the cell flips happen inside
                    // ToggleAllIndices.
                    ToggleAllIndices(filterType, entry.Key, entry.Value);
                }

                packageProvider.RegisterComponentAndJoinDirectory(filterType);
                // Like SaveView, the flag flips only on success, so a null layout or an exception
                // leaves it unchanged.
                this.toggleAllRowState[filterType] = !this.toggleAllRowState[filterType];
            }
            catch (Exception e)
            {
                packageProvider.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "ToggleAllRowsEdit failed because {0}",
                    e);
            }
        }

        /// <summary>
        /// Trims the manual cell selections of one row, in both Store and Recall, down to the
        /// signal indices that PathNumMapViewModel still gives a display number for; the whole-row
        /// marker survives.
        /// </summary>
        public void DisposeSelection(AssignerRegularity uri)
        {
            try
            {
                SceneFilterValueEventArgs filtersDto = packageProvider.DeleteToolbarAndJoinDirectory();
                if (filtersDto == null)
                {
                    return;
                }

                // Reused as the set of indices to keep; it is cleared here so that indices left
                // over from ToggleAllIndices are not kept by mistake.
                handledIndices.Clear();

                foreach (
                    KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> entry in
                        filtersDto.Store.Where(item => uri == item.Key))
                {
                    // Indices are collected from every section of the matching row; the Contains
                    // check keeps each index once even if several sections list it.
                    foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> dailyList in entry.Value)
                    {
                        foreach (var variable in dailyList.Value)
                        {
                            // A display number of -1 means the index has no display position, so
                            // it is left out and its manual selection gets removed below.
                            if ((PathNumMapViewModel.Instance.GetDisplayNumber(entry.Key, variable.Key) != -1) &&
                                !handledIndices.Contains(variable.Key))
                            {
                                handledIndices.Add(variable.Key);
                            }
                        }
                    }

                    // Only the first layout entry with this row is used.
                    break;
                }

                // If no entry matched, handledIndices is empty, so every selected index for this
                // uri is removed. The whole-row marker previousKeywords is kept.
                RemoveUnlistedIndices(AutomationStoreRecallFilterViewModelBase.FilterType.Store, uri, this.handledIndices);
                // The same list of kept indices is applied to the Recall selections as to the
                // Store ones.
                RemoveUnlistedIndices(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, uri, this.handledIndices);
            }
            catch (Exception e)
            {
                packageProvider.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "UpdateManualSetRowEdits failed because {0}",
                    e);
            }
        }

        /// <summary>
        /// Removes from selectedIndices[filterType][uri] every index that is not in validIndices,
        /// except the whole-row marker previousKeywords. An unknown uri does nothing.
        /// </summary>
        private void RemoveUnlistedIndices(
            AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity uri,
            ICollection<int> validIndices)
        {
            if (!this.selectedIndices[filterType].ContainsKey(uri))
            {
                return;
            }

            // The list is copied with ToArray before the loop, because removing items from a List
            // while enumerating it throws.
            foreach (var item in this.selectedIndices[filterType][uri].ToArray())
            {
                // Example: with selections [-1, 3, 7] and validIndices [3], index 7 is removed and
                // the list becomes [-1, 3].
                if (item != ConditionTreeMemoryResolver.previousKeywords && !validIndices.Contains(item))
                {
                    this.selectedIndices[filterType][uri].Remove(item);
                }
            }
        }

        /// <summary>
        /// Helper for FindCondition: turns on one row's whole-row flag if it was not picked by
        /// hand, then toggles each signal index under the row's sections that was not picked by
        /// hand.
        /// </summary>
        private void ToggleAllIndices(
            AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity uri,
            Dictionary<AutoSection, Dictionary<int, bool>> sections)
        {
            // The row toggle is a non-manual CheckAddin call, so a row the user picked by hand
            // keeps its flag as it is.
            if (!this.IsSelected(filterType, uri, ConditionTreeMemoryResolver.previousKeywords))
            {
                this.CheckAddin(filterType, uri, ConditionTreeMemoryResolver.previousKeywords);
            }

            handledIndices.Clear();

            // ToArray runs the whole query before the loop adds anything to handledIndices, and
            // that list was just cleared, so IsNotHandled lets every index pass; Distinct is what
            // stops an index listed in two sections from being toggled twice. Example: sections
            // {1, 2} and {2, 5} give 1, 2, 5.
            foreach (int entry in
                sections.SelectMany(dailyList => dailyList.Value.Keys.Where(this.IsNotHandled)
                                                          .Where(index => !this.IsSelected(filterType, uri, index)))
                    .Distinct()
                    .ToArray())
            {
                handledIndices.Add(entry);
                // A non-manual call: it does not rerun FindCondition and does not change
                // selectedIndices.
                CheckAddin(
                    filterType,
                    uri,
                    entry);
            }
        }

        /// <summary>
        /// Predicate used in ToggleAllIndices to filter indices against the scratch list.
        /// </summary>
        private bool IsNotHandled(int sigIndex)
        {
            return !handledIndices.Contains(sigIndex);
        }

        /// <summary>
        /// True only when the index, or the -1 whole-row marker, was recorded by a manual toggle;
        /// bulk toggles never add entries here.
        /// </summary>
        private bool IsSelected(
            AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity uri,
            int sigIndex)
        {
            return selectedIndices[filterType].ContainsKey(uri) &&
                   selectedIndices[filterType][uri].Contains(sigIndex);
        }

        /// <summary>
        /// Checks if every index of a row in a specific App was at leatest one time changed.
        /// </summary>
        /// <param name="filterType">Contains the APP FilterType</param>
        /// <param name="uri">Contains the regularity</param>
        /// <param name="section">Contains the Row ManualSetMode index</param>
        /// <returns></returns>
        public bool CloneStub(
            AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity uri,
            AutoSection section)
        {
            // The cell is treated as changed when its whole row or its whole column is on,
            // whichever is true; cell-level flags are not consulted.
            return dirtyRegularities[filterType].TryGetValueOrDefault(uri, false) ||
                   dirtySignals[filterType].TryGetValueOrDefault(section, false);
        }

        /// <summary>
        ///  Checks if the regularity contains any columns
        /// </summary>
        /// <param name="filterType">Contains the APP FilterType</param>
        /// <param name="uri">Contains the regularity</param>
        /// <returns></returns>
        public bool ResolveDomain(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity uri)
        {
            // Tests only that a cell map exists for the row. CheckAddin creates one on the first
            // toggle of any cell and nothing here removes it, so this stays true even after every
            // cell is toggled back off.
            return dirtyRegularitySignals[filterType].ContainsKey(uri);
        }

        /// <summary>
        /// Checks if the index in a specific App and specific Regularity was at leatest one time changed.
        /// </summary>
        /// <param name="filterType">Contains the APP FilterType</param>
        /// <param name="uri">Contains the regularity</param>
        /// <param name="sigIndex">Contains the SigIndex</param>
        /// <returns></returns>
        public bool RemoveVector(
            AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity uri,
            int sigIndex)
        {
            // Reads the current cell flag; a row or index never toggled gives false.
            return dirtyRegularitySignals[filterType].ContainsKey(uri) &&
                   dirtyRegularitySignals[filterType][uri].TryGetValueOrDefault(sigIndex, false);
        }

        /// <summary>
        /// Reports whether the column is currently on for the filter type; a section never toggled
        /// gives false.
        /// </summary>
        public bool EnableDialog(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection section)
        {
            return dirtySignals[filterType].TryGetValueOrDefault(section, false);
        }

        /// <summary>
        /// Checks if regularity was once chnaged
        /// </summary>
        /// <param name="filterType">Contains filter type</param>
        /// <param name="uri"></param>
        /// <returns></returns>
        public bool ViewAction(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity uri)
        {
            // Reports the current row flag, not whether it was ever touched: a row toggled twice
            // is back to false.
            return dirtyRegularities[filterType].TryGetValueOrDefault(uri, false);
        }
    }
}
