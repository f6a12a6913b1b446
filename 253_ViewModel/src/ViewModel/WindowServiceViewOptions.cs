/*
 * Keeps, separately for the Store and Recall filter types, on/off edit toggles for a grid whose
 * rows are grouped by regularity and whose columns are AutoSections, and records which toggles
 * came from direct manual picks. A single toggle flips one entry. The toggle-all commands read the
 * current selection from the host, flip every entry in it except manual picks, ask the host to
 * update, then invert an all-toggled flag. A manual single toggle made while that flag is set
 * first reruns the toggle-all, which inverts the flag, and then forces the picked entry on. The
 * read methods report whether any entry, or one given entry, is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;

namespace ViewModel
{
    internal class WindowServiceViewOptions
    {
        /// <summary>
        /// Same value as the row index that ListMemory routes to the regularity-level toggle and
        /// that marks a group pick in manualRowEdits.
        /// </summary>
        public const int nameToken = -1;

        private readonly ServerServiceViewOptions host;
        /// <summary>
        /// Every per-filter dictionary below holds only the Store and Recall keys, so a lookup with
        /// any other FilterType value throws KeyNotFoundException. This one starts false and is
        /// inverted only after a column toggle-all reaches the host update.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
            allColumnsToggled =
                new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
                {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false },
                };
        /// <summary>
        /// Row counterpart of allColumnsToggled, inverted only after ExtractControl reaches the
        /// host update.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
                allRowsToggled =
                new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
                {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false },
                };
        /// <summary>
        /// Regularity-level state, meaning the row -1 entry of each group. Keys are added the first
        /// time they are toggled and are never removed.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
                regularityEdits =
                new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
                {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>() },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>() },
                };
        /// <summary>
        /// Per regularity, row number to on/off. Inner dictionaries are created lazily by
        /// ListMemory and survive FormatStream, which is why DetachAction can be true while every
        /// value is false.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
                rowEdits =
                new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
                {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() },
                };
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
                columnEdits =
                new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
                {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>() },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>() },
                };

        /// <summary>
        /// Sections switched on by manual toggles. The column toggle-all skips them, and a manual
        /// toggle off removes them again.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
                manualColumnEdits =
                new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
                {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>() },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>() },
                };
        /// <summary>
        /// Rows switched on by manual toggles, with -1 standing for the regularity itself. The row
        /// toggle-all skips these, and ConnectPath prunes them.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
                manualRowEdits =
                new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
                {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>() },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>() },
                };
        /// <summary>
        /// Scratch list reused by InsertControl so that a section appearing under several
        /// regularities is toggled only once per run.
        /// </summary>
        private readonly List<AutoSection> toggledColumns = new List<AutoSection>();

        /// <summary>
        /// Scratch list shared by ConnectPath and ToggleRows, and cleared at the start of each.
        /// Neither method calls the other, so their use never overlaps.
        /// </summary>
        private readonly List<int> rowNumbers = new List<int>();

        /// <summary>
        /// The host is stored without a check, and every logging path and both toggle-all commands
        /// dereference it.
        /// </summary>
        public WindowServiceViewOptions(ServerServiceViewOptions host)
        {
            this.host = host;
        }

        /// <summary>
        /// True if any regularity, column or row entry of the filter type is on. Failures are
        /// traced and rethrown, unlike the toggle-all commands, which swallow them.
        /// </summary>
        public bool UpdateStub(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return regularityEdits[filterType].Values.Contains(true) ||
                       columnEdits[filterType].Values.Contains(true) ||
                       rowEdits[filterType].Values.Any(x => x.Values.Contains(true));
            }
            catch (Exception e)
            {
                host.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Same as UpdateStub but ignores single-row entries: only regularity-level and column
        /// entries count.
        /// </summary>
        public bool InsertEmulator(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return regularityEdits[filterType].Values.Contains(true) ||
                       columnEdits[filterType].Values.Contains(true);
            }
            catch (Exception e)
            {
                host.Trace.TraceEvent(TraceEventType.Error, 0, "AnyColumnOrRowEdits failed because {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Only single-row entries count here, the complement of InsertEmulator.
        /// </summary>
        public bool CopyCondition(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return rowEdits != null && rowEdits[filterType].Values.Any(x => x.Values.Contains(true));
            }
            catch (Exception e)
            {
                host.Trace.TraceEvent(TraceEventType.Error, 0, "AnyExpandedRowEdits failed because {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Toggles one column entry and returns its new state. Example: with allColumnsToggled
        /// false, a section that is on turns off and, if manual, leaves manualColumnEdits. With the
        /// flag true, a manual toggle reruns InsertControl, which inverts the flag, and the section
        /// ends on whatever it was.
        /// </summary>
        public bool IncreaseProject(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection section, bool manualEdit = false)
        {
            var flag = false;

            var dictionary = columnEdits[filterType];
            // Seeding false makes a first toggle turn the entry on and keeps the lookups below
            // from throwing.
            if (!dictionary.ContainsKey(section))
            {
                dictionary.Add(section, false);
            }

            // Non-manual calls, including those from InsertControl itself, never take this branch,
            // so InsertControl cannot recurse.
            if (manualEdit && allColumnsToggled[filterType])
            {
                InsertControl(filterType);
                flag = true;
            }
            else
            {
                flag = !dictionary[section];
            }

            // Manual bookkeeping follows the final flag, so a forced-on section is recorded as a
            // manual pick.
            if (manualEdit)
            {
                if (flag)
                {
                    if (!manualColumnEdits[filterType].Contains(section))
                    {
                        manualColumnEdits[filterType].Add(section);
                    }
                }
                else
                {
                    if (manualColumnEdits[filterType].Contains(section))
                    {
                        manualColumnEdits[filterType].Remove(section);
                    }
                }
            }

            // This assignment runs after any InsertControl call, so it overrides whatever that
            // call did to this section.
            return dictionary[section] = flag;
        }

        /// <summary>
        /// Toggles one row entry of a regularity and returns its new state. Row -1 is handed to
        /// ToggleRegularityEdit instead. The manual and all-toggled rules match IncreaseProject,
        /// but they use allRowsToggled and ExtractControl.
        /// </summary>
        public bool ListMemory(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, int row,
                               bool manualEdit = false)
        {
            if (row == -1)
            {
                return ToggleRegularityEdit(filterType, regularity, manualEdit);
            }

            if (!rowEdits[filterType].ContainsKey(regularity))
            {
                rowEdits[filterType].Add(regularity, new Dictionary<int, bool>());
            }
            if (!rowEdits[filterType][regularity].ContainsKey(row))
            {
                rowEdits[filterType][regularity].Add(row, false);
            }

            bool flag;
            // ExtractControl may toggle this very row through ToggleRows. The assignment at the
            // end then forces it on regardless.
            if (manualEdit && allRowsToggled[filterType])
            {
                ExtractControl(filterType);
                flag = true;
            }
            else
            {
                flag = !rowEdits[filterType][regularity][row];
            }

            if (manualEdit)
            {
                var dictionary = manualRowEdits[filterType];
                if (flag)
                {
                    if (!dictionary.ContainsKey(regularity))
                    {
                        dictionary.Add(regularity, new List<int>());
                    }
                    if (!dictionary[regularity].Contains(row))
                    {
                        dictionary[regularity].Add(row);
                    }
                }
                else
                {
                    if (dictionary.ContainsKey(regularity) && dictionary[regularity].Contains(row))
                    {
                        dictionary[regularity].Remove(row);
                    }
                }
            }

            // The nested dictionaries were created above, so this indexer cannot miss.
            return rowEdits[filterType][regularity][row] = flag;
        }

        /// <summary>
        /// Regularity-level twin of the row path in ListMemory. It stores state in regularityEdits
        /// and records the manual pick as -1 under the regularity.
        /// </summary>
        private bool ToggleRegularityEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, bool manualEdit)
        {
            bool flag;

            var dictionary1 = regularityEdits[filterType];
            if (!dictionary1.ContainsKey(regularity))
            {
                dictionary1.Add(regularity, false);
            }

            if (manualEdit && allRowsToggled[filterType])
            {
                ExtractControl(filterType);
                flag = true;
            }
            else
            {
                flag = !dictionary1[regularity];
            }

            if (manualEdit)
            {
                var dictionary2 = manualRowEdits[filterType];
                if (flag)
                {
                    if (!dictionary2.ContainsKey(regularity))
                    {
                        dictionary2.Add(regularity, new List<int>());
                    }
                    if (!dictionary2[regularity].Contains(-1))
                    {
                        dictionary2[regularity].Add(-1);
                    }
                }
                else
                {
                    if (dictionary2.ContainsKey(regularity) && dictionary2[regularity].Contains(-1))
                    {
                        dictionary2[regularity].Remove(-1);
                    }
                }
            }

            return dictionary1[regularity] = flag;
        }


        /// <summary>
        /// Column toggle-all: flips every section in the current selection that is not a manual
        /// pick, then asks the host to update and inverts allColumnsToggled.
        /// </summary>
        public void InsertControl(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                toggledColumns.Clear();
                var sceneFilterValueEventArgs = host.EditSelectionAndAddCommand();
                // With no selection, nothing is toggled and allColumnsToggled keeps its value.
                if (sceneFilterValueEventArgs == null)
                {
                    return;
                }

                foreach (var regularityEntry in sceneFilterValueEventArgs.Store)
                {
                    foreach (var sectionEntry in regularityEntry.Value)
                    {
                        // Example: if section S appears under two regularities, only its first
                        // sighting toggles it. If S is in manualColumnEdits, it is never toggled
                        // here.
                        if (toggledColumns.Contains(sectionEntry.Key) ||
                            manualColumnEdits[filterType].Contains(sectionEntry.Key))
                        {
                            continue;
                        }

                        toggledColumns.Add(sectionEntry.Key);
                        // This non-manual call only flips the entry and never touches
                        // manualColumnEdits.
                        IncreaseProject(filterType, sectionEntry.Key);
                    }
                }


                host.UpdateSymbolAndAddCommand(filterType);


                // The flag is inverted only when the loop and the host update complete without
                // throwing.
                allColumnsToggled[filterType] = !allColumnsToggled[filterType];
            }
            catch (Exception e)
            {
                // The exception is traced and swallowed, so callers such as IncreaseProject carry
                // on with their own assignment.
                host.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", e);
            }
        }

        /// <summary>
        /// Turns every regularity, column and row entry of the filter type off. Keys, manual picks
        /// and the all-toggled flags are left as they are.
        /// </summary>
        public void FormatStream(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            if (regularityEdits[filterType].Values.Contains(true))
            {
                var dictionary = regularityEdits[filterType];
                // Enumerates a copy of the keys, so values are written while no enumeration of the
                // dictionary itself is in progress.
                foreach (var key in dictionary.Keys.ToList())
                {
                    dictionary[key] = false;
                }
            }

            if (columnEdits[filterType].Values.Contains(true))
            {
                var dictionary = columnEdits[filterType];
                foreach (var key in dictionary.Keys.ToList())
                {
                    dictionary[key] = false;
                }
            }

            if (rowEdits[filterType].Values.Any(x => x.Values.Contains(true)))
            {
                var dictionary = rowEdits[filterType];
                foreach (var key in dictionary.Keys.ToList())
                {
                    foreach (var key2 in dictionary[key].Keys.ToList())
                    {
                        dictionary[key][key2] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Row toggle-all: for each regularity in the selection, flips its group entry and its rows
        /// unless they are manual picks, then asks the host to update and inverts allRowsToggled.
        /// </summary>
        public void ExtractControl(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                var sceneFilterValueEventArgs = host.EditSelectionAndAddCommand();
                if (sceneFilterValueEventArgs == null)
                {
                    return;
                }

                foreach (var regularityEntry in sceneFilterValueEventArgs.Store)
                {
                    ToggleRows(filterType, regularityEntry.Key, regularityEntry.Value);
                }

                host.UpdateSymbolAndAddCommand(filterType);

                // As with columns, the flag changes only after a non-null selection has been
                // processed without throwing.
                allRowsToggled[filterType] = !allRowsToggled[filterType];
            }
            catch (Exception e)
            {
                host.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", e);
            }
        }

        /// <summary>
        /// Trims the manual row picks of one regularity, for both filter types, to the rows that
        /// are still in the selection and still have a display number. -1 is added to
        /// rowNumbers, so a manual group pick (-1) is kept here.
        /// </summary>
        public void ConnectPath(AssignerRegularity regularity)
        {
            try
            {
                var sceneFilterValueEventArgs = host.EditSelectionAndAddCommand();
                if (sceneFilterValueEventArgs == null)
                {
                    return;
                }

                rowNumbers.Clear();
                // Only the first selection entry whose key equals the regularity is read, because
                // of the break below.
                foreach (var filter in sceneFilterValueEventArgs.Store.Where(
                    x => regularity == x.Key))
                {
                    foreach (var sectionEntry in filter.Value)
                    {
                        foreach (var rowEntry in sectionEntry.Value)
                        {
                            // Rows with no display number, reported as -1, do not count as still
                            // valid, so their manual picks are dropped.
                            if (PathNumMapViewModel.Instance.GetDisplayNumber(filter.Key, rowEntry.Key) == -1 ||
                                rowNumbers.Contains(rowEntry.Key))
                            {
                                continue;
                            }

                            rowNumbers.Add(rowEntry.Key);
                        }
                    }

                    break;
                }

                rowNumbers.Add(-1);
                // If the selection holds no entry for the regularity, only -1 remains valid. Every
                // manual row pick of that regularity is then removed, except the group pick.
                RemoveObsoleteManualRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Store, regularity, rowNumbers);
                RemoveObsoleteManualRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, regularity, rowNumbers);
            }
            catch (Exception e)
            {
                host.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", e);
            }
        }

        /// <summary>
        /// Iterates a copy of the list so that entries can be removed during the loop. A regularity
        /// with no manual list is left untouched.
        /// </summary>
        private void RemoveObsoleteManualRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity,
                                 ICollection<int> validRows)
        {
            if (!manualRowEdits[filterType].ContainsKey(regularity))
            {
                return;
            }

            foreach (var key in manualRowEdits[filterType][regularity].ToArray())
            {
                if (!validRows.Contains(key))
                {
                    manualRowEdits[filterType][regularity].Remove(key);
                }
            }
        }


        /// <summary>
        /// Example: with sections {A: {3, 5}, B: {5, 7}} and row 7 a manual pick, the group entry
        /// is flipped unless -1 is a manual pick, rows 3 and 5 are each flipped once, and row 7 is
        /// left alone.
        /// </summary>
        private void ToggleRows(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity,
                               Dictionary<AutoSection, Dictionary<int, bool>> sections)
        {
            if (!IsManualRowEdit(filterType, regularity, -1))
            {
                ListMemory(filterType, regularity, -1, false);
            }


            rowNumbers.Clear();
            // ToArray evaluates the whole query, with Distinct removing rows repeated across
            // sections, before any ListMemory call changes state.
            foreach (var rowNumber in sections.SelectMany(
                x => x.Value.Keys
                      .Where(row => !rowNumbers.Contains(row))
                      .Where(row => !IsManualRowEdit(filterType, regularity, row))).Distinct().ToArray())
            {
                rowNumbers.Add(rowNumber);
                // Passing manualEdit false keeps ListMemory from reentering ExtractControl and
                // from altering manual picks.
                ListMemory(filterType, regularity, rowNumber, false);
            }
        }

        private bool IsManualRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, int row)
        {
            return manualRowEdits[filterType].ContainsKey(regularity) && manualRowEdits[filterType][regularity].Contains(row);
        }

        /// <summary>
        /// A cell counts as edited when its regularity-level entry or its column entry is on.
        /// Single-row entries are not consulted.
        /// </summary>
        public bool DeploySymbol(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, AutoSection section)
        {
            return (regularityEdits[filterType].TryGetValueOrDefault(regularity) ||
                    columnEdits[filterType].TryGetValueOrDefault(section));
        }

        /// <summary>
        /// Reports only that some row of the regularity was ever toggled, whatever the current
        /// values are.
        /// </summary>
        public bool DetachAction(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity)
        {
            return rowEdits[filterType].ContainsKey(regularity);
        }

        /// <summary>
        /// The ContainsKey guard means an untouched regularity gives false rather than a failed
        /// lookup.
        /// </summary>
        public bool DisconnectFunction(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity,
                                      int row)
        {
            return rowEdits[filterType].ContainsKey(regularity) &&
                   rowEdits[filterType][regularity].TryGetValueOrDefault(row);
        }

        public bool CheckEmulator(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection section)
        {
            return columnEdits[filterType].TryGetValueOrDefault(section);
        }

        public bool ToggleDirectory(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity)
        {
            return regularityEdits[filterType].TryGetValueOrDefault(regularity);
        }

        /// <summary>
        /// Callbacks the owner supplies: a trace source for the error paths, the current selection,
        /// and a per-filter update step.
        /// </summary>
        public interface ServerServiceViewOptions
        {
            SeverityTraceSource Trace { get; }
            /// <summary>
            /// Returning null makes every toggle-all and ConnectPath return without changes. Its
            /// Store maps each regularity to sections, and each section to row-keyed entries.
            /// </summary>
            SceneFilterValueEventArgs EditSelectionAndAddCommand();
            /// <summary>
            /// The returned bool is ignored by both toggle-all commands.
            /// </summary>
            bool UpdateSymbolAndAddCommand(AutomationStoreRecallFilterViewModelBase.FilterType filterType);
        }
    }
}
