namespace ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.CueAutomation;

    /// <summary>
    /// A class to manage the toggling and logic of different filter settings within an application, particularly for a filter type.
    /// This class primarily focuses on managing various toggles used by the store and recall filters, covering whole columns,
    /// whole rows and single channels. It uses a server interface to read the current filter values and to save them.
    /// </summary>
    internal class ConditionLayoutPartitionOptions
    {
        /// <summary>
        /// The index value that refers to a whole assigner rather than a single channel.
        /// </summary>
        public const int activeSession = -1;

        /// <summary>
        /// A readonly instance of <see cref="ServerPartitionOptions"/> to provide access to the filter values and tracing.
        /// </summary>
        private readonly ServerPartitionOptions currentCaption;

        /// <summary>
        ///  This line instantiates a new Dictionary with 
        ///  two entries: one for Store with a false value and one for Recall with a false value, 
        ///  prepopulating the parentLock variable when it is first created. This ensures that parentLock is 
        ///  initialized with predefined states (both Store and Recall initially set to false
        /// )
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> parentLock =
                                                                    new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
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
        /// This line creates a new Dictionary to initialize optionsCache, setting the default values for 
        /// Store and Recall to false. It ensures that options caching starts with both Store and 
        /// Recall options being disabled, preparing the structure for future management of these settings.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> optionsCache =
                                                                    new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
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
        /// This line initializes a nested dictionary where managerCollection maps Store and Recall filter types 
        /// to empty dictionaries of AssignerRegularity keys associated with boolean values, setting up a foundation for organized data storage and retrieval
        ///  based on these categories
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> managerCollection =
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
        /// This code creates a nested dictionary to manage and initialize data for 'Store' and 'Recall' filters
        /// with their respective keys and assign empty dictionaries for further data storage
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> valuesPosition =
                                                                    new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType,
                                                                        Dictionary<AssignerRegularity, Dictionary<int, bool>>>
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
        /// This line initializes a nested dictionary, firstPath, with predefined keys (Store and Recall) and 
        /// empty dictionaries as values, setting up a data structure for categorizing AutoSection keys to boolean values
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> firstPath =
                                                                    new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
                                                                    {
                                                                        {
                                                                            AutomationStoreRecallFilterViewModelBase.FilterType.Store,
                                                                            new Dictionary<AutoSection, bool>()
                                                                        },
                                                                        {
                                                                            AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
                                                                            new Dictionary<AutoSection, bool>()
                                                                        }
                                                                    };

        /// <summary>
        /// This code initializes a dictionary named timerDisposed that uses AutomationStoreRecallFilterViewModelBase.FilterType keys,
        /// each mapped to a new List of AutoSection objects, preparing a structured way to organize data within the timerDisposed dictionary.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> timerDisposed =
                                                                 new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
                                                                 {
                                                                     {
                                                                         AutomationStoreRecallFilterViewModelBase.FilterType.Store,
                                                                         new List<AutoSection>()
                                                                     },
                                                                     {
                                                                         AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
                                                                         new List<AutoSection>()
                                                                     }
                                                                 };

        /// <summary>
        /// This code initializes a dictionary rootCategory where each FilterType key is mapped to a nested dictionary
        /// holding AssignerRegularity keys paired with lists of integers, establishing a two-level categorization structure
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType,
                                        Dictionary<AssignerRegularity, List<int>>> rootCategory =
                                                                     new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType,
                                                                         Dictionary<AssignerRegularity, List<int>>>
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
        /// The `nameCount` variable is a list that will store instance of `AutoSection`
        /// </summary>
        private readonly List<AutoSection> nameCount = new List<AutoSection>();

        /// <summary>
        /// This line creates a new instance of List<int> named logCache.
        /// </summary>
        private readonly List<int> logCache = new List<int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionLayoutPartitionOptions"/> class with the specified server partition options.
        /// </summary>
        /// <param name="activeSession">The <see cref="ServerPartitionOptions"/> instance representing the current server partition configurations.</param>
        /// <remarks>
        /// This constructor is used to create an instance of <see cref="ConditionLayoutPartitionOptions"/> with the server partition settings provided.
        /// </remarks>
        public ConditionLayoutPartitionOptions(ServerPartitionOptions activeSession)
        {
            this.currentCaption = activeSession;
        }

        /// <summary>
        /// Checks if any toggles are enabled for the specified filter type. This includes checking global settings, based on assigners and sections.
        /// </summary>
        /// <param name="activeSession">The filter type to check for active toggles.</param>
        /// <returns>True if any toggles are enabled, otherwise false.</returns>
        public bool ProcessDrive(AutomationStoreRecallFilterViewModelBase.FilterType activeSession)
        {
            try
            {
                // Any single true flag counts as an edit: a whole assigner column, a section
                // column, or one channel row. Keys that were added and later toggled back to false
                // do not count, so a grid that was switched on and off again reports no edits.
                return this.managerCollection[activeSession].Values.Contains(true)
                       || this.firstPath[activeSession].Values.Contains(true)
                       || this.valuesPosition[activeSession].Values.Any(indexEditStates => indexEditStates.Values.Contains(true));
            }
            catch (Exception processAnyEditsException)
            {
                this.currentCaption.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", processAnyEditsException);
                throw;
            }
        }

        /// <summary>
        /// Checks if toggles are enabled for any column or row in the specified filter type.
        /// </summary>
        /// <param name="activeSession">The filter type to check for column or row toggles.</param>
        /// <returns>True if any column or row toggles are enabled, otherwise false.</returns>
        public bool ReduceAction(AutomationStoreRecallFilterViewModelBase.FilterType activeSession)
        {
            try
            {
                return this.managerCollection[activeSession].Values.Contains(true)
                       || this.firstPath[activeSession].Values.Contains(true);
            }
            catch (Exception processAnyColumnOrRowEditsException)
            {
                this.currentCaption.Trace.TraceEvent(
                  TraceEventType.Error,
                  0,
                  "AnyColumnOrRowEdits failed because {0}",
                  processAnyColumnOrRowEditsException);
                throw;
            }
        }

        /// <summary>
        /// Checks if toggles are enabled for any expanded row in the specified filter type.
        /// </summary>
        /// <param name="activeSession">The filter type to check for expanded row toggles.</param>
        /// <returns>True if any expanded row toggles are enabled, otherwise false.</returns>
        public bool UnregisterXmlFile(AutomationStoreRecallFilterViewModelBase.FilterType activeSession)
        {
            try
            {
                // This checks only the per-channel row states. Whole-assigner flags set through
                // the -1 index live in the assigner map and are not seen here.
                return this.valuesPosition != null && this.valuesPosition[activeSession].Values.Any(
                                                 indexEditStates => indexEditStates.Values.Contains(true));
            }
            catch (Exception processAnyExpandedRowEditsException)
            {
                this.currentCaption.Trace.TraceEvent(
                  TraceEventType.Error,
                  0,
                  "AnyExpandedRowEdits failed because {0}",
                  processAnyExpandedRowEditsException);
                throw;
            }
        }

        /// <summary>
        /// Toggles the edit state for a specific section column.
        /// </summary>
        /// <param name="activeSession">The filter type to affect.</param>
        /// <param name="parentLock">The specific section that will be updated.</param>
        /// <param name="optionsCache">An optional <see cref="bool"/> value that determines whether the section is pinned as a synchronised edit.
        /// Defaults to <see langword="false"/>.</param>
        /// <returns>The new edit state of the section.</returns>
        public bool IncreaseDeployment(
            AutomationStoreRecallFilterViewModelBase.FilterType activeSession,
            AutoSection parentLock,
            bool optionsCache = false)
        {
            bool editState;
            // The section is added as false on first use, so the first plain toggle of an unknown
            // section returns true.
            var editStates = this.firstPath[activeSession];
            if (!editStates.ContainsKey(parentLock))
            {
                editStates.Add(parentLock, false);
            }

            // When this is a pinned toggle and the all-columns switch is on for this filter type,
            // every unpinned section is flipped first. That flips the switch back off, and the
            // section given here is then forced on instead of being flipped.
            if (optionsCache && this.parentLock[activeSession])
            {
                this.CloseProject(activeSession);
                editState = true;
            }
            else
            {
                // A plain toggle flips the stored state. Unknown sections start at false and so
                // become true.
                editState = !editStates[parentLock];
            }

            // Only pinned toggles change the pinned list. Plain toggles never add to or remove
            // from it, so a section pinned earlier stays pinned after a plain toggle turns it off.
            if (optionsCache)
            {
                if (editState)
                {
                    // The contains check keeps the pinned list free of duplicates when a section
                    // that is already pinned is switched on again.
                    if (!this.timerDisposed[activeSession].Contains(parentLock))
                    {
                        this.timerDisposed[activeSession].Add(parentLock);
                    }
                }
                else if (this.timerDisposed[activeSession].Contains(parentLock))
                {
                    this.timerDisposed[activeSession].Remove(parentLock);
                }
            }

            // The state is stored and returned in one step. Callers get the new state and not the
            // old one.
            return editStates[parentLock] = editState;
        }

        /// <summary>
        /// Toggles the line edit mode for a specified channel, updating the associated synchronization edit states for rows,
        /// or for the whole assigner when the index refers to the whole assigner.
        /// </summary>
        /// <param name="activeSession">The filter type to affect.</param>
        /// <param name="parentLock">Specifies the assigner type for which the edit mode is being toggled.</param>
        /// <param name="optionsCache">The specific channel number (index) within the specified assigner type to toggle.</param>
        /// <param name="managerCollection">An optional flag indicating whether the operation should toggle synchronization edit modes. 
        /// Defaults to <c>false</c>.</param>
        /// <returns>The new edit state of the line.</returns>
        public bool RegisterAssistant(
            AutomationStoreRecallFilterViewModelBase.FilterType activeSession,
            AssignerRegularity parentLock,
            int optionsCache,
            bool managerCollection = false)
        {
            // The index -1 means the whole assigner. That toggle goes to the assigner map rather
            // than to the per-channel rows, so -1 is never stored as a channel key.
            if (optionsCache == ConditionLayoutPartitionOptions.activeSession)
            {
                return this.CleanProcess(activeSession, parentLock, managerCollection);
            }

            // The assigner entry and the channel entry are created lazily and start at false. Once
            // created they are never removed, and the reset only sets them back to false.
            if (!this.valuesPosition[activeSession].ContainsKey(parentLock))
            {
                this.valuesPosition[activeSession].Add(parentLock, new Dictionary<int, bool>());
            }

            if (!this.valuesPosition[activeSession][parentLock].ContainsKey(optionsCache))
            {
                this.valuesPosition[activeSession][parentLock].Add(optionsCache, false);
            }

            bool editState;
            // This mirrors the section case. With the all-rows switch on, a pinned toggle first
            // flips every unpinned row, which turns the switch off, and then forces this channel
            // on.
            if (managerCollection && this.optionsCache[activeSession])
            {
                this.RebuildPartition(activeSession);
                editState = true;
            }
            else
            {
                editState = !this.valuesPosition[activeSession][parentLock][optionsCache];
            }

            if (managerCollection)
            {
                // Pinned channels are kept per assigner in the same list that holds -1 for a
                // pinned whole assigner, so channel numbers and the whole-assigner marker share
                // one list.
                var RootGenerationToggles = this.rootCategory[activeSession];
                if (editState)
                {
                    if (!RootGenerationToggles.ContainsKey(parentLock))
                    {
                        RootGenerationToggles.Add(parentLock, new List<int>());
                    }

                    // The contains check means each channel appears at most once in the pinned
                    // list, so a single Remove is enough to unpin it.
                    if (!RootGenerationToggles[parentLock].Contains(optionsCache))
                    {
                        RootGenerationToggles[parentLock].Add(optionsCache);
                    }
                }
                else if (RootGenerationToggles.ContainsKey(parentLock)
                         && RootGenerationToggles[parentLock].Contains(optionsCache))
                {
                    RootGenerationToggles[parentLock].Remove(optionsCache);
                }
            }

            // This assignment also overwrites a true that the all-rows pass above may have
            // produced for this channel, so the final state is always true on that path.
            return this.valuesPosition[activeSession][parentLock][optionsCache] = editState;
        }

        /// <summary>
        /// Toggles the edit state for a whole assigner column.
        /// </summary>
        /// <param name="activeSession">The filter type to affect.</param>
        /// <param name="parentLock">The assigner whose edit state is toggled.</param>
        /// <param name="optionsCache">Whether the assigner is pinned as a synchronised edit.</param>
        /// <returns>The new edit state of the assigner.</returns>
        private bool CleanProcess(AutomationStoreRecallFilterViewModelBase.FilterType activeSession, AssignerRegularity parentLock, bool optionsCache)
        {
            bool editState;
            var editStates = this.managerCollection[activeSession];
            if (!editStates.ContainsKey(parentLock))
            {
                editStates.Add(parentLock, false);
            }

            // The whole-assigner toggle follows the same pinned and all-rows rule as a single
            // channel. A pinned toggle while all rows are on ends with the assigner set to true.
            if (optionsCache && this.optionsCache[activeSession])
            {
                this.RebuildPartition(activeSession);
                editState = true;
            }
            else
            {
                editState = !editStates[parentLock];
            }

            if (optionsCache)
            {
                // A pinned assigner is recorded by adding -1 to its pinned list. The per-channel
                // rows of that assigner are not touched here.
                var SyncGenerationToggles = this.rootCategory[activeSession];
                if (editState)
                {
                    if (!SyncGenerationToggles.ContainsKey(parentLock))
                    {
                        SyncGenerationToggles.Add(parentLock, new List<int>());
                    }

                    if (!SyncGenerationToggles[parentLock].Contains(ConditionLayoutPartitionOptions.activeSession))
                    {
                        SyncGenerationToggles[parentLock].Add(ConditionLayoutPartitionOptions.activeSession);
                    }
                }
                else if (SyncGenerationToggles.ContainsKey(parentLock)
                         && SyncGenerationToggles[parentLock].Contains(ConditionLayoutPartitionOptions.activeSession))
                {
                    SyncGenerationToggles[parentLock].Remove(ConditionLayoutPartitionOptions.activeSession);
                }
            }
            // Only the assigner map is written here. The per-channel map gets no entry for -1.
            return editStates[parentLock] = editState;
        }

        /// <summary>
        /// Toggles the edit mode of all columns, skipping sections that are pinned, and saves the filter values.
        /// </summary>
        /// <param name="activeSession">The specified filter type to affect either 'Store' or 'Recall'.</param>
        public void CloseProject(AutomationStoreRecallFilterViewModelBase.FilterType activeSession)
        {
            try
            {
                // The seen-sections list is cleared on every call, so a section that appears under
                // several assigners is flipped only once per pass. Without that, a second flip
                // would undo the first.
                this.nameCount.Clear();

                // If the server returns no values, the method returns early without saving and
                // without changing the all-columns switch.
                var sysObj = this.currentCaption.UnregisterAssistantAndSaveStream();

                if (sysObj == null)
                {
                    return;
                }

                // Sections come from the Store values even when the filter type is Recall, so both
                // filter types are walked over the same set of sections.
                foreach (var assigner in sysObj.Store)
                {
                    foreach (var section in assigner.Value)
                    {
                        // Pinned sections are skipped, so they keep their state when all columns
                        // are switched.
                        if (!this.nameCount.Contains(section.Key) &&
                            !this.timerDisposed[activeSession].Contains(section.Key))
                        {
                            this.nameCount.Add(section.Key);
                            // Each section is flipped and not set to a value. Sections that
                            // differed before the call still differ after it.
                            this.IncreaseDeployment(activeSession, section.Key);
                        }
                    }
                }

                // The values are saved before the switch flips. If an exception occurs anywhere
                // earlier, it is only traced, and the switch keeps its old value even though some
                // sections may already have been flipped.
                this.currentCaption.OrderProcessAndSaveStream(activeSession);

                // This switch tracks only how many times the all-columns toggle has run. It is not
                // worked out from the section states.
                this.parentLock[activeSession] = !this.parentLock[activeSession];
            }
            catch (Exception toggleAllColumnEditException)
            {
                this.currentCaption.Trace.TraceEvent(
                  TraceEventType.Error,
                  0,
                  "ToggleAllColumnEdit failed because {0}",
                  toggleAllColumnEditException);
            }
        }

        /// <summary>
        /// Resets all assigner, section and row edit states in a specified filter type.
        /// </summary>
        /// <param name="activeSession">The filter type to reset.</param>
        public void NavigateDomain(AutomationStoreRecallFilterViewModelBase.FilterType activeSession)
        {
            // Reset assigner and section toggles if any are true
            if (this.managerCollection[activeSession].Values.Contains(true))
            {
                // Keys are copied with ToList before writing, because assigning through the
                // indexer while enumerating the live key collection would throw.
                var assignersEditStates = this.managerCollection[activeSession];
                foreach (var assignerType in assignersEditStates.Keys.ToList())
                {
                    assignersEditStates[assignerType] = false;
                }
            }

            if (this.firstPath[activeSession].Values.Contains(true))
            {
                var sectionsEditStates = this.firstPath[activeSession];
                foreach (var sectionType in sectionsEditStates.Keys.ToList())
                {
                    sectionsEditStates[sectionType] = false;
                }
            }

            // If any index edits are true, reset them
            if (this.valuesPosition[activeSession].Values.Any(indexEditStates => indexEditStates.Values.Contains(true)))
            {
                var allIndexesEditStates = this.valuesPosition[activeSession];
                foreach (var assignerType in allIndexesEditStates.Keys.ToList())
                {
                    // The inner keys are copied for the same reason as above, since values are
                    // written while the keys are being walked.
                    foreach (var index in allIndexesEditStates[assignerType].Keys.ToList())
                    {
                        allIndexesEditStates[assignerType][index] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the rows edit state and updates the edit state for all rows in the interfaces within the toggle states.
        /// </summary>
        /// <param name="activeSession">The specified filter type to affect either 'Store' or 'Recall'.</param>
        public void RebuildPartition(AutomationStoreRecallFilterViewModelBase.FilterType activeSession)
        {
            try
            {
                // If the server returns no values, nothing is flipped and the all-rows switch
                // stays as it was.
                var sysObj = this.currentCaption.UnregisterAssistantAndSaveStream();

                if (sysObj == null)
                {
                    return;
                }

                // Each assigner in the Store values is handed on with its sections, and the
                // private overload flips the assigner and its unpinned channels.
                foreach (var assigner in sysObj.Store)
                {
                    this.RegisterAssistant(activeSession, assigner.Key, assigner.Value);
                }

                // As with columns, the switch flips only after a save with no exception. A failure
                // leaves some rows flipped and the switch unchanged.
                this.currentCaption.OrderProcessAndSaveStream(activeSession);

                this.optionsCache[activeSession] = !this.optionsCache[activeSession];
            }
            catch (Exception toggleAllRowsEditException)
            {
                this.currentCaption.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", toggleAllRowsEditException);
            }
        }

        /// <summary>
        /// Updates manual set row edits by dropping pinned rows of the given assigner
        /// that no longer have a display number, for both filter types.
        /// </summary>
        /// <param name="activeSession">The assigner whose pinned rows are updated.</param>
        public void BatchBuildComponent(AssignerRegularity activeSession)
        {
            try
            {
                // If the server returns no values, the pinned lists are left as they are.
                var sysObj = this.currentCaption.UnregisterAssistantAndSaveStream();

                if (sysObj == null)
                {
                    return;
                }

                // This list is shared with the all-rows pass. It is cleared here and then filled
                // with the channels of this assigner that have a display number.
                this.logCache.Clear();

                // indexing first level
                foreach (var typePair in sysObj.Store.Where(assigner => assigner.Key == activeSession))
                {
                    foreach (var section in typePair.Value)
                    {
                        foreach (var channel in section.Value)
                        {
                            // A display number of -1 means the channel is not shown. Such channels
                            // are left out, so the steps below unpin them.
                            if (PathNumMapViewModel.Instance.GetDisplayNumber(typePair.Key, channel.Key) != -1
                                    && !this.logCache.Contains(channel.Key))
                            {
                                this.logCache.Add(channel.Key);
                            }
                        }
                    }

                    // Only the first matching assigner is read. The break stops the walk once that
                    // assigner is found.
                    break;
                }

                // Both filter types are trimmed against the same Store channel set, so a channel
                // that is no longer shown is unpinned in Store and in Recall.
                this.JoinEditor(
                            AutomationStoreRecallFilterViewModelBase.FilterType.Store,
                            activeSession,
                            this.logCache);
                this.JoinEditor(
                            AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
                            activeSession,
                            this.logCache);
            }
            catch (Exception updateManualSetRowEditsException)
            {
                this.currentCaption.Trace.TraceEvent(
                  TraceEventType.Error,
                  0,
                  "UpdateManualSetRowEdits failed because {0}",
                  updateManualSetRowEditsException);
            }
        }

        /// <summary>
        /// Removes pinned indexes of an assigner that are not in the provided set of current indexes.
        /// </summary>
        /// <param name="activeSession">The filter type to update.</param>
        /// <param name="parentLock">The <see cref="AssignerRegularity"/> whose pinned indexes are updated.</param>
        /// <param name="optionsCache">The indexes in the assigner that are currently valid.</param>
        private void JoinEditor(AutomationStoreRecallFilterViewModelBase.FilterType activeSession, AssignerRegularity parentLock, ICollection<int> optionsCache)
        {
            // An assigner with no pinned list is left alone.
            if (!this.rootCategory[activeSession].ContainsKey(parentLock))
            {
                return;
            }

            // The list is copied with ToArray because entries are removed from it while it is
            // being walked.
            foreach (var index in this.rootCategory[activeSession][parentLock].ToArray())
            {
                // The -1 marker for a pinned whole assigner is never in the valid set, so it is
                // kept here and the whole assigner stays pinned.
                if (index != ConditionLayoutPartitionOptions.activeSession && !optionsCache.Contains(index))
                {
                    this.rootCategory[activeSession][parentLock].Remove(index);
                }
            }
        }

        /// <summary>
        /// Toggles the edit states for an assigner and all of its rows that are not pinned.
        /// </summary>
        /// <param name="activeSession">The filter type to affect.</param>
        /// <param name="parentLock">The assigner for which the edit states are being toggled.</param>
        /// <param name="optionsCache">The sections of the assigner, each mapping its channel indexes to their states.</param>
        private void RegisterAssistant(
            AutomationStoreRecallFilterViewModelBase.FilterType activeSession,
            AssignerRegularity parentLock,
            Dictionary<AutoSection, Dictionary<int, bool>> optionsCache)
        {
            // The whole assigner is flipped through the -1 index unless it is pinned.
            if (!this.FormatAssistant(activeSession, parentLock, ConditionLayoutPartitionOptions.activeSession))
            {
                this.RegisterAssistant(activeSession, parentLock, ConditionLayoutPartitionOptions.activeSession);
            }

            // The list is reused here to track channels already flipped, because the same channel
            // number can appear in several sections of one assigner.
            this.logCache.Clear();

            // ToArray runs the whole query before any flip. Distinct keeps a channel that appears
            // in more than one section from being flipped more than once.
            foreach (var index in
                    optionsCache.SelectMany(section => section.Value.Keys
                                    .Where(channel => !this.logCache.Contains(channel))
                                    .Where(channel => !this.FormatAssistant(activeSession, parentLock, channel)))
                                    .Distinct()
                                    .ToArray())
            {
                this.logCache.Add(index);
                // This is a plain toggle with no pinning, so it never re-enters the all-rows pass.
                this.RegisterAssistant(activeSession, parentLock, index);
            }
        }

        /// <summary>
        /// Determines whether a specific filter type has the given index of the given assigner pinned.
        /// </summary>
        /// <param name="activeSession">The filter type to check against.</param>
        /// <param name="parentLock">The <see cref="AssignerRegularity"/> to check against.</param>
        /// <param name="optionsCache">The index to check within the specified assigner. The value -1 refers to the whole assigner.</param>
        /// <returns>Whether the index within assigner is pinned.</returns>
        private bool FormatAssistant(AutomationStoreRecallFilterViewModelBase.FilterType activeSession, AssignerRegularity parentLock, int optionsCache)
        {
            // A missing assigner is read as not pinned rather than causing a lookup failure.
            return this.rootCategory[activeSession].ContainsKey(parentLock) && this.rootCategory[activeSession][parentLock].Contains(optionsCache);
        }

        /// <summary>
        /// Determines whether the assigner or the section of a channel is in edit state.
        /// </summary>
        /// <param name="activeSession">The filter type to check.</param>
        /// <param name="parentLock">Defines the assigner of the channel.</param>
        /// <param name="optionsCache">Defines the section of the channel.</param>
        /// <returns>True if the channel edit is enabled else False.</returns>
        public bool ChangeBuilder(AutomationStoreRecallFilterViewModelBase.FilterType activeSession, AssignerRegularity parentLock, AutoSection optionsCache)
        {
            // A channel counts as on when either its whole assigner or its section column is on.
            // Unknown keys read as false, and per-channel row states are not checked here.
            return this.managerCollection[activeSession].TryGetValueOrDefault(parentLock) || this.firstPath[activeSession].TryGetValueOrDefault(optionsCache);
        }

        /// <summary>
        /// Checks if the assigner has row edit states within the specified filter type.
        /// </summary>
        /// <param name="activeSession">The filter type to check.</param>
        /// <param name="parentLock">The assigner to look for.</param>
        /// <returns><c>true</c> if the assigner is found; otherwise, <c>false</c>.</returns>
        public bool FindDockingPane(AutomationStoreRecallFilterViewModelBase.FilterType activeSession, AssignerRegularity parentLock)
        {
            // This is true as soon as any row of the assigner has ever been toggled, even if all
            // its rows are now false.
            return this.valuesPosition[activeSession].ContainsKey(parentLock);
        }

        /// <summary>
        /// Retrieves the edit state of a row of an assigner.
        /// </summary>
        /// <param name="activeSession">The filter type to check.</param>
        /// <param name="parentLock">The assigner to check.</param>
        /// <param name="optionsCache">The index of the row within the assigner.</param>
        /// <returns><c>true</c> if the row is in edit state; otherwise, <c>false</c>.</returns>
        public bool UncheckSelection(AutomationStoreRecallFilterViewModelBase.FilterType activeSession, AssignerRegularity parentLock, int optionsCache)
        {
            // A missing assigner or channel reads as false.
            return this.valuesPosition[activeSession].ContainsKey(parentLock)
                && this.valuesPosition[activeSession][parentLock].TryGetValueOrDefault(optionsCache);
        }

        /// <summary>
        /// Retrieves the edit state of a section in a filter.
        /// </summary>
        /// <param name="activeSession">The filter type to check.</param>
        /// <param name="parentLock">The section to check.</param>
        /// <returns>Whether the section is in edit state.</returns>
        public bool SortPackage(AutomationStoreRecallFilterViewModelBase.FilterType activeSession, AutoSection parentLock)
        {
            return this.firstPath[activeSession].TryGetValueOrDefault(parentLock);
        }

        /// <summary>
        /// Retrieves the edit state of an assigner column in a filter.
        /// </summary>
        /// <param name="activeSession">The filter type to check.</param>
        /// <param name="parentLock">The assigner to check.</param>
        /// <returns>Whether the assigner is in edit state.</returns>
        public bool IncreaseProject(AutomationStoreRecallFilterViewModelBase.FilterType activeSession, AssignerRegularity parentLock)
        {
            return this.managerCollection[activeSession].TryGetValueOrDefault(parentLock);
        }

        /// <summary>
        /// An interface for interacting with Server Partitioning options related functionality
        /// </summary>
        public interface ServerPartitionOptions
        {
            /// <summary>
            /// Gets the trace source used for logging.
            /// </summary>
            SeverityTraceSource Trace { get; }

            /// <summary>
            ///  Retrieves the current filter values.
            /// </summary>
            /// <returns>Returns the <see cref="SceneFilterValueEventArgs"/> instance.</returns>
            SceneFilterValueEventArgs UnregisterAssistantAndSaveStream();

            /// <summary>
            /// Saves the filter values of the given filter type.
            /// </summary>
            /// <param name="activeSession">The filter type to save.</param>
            bool OrderProcessAndSaveStream(AutomationStoreRecallFilterViewModelBase.FilterType activeSession);
        }
    }
}
