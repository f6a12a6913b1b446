using PRIRORA.FrontPanel.Shared.Automation;
using PRIRORA.TempestUtils;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;
using System;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.ViewModel.SystemCapabilities;

namespace PRIRORA.FrontPanel.Controls.Automation
{
    /// <summary>
    /// Interaction logic for FadeTimers.xaml
    /// </summary>
    public partial class FadeTimersView : FadeTimersViewBase
    {
        /// <summary>
        /// Width for the Edit and Parameter columns and for every other generated column except
        /// Type.
        /// </summary>
        private const double ParameterColumnWidth = 36.6;
        // Control surface column width for PRE, POST, DIM, MUTE & LATCH values.
        private const double AutoSectionColumnWidth = 35;
        // Type column is very wide to compensate for timer names of variable length.
        private const double WideColumnWidth = 112;
        /// <summary>
        /// Assigned when the "Edit" column is generated and null until then, so an edit-mode change
        /// before that changes nothing.
        /// </summary>
        private CellDataGridTemplateColumn m_editColumn;

        // touch screen handling
        private long m_lastTouchTicks;
        /// <summary>
        /// Paired with m_lastTouchTicks to drop a repeated touch on the same timer cell within the
        /// system double-click time.
        /// </summary>
        private FrameworkElement m_lastTouchedElement;

        public FadeTimersView()
        {
            // The templates are looked up once here and then reused by
            // DataGrid_OnAutoGeneratingColumn for every column it builds.
            InitializeComponent();

            m_pathTypeHeaderTemplate = FindTemplate("TimerPathTypeHeaderTemplate");
            m_pathTypeCellTemplate = FindTemplate("AutoFilterDataGridRowHeaderTemplate");

            m_parameterHeaderTemplate = FindTemplate("TimerParameterHeaderTemplate");
            m_parameterCellTemplate = FindTemplate("TimerParameterCellTemplate");

            m_timerCellHeaderTemplate = FindTemplate("FadeTimersColumnEditCheckBoxCellTemplate");
            m_timerCellTemplate = FindTemplate("TimerCellTemplate");
            m_timerCellEditTemplate = FindTemplate("TimerCellEditTemplate");

            // we need to do this in code due to the rediculous way templates are lost, because
            // this exists in a separate window, thus another logical tree
            m_rowEditHeaderCellTemplate = FindTemplate("RowEditColumnHeaderTemplate");
            m_rowEditCellCheckBoxTemplate = FindTemplate("FadeTimersRowEditCheckBoxCellTemplate");

            //register for loaded and unloaded event
            Loaded += FadeTimersView_Loaded;
            // Singleton events are subscribed on Loaded and released on Unloaded, so a view that
            // leaves the tree is neither refreshed nor kept reachable by those singletons.
            Unloaded += FadeTimersView_Unloaded;
        }

        private void FadeTimersView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Must mirror FadeTimersView_Loaded exactly, otherwise a view loaded again would hold
            // two subscriptions and refresh twice per event.
            InteropModeViewModel.Instance.InteropMode.BoolLedStateChanged -= ConsoleConfigurationChanged;
            ModelViewModel.Instance.CurrentChanged -= OnCurrentModelChanged;
        }

