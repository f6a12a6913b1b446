/*
 * Lets the user edit crossfade timing values (start time, duration and switch-at) for one selected
 * cell or for a multi-cell selection, then sends the changed values through the crossfade filter
 * view model. Selecting a cell through SetLastSelectedCellData does one of two things: in single
 * mode it loads that cell's times, and in multiple mode it collects the eligible selected items.
 * The text setters and Adjust methods then change the pending nullable times. StartCellEditSession
 * opens an edit, and either CommitSessionEditsToServer or CancelCellEditSession closes it.
 * SetCurrentSelectedTimes is the shared reset point, because it replaces the pending times and
 * also empties the collected multi-cell item list. Row and column selection changes from the store
 * are passed on as RowColumnEditActive property changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.GUIUtils.Validation;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.CueAutomation
{
    public class FadeTimersEditor : PRIRORA.UIFramework.ViewModel
    {
        public const double AdjustInterval = 0.5;
        private readonly AutomationCrossfadeFilterViewModel _mAutomationCrossfadeFilterViewModel;
        /// <summary>
        /// Filled by SetMultiCellSelectionText and read on a multi-cell commit. It is cleared on
        /// every SetCurrentSelectedTimes call, so any reset (mode change, cancel, commit or
        /// deselect) empties it.
        /// </summary>
        private readonly List<FilterUpdateItem> _multiCellEditSelectedItemList = new List<FilterUpdateItem>();
        private readonly List<ValidationRule> _validationRules = new List<ValidationRule>();
        private readonly FadeTimersCellSelectionStateManager _selectionStateManager;
        private readonly RowColumnSelectionViewModelStore _rowColumnSelectionViewModelStore;
        /// <summary>
        /// Supplies EditModeEnabled, which gates multi-cell mode and row/column editing.
        /// </summary>
        private readonly IReportsAutomationModifiers m_CurrentAutomation;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("FadeTimersEditor", SourceLevels.Information);
        /// <summary>
        /// Pending edit values. In multiple mode null means no value was entered: the text shows
        /// "-" and each target cell keeps its server value on commit. In single mode null falls
        /// back to the selected cell's own value.
        /// </summary>
        private double? myStartTime;
        private double? myDuration;
        private double? mySwitchAt;
        private string myStartTimeText;
        private string myDurationText;
        private string mySwitchAtText;

        public event EventHandler CellEditModeChanged;
        public event EventHandler ActivelyEditingCellsChanged;
        internal CrossfadeFilterCellDataStore PathTypeCellStore { get; set; }
        internal CrossfadeFilterCellDataStore DetailsCellStore { get; set; }
        public ICommand ToggleModeCommand { get; private set; }

        public CellEditMode Mode { get; private set; }

        public bool MultiCellEditModeActive
        {
            // Both conditions are needed, so the toggle and row/column methods do nothing while
            // edit mode is disabled, even if Mode is still Multiple.
            get { return Mode == CellEditMode.Multiple && m_CurrentAutomation.EditModeEnabled; }
        }

        public bool ActivelyEditingCells { get; private set; }

        public CrossfadeFilterCellData LastSelectedCellData { get; private set; }

        public List<ValidationRule> ValidationRules
        {
            get { return _validationRules; }
        }

        public bool RowColumnEditActive
        {
            get
            {
                // Computed with no backing field, so NotifyRowColumnEditsChanged must raise its
                // change whenever the store's selection or the mode changes.
                return m_CurrentAutomation.EditModeEnabled && MultiCellEditModeActive
                    && _rowColumnSelectionViewModelStore.AnyRowColumnIsSelected;
            }
        }

        public string DialogueHeaderText { get; private set; }

        public string StartTimeText
        {
            get { return myStartTimeText; }
            set
            {
                // Identical text is ignored. Otherwise SetTimeValueFromString parses the string
                // into myStartTime, and the text is stored and announced only when that call
                // reports success.
                if (string.Equals(value, myStartTimeText))
                    return;

                if (FilterCellDataEx.SetTimeValueFromString(value, ref myStartTime))
                {
                    myStartTimeText = value;
                    OnPropertyChanged("StartTimeText");
                }
            }
        }

        public string DurationText
        {
            get { return myDurationText; }
            set
            {
                // Same parse-then-store rule as StartTimeText, applied to myDuration.
                if (string.Equals(value, myDurationText))
                    return;

                if (FilterCellDataEx.SetTimeValueFromString(value, ref myDuration))
                {
                    myDurationText = value;
                    OnPropertyChanged("DurationText");
                }
            }
        }

        public string SwitchAtText
        {
            get { return mySwitchAtText; }
            set
            {
                // Same parse-then-store rule as StartTimeText, applied to mySwitchAt.
                if (string.Equals(value, mySwitchAtText))
                    return;

                if (FilterCellDataEx.SetTimeValueFromString(value, ref mySwitchAt))
                {
                    mySwitchAtText = value;
                    OnPropertyChanged("SwitchAtText");
                }
            }
        }

        public bool StartTimeValid { get; private set; }

        public bool DurationValid { get; private set; }

        public bool SwitchAtValid { get; private set; }

        public FadeTimersEditor(AutomationCrossfadeFilterViewModel crossFadeViewModel,
             FadeTimersCellSelectionStateManager fadeTimersCellSelectionStateManager,
             RowColumnSelectionViewModelStore rowColumnSelectionViewModelStore,
             IReportsAutomationModifiers autoMod)
        {
            _mAutomationCrossfadeFilterViewModel = crossFadeViewModel;
            _selectionStateManager = fadeTimersCellSelectionStateManager;
            _rowColumnSelectionViewModelStore = rowColumnSelectionViewModelStore;
            m_CurrentAutomation = autoMod;
            this.ValidationRules.Add(new DecimalCharsOnlyValidationRule());
            // Limits entered times to the range 0 to 60, on top of allowing only decimal
            // characters.
            this.ValidationRules.Add(new MinMaxDoubleValidationRule { ValidRange = new MinMaxDoubleRangeChecker { Minimum = 0d, Maximum = 60d } });
            this.ToggleModeCommand = new AttachedCommandBehavior.SimpleCommand { ExecuteDelegate = ToggleMode };
            // Keeps RowColumnEditActive current when rows or columns are selected or cleared in
            // the store.
            _rowColumnSelectionViewModelStore.RowOrColumnSelectionChanged += OnStoreRowOrColSelectionChanged;
        }

        public void ToggleMode(object o)
        {
            SetCellEditMode(Mode == CellEditMode.Multiple ? CellEditMode.Single : CellEditMode.Multiple);
        }

        public void SetCellEditMode(CellEditMode mode)
        {
            // Re-selecting the current mode is a no-op, so no selections are cleared and no event
            // is raised.
            if (mode == Mode)
                return;

            Mode = mode;
            OnPropertyChanged("MultiCellEditModeActive");
            // Any mode switch discards pending times and all cell selections. Row/column
            // selections are reset only when returning to Single mode.
            SetCurrentSelectedTimes(0, 0, 0);
            _selectionStateManager.ChangeAllSelections(EditType.Clear);
            if (Mode == CellEditMode.Single)
                _rowColumnSelectionViewModelStore.ResetAllSelectionStates();
            NotifyRowColumnEditsChanged();
            if (CellEditModeChanged != null)
            {
                CellEditModeChanged(this, EventArgs.Empty);
            }
        }

        private void OnStoreRowOrColSelectionChanged(object sender, EventArgs args)
        {
            NotifyRowColumnEditsChanged();
        }

        public void ApplyRowColumnEditCommand(EditType cmdType)
        {
            // Turns the selected rows and columns into filter items and applies the edit type to
            // their selection states. Outside multi-cell mode it is ignored.
            if (!MultiCellEditModeActive)
                return;
            var rowCols1 = _rowColumnSelectionViewModelStore.GetFilterUpdateItemsForSelectedRowsColumns();
            _selectionStateManager.EditSelectionStates(rowCols1, cmdType);
        }

        public void EditModeEnabledChanged()
        {
            // Disabling edit mode clears the pending times and selections and forces Single mode.
            // The property changes below are raised in both cases, because MultiCellEditModeActive
            // depends on EditModeEnabled.
            if (!m_CurrentAutomation.EditModeEnabled)
            {
                SetCurrentSelectedTimes(0, 0, 0);
                _selectionStateManager.ChangeAllSelections(EditType.Clear);
                SetCellEditMode(CellEditMode.Single);
            }
            NotifyRowColumnEditsChanged();
            OnPropertyChanged("MultiCellEditModeActive");
        }

        /// <summary>
        /// Copies the selected cell's description, per-field validity flags and times into the
        /// editor. The caller has already checked that LastSelectedCellData is non-null and
        /// enabled.
        /// </summary>
        private void SetSingleCellSelectionText()
        {
            DialogueHeaderText = LastSelectedCellData.Description;
            OnPropertyChanged("DialogueHeaderText");

            StartTimeValid = LastSelectedCellData.StartTimeValid;
            OnPropertyChanged("StartTimeValid");

            DurationValid = LastSelectedCellData.DurationValid;
            OnPropertyChanged("DurationValid");

            SwitchAtValid = LastSelectedCellData.SwitchAtValid;
            OnPropertyChanged("SwitchAtValid");

            SetCurrentSelectedTimes(LastSelectedCellData.MyStartTime,
                LastSelectedCellData.MyDuration,
                LastSelectedCellData.MySwitchAt);
        }

        private void SetMultiCellSelectionText()
        {
            // In multi-cell mode every field is editable and starts as "-". A commit then
            // overwrites only the fields the user actually sets.
            StartTimeValid = true;
            OnPropertyChanged("StartTimeValid");

            DurationValid = true;
            OnPropertyChanged("DurationValid");

            SwitchAtValid = true;
            OnPropertyChanged("SwitchAtValid");

            // Must run before the loop below, because it clears _multiCellEditSelectedItemList and
            // so the list is rebuilt from scratch on each selection.
            SetCurrentSelectedTimes(null, null, null);

            if (Mode == CellEditMode.Multiple && !LastSelectedCellData.IsSelectedForEdit)
            {
                // We need to make sure the last selected item is always included in edit session for multi cell edit. For a single
                // item if it is unchecked it will be cleared next time a single item is edited.
                ToggleCellDataSelectState(LastSelectedCellData);
            }

            foreach (var item in _selectionStateManager.GetAllCurrentSelectedFilterCellItems(rollUpSelections: true))
            {
                // Take only the regular item entry even if the filter type is a change
                var regularItem = item.RawRegular.HasValue
                    ? new FilterUpdateItem(null, item.Regularity, item.Section)
                    : item;

                var validQuote = PathTypeCellStore.TryGetGeneratorForFilter(regularItem);
                // An item is kept only when PathTypeCellStore has an enabled generator for it and
                // the viewer reports at least one visible regular of its regularity.
                if (validQuote != null && validQuote.Enabled
                    && RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleRegulars(item.Regularity).Count > 0)
                    _multiCellEditSelectedItemList.Add(item);
            }
            var count = _multiCellEditSelectedItemList.Count;
            // For example, a count of 1 gives "Multi Edit for 1 cell" and a count of 3 gives
            // "Multi Edit for 3 cells". A count of 0 gives "0 cells".
            DialogueHeaderText = "Multi Edit for " + (count == 1
                ? string.Format("{0} cell", count)
                : string.Format("{0} cells", count));

            OnPropertyChanged("DialogueHeaderText");
        }

        public void SetLastSelectedCellData(CrossfadeFilterCellData cellData)
        {
            LastSelectedCellData = cellData;
            // A null or disabled cell only zeroes the pending times. The header and validity flags
            // keep whatever the last valid selection set.
            if (LastSelectedCellData != null && LastSelectedCellData.Enabled)
            {
                Log.TraceEvent(TraceEventType.Information, string.Format("SetLastSelectedCellData selected {0}", LastSelectedCellData));
                if (Mode == CellEditMode.Multiple)
                    SetMultiCellSelectionText();
                else
                    SetSingleCellSelectionText();
            }
            else
            {
                Log.TraceEvent(TraceEventType.Information, "SetLastSelectedCellData null or un editable cell");
                SetCurrentSelectedTimes(0, 0, 0);
            }
        }

        public void ToggleRowSelectState(RowSelectionViewModel cellDataVm)
        {
            // Ignored unless multi-cell mode is active and edit mode is enabled.
            if (!MultiCellEditModeActive)
                return;

            _rowColumnSelectionViewModelStore.ToggleRowVmSelectionState(cellDataVm);
        }

        public void ToggleColumnSelectState(ColumnSelectionViewModel cellDataVm)
        {
            if (!MultiCellEditModeActive)
                return;

            _rowColumnSelectionViewModelStore.ToggleColumnVmSelectionState(cellDataVm);
        }

        public void ToggleCellDataSelectState(CrossfadeFilterCellData cellData)
        {
            // Gated by mode first, so a null cell is logged only while multi-cell mode is active.
            if (!MultiCellEditModeActive)
                return;

            if (cellData == null)
            {
                Log.TraceEvent(TraceEventType.Warning, "Null cell data, no selection toggle attempted.");
                return;
            }

            _selectionStateManager.EditSelectionState(cellData.FilterId, EditType.Toggle);
        }

        public void ToggleAllColumnsSelectState(AssignerRegularity regularity)
        {
            // Unlike the single row and column toggles, this is not gated by
            // MultiCellEditModeActive.
            _rowColumnSelectionViewModelStore.ToggleAllColumnsState(regularity);
        }

        public void ToggleAllRowsSelectState(AssignerRegularity regularity)
        {
            _rowColumnSelectionViewModelStore.ToggleAllRowsState(regularity);
        }

        public void StartCellEditSession()
        {
            // Repeated calls are harmless. SetEditingState raises its notifications only on a real
            // transition.
            if (!ActivelyEditingCells)
                SetEditingState(true);
        }

        public void CancelCellEditSession()
        {
            // Cancelling resets the pending times but leaves the cell selections in place.
            if (ActivelyEditingCells)
            {
                SetCurrentSelectedTimes(0, 0, 0);
                SetEditingState(false);
            }
        }

        public void CommitSessionEditsToServer()
        {
            if (ActivelyEditingCells)
            {
                // Sending must come first, because the reset below clears the pending times and
                // the multi-cell item list that SendEditsToServer reads.
                SendEditsToServer();
                if (Mode == CellEditMode.Multiple)
                {
                    // After a multi-cell commit both cell and row/column selections are cleared,
                    // so the next session starts empty.
                    _selectionStateManager.ChangeAllSelections(EditType.Clear);
                    _rowColumnSelectionViewModelStore.ResetAllSelectionStates();
                }
                SetCurrentSelectedTimes(0, 0, 0);
                SetEditingState(false);
            }
        }

        private void SetEditingState(bool state)
        {
            if (state == ActivelyEditingCells)
                return;

            ActivelyEditingCells = state;
            OnPropertyChanged("ActivelyEditingCells");
            if (ActivelyEditingCellsChanged != null)
            {
                ActivelyEditingCellsChanged(this, EventArgs.Empty);
            }
        }

        public void AdjustStartTime(double adjustVal)
        {
            // A null pending value is treated as 0, so adjusting an unset start time by 0.5 gives
            // 0.5. Adjusting 2.3 by 0.5 gives 2.8.
            SetStartTime(myStartTime.GetValueOrDefault() + adjustVal);
        }

        public void AdjustDuration(double adjustVal)
        {
            SetDuration(myDuration.GetValueOrDefault() + adjustVal);
        }

        public void AdjustSwitchAt(double adjustVal)
        {
            SetSwitchAt(mySwitchAt.GetValueOrDefault() + adjustVal);
        }

        private void SetStartTime(double value)
        {
            // Values rejected by ValidTimeValue are dropped silently, with no change notification.
            // Accepted values are rounded to one decimal place, and the text is written directly
            // instead of through the parsing setter.
            if (!value.ValidTimeValue())
                return;

            myStartTime = Math.Round(value, 1);
            myStartTimeText = myStartTime.Value.GetFormattedString();
            OnPropertyChanged("StartTimeText");
        }

        private void SetDuration(double value)
        {
            if (!value.ValidTimeValue())
                return;

            myDuration = Math.Round(value, 1);
            myDurationText = myDuration.Value.GetFormattedString();
            OnPropertyChanged("DurationText");
        }

        private void SetSwitchAt(double value)
        {
            if (!value.ValidTimeValue())
                return;

            mySwitchAt = Math.Round(value, 1);
            mySwitchAtText = mySwitchAt.Value.GetFormattedString();
            OnPropertyChanged("SwitchAtText");
        }

        private void SendEditsToServer()
        {
            if (Mode == CellEditMode.Single)
                SendEditsForCurSelectedCellToServer();
            else
                SendMultiSelectCellEditsToServer();
        }

        private void SendEditsForCurSelectedCellToServer()
        {
            if (LastSelectedCellData == null)
            {
                Log.TraceEvent(TraceEventType.Error, "No selected single cell");
                return;
            }

            // Unset fields fall back to the cell's current value. For example, if only the
            // duration was edited, the start time and switch-at are sent unchanged.
            var start = myStartTime ?? LastSelectedCellData.MyStartTime;
            var dur = myDuration ?? LastSelectedCellData.MyDuration;
            var sat = mySwitchAt ?? LastSelectedCellData.MySwitchAt;

            // Nothing is sent when all three values match the cell within tolerance.
            if (LastSelectedCellData.MyStartTime.ValuesMatchWithinTolerance(start)
                && LastSelectedCellData.MyDuration.ValuesMatchWithinTolerance(dur)
                && LastSelectedCellData.MySwitchAt.ValuesMatchWithinTolerance(sat))
                return;

            Log.TraceEvent(TraceEventType.Information, string.Format("SendEditsForCurSelectedCellToServer LastSelectedCellData = {0}", LastSelectedCellData));
            Log.TraceEvent(TraceEventType.Information, string.Format("SendEditsForCurSelectedCellToServer start={0} dur={1} switch at={2}", start, dur, sat));
            var cfs = new CrossfadeSettings { StartTime = start, Duration = dur, SwitchAt = sat };
            _mAutomationCrossfadeFilterViewModel.DeployVectorAndAddCommand(new List<ItemAndSettings>
                {new ItemAndSettings(LastSelectedCellData.FilterId, cfs)});
        }

        private void SendMultiSelectCellEditsToServer()
        {
            var itemsAndSettings = GetItemAndSettingsListFromCurMultiCellSelection();
            // All changed items go out in a single DeployVectorAndAddCommand call. An empty list
            // is only logged.
            if (itemsAndSettings.Count > 0)
                _mAutomationCrossfadeFilterViewModel.DeployVectorAndAddCommand(itemsAndSettings);
            else
                Log.TraceEvent(TraceEventType.Warning, "SendMultiSelectCellEditsToServer: no valid changes made during editing.");
        }

        private List<ItemAndSettings> GetItemAndSettingsListFromCurMultiCellSelection()
        {
            var itemList = new List<ItemAndSettings>();

            Log.TraceEvent(TraceEventType.Verbose, string.Format("GetItemAndSettingsListFromCurMultiCellSelection called with {0} cells", _multiCellEditSelectedItemList.Count));

            if (_multiCellEditSelectedItemList.Count > 0)
            {
                // Each selected item's current settings come from the server data cache, and the
                // pending values are merged into them.
                foreach (var cfToServerList in _mAutomationCrossfadeFilterViewModel.ServerDataCache.GetItemAndSettingsListForFilterItemList(_multiCellEditSelectedItemList))
                {
                    var crossfadeTimesValidity = global::ViewModel.AutomationDataTableHelper.IsSectionValid(cfToServerList.Item.Section);

                    // A pending value applies only when it is set and the item's section allows
                    // that field. Otherwise the server's current setting is kept.
                    var start = myStartTime.HasValue && crossfadeTimesValidity.StartTimeValid ? myStartTime.Value : cfToServerList.Settings.StartTime;
                    var dur = myDuration.HasValue && crossfadeTimesValidity.DurationValid ? myDuration.Value : cfToServerList.Settings.Duration;
                    var sat = mySwitchAt.HasValue && crossfadeTimesValidity.SwitchAtValid ? mySwitchAt.Value : cfToServerList.Settings.SwitchAt;

                    // Items with no effective change are skipped. For example, if only the
                    // duration is set but the section rejects duration, all three values equal the
                    // server's and the item is dropped.
                    if (cfToServerList.Settings.StartTime.ValuesMatchWithinTolerance(start)
                        && cfToServerList.Settings.Duration.ValuesMatchWithinTolerance(dur)
                        && cfToServerList.Settings.SwitchAt.ValuesMatchWithinTolerance(sat))
                        continue; // No change

                    itemList.Add(new ItemAndSettings(cfToServerList.Item,
                        new CrossfadeSettings { StartTime = start, Duration = dur, SwitchAt = sat }));
                }
            }
            return itemList;
        }

        private void SetCurrentSelectedTimes(double? startTime, double? duration, double? switchAt)
        {
            myStartTime = startTime;
            myDuration = duration;
            mySwitchAt = switchAt;
            // Clearing here means every reset of the times also drops the collected multi-cell
            // items.
            _multiCellEditSelectedItemList.Clear();

            // A null value is shown as "-", while 0 is shown as a formatted number.
            myStartTimeText = myStartTime.HasValue ? myStartTime.Value.GetFormattedString() : "-";
            OnPropertyChanged("StartTimeText");

            myDurationText = myDuration.HasValue ? myDuration.Value.GetFormattedString() : "-";
            OnPropertyChanged("DurationText");

            mySwitchAtText = mySwitchAt.HasValue ? mySwitchAt.Value.GetFormattedString() : "-";
            OnPropertyChanged("SwitchAtText");
        }

        // Can't seem to detect the addition or clearing of children in the RowColumnSelectionItemViewModelsCollection Selected state in xaml
        // binding so manually call this when selection changes.
        private void NotifyRowColumnEditsChanged()
        {
            // Raising this makes bindings re-read the computed RowColumnEditActive.
            OnPropertyChanged("RowColumnEditActive");
        }
    }
}
