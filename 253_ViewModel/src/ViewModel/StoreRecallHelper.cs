/*
 * Tracks which cells, device rows and coordinate columns of a store/recall selection grid are
 * marked for edit, with a separate set of flags for the Store filter type and for the Recall
 * filter type. A single toggle flips one flag. When the toggle is called with revert, it also
 * records the item in currentSelection or rowAndCellList, and later select-all passes skip
 * recorded items. The select-all methods ask the owner for the active filter and walk its Store
 * map, toggling every coordinate, or every device row and channel, that has not been recorded.
 * They then call the owner's LoadFileAndClearServer and flip the matching all-selected flag. The
 * query methods only read the flags, and StoreRecallDefaults holds two fixed static lists of
 * AssignerRegularity and AutoSection values.
 */
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.ViewModel.CueAutomation;

namespace ViewModel
{
    /// <summary>
    /// Helper class to store and track the edit state of the coordinates
    /// </summary>
    internal class StoreRecallHelper
    {
        #region Fields

        /// <summary>
        /// The channel number that stands for the whole row.
        /// </summary>
        public const int AllChannels = -1;

        /// <summary>
        /// Supplies the trace source for error logging and the active filter that the select-all
        /// passes walk; it is used by every batch method, so it must not be null when those run.
        /// </summary>
        private readonly IStoreRecallOwner owner;

        /// <summary>
        /// One all-columns flag per filter type, flipped only by ToggleAllColumnEdit. While it is
        /// true, a reverting ToggleCoordinateEdit first undoes the whole column pass. Only the
        /// Store and Recall keys exist, so any other filter type makes the indexers throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> isColumnSelected = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false }
        };