        protected override void OnCellEditModeChanged(object sender, EventArgs e)
        {
            // Queued on the dispatcher, so the visibility change runs on the UI thread whichever
            // thread raised the mode change.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (m_editColumn != null)
                    {
                        // Row-selection checkboxes appear only in NonOperational mode; every other
                        // mode collapses the column.
                        m_editColumn.Visibility = Editor.Mode == CellEditMode.NonOperational
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                    }
                }));
        }

        private void FadeTimersView_Loaded(object sender, RoutedEventArgs e)
        {
            InteropModeViewModel.Instance.InteropMode.BoolLedStateChanged += ConsoleConfigurationChanged;
            ModelViewModel.Instance.CurrentChanged += OnCurrentModelChanged;
        }

        void OnCurrentModelChanged(object sender, EventArgs e)
        {
            // Queued on the dispatcher, unlike ConsoleConfigurationChanged, which refreshes
            // directly on the raising thread.
            Dispatcher.BeginInvoke(new Action(ForceDataGridRefresh));
        }

        private void ConsoleConfigurationChanged(object sender, EventArgs eventArgs){ ForceDataGridRefresh(); }

        /// <summary>
        /// Generated columns are not rebuilt when the configuration changes, so this reapplies the
        /// dry-column rule to the existing ones.
        /// </summary>
        private void ForceDataGridRefresh()
        { 
            foreach (var c in TheDataGrid.Columns)
            {
                if (IsDryColumn(c.Header as string))
                {
                    // Hidden only when the console reports no dry paths and the interop LED state
                    // is off; with no dry paths but interop on, the columns stay visible.
                    c.Visibility =
                        LiveConsoleConfigViewModel.Instance.NoDryPathsAvailable
                        && !InteropModeViewModel.Instance.InteropMode.BoolLedState
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                }
            }
        }

        private static bool IsDryColumn(string columnName)
        {
            // Blank or non-string headers are never dry, and the match is case-sensitive, so
            // "DryL" matches while "dryL" does not.
            return !string.IsNullOrWhiteSpace(columnName) && columnName.StartsWith("Dry");
        }

        private void DataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only in the main table, not the details view, is each newly selected row's first
            // cell passed to the view model as the expanded row name.
            if (!IsDetailsView)
            {
                var viewModel = DataContext as FadeTimersViewModel;
                if (viewModel != null)
                {
                    foreach (var removed in e.AddedItems)
                    {
                        var rowView = removed as DataRowView;
                        if(rowView != null)
                        {
                            var rowName = rowView.Row.ItemArray[0].ToString();
                            viewModel.SetExpandedRowName(rowName);
                        }
                    }
                }
            }
        }

        private void DataGrid_OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Every generated column is replaced by this template column; the branches below
            // choose only templates, width and visibility.
            var column = new CellDataGridTemplateColumn {Header = e.PropertyName}; // Setting Header fixes Cells collapsing to 0x0 when Changer Setting control surface is changed in Live.
            // The type test comes before the name tests, so a timer-cell property is treated as a
            // timer column whatever its name.
            if (e.PropertyType == typeof(CrossfadeFilterCellData))
            {
                column.CellTemplate = m_timerCellTemplate;
                column.CellEditingTemplate = m_timerCellEditTemplate;
                column.HeaderTemplate = m_timerCellHeaderTemplate;
                column.Width = AutoSectionColumnWidth;

                // Hide dry path columns for liveroom configs that don't have any dry paths.
                if (LiveConsoleConfigViewModel.Instance.NoDryPathsAvailable
                    && !InteropModeViewModel.Instance.InteropMode.BoolLedState
                    && IsDryColumn(e.PropertyName))
                {
                    // Same condition as ForceDataGridRefresh, applied when the column is created.
                    column.Visibility = Visibility.Collapsed;
                }
            }
            else if (e.PropertyName.Equals("Edit")) // Row selection column
            {
                // Kept so OnCellEditModeChanged can toggle it later; its starting visibility is
                // set here because the editor may already be in a mode.
                m_editColumn = column;
                m_editColumn.Visibility = Editor.Mode == CellEditMode.NonOperational
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                column.CellTemplate = m_rowEditCellCheckBoxTemplate;
                column.HeaderTemplate = m_rowEditHeaderCellTemplate;
                column.Width = ParameterColumnWidth;
            }
            else if (e.PropertyName.Equals("Parameter"))
            {
                column.HeaderTemplate = m_parameterHeaderTemplate;
                column.CellTemplate = m_parameterCellTemplate;
                column.Width = ParameterColumnWidth;
            }
            else
            {
                // "Type" gets 112 to fit timer names, and every other column here gets 36.6.
                column.Width = e.PropertyName.Equals("Type") ? WideColumnWidth : ParameterColumnWidth;
                column.CellTemplate = m_pathTypeCellTemplate;
                column.HeaderTemplate = m_pathTypeHeaderTemplate;

                if (e.PropertyName.Equals("RegularType") || e.PropertyName.Equals("View") || e.PropertyName.Equals("Alternation") ) // Additional columns not relevant to the fade timer main table.
                {
                    // RegularType, View and Alternation still get columns, but they are collapsed
                    // and never shown in the table.
                    column.Visibility = Visibility.Collapsed;
                }
            }

            // Assigning e.Column makes the grid use this column in place of its default one.
            e.Column = column;
        }

        #region Touch handling

        private void DataGridCell_OnInputUp(object sender, InputEventArgs inputEventArgs)
        {
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            s_trace.TraceEvent(TraceEventType.Information, $"DataGridCell_OnInputUp called, type={inputEventArgs.GetType()}");

            var cell = sender as DataGridCell;
            if (cell != null && !cell.IsReadOnly && cell.IsEnabled && !cell.IsEditing && TheDataGrid != null)
            {
                // Acts only when m_touchStartObj is this grid and m_touchMoveY has a value under
                // 50; a first tap focuses the cell, and a tap on the already focused cell begins
                // editing and marks the event handled.
                if (TheDataGrid == m_touchStartObj 
                    && m_touchMoveY.HasValue
                    && m_touchMoveY.Value < 50)
                {
                    if (cell.IsFocused)
                    {
                        TheDataGrid.BeginEdit();
                        inputEventArgs.Handled = true;
                    }
                    else
                    {
                        cell.Focus();
                    }
                }
            }
        }

        private void TimerCellGrid_OnPreviewMouseLeftUpOrTouchUp(object sender, InputEventArgs e)
        {
            var cellGrid = sender as FrameworkElement;
            if (cellGrid != null)
            {
                // TouchDown works different on multiple UI elements
                var te = e as TouchEventArgs;
                // Only touch input is filtered, so mouse clicks always toggle. With a 500 ms
                // double-click time, a second touch on the same element 300 ms later is ignored,
                // while a touch on a different element is processed.
                if (te != null)
                {
                    if (Environment.TickCount - m_lastTouchTicks < User32.GetDoubleClickTime()
                        && m_lastTouchedElement == cellGrid)
                    {
                        // Ignore same element touched twice fast.
                        return;
                    }

                    // An ignored touch returns before this point, so the window is always measured
                    // from the last accepted touch.
                    m_lastTouchTicks = Environment.TickCount;
                    m_lastTouchedElement = cellGrid;
                }

                // An element whose data context is not a timer cell is left unchanged.
                var cellData = cellGrid.DataContext as CrossfadeFilterCellData;
                if (cellData != null)
                {
                    ToggleCellState(cellData);
                }
            }
        }

        private void RowColumnCellGrid_OnPreviewMouseLeftUpOrTouchUp(object sender, InputEventArgs e)
        {
            var cellGrid = sender as FrameworkElement;
            if (cellGrid != null)
            {
                var rowSel = cellGrid.DataContext as RowSelectionViewModel;
                if (rowSel != null)
                {
                    // A row checkbox's data context is tried first, then a column header's
                    // selection model; when Editor is null, neither toggles.
                    Editor?.ToggleRowSelectState(rowSel);
                }
                else
                {
                    var colSel = cellGrid.DataContext as ColumnHeaderViewModel;
                    var vm = colSel?.SelViewModel;
                    if (vm != null)
                    {
                        Editor?.ToggleColumnSelectState(vm);
                    }
                }
            }
        }

        /// <summary>
        /// The Type header toggles selection for all columns, while the Edit header below does the
        /// same for all rows.
        /// </summary>
        private void TypeHeader_OnPreviewMouseLeftOrTouchUp(object sender, InputEventArgs e)
        {
            ToggleAllColumnsSelectState();
        }

        private void EditHeader_OnPreviewMouseLeftOrTouchUp(object sender, InputEventArgs e)
        {
            ToggleAllRowsSelectState();
        }

        #endregion
    }
}
