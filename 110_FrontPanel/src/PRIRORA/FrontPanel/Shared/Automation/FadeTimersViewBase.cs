/*
 * Shared code-behind for fade-timer grid views: it tracks a FadeTimersViewModel data context and
 * its active crossfade filter, allows a cell edit only within a double-click window, turns touch
 * drags into pixel scrolling and passes button presses to the filter's editor. Subscriptions form
 * a chain: the view model's ActiveFilterChanged swaps the stored filter, and that filter's editor
 * raises CellEditModeChanged into a virtual hook. Derived views wire the protected handlers to
 * their DataGrid and rely on DataGrid_Loaded to capture TheDataGrid. Touch state lives in fields
 * shared by the down, move, leave and up handlers.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Automation
{
    public class FadeTimersViewBase : UserControl
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("FadeTimersViewBase", SourceLevels.Information);

        /// <summary>
        /// Each change of ItemsSource reaches the virtual OnItemsSourceChanged through the static
        /// callback.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(DataTable), typeof(FadeTimersViewBase),
            new FrameworkPropertyMetadata(null, OnItemsSourceChangedCallback));

        public FadeTimersViewBase()
        {
            // Loaded and Unloaded attach and detach the view-model subscription, so an unloaded
            // view stops receiving its events.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // A data context change replaces the subscription even while the view is loaded.
            DataContextChanged += FadeTimersView_DataContextChanged;
        }

        protected DataGrid TheDataGrid { get; set; }
        /// <summary>
        /// Null until a FadeTimersViewModel data context with a non-null ActiveFilter is
        /// subscribed, and reset to null whenever the filter or data context is unsubscribed.
        /// </summary>
        protected AutomationCrossfadeFilterViewModel CrossFaderFilterDataContext { get; private set; }
        /// <summary>
        /// Null whenever CrossFaderFilterDataContext is null; members that dereference Editor
        /// without a check assume a filter is present.
        /// </summary>
        protected FadeTimersEditor Editor => CrossFaderFilterDataContext?.Editor;

        public DataTable ItemsSource
        {
            get => (DataTable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// When true, the toggle-all actions pass the filter's ExpandedRowRegularity instead of
        /// AssignerRegularity.NotSet.
        /// </summary>
        public bool IsDetailsView { get; set; }

        private void FadeTimersView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing first is required: SubscribeDataContext ignores the call while an old
            // view model is still stored.
            UnsubscribeDataContext();

            SubscribeDataContext();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SubscribeDataContext();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeDataContext();
        }

        private void SubscribeDataContext()
        {
            // The null check makes repeated calls harmless, e.g. Loaded arriving after a
            // DataContextChanged that already subscribed; a data context of any other type leaves
            // the view unsubscribed.
            if (m_subscribedDataContext == null && DataContext is FadeTimersViewModel subscribedDataContext)
            {
                m_subscribedDataContext = subscribedDataContext;
                m_subscribedDataContext.ActiveFilterChanged += SubscribedDataContextActiveFilterChanged;
                // Called directly so the current active filter is taken now, not only on its next
                // change.
                SubscribedDataContextActiveFilterChanged(this, EventArgs.Empty);
            }
        }

        private void UnsubscribeDataContext()
        {
            if (m_subscribedDataContext != null)
            {
                m_subscribedDataContext.ActiveFilterChanged -= SubscribedDataContextActiveFilterChanged;
                m_subscribedDataContext = null;
                // The filter was reached through this view model, so its editor subscription is
                // dropped with it.
                UnsubscribeActiveFilter();
            }
        }

        private void SubscribedDataContextActiveFilterChanged(object sender, EventArgs e)
        {
            // The unsubscribe clears CrossFaderFilterDataContext, which SubscribeActiveFilter
            // needs to be null before it takes the new filter.
            UnsubscribeActiveFilter();
            SubscribeActiveFilter();
        }

        private void SubscribeActiveFilter()
        {
            if (m_subscribedDataContext != null && CrossFaderFilterDataContext == null)
            {
                CrossFaderFilterDataContext = m_subscribedDataContext.ActiveFilter;
                // ActiveFilter may be null; the property then stays null and no editor event is
                // hooked.
                if (CrossFaderFilterDataContext != null)
                {
                    CrossFaderFilterDataContext.Editor.CellEditModeChanged += OnCellEditModeChanged;
                }
            }
        }

        private void UnsubscribeActiveFilter()
        {
            if (CrossFaderFilterDataContext != null)
            {
                CrossFaderFilterDataContext.Editor.CellEditModeChanged -= OnCellEditModeChanged;
            }

            // Cleared unconditionally so the guard in the next SubscribeActiveFilter does not
            // block it.
            CrossFaderFilterDataContext = null;
        }

        /// <summary>
        /// Hook for derived views, raised by the active filter's editor while it is subscribed.
        /// </summary>
        protected virtual void OnCellEditModeChanged(object sender, EventArgs e) { }

        protected DataTemplate FindTemplate(string name)
        {
            // The key is searched through the element's resource chain and the result cast to
            // DataTemplate.
            var template = (DataTemplate)FindResource(name);
            PriroraAssert.Assert(template != null, "Cannot find template " + name);
            return template;
        }

        private static void OnItemsSourceChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is FadeTimersViewBase sender_ft)
            {
                sender_ft.OnItemsSourceChanged();
            }
        }

        protected virtual void OnItemsSourceChanged()
        {
        }

        /// <summary>
        /// Disabled cells are ignored; an enabled cell's select state is toggled only when an
        /// editor is present.
        /// </summary>
        protected void ToggleCellState(CrossfadeFilterCellData cellData)
        {
            if (cellData.Enabled)
            {
                Editor?.ToggleCellDataSelectState(cellData);
            }
        }

        protected void ToggleAllColumnsSelectState()
        {
            if(CrossFaderFilterDataContext != null)
            {
                // Outside the details view AssignerRegularity.NotSet is passed instead of the
                // expanded row's regularity.
                Editor.ToggleAllColumnsSelectState(IsDetailsView ? CrossFaderFilterDataContext.ExpandedRowRegularity : AssignerRegularity.NotSet);
            }
        }

        protected void ToggleAllRowsSelectState()
        {
            if (CrossFaderFilterDataContext != null)
            {
                Editor.ToggleAllRowsSelectState(IsDetailsView ? CrossFaderFilterDataContext.ExpandedRowRegularity : AssignerRegularity.NotSet);
            }
        }

        private SelectionViewModel GetSelectionViewModelFromDataGrid(DataGrid WMdataGrid)
        {
            // Reads the current cell's value from the underlying DataRow by indexing ItemArray
            // with the current column's DisplayIndex, so the displayed column order must match the
            // table's column order. Returns null when no row or column is current or the value is
            // not a SelectionViewModel.
            if (WMdataGrid.CurrentCell.Item is DataRowView rowView && WMdataGrid.CurrentColumn != null)
            {
                return rowView.Row.ItemArray[WMdataGrid.CurrentColumn.DisplayIndex] as SelectionViewModel;
            }
            return null;
        }

        protected void DataGrid_OnCurrentCellChanged(object sender, EventArgs e)
        {
            // Opens a window of one system double-click time after the current cell changes, and
            // DataGrid_OnBeginningEdit lets an edit begin only inside it. With a 500 ms
            // double-click time, a cell made current at tick 10000 can enter edit until tick
            // 10500.
            m_DblClickCutoffTime = Environment.TickCount + User32.GetDoubleClickTime();
        }

        protected void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                this.TheDataGrid = dataGrid;
                // Removing before adding keeps a single subscription if the grid raises Loaded
                // more than once.
                this.TheDataGrid.CellEditEnding -= this.DataGrid_CellEditEnding;
                this.TheDataGrid.CellEditEnding += this.DataGrid_CellEditEnding;
                this.TheDataGrid.RowEditEnding -= this.DataGrid_RowEditEnding;
                this.TheDataGrid.RowEditEnding += this.DataGrid_RowEditEnding;

                // The viewer is found by the template part name DG_ScrollViewer; if the grid's
                // template lacks that part, drag scrolling in DataGrid_OnInputMove does nothing.
                m_dataGridScrollViewer = this.TheDataGrid.Template.FindName("DG_ScrollViewer", this.TheDataGrid) as ScrollViewer;
                // Disable the column manipulation and force the manipulations to be scroll manipulations instead.
                if (m_dataGridScrollViewer != null)
                {
                    m_dataGridScrollViewer.IsManipulationEnabled = false;
                }

                // With pixel scroll units the vertical offset is measured in pixels, matching the
                // touch deltas added in DataGrid_OnInputMove; with item units the same numbers
                // would count rows.
                VirtualizingPanel.SetScrollUnit(TheDataGrid, ScrollUnit.Pixel);
            }
        }

        protected void DataGridRow_OnInputUp(object sender, InputEventArgs inputEventArgs)
        {
            // Selects the row only on a tap: the touch must have started on this grid and moved
            // less than 50 units vertically in total, since a longer drag is a scroll.
            // m_touchMoveY is null outside a grid touch, so this needs DataGrid_OnInputDown to
            // have run and the grid's up or leave handler not yet to have cleared the state.
            if (sender is DataGridRow row && !row.IsSelected && TheDataGrid != null && TheDataGrid == m_touchStartObj && m_touchMoveY != null && m_touchMoveY.Value < 50)
            {
                row.IsSelected = true;
                // Once the row is selected, any edit in progress on the grid is cancelled.
                TheDataGrid.CancelEdit();
            }
        }

        protected void DataGrid_OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Only CrossfadeFilterCellData cells may be edited; anything else, no current cell
            // included, is cancelled.
            if (GetSelectionViewModelFromDataGrid(sender as DataGrid) is CrossfadeFilterCellData cellData)
            {
                // A disabled cell, or a begin-edit after the double-click window has closed, is
                // refused. The window then reopens, so a second quick press on the same cell can
                // still start the edit.
                if (!cellData.Enabled || Environment.TickCount > m_DblClickCutoffTime)
                {
                    e.Cancel = true;
                    m_DblClickCutoffTime = Environment.TickCount + User32.GetDoubleClickTime();
                }
                else if (Editor.MultiCellEditModeActive && cellData.IsSelectedForEdit)
                {
                    // In multi-cell edit mode a cell already selected for edit does not start a
                    // session of its own.
                    e.Cancel = true;
                }
                else
                {
                    Editor.SetLastSelectedCellData(cellData);
                    Editor.StartCellEditSession();
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Any end of a cell or row edit, whether the grid commits or cancels it, cancels the
            // editor's session; this view sends edits to the server in Ok_OnClick, which commits
            // before ending the grid edit.
            Editor?.CancelCellEditSession();
        }

        private void DataGrid_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            Editor?.CancelCellEditSession();
        }

        protected void Ok_OnInputUp(object sender, TouchEventArgs e)
        {
            // Marks the OK button's touch-up handled, so handlers further along the route do not
            // act on it.
            e.Handled = true;
        }

        protected void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            // The commit must come before CancelEdit, because ending the grid's edit reaches
            // DataGrid_CellEditEnding, which cancels the editor's session.
            if (Editor.ActivelyEditingCells)
            {
                Editor.CommitSessionEditsToServer();
            }

            TheDataGrid.CancelEdit();
        }

        protected void PopupWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Keeps a mouse press inside the popup from being handled further along the route.
            e.Handled = true;
        }

        protected void DataGrid_OnInputDown(object sender, TouchEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                // Starts a touch gesture: it remembers the grid, zeroes the accumulated movement
                // and stores the starting Y relative to the event source.
                m_touchStartObj = dataGrid;
                m_touchMoveY = 0;
                m_lastPostion = e.GetTouchPoint(e.Source as IInputElement).Position.Y;
            }
        }

        protected void DataGrid_OnInputLeave(object sender, InputEventArgs inputEventArgs)
        {
            if (sender is DataGrid)
            {
                // Leaving the grid ends the gesture, so later moves or a row input-up are not
                // counted as part of it.
                m_touchStartObj = null;
                m_touchMoveY = null;
                m_lastPostion = null;
            }
        }

        protected void DataGrid_OnInputUp(object sender, InputEventArgs inputEventArgs)
        {
            if (sender is DataGrid)
            {
                m_touchStartObj = null;
                m_touchMoveY = null;
                m_lastPostion = null;
            }
        }

        protected void DataGrid_OnInputMove(object sender, TouchEventArgs e)
        {
            // Drag scrolling is suspended while the editor is actively editing cells; with no
            // editor it stays on.
            bool enabled = Editor == null || !Editor.ActivelyEditingCells;
            if (sender is DataGrid dataGrid && dataGrid == m_touchStartObj && enabled)
            {
                if(m_dataGridScrollViewer != null)
                {
                    double totalOffset = 0;
                    double currentPos = e.GetTouchPoint(e.Source as IInputElement).Position.Y;
                    if (m_lastPostion.HasValue)
                    {
                        // The delta is previous Y minus current Y, so moving the finger up scrolls
                        // the content down: a last Y of 200 and a current Y of 180 give +20, the
                        // vertical offset grows by 20 pixels and m_touchMoveY by 20.
                        totalOffset += m_lastPostion.Value - currentPos;
                    }
                    m_lastPostion = currentPos;
                    // Absolute values are summed, so moving up and back down still counts as
                    // movement for the tap test in DataGridRow_OnInputUp.
                    m_touchMoveY += Math.Abs(totalOffset);
                    m_dataGridScrollViewer.ScrollToVerticalOffset(m_dataGridScrollViewer.VerticalOffset + totalOffset);
                }
            }
        }

        protected void Popup_OnClosed(object sender, EventArgs e)
        {
            // Closing the popup by any route discards both the editor's session and the grid's
            // edit; both calls tolerate a missing editor or grid.
            Editor?.CancelCellEditSession();
            TheDataGrid?.CancelEdit();
        }

        protected void IncreaseFilterValue_OnClick(object sender, RoutedEventArgs e)
        {
            IncreaseFilterValue(sender as Button);
        }

        protected void DecreaseFilterValue_OnClick(object sender, RoutedEventArgs e)
        {
            DecreaseFilterValue(sender as Button);
        }

        protected void IncreaseFilterValue_OnTouch(object sender, TouchEventArgs e)
        {
            IncreaseFilterValue(sender as Button);
        }

        /// <summary>
        /// Maps the button name to the value it changes and raises that value by 0.5; any other
        /// name hits the assertion and changes nothing.
        /// </summary>
        private void IncreaseFilterValue(FrameworkElement sender)
        {
            switch (sender?.Name)
            {
                case "IncStartTime":
                    Editor.AdjustStartTime(0.5);
                    break;

                case "IncDuration":
                    Editor.AdjustDuration(0.5);
                    break;

                case "IncSwitchAt":
                    Editor.AdjustSwitchAt(0.5);
                    break;

                default:
                    PriroraAssert.Fail("Unknown button " + sender.Name);
                    break;
            }
        }

        protected void DecreaseFilterValue_OnTouch(object sender, TouchEventArgs e)
        {
            DecreaseFilterValue(sender as Button);
        }

        /// <summary>
        /// Counterpart of IncreaseFilterValue for the Dec button names, with a step of -0.5.
        /// </summary>
        private void DecreaseFilterValue(FrameworkElement sender)
        {
            switch (sender?.Name)
            {
                case "DecStartTime":
                    Editor.AdjustStartTime(-0.5);
                    break;

                case "DecDuration":
                    Editor.AdjustDuration(-0.5);
                    break;

                case "DecSwitchAt":
                    Editor.AdjustSwitchAt(-0.5);
                    break;

                default:
                    PriroraAssert.Fail("Unknown button " + sender.Name);
                    break;
            }
        }


        // Variable to do some simple calculations for determining distance moved based on a finger press(or mouse press).
        // This is current implemented with touch only.
        protected double? m_touchMoveY = null;
        /// <summary>
        /// Y of the previous touch point, used for each move's delta; null when no gesture is in
        /// progress.
        /// </summary>
        private double? m_lastPostion = null;
        private ScrollViewer m_dataGridScrollViewer = null;

        /// <summary>
        /// Tick count after which DataGrid_OnBeginningEdit refuses to start an edit; moved forward
        /// by each current-cell change and by each refused attempt.
        /// </summary>
        long m_DblClickCutoffTime = 0;

        /// <summary>
        /// Grid on which the current touch began; the move and row-tap handlers compare it with the
        /// grid involved and ignore any other.
        /// </summary>
        protected FrameworkElement m_touchStartObj;
        /// <summary>
        /// View model whose ActiveFilterChanged event is hooked; null while not subscribed.
        /// </summary>
        private FadeTimersViewModel m_subscribedDataContext;

        /// <summary>
        /// Templates for derived views; this class declares them but never assigns them.
        /// </summary>
        protected DataTemplate m_pathTypeHeaderTemplate;
        protected DataTemplate m_pathTypeCellTemplate;
        protected DataTemplate m_parameterHeaderTemplate;
        protected DataTemplate m_parameterCellTemplate;
        protected DataTemplate m_timerCellHeaderTemplate;
        protected DataTemplate m_timerCellTemplate;
        protected DataTemplate m_timerCellEditTemplate;
        protected DataTemplate m_rowEditHeaderCellTemplate;
        protected DataTemplate m_rowEditCellCheckBoxTemplate;
    }
}
