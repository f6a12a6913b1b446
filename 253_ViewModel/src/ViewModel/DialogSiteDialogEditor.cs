/*
 * Keeps toggle state for Store and Recall separately, for whole rows, for sub-rows (a row plus an
 * integer index) and for columns, and records which of those toggles came from a manual click.
 * Single toggles go through ProcessDrive for columns and PublishEditor for rows, where index -1
 * routes to the whole-row path in ToggleRowEdit. SaveTreeNode and CopyWindow are bulk passes: each
 * pulls a row, column, index snapshot from the host, flips every entry not marked manual, notifies
 * the host and then inverts an all-toggled flag. A manual toggle made while that flag is set first
 * reruns the bulk pass. The remaining methods read the stored state, reset it to false, or prune
 * manual sub-row indices that the host no longer lists.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace ViewModel
{
    internal class DialogSiteDialogEditor
    {
        public const int outputID = -1;
        private readonly FormConverterDialogEditor host;
        /// <summary>
        /// Each bulk pass in SaveTreeNode inverts this flag. While it is true, the next manual
        /// column toggle reruns the bulk pass, which flips the flag back, and then forces the
        /// clicked column to true. Like every per-filter dictionary here, only Store and Recall are
        /// keys, so indexing with any other FilterType value throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allColumnsToggled = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
        {
            {AutomationStoreRecallFilterViewModelBase.FilterType.Store, false},
            {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false}
        };
        /// <summary>
        /// The row counterpart of allColumnsToggled. CopyWindow inverts it, and ToggleRowEdit and
        /// PublishEditor check it on manual toggles.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allRowsToggled = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
        {
            {AutomationStoreRecallFilterViewModelBase.FilterType.Store, false},
            {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false}
        };
        /// <summary>
        /// Whole-row edit state. A key is added with false the first time the row is toggled, and
        /// later resets keep the key and only set the value to false.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> rowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
        {
            {AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>()},
            {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>()}
        };
        /// <summary>
        /// Sub-row edit state, keyed by row and then by index. GeneratePage only checks whether the
        /// row key exists, so a row still counts once it has had any sub-row entry, even after a
        /// reset.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> expandedRowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
        {
            {AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>()},
            {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>()}
        };
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> columnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
        {
            {AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>()},
            {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>()}
        };
        /// <summary>
        /// Columns whose current state was set by a manual click. SaveTreeNode skips these so that
        /// a bulk pass does not override them.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> manualColumnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
        {
            {AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>()},
            {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>()}
        };
        /// <summary>
        /// Manual row clicks, stored as a list of indices per row. The value -1 stands for the
        /// whole row, and the other values are sub-row indices. RemoveStaleManualRows never prunes
        /// the -1 entry.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>> manualRowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
        {
            {AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>()},
            {AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>()}
        };
        /// <summary>
        /// Scratch list for SaveTreeNode, so that a column appearing under several rows is flipped
        /// once per pass.
        /// </summary>
        private readonly List<AutoSection> visitedColumns = new List<AutoSection>();
        /// <summary>
        /// Scratch list shared by AddEmulator and ToggleRowAndExpandedRows. Each of them clears it
        /// before use.
        /// </summary>
        private readonly List<int> rowIndices = new List<int>();

        public DialogSiteDialogEditor(FormConverterDialogEditor host)
        {
            // The host supplies the data snapshot, the post-toggle notification and the trace
            // source used by every error handler.
            this.host = host;
        }

        /// <summary>
        /// True if any row, column or sub-row for this filter type is currently edited. Failures
        /// are traced and then rethrown, unlike the bulk passes, which swallow them.
        /// </summary>
        public bool CloneQueue(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return rowEdits[filterType].Values.Contains(true) || columnEdits[filterType].Values.Contains(true) || expandedRowEdits[filterType].Values.Any(edits => edits.Values.Contains(true));
            }
            catch (Exception ex)
            {
                host.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Like CloneQueue but ignores sub-row edits. For example, one edited sub-row with no
        /// edited rows or columns gives false here and true from CloneQueue.
        /// </summary>
        public bool DisconnectToolbox(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return rowEdits[filterType].Values.Contains(true) || columnEdits[filterType].Values.Contains(true);
            }
            catch (Exception ex)
            {
                host.Trace.TraceEvent(TraceEventType.Error, 0, "AnyColumnOrRowEdits failed because {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Checks only sub-row edits. It is true when any row has at least one index set to true.
        /// </summary>
        public bool UncheckConnection(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return expandedRowEdits != null && expandedRowEdits[filterType].Values.Any(edits => edits.Values.Contains(true));
            }
            catch (Exception ex)
            {
                host.Trace.TraceEvent(TraceEventType.Error, 0, "AnyExpandedRowEdits failed because {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Flips one column and returns its new state. For example, the first non-manual call on a
        /// column adds it with false, stores true and returns true, and a second call returns
        /// false.
        /// </summary>
        public bool ProcessDrive(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection column, bool manual = false)
        {
            bool edited;
            Dictionary<AutoSection, bool> edits = columnEdits[filterType];
            if (!edits.ContainsKey(column))
            {
                edits.Add(column, false);
            }
            // While the all-columns flag is set, a manual click first runs the bulk pass to undo
            // the earlier bulk toggle. The clicked column is then set to true instead of flipped,
            // whatever the bulk pass did to it.
            if (manual && allColumnsToggled[filterType])
            {
                SaveTreeNode(filterType);
                edited = true;
            }
            else
            {
                edited = !edits[column];
            }
            // Manual calls keep manualColumnEdits in step with the new state. A column toggled on
            // is recorded so that bulk passes leave it alone, and toggling it off removes that
            // record. Non-manual calls from SaveTreeNode never touch the list.
            if (manual)
            {
                if (edited)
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
            return edits[column] = edited;
        }

        /// <summary>
        /// Flips one sub-row entry and returns its new state. Index -1 goes to ToggleRowEdit, so a
        /// caller toggles the whole row by passing -1 rather than calling the private method.
        /// </summary>
        public bool PublishEditor(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity row, int index, bool manual = false)
        {
            if (index == -1)
            {
                return ToggleRowEdit(filterType, row, manual);
            }
            // Creates the row and index slots on first use, so the flip below starts from false.
            if (!expandedRowEdits[filterType].ContainsKey(row))
            {
                expandedRowEdits[filterType].Add(row, new Dictionary<int, bool>());
            }
            if (!expandedRowEdits[filterType][row].ContainsKey(index))
            {
                expandedRowEdits[filterType][row].Add(index, false);
            }
            bool edited;
            // Same rule as for columns. A manual click while all rows are bulk-toggled reruns
            // CopyWindow and then forces this entry to true.
            if (manual && allRowsToggled[filterType])
            {
                CopyWindow(filterType);
                edited = true;
            }
            else
            {
                edited = !expandedRowEdits[filterType][row][index];
            }
            // The manual record for a sub-row is its index in the row's list.
            // ToggleRowAndExpandedRows checks this list to skip the sub-row in later bulk passes.
            if (manual)
            {
                Dictionary<AssignerRegularity, List<int>> manualRows = manualRowEdits[filterType];
                if (edited)
                {
                    if (!manualRows.ContainsKey(row))
                    {
                        manualRows.Add(row, new List<int>());
                    }
                    if (!manualRows[row].Contains(index))
                    {
                        manualRows[row].Add(index);
                    }
                }
                else if (manualRows.ContainsKey(row) && manualRows[row].Contains(index))
                {
                    manualRows[row].Remove(index);
                }
            }
            return expandedRowEdits[filterType][row][index] = edited;
        }

        /// <summary>
        /// Whole-row version of PublishEditor. It follows the same flip, force-true and
        /// manual-tracking rules, but records the manual click as index -1 in the row's list.
        /// </summary>
        private bool ToggleRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity row, bool manual)
        {
            bool edited;
            Dictionary<AssignerRegularity, bool> edits = rowEdits[filterType];
            if (!edits.ContainsKey(row))
            {
                edits.Add(row, false);
            }
            if (manual && allRowsToggled[filterType])
            {
                CopyWindow(filterType);
                edited = true;
            }
            else
            {
                edited = !edits[row];
            }
            
            if (manual)
            {
                Dictionary<AssignerRegularity, List<int>> manualRows = manualRowEdits[filterType];
                if (edited)
                {
                    if (!manualRows.ContainsKey(row))
                    {
                        manualRows.Add(row, new List<int>());
                    }
                    if (!manualRows[row].Contains(-1))
                    {
                        manualRows[row].Add(-1);
                    }
                }
                else if (manualRows.ContainsKey(row) && manualRows[row].Contains(-1))
                {
                    manualRows[row].Remove(-1);
                }
            }
            return edits[row] = edited;
        }

        /// <summary>
        /// Bulk column pass. It flips each column in the host snapshot once, skipping columns set
        /// manually, then notifies the host and inverts allColumnsToggled. The flip is per column,
        /// so columns that started in different states stay different.
        /// </summary>
        public void SaveTreeNode(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                visitedColumns.Clear();
                SceneFilterValueEventArgs args = host.CheckTextFileAndExtractControl();
                // With no snapshot, nothing is flipped and allColumnsToggled keeps its value.
                if (args == null)
                {
                    return;
                }
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> rowPair in args.Store)
                {
                    foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> columnPair in rowPair.Value)
                    {
                        if (visitedColumns.Contains(columnPair.Key) || manualColumnEdits[filterType].Contains(columnPair.Key))
                        {
                            continue;
                        }
                        visitedColumns.Add(columnPair.Key);
                        // Non-manual call, so it only flips the column. It neither updates
                        // manualColumnEdits nor re-enters this method.
                        ProcessDrive(filterType, columnPair.Key);
                    }
                }
                // The host is notified only after every column has been processed. The return
                // value of this call is not used.
                host.QuoteTemplateAndExtractControl(filterType);
                allColumnsToggled[filterType] = !allColumnsToggled[filterType];
            }
            catch (Exception ex)
            {
                // Errors are traced and swallowed. If the failure happens partway through, some
                // columns are already flipped and allColumnsToggled is left unchanged.
                host.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", ex);
            }
        }

        /// <summary>
        /// Sets every stored row, column and sub-row value for the filter type to false. It keeps
        /// all keys, the manual records and both all-toggled flags. Copying the keys with ToList
        /// lets the loop assign values without enumerating the dictionary it changes.
        /// </summary>
        public void ReplaceResource(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            if (rowEdits[filterType].Values.Contains(true))
            {
                Dictionary<AssignerRegularity, bool> rows = rowEdits[filterType];
                foreach (AssignerRegularity row in rows.Keys.ToList())
                {
                    rows[row] = false;
                }
            }
            if (columnEdits[filterType].Values.Contains(true))
            {
                Dictionary<AutoSection, bool> columns = columnEdits[filterType];
                foreach (AutoSection column in columns.Keys.ToList())
                {
                    columns[column] = false;
                }
            }
            if (expandedRowEdits[filterType].Values.Any(edits => edits.Values.Contains(true)))
            {
                Dictionary<AssignerRegularity, Dictionary<int, bool>> expandedRows = expandedRowEdits[filterType];
                foreach (AssignerRegularity row in expandedRows.Keys.ToList())
                {
                    foreach (int index in expandedRows[row].Keys.ToList())
                    {
                        expandedRows[row][index] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Bulk row pass. For each row in the host snapshot it flips the whole-row state and every
        /// sub-row index that is not set manually. It then notifies the host and inverts
        /// allRowsToggled, under the same null and error rules as SaveTreeNode.
        /// </summary>
        public void CopyWindow(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                SceneFilterValueEventArgs args = host.CheckTextFileAndExtractControl();
                if (args == null)
                {
                    return;
                }
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> rowPair in args.Store)
                {
                    ToggleRowAndExpandedRows(filterType, rowPair.Key, rowPair.Value);
                }
                host.QuoteTemplateAndExtractControl(filterType);
                allRowsToggled[filterType] = !allRowsToggled[filterType];
            }
            catch (Exception ex)
            {
                host.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", ex);
            }
        }

        /// <summary>
        /// Recomputes which sub-row indices of one row are still valid and drops manual records for
        /// any others, in both filter types. An index counts as valid when it appears under any
        /// column of that row in the host snapshot and the display-number lookup does not return
        /// -1.
        /// </summary>
        public void AddEmulator(AssignerRegularity row)
        {
            try
            {
                SceneFilterValueEventArgs args = host.CheckTextFileAndExtractControl();
                if (args == null)
                {
                    // A null snapshot returns before any pruning, so the manual records stay as
                    // they were.
                    return;
                }
                rowIndices.Clear();
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> rowPair in args.Store.Where(pair => row == pair.Key))
                {
                    foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> columnPair in rowPair.Value)
                    {
                        foreach (KeyValuePair<int, bool> indexPair in columnPair.Value)
                        {
                            if (PathNumMapViewModel.Instance.GetDisplayNumber(rowPair.Key, indexPair.Key) == -1 || rowIndices.Contains(indexPair.Key))
                            {
                                continue;
                            }
                            rowIndices.Add(indexPair.Key);
                        }
                    }
                    // Dictionary keys are unique, so at most one pair matches. The break just
                    // stops the scan after that pair.
                    break;
                }
                // If the host returned data without this row, rowIndices stays empty. Every manual
                // sub-row index for the row is then removed; a whole-row -1 entry is kept.
                RemoveStaleManualRows(AutomationStoreRecallFilterViewModelBase.FilterType.Store, row, rowIndices);
                RemoveStaleManualRows(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, row, rowIndices);
            }
            catch (Exception ex)
            {
                host.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", ex);
            }
        }

        /// <summary>
        /// The list is copied with ToArray so that entries can be removed while it is being walked.
        /// For example, with records {-1, 2, 5} and valid indices {2}, only 5 is removed.
        /// </summary>
        private void RemoveStaleManualRows(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity row, ICollection<int> validIndices)
        {
            if (!manualRowEdits[filterType].ContainsKey(row))
            {
                return;
            }
            foreach (int index in manualRowEdits[filterType][row].ToArray())
            {
                if (index != -1 && !validIndices.Contains(index))
                {
                    manualRowEdits[filterType][row].Remove(index);
                }
            }
        }

        /// <summary>
        /// Toggles the whole row unless it was set manually (index -1), then toggles each distinct
        /// sub-row index found under any column that was not set manually. Each toggle is a
        /// non-manual PublishEditor call, so none of them reruns CopyWindow.
        /// </summary>
        private void ToggleRowAndExpandedRows(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity row, Dictionary<AutoSection, Dictionary<int, bool>> columns)
        {
            if (!IsManualRowEdit(filterType, row, -1))
            {
                PublishEditor(filterType, row, -1);
            }
            rowIndices.Clear();
            // Distinct ensures an index shared by several columns is toggled once. ToArray forces
            // full evaluation before any toggle runs.
            foreach (int index in columns.SelectMany(pair => pair.Value.Keys
                                                              .Where(key => !rowIndices.Contains(key))
                                                              .Where(key => !IsManualRowEdit(filterType, row, key))).Distinct().ToArray())
            {
                rowIndices.Add(index);
                PublishEditor(filterType, row, index);
            }
        }

        /// <summary>
        /// Index -1 asks whether the whole row was set manually, and any other value asks about
        /// that sub-row.
        /// </summary>
        private bool IsManualRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity row, int index)
        {
            return manualRowEdits[filterType].ContainsKey(row) && manualRowEdits[filterType][row].Contains(index);
        }

        /// <summary>
        /// A cell counts as edited when its row or its column is edited. Sub-row entries are not
        /// considered. Rows or columns never toggled use false as the fallback value.
        /// </summary>
        public bool SortPartition(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity row, AutoSection column)
        {
            return rowEdits[filterType].TryGetValueOrDefault(row, false) || columnEdits[filterType].TryGetValueOrDefault(column, false);
        }

        /// <summary>
        /// Only reports whether a sub-row entry was ever created for the row. It does not tell
        /// whether any of those entries is currently true.
        /// </summary>
        public bool GeneratePage(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity row)
        {
            return expandedRowEdits[filterType].ContainsKey(row);
        }

        /// <summary>
        /// The row check comes first because indexing a missing row would throw. An index never
        /// toggled falls back to false.
        /// </summary>
        public bool ExitProcess(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity row, int index)
        {
            return expandedRowEdits[filterType].ContainsKey(row) && expandedRowEdits[filterType][row].TryGetValueOrDefault(index, false);
        }

        /// <summary>
        /// Current state of one column, with false as the fallback for columns never toggled.
        /// </summary>
        public bool ListAspect(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection column)
        {
            return columnEdits[filterType].TryGetValueOrDefault(column, false);
        }

        /// <summary>
        /// Current whole-row state, with false as the fallback for rows never toggled.
        /// </summary>
        public bool RegisterLine(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity row)
        {
            return rowEdits[filterType].TryGetValueOrDefault(row, false);
        }

        /// <summary>
        /// Services the editor needs from its owner. One call supplies the row, column, index
        /// snapshot used by the bulk passes and AddEmulator. Another is called after each bulk
        /// pass, and its return value is not used. The trace source receives every error that the
        /// editor logs.
        /// </summary>
        public interface FormConverterDialogEditor
        {
            SeverityTraceSource Trace { get; }
            SceneFilterValueEventArgs CheckTextFileAndExtractControl();
            bool QuoteTemplateAndExtractControl(AutomationStoreRecallFilterViewModelBase.FilterType filterType);

        }
    }
}
