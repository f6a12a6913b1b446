namespace ViewModel
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.CueAutomation;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    internal class XmlFileFactoryLineContext
    {
        public const int captionID = -1;

        private readonly DockingPaneScopeLineContext context;

        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allColumnEditToggled =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
            {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false }
            };

        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allRowEditToggled =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
            {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false }
            };

        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> rowEdits =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
            {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>() },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>() }
            };

        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> expandedRowEdits =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
            {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() }
            };

        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> columnEdits =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
            {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>() },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>() }
            };

        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> editedColumns =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
            {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>() },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>() }
            };

        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>> editedExpandedRows =
            new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
            {
                { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>() },
                { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>() }
            };

        private readonly List<AutoSection> visitedColumns = new List<AutoSection>();
        private readonly List<int> tempPaths = new List<int>();

        public XmlFileFactoryLineContext(DockingPaneScopeLineContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Determines whether any edits have occured since the window was last opened.
        /// </summary>
        /// <returns>
        /// <c>true</c> if any edits exist; otherwise, <c>false</c>.
        /// </returns>
        public bool RemoveTeltanex(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return rowEdits[filterType].Values.Contains(true) ||
                       columnEdits[filterType].Values.Contains(true) ||
                       expandedRowEdits[filterType].Values.Any(row => row.Values.Contains(true));
            }
            catch (Exception exception)
            {
                context.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", exception);
                throw;
            }
        }

        /// <summary>
        /// Determines whether any column or row edits have occured since the window was last opened.
        /// </summary>
        /// <returns>
        /// <c>true</c> if any edits exist; otherwise, <c>false</c>.
        /// </returns>
        public bool UncheckQueue(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return
                    rowEdits[filterType].Values.Contains(true) ||
                    columnEdits[filterType].Values.Contains(true);
            }
            catch(Exception exception)
            {
                context.Trace.TraceEvent(TraceEventType.Error, 0, "AnyColumnOrRowEdits failed because {0}", exception);
                throw;
            }
        }

        /// <summary>
        /// Determines whether any expanded row edits have occured since the window was last opened.
        /// </summary>
        /// <returns>
        /// <c>true</c> if any edits exist; otherwise, <c>false</c>.
        /// </returns>
        public bool QuoteProject(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                return expandedRowEdits != null && expandedRowEdits[filterType].Values.Any(row => row.Values.Contains(true));
            }
            catch (Exception exception)
            {
                context.Trace.TraceEvent(TraceEventType.Error, 0, "AnyExpandedRowEdits failed because {0}", exception);
                throw;
            }
        }

        /// <summary>
        /// Toggles the column edit.
        /// </summary>
        public bool SearchProject(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection column, bool trackEdit = false)
        {
            // Add this key if it doesn't already exist
            var edits = columnEdits[filterType];
            if (!edits.ContainsKey(column))
            {
                edits.Add(column, false);
            }

            // Determine if edits have happened since the window was opened
            bool newValue;
            if (trackEdit && allColumnEditToggled[filterType])
            {
                UpdateStore(filterType);
                newValue = true;
            }
            else
            {
                newValue = !edits[column];
            }

            // Adds or removes the path from the list used to check line positions.
            if (trackEdit)
            {
                if (newValue)
                {
                    if (!editedColumns[filterType].Contains(column))
                    {
                        editedColumns[filterType].Add(column);
                    }
                }
                else
                {
                    if (editedColumns[filterType].Contains(column))
                    {
                        editedColumns[filterType].Remove(column);
                    }
                }
            }

            // Update the item's edited field
            return edits[column] = newValue;
        }

        /// <summary>
        /// Toggles the expanded row edit.
        /// </summary>
        public bool CleanNetwork(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity manualSet, int pathIndex, bool trackEdit = false)
        {
            if (pathIndex == -1)
            {
                // Check the manualSet itself
                return ToggleRowEdit(filterType, manualSet, trackEdit);
            }

            // Add the manualSet it it doesn't already exist
            if (!expandedRowEdits[filterType].ContainsKey(manualSet))
            {
                expandedRowEdits[filterType].Add(manualSet, new Dictionary<int, bool>());
            }

            // Add the line if it doesn't already exist
            if (!expandedRowEdits[filterType][manualSet].ContainsKey(pathIndex))
            {
                expandedRowEdits[filterType][manualSet].Add(pathIndex, false);
            }

            // Determine if edits have happened since the window was opened
            bool newValue;
            if (trackEdit && allRowEditToggled[filterType])
            {
                QuoteGroup(filterType);
                newValue = true;
            }
            else
            {
                newValue = !expandedRowEdits[filterType][manualSet][pathIndex];
            }

            if (trackEdit)
            {
                var editedRows = editedExpandedRows[filterType];

                // Adds or removes the path from the list used to check line positions.
                if (newValue)
                {
                    if (!editedRows.ContainsKey(manualSet))
                    {
                        editedRows.Add(manualSet, new List<int>());
                    }
                    if (!editedRows[manualSet].Contains(pathIndex))
                    {
                        editedRows[manualSet].Add(pathIndex);
                    }
                }
                else
                {
                    if (editedRows.ContainsKey(manualSet) && editedRows[manualSet].Contains(pathIndex))
                    {
                        editedRows[manualSet].Remove(pathIndex);
                    }
                }
            }

            // Update the item's edited field
            return expandedRowEdits[filterType][manualSet][pathIndex] = newValue;
        }

        private bool ToggleRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity manualSet, bool trackEdit)
        {
            // Add this key if it doesn't already exist
            var edits = rowEdits[filterType];
            if (!edits.ContainsKey(manualSet))
            {
                edits.Add(manualSet, false);
            }

            // Determine if edits have happened since the window was opened
            bool newValue;
            if (trackEdit && allRowEditToggled[filterType])
            {
                QuoteGroup(filterType);
                newValue = true;
            }
            else
            {
                newValue = !edits[manualSet];
            }

            if (trackEdit)
            {
                var editedRows = editedExpandedRows[filterType];

                // Adds or removes the path from the list used to check line positions.
                if (newValue)
                {
                    if (!editedRows.ContainsKey(manualSet))
                    {
                        editedRows.Add(manualSet, new List<int>());
                    }
                    if (!editedRows[manualSet].Contains(-1))
                    {
                        editedRows[manualSet].Add(-1);
                    }
                }
                else
                {
                    if (editedRows.ContainsKey(manualSet) && editedRows[manualSet].Contains(-1))
                    {
                        editedRows[manualSet].Remove(-1);
                    }
                }
            }

            // Update the item's edited field
            return edits[manualSet] = newValue;
        }

        /// <summary>
        /// Toggles the all column edit.
        /// </summary>
        public void UpdateStore(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                visitedColumns.Clear();

                var filter = context.FindLineAndReplaceDomain();
                if (filter == null)
                {
                    return;
                }

                // Search for edited paths for each combination to determine the new value
                foreach (var manualSet in filter.Store)
                {
                    foreach (var auto in manualSet.Value)
                    {
                        if (!visitedColumns.Contains(auto.Key) && !editedColumns[filterType].Contains(auto.Key))
                        {
                            visitedColumns.Add(auto.Key);
                            SearchProject(filterType, auto.Key, false);
                        }
                    }
                }

                // Update the scenes
                context.GenerateTeltanexAndReplaceDomain(filterType);

                allColumnEditToggled[filterType] = !allColumnEditToggled[filterType];
            }
            catch (Exception exception)
            {
                context.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", exception);
            }
        }

        /// <summary>
        /// Clears all edit flags
        /// </summary>
        public void RebuildAssembly(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            // Reset all path edited flags to false
            if (rowEdits[filterType].Values.Contains(true))
            {
                var lineEditedColumnCache = rowEdits[filterType];
                foreach (var key in lineEditedColumnCache.Keys.ToList())
                {
                    lineEditedColumnCache[key] = false;
                }
            }

            // Reset all path edited flags to false
            if (columnEdits[filterType].Values.Contains(true))
            {
                var columnEditCache = columnEdits[filterType];
                foreach (var key in columnEditCache.Keys.ToList())
                {
                    columnEditCache[key] = false;
                }
            }

            // Reset each scene path edited flag to false
            if (expandedRowEdits[filterType].Values.Any(row => row.Values.Contains(true)))
            {
                var expandedRowEditCache = expandedRowEdits[filterType];
                foreach (var manualSetKey in expandedRowEditCache.Keys.ToList())
                {
                    foreach (var autoKey in expandedRowEditCache[manualSetKey].Keys.ToList())
                    {
                        expandedRowEditCache[manualSetKey][autoKey] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the all row edit state
        /// </summary>
        public void QuoteGroup(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            try
            {
                var filter = context.FindLineAndReplaceDomain();
                if (filter == null)
                {
                    return;
                }

                // Set each combination to the new value
                foreach (var manualSet in filter.Store)
                {
                    ToggleExpandedRowEdits(filterType, manualSet.Key, manualSet.Value);
                }

                // Update the scenes
                context.GenerateTeltanexAndReplaceDomain(filterType);

                allRowEditToggled[filterType] = !allRowEditToggled[filterType];
            }
            catch (Exception exception)
            {
                context.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", exception);
            }
        }

        /// <summary>
        /// Toggles the expanded row.
        /// </summary>
        /// <param name="manualSet">The ManualSet.</param>
        public void SortDevice(AssignerRegularity manualSet)
        {
            try
            {
                var filter = context.FindLineAndReplaceDomain();
                if (filter == null)
                {
                    return;
                }

                // Clear the temp list for use
                tempPaths.Clear();

                // Get all of the relevant autoPaths
                foreach (var entry in filter.Store.Where(pair => manualSet == pair.Key))
                {
                    foreach (var auto in entry.Value)
                    {
                        foreach (var modifierKey in auto.Value)
                        {
                            if (PathNumMapViewModel.Instance.GetDisplayNumber(entry.Key, modifierKey.Key) != -1
                                && !tempPaths.Contains(modifierKey.Key))
                            {
                                tempPaths.Add(modifierKey.Key);
                            }
                        }
                    }

                    // Break because not expecting multiple entries for one ManualSet
                    break;
                }

                // Update the manualSets
                UpdateManualSetRow(AutomationStoreRecallFilterViewModelBase.FilterType.Store, manualSet, tempPaths);
                UpdateManualSetRow(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, manualSet, tempPaths);
            }
            catch (Exception exception)
            {
                context.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", exception);
            }
        }

        /// <summary>
        /// Updates the manual set row.
        /// </summary>
        /// <param name="filterType">Type of the filter.</param>
        /// <param name="manualSet">The ManualSet.</param>
        /// <param name="autoPaths">The autoPaths.</param>
        private void UpdateManualSetRow(
            AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity manualSet,
            ICollection<int> autoPaths)
        {
            if (!editedExpandedRows[filterType].ContainsKey(manualSet))
            {
                return;
            }

            foreach (var modifierKey in editedExpandedRows[filterType][manualSet].ToArray())
            {
                if (modifierKey != -1 && !autoPaths.Contains(modifierKey))
                {
                    editedExpandedRows[filterType][manualSet].Remove(modifierKey);
                }
            }
        }

        /// <summary>
        /// Toggles an Expanded Row Edit cell.
        /// </summary>
        private void ToggleExpandedRowEdits(
            AutomationStoreRecallFilterViewModelBase.FilterType filterType,
            AssignerRegularity manualSet,
            Dictionary<AutoSection, Dictionary<int, bool>> autoPaths)
        {
            if(!GetRowEdit(filterType, manualSet, -1))
            {
                CleanNetwork(filterType, manualSet, -1, false);
            }
            tempPaths.Clear();

            var modifierKeys = autoPaths.SelectMany(pair => pair.Value).Select(pair => pair.Key).Distinct().Where(modifierKey => !tempPaths.Contains(modifierKey)).Where(
                                   modifierKey =>
                                       !GetRowEdit(filterType, manualSet, modifierKey)).ToArray();

            foreach (var modifierKey in modifierKeys)
            {
                tempPaths.Add(modifierKey);
                CleanNetwork(filterType, manualSet, modifierKey, false);
            }
        }

        /// <summary>
        /// Gets the row and row edit value.
        /// </summary>
        private bool GetRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity manualSet, int pathIndex)
        {
            return editedExpandedRows[filterType].ContainsKey(manualSet) && editedExpandedRows[filterType][manualSet].Contains(pathIndex);
        }

        /// <summary>
        /// Gets the column and column or row edit value.
        /// </summary>
        /// <remarks>
        /// <c>true</c> if the path has a cell edit; otherwise, <c>false</c>.
        /// </remarks>
        public bool ConnectConfig(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity manualSet, AutoSection column)
        {
            return rowEdits[filterType].TryGetValueOrDefault(manualSet, false) || columnEdits[filterType].TryGetValueOrDefault(column, false);
        }

        /// <summary>
        /// Gets the ExpandedColumn edit state
        /// </summary>
        public bool DeploySolution(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity manualSet)
        {
            return expandedRowEdits[filterType].ContainsKey(manualSet);
        }

        /// <summary>
        /// Gets the ExpandedColumn and expanded column edit state
        /// </summary>
        public bool IncreaseSolution(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity manualSet, int pathIndex)
        {
            return expandedRowEdits[filterType].ContainsKey(manualSet) && expandedRowEdits[filterType][manualSet].TryGetValueOrDefault(pathIndex, false);
        }

        /// <summary>
        /// Gets the Full Column edit state
        /// </summary>
        public bool FormatActivator(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection column)
        {
            return columnEdits[filterType].TryGetValueOrDefault(column, false);
        }

        /// <summary>
        /// Gets the Full Row edit state
        /// </summary>
        public bool QuoteFile(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity manualSet)
        {
            return rowEdits[filterType].TryGetValueOrDefault(manualSet, false);
        }

        /// <summary>
        /// Provides the scene filter data and scene updates used to track edits.
        /// </summary>
        public interface DockingPaneScopeLineContext
        {
            /// <summary>
            /// Gets the trace source for the current implementation.
            /// </summary>
            /// <value>
            /// The trace source.
            /// </value>
            SeverityTraceSource Trace { get; }

            /// <summary>
            /// Gets the current scene filter values.
            /// </summary>
            /// <returns></returns>
            SceneFilterValueEventArgs FindLineAndReplaceDomain();

            /// <summary>
            /// Updates the view for the scenes.
            /// </summary>
            /// <param name="filterType">Type of the filter.</param>
            bool GenerateTeltanexAndReplaceDomain(AutomationStoreRecallFilterViewModelBase.FilterType filterType);
        }
    }
}