        /// <summary>
        /// One all-rows flag per filter type, flipped only by ToggleAllRowsEdit. While it is true,
        /// a reverting ToggleCellEdit or ToggleDeviceEdit first undoes the whole row pass before
        /// selecting its own target.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> isRowSelected = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false }
        };

        /// <summary>
        /// Whole-row edit flag per device for each filter type, written by ToggleDeviceEdit. An
        /// entry is created with false on the first toggle, and no entry is ever removed here.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> isSelectedInChannel = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>() }
        };

        /// <summary>
        /// Per-device, per-channel edit flags for each filter type, written by ToggleCellEdit. The
        /// -1 channel is never stored here, because ToggleCellEdit routes it to ToggleDeviceEdit.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> isSelected = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() }
        };

        /// <summary>
        /// Column edit flag per coordinate for each filter type, written by ToggleCoordinateEdit
        /// and read by the coordinate queries.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> isSelectedInRegister = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>() }
        };

        /// <summary>
        /// Coordinates that a reverting ToggleCoordinateEdit has set to true, kept per filter type.
        /// ToggleAllColumnEdit skips these, so a column picked by hand survives a later all-columns
        /// toggle.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> currentSelection = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>() }
        };

        /// <summary>
        /// Per filter type, for each device, the channels set to true by a reverting cell or device
        /// toggle; -1 stands for the whole row. ToggleAllCellEdits skips every listed channel, and
        /// RemoveCellEditsNotIn trims the list.
        /// </summary>
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>> rowAndCellList = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
        {
            { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>() },
            { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>() }
        };

        /// <summary>
        /// Scratch list that ToggleAllColumnEdit clears at its start. It makes each coordinate
        /// toggle at most once per pass, even when the coordinate appears under several devices.
        /// </summary>
        private readonly List<AutoSection> currentSelectedPaths = new List<AutoSection>();

        /// <summary>
        /// Scratch list shared by UpdateManualSetRowEdits and ToggleAllCellEdits. Each clears it
        /// before filling it, so its contents only reflect the most recent of those calls.
        /// </summary>
        private readonly List<int> channelsToShow = new List<int>();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreRecallHelper"/> class.
        /// </summary>
        /// <param name="owner">The owner providing the trace source and the active filter.</param>
        public StoreRecallHelper(IStoreRecallOwner owner)
        {
            // Stored as is, with no null check; a null owner only fails later, when a method uses
            // Trace or the filter callbacks.
            this.owner = owner;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether any edit state is active.
        /// </summary>
        /// <param name="filterType">Type of the enabled scene filter.</param>
        /// <returns>Indicates whether any edit state is active</returns>
        public bool IsAnySelected(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            // The trace call in the catch also goes through the owner, so this method needs a
            // working owner even on the error path.
            try
            {
                // Checks the row flags, then the column flags, then every per-channel map, and
                // stops at the first true. It does not consult currentSelection or rowAndCellList.
                // A filter type other than Store or Recall throws KeyNotFoundException here.
                return this.isSelectedInChannel[filterType].Values.Contains(true)
                    || this.isSelectedInRegister[filterType].Values.Contains(true)
                    || this.isSelected[filterType].Values.Any(d => d.Values.Contains(true));
            }
            catch (Exception ex)
            {
                // Logs the exception text through the owner's trace source before it leaves the
                // method.
                this.owner.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", ex);
                // The bare throw rethrows the same exception with its original stack, so the
                // caller still sees the failure after it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Determines whether the given column is active for edit or not.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="regularity">The type of the coordinate channel.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Used in WPF binding")]
        public bool ToggleCoordinateEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection regularity, bool revert = false)
        {
            // The inner dictionary is fetched once and changed in place, so the additions below
            // land in the shared state.
            Dictionary<AutoSection, bool> isSelectedInRegisterForFilterType = this.isSelectedInRegister[filterType];

            // A coordinate seen for the first time starts as not selected, so the first toggle
            // turns it on.
            if (!isSelectedInRegisterForFilterType.ContainsKey(regularity))
            {
                isSelectedInRegisterForFilterType.Add(regularity, false);
            }

            // Holds the value that is finally stored and returned. Whether or not revert is set,
            // the stored flag is always overwritten with it.
            bool newState;

            // When a reverting toggle arrives while all columns are selected, the whole column
            // pass is undone first and this coordinate is then forced on. For example, if A, B and
            // C are all on after a select-all and B is clicked with revert, ToggleAllColumnEdit
            // turns A, B and C off and clears the column flag; B is then set true and recorded, so
            // only B stays selected.
            if (revert && this.isColumnSelected[filterType])
            {
                // This nested call toggles every unrecorded coordinate, including this one, with
                // revert false. The new state is therefore forced below rather than read back.
                this.ToggleAllColumnEdit(filterType);

                newState = true;
            }
            else
            {
                // Without the forced case, the stored flag is simply inverted; this happens
                // whether or not revert is set.
                newState = !isSelectedInRegisterForFilterType[regularity];
            }

            // Only reverting toggles change currentSelection. The non-reverting toggles made by
            // ToggleAllColumnEdit leave it as it was, so it keeps holding only the coordinates
            // picked by hand.
            if (revert)
            {
                if (newState)
                {
                    // The Contains check keeps currentSelection free of duplicates when the same
                    // coordinate is turned on more than once.
                    if (!this.currentSelection[filterType].Contains(regularity))
                    {
                        this.currentSelection[filterType].Add(regularity);
                    }
                }
                else if (this.currentSelection[filterType].Contains(regularity))
                {
                    // A coordinate turned off by hand is no longer excluded from later all-columns
                    // passes.
                    this.currentSelection[filterType].Remove(regularity);
                }
            }

            // The assignment expression stores the new flag and returns it in one step.
            return isSelectedInRegisterForFilterType[regularity] = newState;
        }

        /// <summary>
        /// Determines whether the given cell is active for edit or not.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="path">The path identifying the device.</param>
        /// <param name="channel">The 1-based identifying channel number.</param>
        /// <param name="revert">If <c>true</c> the existing edit state is reverted, otherwise the current edit state is read.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Used in WPF binding")]
        public bool ToggleCellEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity path, int channel, bool revert = false)
        {
            // The -1 channel (AllChannels) means the whole row, so it is handled by the per-device
            // flag rather than the per-channel map.
            if (channel == -1)
            {
                // The revert flag is passed on, so whole-row toggles follow the same select-all
                // undo rules as single cells.
                return this.ToggleDeviceEdit(filterType, path, revert);
            }

            // Creates the per-device channel map on first use. HasCellEdits reports true from then
            // on, even if every flag in the map is false.
            if (!this.isSelected[filterType].ContainsKey(path))
            {
                this.isSelected[filterType].Add(path, new Dictionary<int, bool>());
            }

            // The per-device map is fetched once and changed in place.
            Dictionary<int, bool> state = this.isSelected[filterType][path];

            // A channel seen for the first time starts as not selected, so the first toggle turns
            // it on.
            if (!state.ContainsKey(channel))
            {
                state.Add(channel, false);
            }

            // Holds the value stored and returned for this channel.
            bool newState;

            // When a reverting toggle arrives while all rows are selected, the whole row pass is
            // undone and this channel is then forced on, leaving it as the only cell chosen by
            // hand.
            if (revert && this.isRowSelected[filterType])
            {
                // ToggleAllRowsEdit toggles this channel too (with revert false) unless it is
                // already listed in rowAndCellList, and it clears the all-rows flag.
                this.ToggleAllRowsEdit(filterType);

                // The state is forced to true rather than read back, because the nested pass has
                // already flipped the stored flag.
                newState = true;
            }
            else
            {
                // Without the forced case, the stored flag is simply inverted, with or without
                // revert.
                newState = !state[channel];
            }

            // Only reverting toggles update rowAndCellList. The non-reverting toggles made by the
            // select-all pass leave it unchanged.
            if (revert)
            {
                // This local shadows the field name but points at the same per-filter dictionary,
                // so changes land in the shared state.
                Dictionary<AssignerRegularity, List<int>> rowAndCellList = this.rowAndCellList[filterType];

                // A channel turned on by hand is listed so that ToggleAllCellEdits will not flip
                // it again.
                if (newState)
                {
                    // Creates the device's channel list on first use.
                    if (!rowAndCellList.ContainsKey(path))
                    {
                        // The list starts empty; channels are appended below.
                        rowAndCellList.Add(path, new List<int>());
                    }

                    // The Contains check keeps each channel listed at most once.
                    if (!rowAndCellList[path].Contains(channel))
                    {
                        // From now on, IsInRowAndCellList returns true for this device and
                        // channel.
                        rowAndCellList[path].Add(channel);
                    }
                }
                else if (rowAndCellList.ContainsKey(path) && rowAndCellList[path].Contains(channel))
                {
                    // A channel turned off by hand becomes subject to later all-rows passes again.
                    // An empty list is left in place rather than removed.
                    rowAndCellList[path].Remove(channel);
                }
            }

            // Stores the new flag and returns it in a single assignment expression.
            return state[channel] = newState;
        }

        /// <summary>
        /// Determines whether the given row is active for edit or not.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="path">The path identifying the device.</param>
        private bool ToggleDeviceEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity path, bool revert)
        {
            // The per-device row flags are fetched once and changed in place.
            Dictionary<AssignerRegularity, bool> isSelectedInChannelForFilterType = this.isSelectedInChannel[filterType];

            // A device seen for the first time starts with its row not selected.
            if (!isSelectedInChannelForFilterType.ContainsKey(path))
            {
                // The default false means the first toggle turns the row on.
                isSelectedInChannelForFilterType.Add(path, false);
            }

            // Holds the value stored and returned for the device row.
            bool newState;

            // Uses the same all-rows undo rule as ToggleCellEdit. When called from
            // ToggleAllCellEdits, revert is false, so this branch cannot recurse from there.
            if (revert && this.isRowSelected[filterType])
            {
                // Undoes the whole row pass first, which also clears the all-rows flag.
                this.ToggleAllRowsEdit(filterType);

                // The row is then forced on rather than read back.
                newState = true;
            }
            else
            {
                // Otherwise the stored row flag is inverted, with or without revert.
                newState = !isSelectedInChannelForFilterType[path];
            }

            // Only reverting toggles record the row under the -1 entry of rowAndCellList.
            if (revert)
            {
                // Same per-filter dictionary as the field; the local only shortens the access.
                Dictionary<AssignerRegularity, List<int>> rowAndCellList = this.rowAndCellList[filterType];

                // The row is listed as -1 so that ToggleAllCellEdits skips the device's row
                // toggle.
                if (newState)
                {
                    // Creates the device's list on first use.
                    if (!rowAndCellList.ContainsKey(path))
                    {
                        // The list starts empty; the -1 entry is appended below.
                        rowAndCellList.Add(path, new List<int>());
                    }

                    // Keeps at most one -1 entry per device.
                    if (!rowAndCellList[path].Contains(-1))
                    {
                        // RemoveCellEditsNotIn never removes this entry, whatever the visible
                        // channels are.
                        rowAndCellList[path].Add(-1);
                    }
                }
                else if (rowAndCellList.ContainsKey(path) && rowAndCellList[path].Contains(-1))
                {
                    // After a manual turn-off, the row takes part in later all-rows passes again.
                    rowAndCellList[path].Remove(-1);
                }
            }

            // Stores the new row flag and returns it.
            return isSelectedInChannelForFilterType[path] = newState;
        }

        /// <summary>
        /// Toggles all column edit states.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        public void ToggleAllColumnEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            // Any failure is logged and swallowed, so the caller gets no signal. The all-columns
            // flag is only flipped when the whole pass succeeds.
            try
            {
                // Reset at the start of every pass, so the duplicate check below only covers this
                // pass.
                this.currentSelectedPaths.Clear();

                // The owner's result is used as the active filter; its Store map supplies the
                // coordinates to toggle.
                SceneFilterValueEventArgs activeFilter = this.owner.AllocateTextFileAndClearServer();

                // With no active filter, nothing is toggled, the owner is not called again and the
                // all-columns flag keeps its value.
                if (activeFilter == null)
                {
                    // Leaves the method without flipping isColumnSelected.
                    return;
                }

                // The coordinates come from the Store map of the active filter, whatever
                // filterType is given.
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> deviceCoordinatePair in activeFilter.Store)
                {
                    // Each device maps its coordinates to channel flags. Only the coordinate keys
                    // are used here; the channel flags are ignored.
                    foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> coordinateChannelPair in deviceCoordinatePair.Value)
                    {
                        // A coordinate is toggled once per pass even if several devices list it.
                        // Coordinates picked by hand (in currentSelection) are left alone.
                        if (!this.currentSelectedPaths.Contains(coordinateChannelPair.Key) && !this.currentSelection[filterType].Contains(coordinateChannelPair.Key))
                        {
                            // Recorded before the toggle so that later devices with the same
                            // coordinate skip it.
                            this.currentSelectedPaths.Add(coordinateChannelPair.Key);

                            // Called with revert false, so it inverts the coordinate's flag
                            // without touching currentSelection and without re-entering this
                            // method.
                            this.ToggleCoordinateEdit(filterType, coordinateChannelPair.Key);
                        }
                    }
                }

                // Called after the toggles and before the flag flip; its boolean result is not
                // used.
                this.owner.LoadFileAndClearServer(filterType);

                // Flipping rather than setting means two successful passes return the flag to its
                // earlier value.
                this.isColumnSelected[filterType] = !this.isColumnSelected[filterType];
            }
            catch (Exception ex)
            {
                // The exception is only traced, and execution continues after the catch.
                this.owner.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", ex);
            }
        }

        /// <summary>
        /// Toggles all cells' edit states.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        public void ToggleAllRowsEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
        {
            // Failures are logged and swallowed, and the all-rows flag only flips after a full
            // pass.
            try
            {
                // Fetches the active filter from the owner; its Store map lists the devices and
                // their channels.
                SceneFilterValueEventArgs activeFilter = this.owner.AllocateTextFileAndClearServer();

                // With no active filter, the method leaves without toggling anything and without
                // flipping the all-rows flag.
                if (activeFilter == null)
                {
                    // Leaves the method early; isRowSelected keeps its value.
                    return;
                }

                // Every device in the Store map is visited, whatever filterType is given.
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> deviceCoordinatePair in activeFilter.Store)
                {
                    // The device key selects which per-device flags are toggled.
                    AssignerRegularity deviceType = deviceCoordinatePair.Key;

                    // Toggles the device's row and each of its unlisted channels; this reuses
                    // channelsToShow as scratch space.
                    this.ToggleAllCellEdits(filterType, deviceType, deviceCoordinatePair.Value);
                }

                // Called once after all devices are handled; its result is ignored.
                this.owner.LoadFileAndClearServer(filterType);

                // The flag is flipped rather than set, so repeated passes alternate it.
                this.isRowSelected[filterType] = !this.isRowSelected[filterType];
            }
            catch (Exception ex)
            {
                // The exception is only traced and is not rethrown.
                this.owner.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", ex);
            }
        }

        /// <summary>
        /// Deletes all edit states and sets the header and cell edit states according to the channelsToShow collection.
        /// </summary>
        /// <param name="regularity">The struct identifying the device.</param>
        public void UpdateManualSetRowEdits(AssignerRegularity regularity)
        {
            // Failures are logged and swallowed.
            try
            {
                // The active filter supplies the channels present for the given device.
                SceneFilterValueEventArgs activeFilter = this.owner.AllocateTextFileAndClearServer();

                // With no active filter, channelsToShow and rowAndCellList stay unchanged.
                if (activeFilter == null)
                {
                    // Leaves the method early.
                    return;
                }

                // Starts the visible-channel set afresh for this device.
                this.channelsToShow.Clear();

                // Dictionary keys are unique, so at most one entry matches the given device.
                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> dchPair in activeFilter.Store.Where(dchPair => regularity == dchPair.Key))
                {
                    // Channels are gathered across all of the device's coordinates.
                    foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> cChPair in dchPair.Value)
                    {
                        // Only the channel numbers are used; their flags are ignored.
                        foreach (KeyValuePair<int, bool> channel in cChPair.Value)
                        {
                            // Keeps a channel only when PathNumMapViewModel.Instance returns a
                            // display number other than -1 for it, and only once even if several
                            // coordinates list it.
                            if (PathNumMapViewModel.Instance.GetDisplayNumber(dchPair.Key, channel.Key) != -1 && !this.channelsToShow.Contains(channel.Key))
                            {
                                // The collected set is what RemoveCellEditsNotIn keeps below.
                                this.channelsToShow.Add(channel.Key);
                            }
                        }
                    }

                    // Leaves the loop after the single matching device.
                    break;
                }

                // Both filter types are trimmed to the same visible channel set. A whole-row entry
                // (-1) is always kept.
                this.RemoveCellEditsNotIn(AutomationStoreRecallFilterViewModelBase.FilterType.Store, regularity, this.channelsToShow);
                // If the device was not in the Store map, channelsToShow is empty, so every listed
                // channel except the whole-row entry is removed for that device.
                this.RemoveCellEditsNotIn(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, regularity, this.channelsToShow);
            }
            catch (Exception ex)
            {
                // The exception is traced and the method returns normally.
                this.owner.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", ex);
            }
        }

        /// <summary>
        /// Removes the row and cell entries whose channels are not in the given collection.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="deviceType">Type of the device.</param>
        /// <param name="channelsToKeep">The channels to keep.</param>
        private void RemoveCellEditsNotIn(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity deviceType, ICollection<int> channelsToKeep)
        {
            // A device that was never toggled by hand has nothing to trim.
            if (!this.rowAndCellList[filterType].ContainsKey(deviceType))
            {
                // Leaves the method early; no list is created.
                return;
            }

            // Iterates over a copy, because removing from the list while enumerating it would
            // throw InvalidOperationException.
            foreach (int channel in this.rowAndCellList[filterType][deviceType].ToArray())
            {
                // The whole-row entry (AllChannels) is always kept. For example, the list [-1, 1,
                // 3, 5] with channels to keep {1, 5} becomes [-1, 1, 5].
                if (channel != AllChannels && !channelsToKeep.Contains(channel))
                {
                    // Only the rowAndCellList entry is removed. The channel's flag in isSelected
                    // keeps its value.
                    this.rowAndCellList[filterType][deviceType].Remove(channel);
                }
            }
        }

        /// <summary>
        /// Toggles all cells' edit states for the given coordinates.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="path">The type of the device.</param>
        /// <param name="coordinates">The dictionary containing the coordinate - channel pairs.</param>
        private void ToggleAllCellEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity path, Dictionary<AutoSection, Dictionary<int, bool>> coordinates)
        {
            // Flips the device row unless a reverting toggle has listed it as -1.
            if (!this.IsInRowAndCellList(filterType, path, -1))
            {
                // Passes -1 with revert false, so ToggleCellEdit routes to ToggleDeviceEdit, which
                // inverts the row flag without listing it.
                this.ToggleCellEdit(filterType, path, -1);
            }

            // Starts a new scratch set. This also discards whatever UpdateManualSetRowEdits left
            // in channelsToShow.
            this.channelsToShow.Clear();

            // Gathers every channel of every coordinate that is not listed in rowAndCellList.
            // Distinct removes channels shared by several coordinates, and ToArray evaluates the
            // whole query before the loop adds anything to channelsToShow.
            foreach (int channel in coordinates.SelectMany(ccPair => (from channel in ccPair.Value.Keys where !this.channelsToShow.Contains(channel) where !this.IsInRowAndCellList(filterType, path, channel) select channel)).Distinct().ToArray())
            {
                // Records each channel toggled in this pass.
                this.channelsToShow.Add(channel);
                // Inverts the channel flag with revert false, so rowAndCellList stays as it was
                // for later checks.
                this.ToggleCellEdit(filterType, path, channel);
            }
        }

        /// <summary>
        /// Determines whether the given channel of the device is in the row and cell list.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="path">The type of the device.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>
        ///   <c>true</c> if such is the case; otherwise, <c>false</c>.
        /// </returns>
        private bool IsInRowAndCellList(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity path, int channel)
        {
            // Returns false when the device has no list yet, so IsInRowAndCellList never creates
            // an entry.
            return this.rowAndCellList[filterType].ContainsKey(path) && this.rowAndCellList[filterType][path].Contains(channel);
        }

        #endregion

        #region Property Query Methods

        /// <summary>
        /// Determines whether the column and row of the given coordinate is active for edit
        /// thus returns its current edit stat.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="path">The path identifying the device.</param>
        /// <param name="coordinate">The type of the coordinate.</param>
        public bool IsDeviceOrCoordinateEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity path, AutoSection coordinate)
        {
            // A missing device or coordinate counts as false. The result is true when either the
            // device's row flag or the coordinate's column flag is set.
            return this.isSelectedInChannel[filterType].TryGetValueOrDefault(path, false) || this.isSelectedInRegister[filterType].TryGetValueOrDefault(coordinate, false);
        }

        /// <summary>
        /// Determines whether the columns in the given device type are active for edit
        /// thus returns its current edit state.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="path">The type of the device.</param>
        public bool HasCellEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity path)
        {
            // Reports whether the device has a per-channel map, which exists once any of its
            // channels has been toggled, whatever the flags now hold.
            return this.isSelected[filterType].ContainsKey(path);
        }

        /// <summary>
        /// Queries whether the individual cell is active for edit
        /// thus returns its current edit state.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="path">The type of the device.</param>
        /// <param name="channel">The channel.</param>
        public bool IsCellEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity path, int channel)
        {
            // The device check comes first, so an unknown device gives false without throwing. The
            // -1 channel is never stored here, so it always reads false.
            return this.isSelected[filterType].ContainsKey(path) && this.isSelected[filterType][path].TryGetValueOrDefault(channel, false);
        }

        /// <summary>
        /// Queries whether the row of the cooordinate is active for edit
        /// thus returns it's current edit state.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="regularity">The type of the coordinate.</param>
        public bool IsCoordinateEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection regularity)
        {
            // A coordinate that was never toggled reads as false.
            return this.isSelectedInRegister[filterType].TryGetValueOrDefault(regularity, false);
        }

        /// <summary>
        /// Queries whether the column of the device is active for edit
        /// thus, returns its current edit state.
        /// </summary>
        /// <param name="filterType">Type of the scene filter.</param>
        /// <param name="path">The type of the device.</param>
        public bool IsDeviceEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity path)
        {
            // A device whose row was never toggled reads as false.
            return this.isSelectedInChannel[filterType].TryGetValueOrDefault(path, false);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Provides the trace source and the active filter to the helper.
        /// </summary>
        public interface IStoreRecallOwner
        {
            /// <summary>
            /// Used by every catch block to trace failures at error level.
            /// </summary>
            SeverityTraceSource Trace { get; }

            /// <summary>
            /// Its result is used as the active filter, whose Store map drives the select-all and
            /// trim passes; null makes those passes return early.
            /// </summary>
            SceneFilterValueEventArgs AllocateTextFileAndClearServer();

            /// <summary>
            /// Called with the filter type after each completed select-all pass; the helper ignores
            /// the returned value.
            /// </summary>
            bool LoadFileAndClearServer(AutomationStoreRecallFilterViewModelBase.FilterType filterType);
        }

        #endregion
    }

    /// <summary>
    /// Holds the standard lists of visible devices and coordinates.
    /// </summary>
    internal class StoreRecallDefaults
    {
        #region Public Fields

        /// <summary>
        /// The standard list of visible coordinates.
        /// </summary>
        public static readonly List<AssignerRegularity> standardRegularityList = new List<AssignerRegularity>
                                                                      {
                                                                          AssignerRegularity.TieLineSource,
                                                                          AssignerRegularity.TieDest,
                                                                          AssignerRegularity.TieInputSource,
                                                                          AssignerRegularity.TieInputDest,
                                                                          AssignerRegularity.TieOutputSource,
                                                                          AssignerRegularity.TieOutputDest,
                                                                          AssignerRegularity.TieSummingSource,
                                                                          AssignerRegularity.TieSummingDest,
                                                                          AssignerRegularity.TieGpioPinSource,
                                                                          AssignerRegularity.TieGpioPinDest,
                                                                          AssignerRegularity.TieGpioPortSource,
                                                                          AssignerRegularity.TieGpioPortDest,
                                                                          AssignerRegularity.TieMadiSource,
                                                                          AssignerRegularity.TieMadiDest,
                                                                          AssignerRegularity.Gain,
                                                                          AssignerRegularity.Trim,
                                                                          AssignerRegularity.GainInput,
                                                                          AssignerRegularity.TrimInput,
                                                                          AssignerRegularity.GainOutput,
                                                                          AssignerRegularity.TrimOutput,
                                                                          AssignerRegularity.Fader,
                                                                          AssignerRegularity.Mute,
                                                                          AssignerRegularity.OnOff,
                                                                          AssignerRegularity.InputPhase,
                                                                          AssignerRegularity.OutputPhase,
                                                                          AssignerRegularity.PeakHold,
                                                                          AssignerRegularity.PeakHoldInput,
                                                                          AssignerRegularity.PeakHoldOutput,
                                                                          AssignerRegularity.MatrixIn,
                                                                          AssignerRegularity.MatrixOut,
                                                                          AssignerRegularity.Hpf,
                                                                          AssignerRegularity.ParametricX,
                                                                          AssignerRegularity.ParametricY,
                                                                          AssignerRegularity.ParametricGain,
                                                                          AssignerRegularity.ParametricQ,
                                                                          AssignerRegularity.ParametricType,
                                                                          AssignerRegularity.ParametricOnOff,
                                                                          AssignerRegularity.EqOnOff,
                                                                          AssignerRegularity.EqInputGain,
                                                                          AssignerRegularity.EqOutputGain,
                                                                          AssignerRegularity.EqInputOnOff,
                                                                          AssignerRegularity.EqOutputOnOff,
                                                                          AssignerRegularity.EqInputIn,
                                                                          AssignerRegularity.EqOutputIn,
                                                                          AssignerRegularity.LayerNameInputs,
                                                                          AssignerRegularity.LayerNameOutputs,
                                                                          AssignerRegularity.PortNameMappingInputs,
                                                                          AssignerRegularity.PortNameMappingOutputs,
                                                                          AssignerRegularity.GpioInPortConfig,
                                                                          AssignerRegularity.GpioOutPortConfig,
                                                                          AssignerRegularity.TieGpioPinInMap,
                                                                          AssignerRegularity.TieGpioPinOutMap,
                                                                          AssignerRegularity.CoreSettings,
                                                                          AssignerRegularity.SspLabels,
                                                                          AssignerRegularity.MadiInputConfig,
                                                                          AssignerRegularity.MadiOutputConfig,
                                                                          AssignerRegularity.DelayInput,
                                                                          AssignerRegularity.DelayOutput,
                                                                          AssignerRegularity.DynamicsInput,
                                                                          AssignerRegularity.DynamicsOutput,
                                                                          AssignerRegularity.NetworkSettings,
                                                                          AssignerRegularity.ClockSettings
                                                                      };

        /// <summary>
        /// The standard list of visible coordinates.
        /// </summary>
        public static readonly List<AutoSection> standardCoordinateList = new List<AutoSection>
                                                                      {

                                                                          AutoSection.TieLineName,
                                                                          AutoSection.Update,
                                                                          AutoSection.ChannelName,
                                                                          AutoSection.InputLayerName,
                                                                          AutoSection.OutputLayerName,
                                                                          AutoSection.BluelightHpf,
                                                                          AutoSection.BluelightHpfLinked,
                                                                          AutoSection.BluelightDelay,
                                                                          AutoSection.BluelightDelayOnOffDisabled,
                                                                          AutoSection.BluelightDelayOnOff,
                                                                          AutoSection.BluelightDelayOnOffLinked,
                                                                          AutoSection.EqOnOff,
                                                                          AutoSection.EqOnOffDisabled,
                                                                          AutoSection.EqOnOffLinked,
                                                                          AutoSection.Hpf,
                                                                          AutoSection.HpfDisabled,
                                                                          AutoSection.HpfLinked,
                                                                          AutoSection.Delay,
                                                                          AutoSection.DelayLinked,
                                                                          AutoSection.DelayOnOff, 
                                                                          AutoSection.DelayOnOffDisabled, 
                                                                          AutoSection.DelayOnOffLinked, 
                                                                          AutoSection.OutputDelay,
                                                                          AutoSection.OutputDelayLinked,
                                                                          AutoSection.OutputDelayOnOff,
                                                                          AutoSection.OutputDelayOnOffDisabled,
                                                                          AutoSection.OutputDelayOnOffLinked,
                                                                          AutoSection.SummingGain,
                                                                          AutoSection.SummingGainDisabled,
                                                                          AutoSection.SummingGainLinked,
                                                                          AutoSection.Input1Gain,
                                                                          AutoSection.Input1GainDisabled,
                                                                          AutoSection.Input1GainLinked,
                                                                          AutoSection.Input1Gate,
                                                                          AutoSection.Input1GateDisabled,
                                                                          AutoSection.Input1GateLinked,
                                                                          AutoSection.Input2Gain,
                                                                          AutoSection.Input2GainDisabled,
                                                                          AutoSection.Input2GainLinked,
                                                                          AutoSection.Input2Gate,
                                                                          AutoSection.Input2GateDisabled,
                                                                          AutoSection.Input2GateLinked,
                                                                          AutoSection.Output1Gain,
                                                                          AutoSection.Output1GainDisabled,
                                                                          AutoSection.Output1GainLinked,
                                                                          AutoSection.Output1Gate,
                                                                          AutoSection.Output1GateDisabled
                                                                      };

        #endregion
    }
}
