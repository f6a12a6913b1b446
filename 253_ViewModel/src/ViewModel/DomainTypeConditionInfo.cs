/*
 * Tracks, separately for the Store and Recall filter types, which whole rows, columns and single
 * numbers within a row are marked as edited, and which of those marks came from manual toggles.
 * Single toggles go through ListBuilder for columns and ClosePage for numbers, where number -1
 * stands for the whole row. The bulk toggles SaveStore and ToggleContext read the owner's current
 * store data, toggle every column, or every row and number, found there that has no manual mark,
 * notify the owner, and flip a per-filter "all toggled" flag. A manual single toggle made while
 * that flag is set first reruns the bulk toggle and then forces its own mark to true. Read-only
 * queries report the stored marks, and OrderWindow prunes manual number marks that no longer map
 * to a display number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.ViewModel;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    
    /// <summary>
    /// Every dictionary below is pre-seeded with Store and Recall, so indexing by any other
    /// FilterType value throws KeyNotFoundException.
    /// </summary>
    internal class DomainTypeConditionInfo  
    {
        
        /// <summary>
        /// Equals the -1 number that ClosePage treats as the whole row and that manualNumberEdits
        /// uses as the row marker; the methods here write the literal -1 rather than this constant.
        /// </summary>
        public const int activeManager = -1;
        
        /// <summary>
        /// Supplies tracing, the store snapshot read by the bulk operations, and the notification
        /// sent after each completed bulk toggle.
        /// </summary>
        private readonly TreeNodeConverterConditionInfo owner;
        
        /// <summary>
        /// Flipped by SaveStore; while true, a manual column toggle reruns SaveStore before forcing
        /// its own mark on.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allColumnsToggled = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false }, 
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false }
        };
        
        /// <summary>
        /// Flipped by ToggleContext; while true, a manual row or number toggle reruns ToggleContext
        /// before forcing its own mark on.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allRowsToggled = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false }, 
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false }
        };
        
        /// <summary>
        /// Whole-row marks; an entry is created as false the first time a row is toggled and is
        /// never removed.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> rowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>() }, 
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>() }
        };
        
        /// <summary>
        /// Per-number marks inside a row; a row's inner dictionary is created on its first toggle
        /// with a number other than -1, which is what DisconnectEmulator reports.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> numberEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() }, 
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() }
        };
        
        /// <summary>
        /// Column marks; an entry is created as false on a column's first toggle and is never
        /// removed.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> columnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>() }, 
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>() }
        };
        
        /// <summary>
        /// Columns whose mark was last set true by a manual toggle; SaveStore skips these, so bulk
        /// toggles leave them alone.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> manualColumnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>() }, 
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>() }
        };
        
        /// <summary>
        /// Numbers per row whose mark was last set true by a manual toggle, with -1 recording a
        /// manual whole-row mark; the bulk row toggle skips these.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>> manualNumberEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>() }, 
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>() }
        };
        
        /// <summary>
        /// Scratch list for SaveStore so a column appearing under several rows is toggled only once
        /// per pass.
        /// </summary>
        private readonly List<AutoSection> toggledColumns = new List<AutoSection>();
        
        /// <summary>
        /// Scratch list shared by OrderWindow, ToggleRowEdits and IsNotListed; the first two clear
        /// it before use, so its content holds only within one call.
        /// </summary>
        private readonly List<int> listedNumbers = new List<int>();
        
        public DomainTypeConditionInfo(TreeNodeConverterConditionInfo owner)
        {
            this.owner = owner;
        }
        
        /// <summary>
        /// Returns true when at least one row, column or number mark of this filter type is true;
        /// entries that exist but are false do not count. A failure is traced and then rethrown to
        /// the caller.
        /// </summary>
        public bool GenerateContext(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return rowEdits[filterType].Values.Contains(true) || 
                columnEdits[filterType].Values.Contains(true) || numberEdits[filterType].Values.Any(numbers => numbers.Values.Contains(true));
            }
            catch (Exception e)
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AnyEdits failed because {0}", e);
                throw;
            }
        }
        
        /// <summary>
        /// Toggles one column's mark and returns the new value. Example: a column seen for the
        /// first time is added as false, so a plain toggle returns true and a second plain toggle
        /// returns false. With isManual and the all-columns flag set, SaveStore runs first,
        /// possibly flipping this same column if it is not manually marked, and the result is then
        /// forced to true. A manual true result records the column in manualColumnEdits and a
        /// manual false removes it; non-manual toggles leave that list unchanged.
        /// </summary>
        public bool ListBuilder(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection column, bool isManual = false)
        {
            bool result;
            var edits = columnEdits[filterType];
            if (!edits.ContainsKey(column))
            {
                edits.Add(column, false);
            }

            // Only manual calls can reach SaveStore here; SaveStore calls back with isManual
            // false, which keeps this from recursing.
            if (isManual && allColumnsToggled[filterType])
            {
                SaveStore(filterType);
                result = true;
            }
            else
            {
                result = !edits[column];
            }

            if (isManual)
            {
                if (result)
                {
                    if (!manualColumnEdits[filterType].Contains(column))
                    {
                        manualColumnEdits[filterType].Add(column);
                    }
                }
                else if (manualColumnEdits[filterType].Contains(column))
                {
                    manualColumnEdits[filterType].Remove(column);
                }
            }

            return edits[column] = result;
        }
        
        /// <summary>
        /// Toggles one number's mark within a row and returns the new value; number -1 is routed to
        /// the whole-row toggle instead. Missing inner dictionaries and entries are created as
        /// false first, so the first plain toggle of a number returns true. The manual handling
        /// mirrors ListBuilder but uses the all-rows flag and ToggleContext, and records manual
        /// true results under the row in manualNumberEdits.
        /// </summary>
        public bool ClosePage(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, int number, bool isManual = false)
        {
            if (number == -1)
            {
                return ToggleRowEdit(filterType, regularity, isManual);
            }

            if (!numberEdits[filterType].ContainsKey(regularity))
            {
                numberEdits[filterType].Add(regularity, new Dictionary<int, bool>());
            }
            
            if (!numberEdits[filterType][regularity].ContainsKey(number))
            {
                numberEdits[filterType][regularity].Add(number, false);
            }

            bool result;
            // ToggleContext calls back with isManual false, so this branch cannot re-enter itself.
            if (isManual && allRowsToggled[filterType])
            {
                ToggleContext(filterType);
                result = true;
            }
            else
            {
                result = !numberEdits[filterType][regularity][number];
            }

            if (isManual)
            {
                var manualEdits = manualNumberEdits[filterType];
                if (result)
                {
                    if (!manualEdits.ContainsKey(regularity))
                    {
                        manualEdits.Add(regularity, new List<int>());
                    }
                    if (!manualEdits[regularity].Contains(number))
                    {
                        manualEdits[regularity].Add(number);
                    }
                }
                else if (manualEdits.ContainsKey(regularity) && manualEdits[regularity].Contains(number))
                {
                    manualEdits[regularity].Remove(number);
                }
            }

            return numberEdits[filterType][regularity][number] = result;
        }
        
        /// <summary>
        /// Applies the same toggle logic as ClosePage to the whole-row mark in rowEdits; a manual
        /// row mark is recorded as the number -1 in the row's manual list so IsManualEdit can find
        /// it.
        /// </summary>
        private bool ToggleRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, bool isManual)
        {
            bool result;
            var edits = rowEdits[filterType];
            if (!edits.ContainsKey(regularity))
            {
                edits.Add(regularity, false);
            }

            if (isManual && allRowsToggled[filterType])
            {
                ToggleContext(filterType);
                result = true;
            }
            else
            {
                result = !edits[regularity];
            }

            if (isManual)
            {
                var manualEdits = manualNumberEdits[filterType];
                if (result)
                {
                    if (!manualEdits.ContainsKey(regularity))
                    {
                        manualEdits.Add(regularity, new List<int>());
                    }
                    if (!manualEdits[regularity].Contains(-1))
                    {
                        manualEdits[regularity].Add(-1);
                    }
                }
                else if (manualEdits.ContainsKey(regularity) && manualEdits[regularity].Contains(-1))
                {
                    manualEdits[regularity].Remove(-1);
                }
            }

            return edits[regularity] = result;
        }
        
        /// <summary>
        /// Bulk column toggle: flips the mark of every distinct column in the owner's store data
        /// except those in manualColumnEdits, then notifies the owner and flips the all-columns
        /// flag. If the owner returns null, nothing is toggled and the flag keeps its value. An
        /// exception is traced and swallowed; if it occurs before the end, the flag is not flipped
        /// even though some columns may already be toggled.
        /// </summary>
        public void SaveStore(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                // Reset so the once-per-column check covers this pass only.
                toggledColumns.Clear();

                SceneFilterValueEventArgs args = owner.ReduceNodeAndDisconnectNetwork();
                if (args == null)
                {
                    return;
                }

                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int,bool>>> row in args.Store)
                {
                    foreach (KeyValuePair<AutoSection,Dictionary<int,bool>> section in row.Value)
                    {
                        if (!toggledColumns.Contains(section.Key) && !manualColumnEdits[filterType].Contains(section.Key))
                        {
                            toggledColumns.Add(section.Key);
                            // Passing false leaves manualColumnEdits unchanged and skips the
                            // SaveStore branch inside ListBuilder.
                            ListBuilder(filterType, section.Key, false);
                        }
                    }
                }

                // The bool returned by the owner is not used.
                owner.PrintBitmapAndDisconnectNetwork(filterType);

                allColumnsToggled[filterType] = !allColumnsToggled[filterType];
            }
            catch (Exception ex)
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", ex);
            }
        }
        
        /// <summary>
        /// Bulk row toggle: for each row in the owner's store data, ToggleRowEdits flips the row
        /// mark and its numbers that have no manual mark; then the owner is notified and the
        /// all-rows flag flips. Null store data and exceptions behave as in SaveStore: the flag is
        /// not flipped, and exceptions are traced, not rethrown.
        /// </summary>
        public void ToggleContext(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                SceneFilterValueEventArgs args = owner.ReduceNodeAndDisconnectNetwork();
                if (args == null)
                {
                    return;
                }

                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> row in args.Store)
                {
                    ToggleRowEdits(filterType, row.Key, row.Value);
                }

                owner.PrintBitmapAndDisconnectNetwork(filterType);

                allRowsToggled[filterType] = !allRowsToggled[filterType];
            }
            catch (Exception ex)
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", ex);
            }
        }
        
        /// <summary>
        /// Keeps only manual cell edits whose number still has a display number (not -1) for this
        /// row, in both filter types. If the row is missing from the store data the list stays
        /// empty and all of its manual cell edits are dropped; the -1 row entry is kept.
        /// </summary>
        public void OrderWindow(AssignerRegularity regularity)
        {
            try
            {
                SceneFilterValueEventArgs args = owner.ReduceNodeAndDisconnectNetwork();
                if (args == null)
                {
                    return;
                }

                listedNumbers.Clear();
                // Only the entry for the given row is read; the loop stops after it.
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int,bool>>> row in args.Store.Where(kvp => regularity == kvp.Key))
                {
                    foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> section in row.Value)
                    {
                        foreach (var cell in section.Value)
                        {
                            // A number is kept only when the display-number lookup for this row
                            // and number does not return -1; a number repeated across sections is
                            // added once.
                            if (PathNumMapViewModel.Instance.GetDisplayNumber(row.Key, cell.Key) != -1 &&
                                !listedNumbers.Contains(cell.Key))
                            {
                                listedNumbers.Add(cell.Key);
                            }
                        }
                    }
                    break;
                }

                // The same number list prunes both filter types, so a number kept or dropped for
                // Store is kept or dropped for Recall too.
                RemoveUnlistedManualEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Store, regularity, listedNumbers);
                RemoveUnlistedManualEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, regularity, listedNumbers);
            }
            catch (Exception ex)
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", ex);
            }
        }
        
        /// <summary>
        /// Removes from the row's manual list every number other than -1 that is not in numbers.
        /// Example: a list of -1, 3 and 7 with numbers holding only 3 becomes -1 and 3.
        /// </summary>
        private void RemoveUnlistedManualEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, ICollection<int> numbers)
        {
            if (!manualNumberEdits[filterType].ContainsKey(regularity)) return;
            // Iterating over a copy lets entries be removed from the list inside the loop.
            foreach (var number in manualNumberEdits[filterType][regularity].ToArray())
            {
                if (number != -1 && !numbers.Contains(number))
                {
                    manualNumberEdits[filterType][regularity].Remove(number);
                }
            }
        }
        
        /// <summary>
        /// Flips the row mark unless the row was manually marked, then flips each distinct number
        /// in the row's sections that is not manually marked. Example: sections holding 2 and 5,
        /// with 5 repeated in another section and 5 manually marked, toggle only 2, and only once.
        /// </summary>
        private void ToggleRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, Dictionary<AutoSection, Dictionary<int, bool>> sections)
        {
            if (!IsManualEdit(filterType, regularity, -1))
            {
                ClosePage(filterType, regularity, -1, false);
            }

            // ToArray runs the query while this list is still empty, so repeated numbers are
            // filtered by the Contains check inside the loop.
            listedNumbers.Clear();
            foreach (int number in sections.SelectMany(section => section.Value.Keys.Where(IsNotListed).
                Where(key => !IsManualEdit(filterType, regularity, key))).ToArray())
            {
                if (listedNumbers.Contains(number))
                {
                    continue;
                }
                listedNumbers.Add(number);
                // isManual false leaves the manual lists untouched and keeps ClosePage from
                // calling ToggleContext again.
                ClosePage(filterType, regularity, number, false);
            }
        }
        
        /// <summary>
        /// True when the number, or -1 for the whole row, is in the row's manual list for this
        /// filter type.
        /// </summary>
        private bool IsManualEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, int number)
        {
            return manualNumberEdits[filterType].ContainsKey(regularity) && manualNumberEdits[filterType][regularity].Contains(number);
        }
        /// <summary>
        /// True when either the whole row or the column is marked, so a cell counts as edited
        /// through its row or its column; single-number marks are not consulted.
        /// </summary>
        public bool CloseDisk(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, AutoSection column)
        {
            return rowEdits[filterType].TryGetValueOrDefault(regularity, false) ||
                   columnEdits[filterType].TryGetValueOrDefault(column, false);
        }
        /// <summary>
        /// Reports whether any number entry was ever created for the row, whatever its value;
        /// ClosePage creates entries and nothing removes them, so this stays true once a single
        /// number has been toggled.
        /// </summary>
        public bool DisconnectEmulator(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity)
        {
            return numberEdits[filterType].ContainsKey(regularity);
        }
        /// <summary>
        /// The current mark of one number, false when the row has no number entries.
        /// </summary>
        public bool FindDrive(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity, int number)
        {
            return numberEdits[filterType].ContainsKey(regularity) && numberEdits[filterType][regularity].TryGetValueOrDefault(number, false);
        }
        /// <summary>
        /// The current column mark, with false passed as the default.
        /// </summary>
        public bool AddDeployment(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection column)
        {
            return columnEdits[filterType].TryGetValueOrDefault(column, false);
        }
        /// <summary>
        /// The current whole-row mark, with false passed as the default.
        /// </summary>
        public bool GenerateImage(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity regularity)
        {
            return rowEdits[filterType].TryGetValueOrDefault(regularity, false);
        }
        
        /// <summary>
        /// Predicate over the shared listedNumbers list, used by the ToggleRowEdits query.
        /// </summary>
        private bool IsNotListed(int number)
        {
            return !listedNumbers.Contains(number);
        }
        
        /// <summary>
        /// Implemented by the owner passed to the constructor. ReduceNodeAndDisconnectNetwork
        /// supplies, for each row, sections mapping numbers to flags; the bulk toggles and
        /// OrderWindow read only its keys. PrintBitmapAndDisconnectNetwork is called once after
        /// each completed bulk toggle.
        /// </summary>
        public interface TreeNodeConverterConditionInfo
        {
            SeverityTraceSource Trace { get; }
            SceneFilterValueEventArgs ReduceNodeAndDisconnectNetwork();
            bool PrintBitmapAndDisconnectNetwork(AutomationStoreRecallFilterViewModelBase.FilterType filterType);
        }
    }
}
