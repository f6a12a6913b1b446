/*
 * Tracks which rows, single row values and columns of a filter grid are marked as edited, kept
 * apart for the Store and Recall filter types, and answers queries about those marks. A single
 * toggle flips one flag. The toggle-all operations fetch the grid data from the owner, flip every
 * row or column not toggled by hand, call back into the owner for that filter type, and then
 * invert their own all-toggled flag. Hand toggles are recorded in the manual lists so that
 * toggle-all passes skip them. A hand toggle made while toggle-all is on first runs toggle-all
 * again to flip it back. Every per-type dictionary holds only the Store and Recall keys, so any
 * other filter type throws KeyNotFoundException.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static PRIRORA.ViewModel.CueAutomation.AutomationStoreRecallFilterViewModelBase;

namespace ViewModel
{
    internal class QueueLayoutToolbarProvider
    {
        /// <summary>
        /// Callbacks into the owning view model, which supply the grid data, the follow-up step
        /// after a toggle-all, and the trace used for error logging.
        /// </summary>
        public interface MenuItemToolbarProvider
        {
            SeverityTraceSource Trace { get; }

            /// <summary>
            /// Returns the grid data whose Store maps regularity to section to row value to flag;
            /// when it returns null, each toggle-all pass stops without changing anything.
            /// </summary>
            SceneFilterValueEventArgs EnableMemoryAndReplacePage();
            /// <summary>
            /// Called after a toggle-all pass has flipped its flags; its result is ignored here.
            /// </summary>
            bool ResolveGroupAndReplacePage(FilterType filterType);
        }

        /// <summary>
        /// Row value that stands for the whole row rather than one expanded value; SelectAddin
        /// routes it to the row-level flag, and stale-entry cleanup never removes it.
        /// </summary>
        public const int lockCache = -1;

        private readonly MenuItemToolbarProvider owner;
        /// <summary>
        /// Whether a toggle-all-columns pass is currently on, for each filter type; RemovePlugin
        /// inverts it on each pass that completes.
        /// </summary>
        private readonly Dictionary<FilterType, bool> allColumnsToggled =
            new Dictionary<FilterType, bool>() { { FilterType.Store, false }, { FilterType.Recall, false } };

        /// <summary>
        /// Whether a toggle-all-rows pass is currently on, for each filter type; UpdateToolbar
        /// inverts it on each pass that completes.
        /// </summary>
        private readonly Dictionary<FilterType, bool> allRowsToggled =
            new Dictionary<FilterType, bool>() { { FilterType.Store, false }, { FilterType.Recall, false } };

        /// <summary>
        /// Row-level edit flags. Entries are added as false the first time a row is toggled, and
        /// clearing resets them to false rather than removing them.
        /// </summary>
        private readonly Dictionary<FilterType, Dictionary<AssignerRegularity, bool>> rowEdits =
            new Dictionary<FilterType, Dictionary<AssignerRegularity, bool>>()
            {
                { FilterType.Store, new Dictionary<AssignerRegularity, bool>() },
                { FilterType.Recall, new Dictionary<AssignerRegularity, bool>() }
            };

        /// <summary>
        /// Edit flags for single values within an expanded row, keyed by filter type, then
        /// regularity, then row value.
        /// </summary>
        private readonly Dictionary<FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> expandedRowEdits =
            new Dictionary<FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>()
            {
                { FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() },
                { FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() }
            };

        /// <summary>
        /// Column edit flags per filter type, created lazily as false in the same way as the row
        /// flags.
        /// </summary>
        private readonly Dictionary<FilterType, Dictionary<AutoSection, bool>> columnEdits =
            new Dictionary<FilterType, Dictionary<AutoSection, bool>>()
            {
                { FilterType.Store, new Dictionary<AutoSection, bool>() },
                { FilterType.Recall, new Dictionary<AutoSection, bool>() }
            };

        /// <summary>
        /// Columns the user toggled by hand and left edited; RemovePlugin skips these.
        /// </summary>
        private readonly Dictionary<FilterType, List<AutoSection>> manualColumnEdits = new Dictionary<FilterType, List<AutoSection>>()
        {
            { FilterType.Store, new List<AutoSection>() },
            { FilterType.Recall, new List<AutoSection>() }
        };

        /// <summary>
        /// Row values the user toggled by hand and left edited, with lockCache standing for the
        /// whole row; toggle-all-rows skips these.
        /// </summary>
        private readonly Dictionary<FilterType, Dictionary<AssignerRegularity, List<int>>> manualRowEdits =
            new Dictionary<FilterType, Dictionary<AssignerRegularity, List<int>>>()
            {
                { FilterType.Store, new Dictionary<AssignerRegularity, List<int>>() },
                { FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>() }
            };

        /// <summary>
        /// Scratch list used by RemovePlugin so that a section appearing under several regularities
        /// is toggled only once per pass.
        /// </summary>
        private readonly List<AutoSection> toggledColumns = new List<AutoSection>();
        /// <summary>
        /// Scratch list shared by ToggleRowValues and ChangeVector; both clear it before use.
        /// </summary>
        private readonly List<int> rowValues = new List<int>();

        // ReSharper disable once TooManyDependencies
        public QueueLayoutToolbarProvider(MenuItemToolbarProvider owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// True when any row, column or expanded value is flagged for the filter type. Errors are
        /// traced and then rethrown to the caller.
        /// </summary>
        public bool SaveAssembly(FilterType filterType)
        {
            try
            {
                return rowEdits[filterType].Values.Contains(true) || columnEdits[filterType].Values.Contains(true) ||
                       expandedRowEdits[filterType].Values.Any(x => x.Values.Contains(true));
            }
            catch (Exception e)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", e);
                throw;                
            }
        }

        /// <summary>
        /// Like SaveAssembly, but ignores expanded row values and looks only at row and column
        /// flags.
        /// </summary>
        public bool CloseAssistant(FilterType filterType)
        {
            try
            {
                return rowEdits[filterType].Values.Contains(true) || columnEdits[filterType].Values.Contains(true);
            }
            catch (Exception e)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "AnyColumnOrRowEdits failed because {0}", e);
                throw;
            }
        }

        /// <summary>
        /// True when any expanded row value is flagged for the filter type; row and column flags
        /// are ignored.
        /// </summary>
        public bool ReduceOptions(FilterType filterType)
        {
            try
            {
                return expandedRowEdits != null && expandedRowEdits[filterType].Values.Any(x => x.Values.Contains(true));
            }
            catch (Exception e)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "AnyExpandedRowEdits failed because {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Flips the edit flag of one column and returns the new value. For example, an unseen
        /// section is added as false, so the first call stores and returns true and a second call
        /// returns false. A manual call made while toggle-all-columns is on first reruns
        /// RemovePlugin and then forces this section to true.
        /// </summary>
        public bool DisconnectPackage(FilterType filterType, AutoSection section, bool manual = false)
        {
            bool edited;
            var path = columnEdits[filterType];
            if (!path.ContainsKey(section))
            {
                path.Add(section, false);
            }

            // RemovePlugin may flip this same section as well, but the assignment at the end of
            // this method overrides it with true.
            if (manual && allColumnsToggled[filterType])
            {
                RemovePlugin(filterType);
                edited = true;
            }
            else
            {
                edited = !path[section];
            }

            // The manual list mirrors the final state: a hand toggle that leaves the column edited
            // records it, and one that clears it removes it.
            if (manual)
            {
                if (edited)
                {
                    if (!manualColumnEdits[filterType].Contains(section))
                        manualColumnEdits[filterType].Add(section);
                }
                else if (manualColumnEdits[filterType].Contains(section))
                {
                    manualColumnEdits[filterType].Remove(section);
                }
            }

            return path[section] = edited;
        }

        /// <summary>
        /// Flips one expanded row value and returns the new flag. A value of -1 (lockCache) flips
        /// the whole row instead. Missing dictionary levels are created with false, so the first
        /// toggle of a new value yields true.
        /// </summary>
        public bool SelectAddin(FilterType filterType, AssignerRegularity regularity, int value, bool manual = false)
        {
            if (value == -1)
            {
                return ToggleRowEdit(filterType, regularity, manual);
            }

            if (!expandedRowEdits[filterType].ContainsKey(regularity))
            {
                expandedRowEdits[filterType].Add(regularity, new Dictionary<int, bool>());
            }

            if (!expandedRowEdits[filterType][regularity].ContainsKey(value))
            {
                expandedRowEdits[filterType][regularity].Add(value, false);
            }

            bool edited;
            if (manual && allRowsToggled[filterType])
            {
                // Reruns toggle-all-rows, which flips allRowsToggled back off, before this value
                // is forced to true.
                UpdateToolbar(filterType);
                edited = true;
            }
            else
            {
                edited = !expandedRowEdits[filterType][regularity][value];
            }

            if (manual)
            {
                var name = manualRowEdits[filterType];
                if (edited)
                {
                    if (!name.ContainsKey(regularity)) name.Add(regularity, new List<int>());
                    if (!name[regularity].Contains(value)) name[regularity].Add(value);
                }
                else if (name.ContainsKey(regularity) && name[regularity].Contains(value))
                    name[regularity].Remove(value);
            }

            return expandedRowEdits[filterType][regularity][value] = edited;
        }

        /// <summary>
        /// Row-level counterpart of the expanded toggle. It uses the same lazy false entry and the
        /// same forced true while toggle-all-rows is on, and records a hand toggle as -1 in the
        /// manual row list.
        /// </summary>
        private bool ToggleRowEdit(FilterType filterType, AssignerRegularity regularity, bool manual)
        {
            bool edited;
            var exit = rowEdits[filterType];
            if (!exit.ContainsKey(regularity))
            {
                exit.Add(regularity, false);
            }

            if (manual && allRowsToggled[filterType])
            {
                UpdateToolbar(filterType);
                edited = true;
            }
            else
            {
                edited = !exit[regularity];
            }

            if (manual)
            {
                var name = manualRowEdits[filterType];
                if (edited)
                {
                    if (!name.ContainsKey(regularity)) name.Add(regularity, new List<int>());
                    if (!name[regularity].Contains(-1)) name[regularity].Add(-1);
                }
                else if (name.ContainsKey(regularity) && name[regularity].Contains(-1)) name[regularity].Remove(-1);
            }

            return exit[regularity] = edited;
        }

        /// <summary>
        /// Toggle-all-columns: flips every section found in the grid data once, skipping sections
        /// toggled by hand. Errors are traced and swallowed, and they leave allColumnsToggled
        /// unchanged.
        /// </summary>
        public void RemovePlugin(FilterType filterType)
        {
            try
            {
                toggledColumns.Clear();
                var buildProfile = owner.EnableMemoryAndReplacePage();
                if (buildProfile == null)
                {
                    return;
                }

                foreach (var pair in buildProfile.Store)
                {
                    foreach (var innerPair in pair.Value)
                    {
                        if (!toggledColumns.Contains(innerPair.Key) &&
                            !manualColumnEdits[filterType].Contains(innerPair.Key))
                        {
                            toggledColumns.Add(innerPair.Key);
                            // Not passed as manual, so these flips never enter manualColumnEdits
                            // and never trigger the manual toggle-all branch.
                            DisconnectPackage(filterType, innerPair.Key);
                        }
                    }
                }

                owner.ResolveGroupAndReplacePage(filterType);
                allColumnsToggled[filterType] = !allColumnsToggled[filterType];
            }
            catch (Exception e)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", e);
            }
        }

        /// <summary>
        /// Resets every row, column and expanded flag of the filter type to false but keeps the
        /// keys. The manual lists and the all-toggled flags are left as they are.
        /// </summary>
        public void BuildSelection(FilterType filterType)
        {

            if (rowEdits[filterType].Values.Contains(true))
            {
                var exits = rowEdits[filterType];
                // Iterating over a copy of the keys lets the loop assign through the indexer
                // without enumerating the dictionary it changes.
                foreach (var ex in exits.Keys.ToList())
                {
                    exits[ex] = false;
                }
            }

            if (columnEdits[filterType].Values.Contains(true))
            {
                var headers = columnEdits[filterType];
                foreach (var header in headers.Keys.ToList())
                {
                    headers[header] = false;
                }
            }

            if (expandedRowEdits[filterType].Values.Any(x => x.Values.Contains(true)))
            {
                var values = expandedRowEdits[filterType];
                foreach (var rowNum in values.Keys.ToList())
                {
                    foreach (var key in values[rowNum].Keys.ToList())
                    {
                        values[rowNum][key] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Toggle-all-rows: flips every regularity in the grid data through ToggleRowValues, then
        /// calls back into the owner and inverts allRowsToggled. Errors are traced and swallowed.
        /// </summary>
        public void UpdateToolbar(FilterType filterType)
        {
            try
            {
                var buildProfile = owner.EnableMemoryAndReplacePage();
                if (buildProfile == null)
                {
                    return;
                }

                foreach (var pair in buildProfile.Store)
                {
                    ToggleRowValues(filterType, pair.Key, pair.Value);
                }

                owner.ResolveGroupAndReplacePage(filterType);
                allRowsToggled[filterType] = !allRowsToggled[filterType];
            }
            catch (Exception e)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", e);
            }
        }

        /// <summary>
        /// Collects the row values of one regularity that have a display number other than -1. It
        /// then drops hand-toggled values that are no longer in that set from both the Store and
        /// the Recall manual lists.
        /// </summary>
        public void ChangeVector(AssignerRegularity regularity)
        {
            try
            {
                var buildProfile = owner.EnableMemoryAndReplacePage();
                if (buildProfile == null)
                {
                    return;
                }

                rowValues.Clear();
                // ReSharper disable once PossibleInvalidOperationException
                foreach (var pair in buildProfile.Store.Where(p => regularity == p.Key))
                {
                    foreach (var innerPair in pair.Value)
                    {
                        foreach (var innerMostPair in innerPair.Value)
                        {
                            if (PathNumMapViewModel.Instance.GetDisplayNumber(pair.Key, innerMostPair.Key) != -1 &&
                                !rowValues.Contains(innerMostPair.Key))
                            {
                                rowValues.Add(innerMostPair.Key);
                            }
                        }
                    }

                    // Only the first pair whose key matches is read.
                    break;
                }

                RemoveStaleManualRowEdits(FilterType.Store, regularity, rowValues);
                RemoveStaleManualRowEdits(FilterType.Recall, regularity, rowValues);
            }
            catch (Exception e)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", e);
            }
        }

        /// <summary>
        /// Removes manual entries that are not in values, keeping lockCache so that a hand toggle
        /// of the whole row survives.
        /// </summary>
        private void RemoveStaleManualRowEdits(FilterType filterType, AssignerRegularity regularity, ICollection<int> values)
        {
            if (!manualRowEdits[filterType].ContainsKey(regularity))
            {
                return;
            }

            // ToArray takes a snapshot, so entries can be removed from the live list during the
            // loop.
            foreach (int entry in manualRowEdits[filterType][regularity].ToArray())
            {
                if (entry != lockCache && !values.Contains(entry))
                {
                    manualRowEdits[filterType][regularity].Remove(entry);
                }
            }
        }

        /// <summary>
        /// Flips the whole-row flag and then each distinct row value found in any section, skipping
        /// those toggled by hand. For example, sections holding {1,2} and {2,3} toggle 1, 2 and 3
        /// once each. None of these calls is passed as manual, so they do not reach the manual
        /// branch that reruns toggle-all.
        /// </summary>
        private void ToggleRowValues(FilterType filterType, AssignerRegularity regularity, Dictionary<AutoSection, Dictionary<int, bool>> sections)
        {
            if (!IsManualRowEdit(filterType, regularity, -1))
            {
                SelectAddin(filterType, regularity, -1);
            }

            // rowValues is cleared here and filled during the loop, so a value listed under
            // several sections is flipped only once.
            rowValues.Clear();

            foreach (var entry in sections.SelectMany(pair => pair.Value.Keys.Where(key => !rowValues.Contains(key))
                                                                    .Where(key => !IsManualRowEdit(filterType, regularity, key))).ToArray())
            {
                if (rowValues.Contains(entry))
                {
                    continue;
                }

                rowValues.Add(entry);
                SelectAddin(filterType, regularity, entry);
            }
        }

        /// <summary>
        /// True when this row value, or lockCache for the whole row, was toggled by hand and is
        /// still recorded as edited.
        /// </summary>
        private bool IsManualRowEdit(FilterType fetchType, AssignerRegularity regularity, int value)
        {
            return manualRowEdits[fetchType].ContainsKey(regularity) &&
                   manualRowEdits[fetchType][regularity].Contains(value);
        }

        /// <summary>
        /// A cell counts as edited when either its row or its column is flagged; false is passed as
        /// the default for keys never toggled.
        /// </summary>
        public bool NavigateMemory(FilterType filterType, AssignerRegularity regularity, AutoSection value)
        {
            return rowEdits[filterType].TryGetValueOrDefault(regularity, false) ||
                   columnEdits[filterType].TryGetValueOrDefault(value, false);
        }

        /// <summary>
        /// Reports whether any expanded value of the row was ever toggled, whatever its flag is
        /// now, because entries stay after being reset to false.
        /// </summary>
        public bool JoinXmlFile(FilterType fetchType, AssignerRegularity regularity)
        {
            return expandedRowEdits[fetchType].ContainsKey(regularity);
        }

        /// <summary>
        /// Flag of one expanded value, false when the row or the value has no entry.
        /// </summary>
        public bool FindPane(FilterType fetchType, AssignerRegularity regularity, int val)
        {
            return expandedRowEdits[fetchType].ContainsKey(regularity) &&
                   expandedRowEdits[fetchType][regularity].TryGetValueOrDefault(val, false);
        }

        public bool CleanOutline(FilterType filterType, AutoSection section)
        {
            return columnEdits[filterType].TryGetValueOrDefault(section, false);
        }

        public bool EditDomain(FilterType filterType, AssignerRegularity regularity)
        {
            return rowEdits[filterType].TryGetValueOrDefault(regularity, false);
        }
    }
}
