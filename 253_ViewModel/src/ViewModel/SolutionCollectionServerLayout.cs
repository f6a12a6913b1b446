/*
 * Keeps edit-toggle flags for a grid, separately for the Store and Recall filter types: whole
 * columns, whole rows, and single cells keyed by row and path number, with path -1 standing for
 * the whole row. Single toggles flip one flag and, when called as manual, record the result in
 * manual lists. The bulk toggles walk the row, column and path data the owner returns from
 * ExitPane and flip every flag not recorded as manual. They then call the owner's PrintVector and
 * flip an all-columns or all-rows mode flag. A manual single toggle made while that mode is on
 * first runs the bulk toggle, which turns the mode off.
 */
namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.CueAutomation;
    using Utils;
    using NetworkTypes = PRIRORA.NetworkTypes;
    using Severity = PRIRORA.Severity;

    internal class SolutionCollectionServerLayout
    {
        /// <summary>
        /// Owner services: the trace source for error logging, and the current grid data from
        /// ExitPane. A null from ExitPane makes the bulk operations return early. PrintVector is a
        /// hook that each bulk toggle calls once after its loop, ignoring the result.
        /// </summary>
        public interface PluginLayoutServerLayout
        {
            PRIRORA.Severity.SeverityTraceSource Trace { get; }
            NetworkTypes.SceneFilterValueEventArgs ExitPane();
            bool PrintVector(AutomationStoreRecallFilterViewModelBase.FilterType filterType);
        }

        /// <summary>
        /// Path number that stands for a whole row rather than one cell. CleanAddin routes it to
        /// the row flags, the manual row lists store it as the row's own marker, and NavigateDialog
        /// treats a display number equal to it as not shown.
        /// </summary>
        public const int nextPropStore = -1;

        readonly PluginLayoutServerLayout owner;
        /// <summary>
        /// Mode flag flipped at the end of each InsertSymbol that gets past its null check. Every
        /// per-filter dictionary here is prefilled only for Store and Recall, so any other filter
        /// type makes the indexers throw KeyNotFoundException.
        /// </summary>
        readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allColumnsEdit = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>()
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false },
        };
        /// <summary>
        /// Same as above, for CheckMenuItem and the all-rows mode.
        /// </summary>
        readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allRowsEdit = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>()
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false },
        };

        readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<NetworkTypes.AssignerRegularity, bool>> rowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<NetworkTypes.AssignerRegularity, bool>>()
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<NetworkTypes.AssignerRegularity, bool>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<NetworkTypes.AssignerRegularity, bool>() },
        };
        /// <summary>
        /// Cell flags by filter type, then row, then path number. Inner dictionaries are created on
        /// the first toggle of a row or path and are never removed.
        /// </summary>
        readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<NetworkTypes.AssignerRegularity, Dictionary<int, bool>>> cellEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<NetworkTypes.AssignerRegularity, Dictionary<int, bool>>>()
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<NetworkTypes.AssignerRegularity, Dictionary<int, bool>>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<NetworkTypes.AssignerRegularity, Dictionary<int, bool>>() },
        };
        readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<NetworkTypes.AutoSection, bool>> columnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<NetworkTypes.AutoSection, bool>>()
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<NetworkTypes.AutoSection, bool>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<NetworkTypes.AutoSection, bool>() },
        };
        /// <summary>
        /// Columns whose flag a manual SortReference left true; InsertSymbol skips these, so a bulk
        /// toggle leaves their flags unchanged.
        /// </summary>
        readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<NetworkTypes.AutoSection>> manualColumnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<NetworkTypes.AutoSection>>()
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<NetworkTypes.AutoSection>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<NetworkTypes.AutoSection>() },
        };

        /// <summary>
        /// Path numbers that a manual toggle left true, including -1 for the row itself; bulk row
        /// toggles skip them.
        /// </summary>
        readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<NetworkTypes.AssignerRegularity, List<int>>> manualRowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<NetworkTypes.AssignerRegularity, List<int>>>()
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<NetworkTypes.AssignerRegularity, List<int>>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<NetworkTypes.AssignerRegularity, List<int>>() },
        };

        /// <summary>
        /// Scratch lists for deduping keys within one pass. ToggleRowEdits and NavigateDialog both
        /// clear and refill visitedPaths, so neither may run inside the other's loop.
        /// </summary>
        readonly List<NetworkTypes.AutoSection> visitedColumns = new List<NetworkTypes.AutoSection>();
        readonly List<int> visitedPaths = new List<int>();

        public SolutionCollectionServerLayout(PluginLayoutServerLayout owner) { this.owner = owner; }

        /// <summary>
        /// True when the filter type has any row, column or cell flag set. Unlike the bulk toggles,
        /// it logs a failure and rethrows it instead of swallowing it.
        /// </summary>
        public bool ExitActivator(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try { return rowEdits[filterType].Values.Contains(true) || columnEdits[filterType].Values.Contains(true) || cellEdits[filterType].Values.Any(HasEdits); }
            catch (Exception exception)
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AnyEdits failed because {0}", exception);
                throw;
            }
        }

        /// <summary>
        /// Flips a column's flag and returns the new value: an unseen column starts at false, so
        /// its first call returns true and its second false. With manual set while the all-columns
        /// mode is on, it first runs InsertSymbol, which may flip this column too and turns the
        /// mode off, and then forces this column to true. The manual list then gains the column
        /// when the result is true and loses it when the result is false.
        /// </summary>
        public bool SortReference(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AutoSection column,  bool manual = false)
        {
            bool edited;
            Dictionary<NetworkTypes.AutoSection, bool> edits = columnEdits[filterType];
            if (!edits.ContainsKey(column))
                edits.Add(column, false);
            if (manual && allColumnsEdit[filterType])
            {
                InsertSymbol(filterType);
                edited = true;
            }
            else edited = !edits[column];

            if (manual)
            {
                if (edited)
                { if (!manualColumnEdits[filterType].Contains(column)) manualColumnEdits[filterType].Add(column); }
                else
                { if (manualColumnEdits[filterType].Contains(column)) manualColumnEdits[filterType].Remove(column); }
            }
            return edits[column] = edited;
        }

        /// <summary>
        /// Cell counterpart of SortReference; a path of -1 goes to the row flag instead. A manual
        /// call while the all-rows mode is on runs CheckMenuItem first, which may toggle this very
        /// cell, and then forces the cell to true. Example: row R, path 3, never toggled, manual:
        /// the cell is created as false, flips to true, and 3 is added to R's manual list.
        /// </summary>
        public bool CleanAddin(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AssignerRegularity row,  int path, bool manual = false)
        {
            if (path == nextPropStore) return ToggleRowEdit(filterType, row, manual);
            if (!cellEdits[filterType].ContainsKey(row))
                cellEdits[filterType].Add(row, new Dictionary<int, bool>());
            if (!cellEdits[filterType][row].ContainsKey(path))
                cellEdits[filterType][row].Add(path, false);
            bool edited;

            if (manual && allRowsEdit[filterType])
            {
                CheckMenuItem(filterType);
                edited = true;
            }
            else edited = !cellEdits[filterType][row][path];

            if (manual)
            {
                Dictionary<NetworkTypes.AssignerRegularity, List<int>> manualEdits = manualRowEdits[filterType];
                if (edited)
                {
                    if (!manualEdits.ContainsKey(row))
                        manualEdits.Add(row, new List<int>());
                    if (!manualEdits[row].Contains(path))
                        manualEdits[row].Add(path);
                }
                else if (manualEdits.ContainsKey(row) &&
                         manualEdits[row].Contains(path))
                    manualEdits[row].Remove(path);
            }
            return cellEdits[filterType][row][path] = edited;
        }

        /// <summary>
        /// Row-flag counterpart of the cell toggle. The manual bookkeeping records the row itself
        /// as path -1 in the same list used for cell paths, which IsManualRowEdit with -1 later
        /// reads.
        /// </summary>
        bool ToggleRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AssignerRegularity row, bool manual)
        {
            bool edited;
            Dictionary<NetworkTypes.AssignerRegularity, bool> edits = rowEdits[filterType];

            if (!edits.ContainsKey(row))
                edits.Add(row, false);
            if (manual && allRowsEdit[filterType])
            {
                CheckMenuItem(filterType);
                edited = true;
            }
            else edited = !edits[row];


            if (manual)
            {
                Dictionary<NetworkTypes.AssignerRegularity, List<int>> manualEdits = manualRowEdits[filterType];
                if (edited)
                {
                    if (!manualEdits.ContainsKey(row))
                        manualEdits.Add(row, new List<int>());
                    if (!manualEdits[row].Contains(nextPropStore))
                        manualEdits[row].Add(nextPropStore);
                }
                else if (manualEdits.ContainsKey(row) && manualEdits[row].Contains(nextPropStore))
                    manualEdits[row].Remove(nextPropStore);
            }
            return edits[row] = edited;
        }

        /// <summary>
        /// Bulk column toggle that flips each column found in any row of the owner's data, skipping
        /// manually toggled columns. It uses non-manual SortReference calls, so the manual list
        /// stays unchanged. A null data result returns before the mode flag flips. An exception is
        /// logged and swallowed, leaving columns already flipped in their new state and the mode
        /// flag as it was.
        /// </summary>
        public void InsertSymbol(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                visitedColumns.Clear();
                var args = owner.ExitPane();
                if (args == null) return;
                foreach (var rowEntry in args.Store)
                    foreach (var columnEntry in rowEntry.Value)
                    {
                        // A column repeated across rows is toggled only on its first sighting.
                        if (visitedColumns.Contains(columnEntry.Key)) continue;
                        if (manualColumnEdits[filterType].Contains(columnEntry.Key)) continue;
                        visitedColumns.Add(columnEntry.Key);
                        SortReference(filterType, columnEntry.Key);
                    }
                owner.PrintVector(filterType);
                allColumnsEdit[filterType] = !allColumnsEdit[filterType];
            }
            catch (Exception e)
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", e);
            }
        }

        /// <summary>
        /// Bulk row toggle: runs ToggleRowEdits for every row in the owner's data, calls
        /// PrintVector, then flips the all-rows mode. Failures are logged and not rethrown.
        /// </summary>
        public void CheckMenuItem(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                var args = owner.ExitPane();
                if (args == null) return;
                foreach (var rowEntry in args.Store)
                    ToggleRowEdits(filterType, rowEntry.Key, rowEntry.Value);
                owner.PrintVector(filterType);
                allRowsEdit[filterType] = !allRowsEdit[filterType];
            }
            catch (Exception exception)
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", exception);
            }
        }

        /// <summary>
        /// For one row, collects the distinct path numbers in its data whose display number is not
        /// -1. It then drops any path not in that set from the row's Store and Recall manual lists,
        /// keeping the row's own -1 marker.
        /// </summary>
        public void NavigateDialog(NetworkTypes.AssignerRegularity row)
        {
            try
            {
                var args = owner.ExitPane();
                if (args == null) return;
                visitedPaths.Clear();
                foreach (var rowEntry in args.Store.Where(entry => entry.Key == row))
                    foreach (var columnEntry in rowEntry.Value)
                        foreach (var pathEntry in columnEntry.Value)
                        {
                            // Paths whose display number is -1 are left out of the set, so any
                            // manual record of them is pruned below.
                            int displayNumber = PathNumMapViewModel.Instance.GetDisplayNumber(rowEntry.Key, pathEntry.Key);
                            if (displayNumber == nextPropStore) continue;
                            if (visitedPaths.Contains(pathEntry.Key)) continue;
                            visitedPaths.Add(pathEntry.Key);
                        }
                PruneManualRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Store, row, visitedPaths);
                PruneManualRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, row, visitedPaths);
            }
            catch (Exception exception)
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", exception);
            }
        }

        void PruneManualRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AssignerRegularity row, ICollection<int> paths)
        {
            if (!manualRowEdits[filterType].ContainsKey(row))
                return;
            // Iterates a copy, because removing from the list being enumerated would throw
            // InvalidOperationException.
            foreach (int path in manualRowEdits[filterType][row].ToArray())
                if (path != nextPropStore && !paths.Contains(path))
                    manualRowEdits[filterType][row].Remove(path);
        }

        /// <summary>
        /// One row of a bulk pass: toggles the row flag unless the row is marked manual, then each
        /// distinct path under any of its columns unless that path is manual. All of these are
        /// non-manual toggles.
        /// </summary>
        void ToggleRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AssignerRegularity row,  Dictionary<NetworkTypes.AutoSection, Dictionary<int, bool>> columns)
        {
            bool rowManual = IsManualRowEdit(filterType, row, nextPropStore);
            if (!rowManual)
                CleanAddin(filterType, row, nextPropStore);
            visitedPaths.Clear();

            // The first visitedPaths test runs during ToArray while the list is still empty;
            // deduping happens in the last Where, which is evaluated as the loop adds paths.
            // Example: columns A {1,2} and B {2,3} give the array [1,2,2,3], and paths 1, 2 and 3
            // are each toggled once.
            foreach (int path in columns.SelectMany(column => column.Value.Keys.Where(p => !visitedPaths.Contains(p)).Where(p => !IsManualRowEdit(filterType, row, p))).ToArray().Where(p => !visitedPaths.Contains(p)))
            {
                visitedPaths.Add(path);
                CleanAddin(filterType, row, path);
            }
        }

        bool IsManualRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AssignerRegularity row, int path)
        {
            return manualRowEdits[filterType].ContainsKey(row) &&
                   manualRowEdits[filterType][row].Contains(path);
        }

        /// <summary>
        /// ORs the row-flag and column-flag lookups made through CommandSiteServerLayout.EnablePane
        /// with false as the third argument; no cell flag is read here.
        /// </summary>
        public bool ShowXmlFile(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AssignerRegularity row, NetworkTypes.AutoSection column)
        {
            return CommandSiteServerLayout.EnablePane(rowEdits[filterType], row, false)
                || CommandSiteServerLayout.EnablePane(columnEdits[filterType], column, false);
        }

        /// <summary>
        /// Tells whether the row has a cell dictionary at all. This stays true after the row's
        /// first cell toggle, even if every cell flag is back to false.
        /// </summary>
        public bool EditDrive(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AssignerRegularity row)
        {
            return cellEdits[filterType].ContainsKey(row);
        }

        /// <summary>
        /// Checks the row key first, so EnablePane is only given a path dictionary that exists.
        /// </summary>
        public bool AttachContext(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AssignerRegularity row,  int path)
        {
            return cellEdits[filterType].ContainsKey(row)
                && CommandSiteServerLayout.EnablePane(cellEdits[filterType][row], path, false);
        }

        public bool CloseFunction(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AutoSection column)
        {
            return CommandSiteServerLayout.EnablePane(columnEdits[filterType], column, false);
        }

        public bool ExitPlugin(AutomationStoreRecallFilterViewModelBase.FilterType filterType, NetworkTypes.AssignerRegularity row)
        {
            return CommandSiteServerLayout.EnablePane(rowEdits[filterType], row, false);
        }

        /// <summary>
        /// Used by ExitActivator to test each row's cell flags.
        /// </summary>
        static bool HasEdits(Dictionary<int, bool> edits) { return edits.Values.Contains(true); }
    }
}
