/*
 * Tracks which parts of a Store/Recall filter grid are marked as edited: whole columns, whole
 * rows, and single indices inside a row. Each filter type keeps its own flag dictionaries, and a
 * separate record of which entries the user set by hand. Single toggles flip one flag. The bulk
 * toggles read the current Store layout from the owner, flip every entry that was not set by hand,
 * notify the owner, and then flip the matching "all toggled" flag. Read-only queries report
 * whether an entry or any entry is on, and the owner supplies tracing and the Store snapshot.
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
    /// Holds edit state only; every dictionary is keyed first by FilterType and is pre-seeded with
    /// Store and Recall, so indexing with any other filter type throws KeyNotFoundException.
    /// </summary>
    internal class SymbolTokenToolboxSite
    {
        /// <summary>
        /// Sentinel index meaning "the whole row" rather than one index in it; the same literal -1
        /// is used by DeleteNetwork, ToggleWholeRowEdit and the manual row lists.
        /// </summary>
        public const int queryHeader = -1;

        /// <summary>
        /// Supplies tracing, the Store snapshot used by the bulk toggles, and the notification sent
        /// after each bulk toggle.
        /// </summary>
        private readonly SymbolTokenToolboxSite.DeviceDictionaryToolboxSite owner;
        /// <summary>
        /// True while a bulk column toggle is in effect; PublishView flips it after each successful
        /// pass, and a manual column edit made while it is true first runs PublishView again.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allColumnsToggled = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
        {
            {
                AutomationStoreRecallFilterViewModelBase.FilterType.Store,
                false
            },
            {
                AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
                false
            }
        };

        /// <summary>
        /// Row counterpart of allColumnsToggled, flipped by InsertComponent and checked by the
        /// manual row and sub-row toggles.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allRowsToggled = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
        {
            {
                AutomationStoreRecallFilterViewModelBase.FilterType.Store,
                false
            },
            {
                AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
                false
            }
        };

        /// <summary>
        /// Whole-row edit flags. Keys are added on first toggle and are never removed; OpenFile
        /// only resets the values to false.
        /// </summary>
        private readonly
            Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
            rowEdits =
                new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
                {
                    {
                        AutomationStoreRecallFilterViewModelBase.FilterType.Store,
                        new Dictionary<AssignerRegularity, bool>()
                    },
                    {
                        AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
                        new Dictionary<AssignerRegularity, bool>()
                    }
                };

        /// <summary>
        /// Per-row, per-index edit flags for entries inside a row, created lazily by DeleteNetwork.
        /// </summary>
        private readonly
            Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType,
                Dictionary<AssignerRegularity, Dictionary<int, bool>>> subRowEdits =
                new
                    Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType,
                        Dictionary<AssignerRegularity, Dictionary<int, bool>>>
                    {
                        {
                            AutomationStoreRecallFilterViewModelBase
                                .FilterType.Store, new Dictionary
                                    <AssignerRegularity, Dictionary<int, bool>>()
                        },
                        {
                            AutomationStoreRecallFilterViewModelBase
                                .FilterType.Recall, new Dictionary
                                    <AssignerRegularity, Dictionary<int, bool>>()
                        }
                    };

        /// <summary>
        /// Whole-column edit flags, created lazily by SelectQueue.
        /// </summary>
        private readonly
            Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
            columnEdits
            = new
                Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
                {
                    {
                        AutomationStoreRecallFilterViewModelBase.
                            FilterType.Store, new Dictionary<AutoSection, bool>()
                    },
                    {
                        AutomationStoreRecallFilterViewModelBase.
                            FilterType.Recall, new Dictionary<AutoSection, bool>()
                    }
                };

        /// <summary>
        /// Columns the user switched on by hand; bulk column toggles skip these so that a bulk pass
        /// does not undo a manual choice.
        /// </summary>
        private readonly
            Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> manualColumnEdits =
                new
                    Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
                    {
                        {
                            AutomationStoreRecallFilterViewModelBase
                                .FilterType.Store, new List
                                    <AutoSection>()
                        },
                        {
                            AutomationStoreRecallFilterViewModelBase
                                .FilterType.Recall, new List
                                    <AutoSection>()
                        }
                    };

        /// <summary>
        /// Per-row lists of indices the user switched on by hand, with -1 standing for the whole
        /// row; bulk row toggles skip these entries.
        /// </summary>
        private readonly
            Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
            manualRowEdits = new Dictionary
                <AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
                {
                    {
                        AutomationStoreRecallFilterViewModelBase.
                            FilterType.Store, new Dictionary<AssignerRegularity, List<int>>()
                    },
                    {
                        AutomationStoreRecallFilterViewModelBase.
                            FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>()
                    }
                };

        /// <summary>
        /// Scratch list used only inside PublishView so that a column appearing under several rows
        /// is toggled once.
        /// </summary>
        private readonly List<AutoSection> toggledColumns = new List<AutoSection>();

        /// <summary>
        /// Scratch list shared by JoinBitmap and ToggleRowEdits and cleared at the start of each
        /// use. Neither path calls the other while the list is filled, because the non-manual
        /// DeleteNetwork calls never reach InsertComponent.
        /// </summary>
        private readonly List<int> rowIndices = new List<int>();

        public SymbolTokenToolboxSite(SymbolTokenToolboxSite.DeviceDictionaryToolboxSite owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Reports whether any row, column or sub-row flag is on for the filter type; a missing
        /// filter key is traced and rethrown.
        /// </summary>
        public bool ClearStore(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return rowEdits[filterType].Values.Contains(true) ||
                       columnEdits[filterType].Values.Contains(true) ||
                       subRowEdits[filterType].Values.Any(indices => indices.Values.Contains(true));
            }
            catch (Exception i)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", i);
                throw;
            }
        }

        /// <summary>
        /// Same as ClearStore but ignores sub-row flags, so a grid with only single-index edits
        /// returns false here.
        /// </summary>
        public bool CloneView(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return rowEdits[filterType].Values.Contains(true) ||
                       columnEdits[filterType].Values.Contains(true);
            }
            catch (Exception i)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "AnyColumnOrRowEdits failed because {0}", i);
                throw;
            }
        }

        /// <summary>
        /// Reports only sub-row flags; a row whose indices were all reset to false counts as having
        /// no edits.
        /// </summary>
        public bool AllocateImage(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return subRowEdits != null &&
                       subRowEdits[filterType].Values.Any(indices => indices.Values.Contains(true));
            }
            catch (Exception i)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "AnyExpandedRowEdits failed because {0}", i);
                throw;
            }
        }

        /// <summary>
        /// Flips one column flag and returns the new value. Example: an unseen column is added as
        /// false and then flipped, so the first call returns true and the second returns false.
        /// </summary>
        public bool SelectQueue(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AutoSection column, bool isManual = false)
        {
            Dictionary<AutoSection, bool> dictionary = columnEdits[filterType];
            // Seeding the key lets the flip below read a value without a lookup failure.
            if (!dictionary.ContainsKey(column))
            {
                dictionary.Add(column, false);
            }

            bool flag;
            // When a bulk column toggle is active, a manual edit first reverses it through
            // PublishView, which also clears allColumnsToggled. The chosen column is then forced
            // on instead of flipped.
            if (isManual && allColumnsToggled[filterType])
            {
                PublishView(filterType);
                flag = true;
            }
            else
            {
                flag = !dictionary[column];
            }

            // Only manual calls update the manual list, so the non-manual calls made by
            // PublishView never mark a column as hand-set.
            if (isManual)
            {
                if (flag)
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

            // The assignment both stores and returns the final flag.
            return dictionary[column] = flag;
        }

        /// <summary>
        /// Flips the flag for one index inside a row, or for the whole row when index is
        /// queryHeader, and returns the new value.
        /// </summary>
        public bool DeleteNetwork(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity row, int index, bool isManual = false)
        {
            // Whole-row toggles are kept in rowEdits, not under index -1 in subRowEdits.
            if (index == -1)
            {
                return ToggleWholeRowEdit(filterType, row, isManual);
            }

            if (!subRowEdits[filterType].ContainsKey(row))
            {
                subRowEdits[filterType].Add(row, new Dictionary<int, bool>());
            }

            if (!subRowEdits[filterType][row].ContainsKey(index))
            {
                subRowEdits[filterType][row].Add(index, false);
            }

            bool flag;
            // As with columns, a manual edit during a bulk row toggle first reverses it through
            // InsertComponent and then forces this index on.
            if (isManual && allRowsToggled[filterType])
            {
                InsertComponent(filterType);
                flag = true;
            }
            else
            {
                flag = !subRowEdits[filterType][row][index];
            }

            // The manual list records the index while it is on and drops it when it is turned off;
            // the row key itself stays, even with an empty list.
            if (isManual)
            {
                Dictionary<AssignerRegularity, List<int>> dictionary = manualRowEdits[filterType];
                if (flag)
                {
                    if (!dictionary.ContainsKey(row))
                    {
                        dictionary.Add(row, new List<int>());
                    }

                    if (!dictionary[row].Contains(index))
                    {
                        dictionary[row].Add(index);
                    }
                }
                else if (dictionary.ContainsKey(row) &&
                         dictionary[row].Contains(index))
                {
                    dictionary[row].Remove(index);
                }
            }

            return subRowEdits[filterType][row][index] = flag;
        }

        /// <summary>
        /// Whole-row version of DeleteNetwork; it tracks the hand-set state under the -1 entry of
        /// the row's manual list, so IsManualRowEdit(row, -1) can detect it.
        /// </summary>
        private bool ToggleWholeRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity row, bool isManual)
        {
            Dictionary<AssignerRegularity, bool> dictionary = rowEdits[filterType];
            if (!dictionary.ContainsKey(row))
            {
                dictionary.Add(row, false);
            }

            bool flag;
            // Shares allRowsToggled with the sub-row toggle, so a manual whole-row edit also
            // reverses a bulk row pass.
            if (isManual && allRowsToggled[filterType])
            {
                InsertComponent(filterType);
                flag = true;
            }
            else
            {
                flag = !dictionary[row];
            }

            if (isManual)
            {
                Dictionary<AssignerRegularity, List<int>> dictionary2 = manualRowEdits[filterType];
                if (flag)
                {
                    if (!dictionary2.ContainsKey(row))
                    {
                        dictionary2.Add(row, new List<int>());
                    }

                    if (!dictionary2[row].Contains(-1))
                    {
                        dictionary2[row].Add(-1);
                    }
                }
                else if (dictionary2.ContainsKey(row) && dictionary2[row].Contains(-1))
                {
                    dictionary2[row].Remove(-1);
                }
            }

            return dictionary[row] = flag;
        }

        /// <summary>
        /// Bulk column toggle: flips every column found in the owner's Store snapshot, except
        /// hand-set columns, then notifies the owner and flips allColumnsToggled.
        /// </summary>
        public void PublishView(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                toggledColumns.Clear();
                SceneFilterValueEventArgs sceneFilterValueEventArgs =
                    owner.CopyToolbarAndFindStore();
                // With no snapshot, nothing is toggled and allColumnsToggled keeps its value.
                if (sceneFilterValueEventArgs == null)
                {
                    return;
                }

                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> keyValuePair
                         in
                         sceneFilterValueEventArgs.Store)
                {
                    foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> keyValuePair2 in keyValuePair.Value)
                    {
                        // A column can appear under many rows; toggledColumns keeps each one to a
                        // single flip per pass. Example: rows R1{A,B} and R2{B,C} flip A, B and C
                        // once each.
                        if (!toggledColumns.Contains(keyValuePair2.Key) && !manualColumnEdits[filterType].Contains(
                                keyValuePair2.Key))
                        {
                            toggledColumns.Add(keyValuePair2.Key);
                            SelectQueue(filterType, keyValuePair2.Key);
                        }
                    }
                }

                // The owner is notified only after all flips are done; its return value is not
                // used here.
                owner.ExitTeltanexAndFindStore(filterType);
                // Flipping rather than setting lets a second bulk pass undo the first, since it
                // flips the same non-manual columns back.
                allColumnsToggled[filterType] = !allColumnsToggled[filterType];
            }
            catch (Exception exception)
            {
                // Errors are traced and not rethrown, so any flips made before the failure stay in
                // place and allColumnsToggled is left unchanged.
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}",
                    exception);
            }
        }

        /// <summary>
        /// Resets every row, column and sub-row flag of the filter type to false. Keys, manual
        /// lists and the "all toggled" flags are kept.
        /// </summary>
        public void OpenFile(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            // Each block runs only when some flag is on, so a grid that is already clear is not
            // rewritten.
            if (rowEdits[filterType].Values.Contains(true))
            {
                Dictionary<AssignerRegularity, bool> dictionary = rowEdits[filterType];
                // Looping over a key snapshot keeps the loop from enumerating the dictionary while
                // writing to it.
                foreach (AssignerRegularity key in dictionary.Keys.ToList())
                {
                    dictionary[key] = false;
                }
            }

            if (columnEdits[filterType].Values.Contains(true))
            {
                Dictionary<AutoSection, bool> dictionary2 = columnEdits[filterType];
                foreach (AutoSection key2 in dictionary2.Keys.ToList<AutoSection>())
                {
                    dictionary2[key2] = false;
                }
            }

            if (subRowEdits[filterType].Values.Any(indices => indices.Values.Contains(true)))
            {
                Dictionary<AssignerRegularity, Dictionary<int, bool>> dictionary3 = subRowEdits[filterType];
                foreach (AssignerRegularity key3 in dictionary3.Keys.ToList())
                {
                    foreach (int key4 in dictionary3[key3].Keys.ToList())
                    {
                        dictionary3[key3][key4] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Bulk row toggle: for each row in the owner's Store snapshot it flips the whole-row flag
        /// and each index in that row, skipping hand-set entries. It then notifies the owner and
        /// flips allRowsToggled.
        /// </summary>
        public void InsertComponent(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                SceneFilterValueEventArgs sceneFilterValueEventArgs =
                    owner.CopyToolbarAndFindStore();
                if (sceneFilterValueEventArgs == null)
                {
                    return;
                }

                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>
                             keyValuePair in
                         sceneFilterValueEventArgs.Store)
                {
                    // Each row's columns are passed in so ToggleRowEdits can gather that row's
                    // indices across all of its columns.
                    ToggleRowEdits(filterType, keyValuePair.Key, keyValuePair.Value);
                }

                owner.ExitTeltanexAndFindStore(filterType);
                // As in PublishView, a missing snapshot or an exception skips this flip, so the
                // flag changes only after a full pass.
                allRowsToggled[filterType] = !allRowsToggled[filterType];
            }
            catch (Exception exception)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}",
                    exception);
            }
        }

        /// <summary>
        /// Rebuilds the set of indices still valid for one row and drops hand-set sub-row edits
        /// that fall outside it, for both filter types.
        /// </summary>
        public void JoinBitmap(AssignerRegularity row)
        {
            try
            {
                SceneFilterValueEventArgs sceneFilterValueEventArgs =
                    owner.CopyToolbarAndFindStore();
                if (sceneFilterValueEventArgs == null)
                {
                    return;
                }

                rowIndices.Clear();
                // Store keys are unique, so the filter yields at most one pair and only that first
                // match is read.
                using (IEnumerator<KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>>
                       enumerator = sceneFilterValueEventArgs.Store.Where(pair => pair.Key == row).GetEnumerator())
                {
                    if (enumerator.MoveNext())
                    {
                        foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> keyValuePair in enumerator.Current
                                     .Value)
                        {
                            using (Dictionary<int, bool>.Enumerator enumerator3 = keyValuePair.Value.GetEnumerator())
                            {
                                while (enumerator3.MoveNext())
                                {
                                    KeyValuePair<int, bool> keyValuePair2 = enumerator3.Current;
                                    // An index counts as valid only when PathNumMapViewModel maps
                                    // this row and index to a display number other than -1; the
                                    // list also removes repeats across columns.
                                    if (PathNumMapViewModel
                                            .Instance.GetDisplayNumber(
                                                enumerator.Current.Key, keyValuePair2.Key) != -1 &&
                                        !rowIndices.Contains(keyValuePair2.Key))
                                    {
                                        rowIndices.Add(keyValuePair2.Key);
                                    }
                                }
                            }
                        }
                    }
                }

                // Both filter types are pruned against the same set of valid indices. A row
                // missing from Store leaves rowIndices empty, so every manual sub-row edit for that
                // row is removed; the whole-row entry (index -1) is kept.
                PruneManualRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Store,
                    row, rowIndices);
                PruneManualRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
                    row, rowIndices);
            }
            catch (Exception exception)
            {
                owner.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}",
                    exception);
            }
        }

        /// <summary>
        /// Removes hand-set indices of one row that are not in validIndices, keeping the -1
        /// whole-row entry and the row key itself.
        /// </summary>
        private void PruneManualRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity row,
            ICollection<int> validIndices)
        {
            if (!manualRowEdits[filterType].ContainsKey(row))
            {
                return;
            }

            // Iterating over a copy allows removal from the live list during the loop.
            foreach (int column in manualRowEdits[filterType][row].ToArray())
            {
                if (column != -1 && !validIndices.Contains(column))
                {
                    manualRowEdits[filterType][row].Remove(column);
                }
            }
        }

        /// <summary>
        /// Flips the whole row and then each distinct index found under any of its columns, leaving
        /// hand-set entries untouched. All calls are non-manual, so the manual lists do not change.
        /// </summary>
        private void ToggleRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity row,
            Dictionary<AutoSection, Dictionary<int, bool>> columns)
        {
            // The whole-row entry is checked separately because the index query below only covers
            // indices found in the columns.
            if (!IsManualRowEdit(filterType, row, -1))
            {
                DeleteNetwork(filterType, row, -1, false);
            }

            rowIndices.Clear();
            // ToArray runs the whole query before the loop fills rowIndices, so Distinct is what
            // removes indices shared across columns. Example: A{0,1} and B{1,2}, with 2 hand-set,
            // gives [0,1], and each is flipped once.
            int[] array = columns
                .SelectMany(pair => pair.Value.Keys
                    .Where(index => !rowIndices.Contains(index))
                    .Where(index => !IsManualRowEdit(filterType, row, index))).Distinct().ToArray();
            foreach (int num in array)
            {
                rowIndices.Add(num);
                DeleteNetwork(filterType, row, num, false);
            }
        }

        /// <summary>
        /// True when the index, or -1 for the whole row, is in the row's manual list; a row with no
        /// manual list gives false.
        /// </summary>
        private bool IsManualRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity row, int index)
        {
            return manualRowEdits[filterType].ContainsKey(row) &&
                   manualRowEdits[filterType][row].Contains(index);
        }

        /// <summary>
        /// A cell counts as edited when either its whole row or its whole column is on; sub-row
        /// flags are not consulted, and absent keys fall back to false.
        /// </summary>
        public bool InsertTextFile(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity row, AutoSection column)
        {
            return rowEdits[filterType].TryGetValueOrDefault(row, false) ||
                   columnEdits[filterType].TryGetValueOrDefault(column, false);
        }

        /// <summary>
        /// True as soon as any index of the row has ever been toggled, even if every flag has since
        /// returned to false, because keys are never removed.
        /// </summary>
        public bool ExtractControl(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity row)
        {
            return subRowEdits[filterType].ContainsKey(row);
        }

        /// <summary>
        /// Flag for one index inside a row, false when the row or index has never been toggled.
        /// </summary>
        public bool ReplaceAddin(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity row, int index)
        {
            return subRowEdits[filterType].ContainsKey(row) &&
                   subRowEdits[filterType][row].TryGetValueOrDefault(index, false);
        }

        /// <summary>
        /// Whole-column flag, false for a column that was never toggled.
        /// </summary>
        public bool CleanTemplate(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AutoSection column)
        {
            return columnEdits[filterType].TryGetValueOrDefault(column, false);
        }

        /// <summary>
        /// Whole-row flag, false for a row that was never toggled.
        /// </summary>
        public bool ExitConfig(AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity row)
        {
            return rowEdits[filterType].TryGetValueOrDefault(row, false);
        }

        /// <summary>
        /// Services the owner provides: the trace sink used by the catch blocks, the Store snapshot
        /// and the post-toggle notification.
        /// </summary>
        public interface DeviceDictionaryToolboxSite
        {
            SeverityTraceSource Trace { get; }
            /// <summary>
            /// May return null, in which case each bulk operation returns without changing any
            /// state.
            /// </summary>
            SceneFilterValueEventArgs CopyToolbarAndFindStore();
            /// <summary>
            /// Called once at the end of each successful bulk toggle with the filter type that was
            /// toggled.
            /// </summary>
            bool ExitTeltanexAndFindStore(AutomationStoreRecallFilterViewModelBase.FilterType filterType);
        }
    }
}
