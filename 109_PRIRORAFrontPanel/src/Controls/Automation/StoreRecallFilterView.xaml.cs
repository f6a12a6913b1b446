using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.FrontPanel.Data.Automation;
using PRIRORA.FrontPanel.Shared.Automation;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.TempestUtils;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using UserControl = System.Windows.Controls.UserControl;

namespace PRIRORA.FrontPanel.Controls.Automation
{
    /// <summary>
    /// Interaction logic for StoreRecallFilterView.xaml
    /// </summary>
    public partial class StoreRecallFilterView : UserControl
    {
        //used to scroll datagrid when touch input is down
        private ScrollViewer m_dgScrollViewer;
        /// <summary>
        /// Grid on which the current touch began; tap tests compare against it, and move events are
        /// ignored for any other grid.
        /// </summary>
        private FrameworkElement m_touchStartObj = null;
        /// <summary>
        /// Total absolute vertical distance moved since touch-down; null when no touch is being
        /// tracked.
        /// </summary>
        private double? m_touchMoveY = null;
        /// <summary>
        /// Y position of the previous touch point, used to compute each move's delta.
        /// </summary>
        private double? m_touchLastY = null;

        public StoreRecallFilterView()
        {
            InitializeComponent();
            // Subscribing in Loaded and unsubscribing in Unloaded means the singleton's event
            // reaches this view only while it is in the tree.
            Loaded += StoreRecallFilterView_Loaded;
            Unloaded += StoreRecallFilterView_Unloaded;
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
            typeof (System.Data.DataTable), typeof (StoreRecallFilterView),
            new PropertyMetadata(null));

        public static readonly DependencyProperty SelectionEnabledProperty = DependencyProperty.Register("SelectionEnabled",
            typeof (bool), typeof (StoreRecallFilterView),
            new PropertyMetadata(false));

        public System.Data.DataTable ItemsSource
        {
            get { return (System.Data.DataTable) GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool SelectionEnabled
        {
            get { return (bool) GetValue(SelectionEnabledProperty); }
            set { SetValue(SelectionEnabledProperty, value); }
        }


        private void StoreRecallFilterView_Unloaded(object sender, RoutedEventArgs e)
        {
            InteropModeViewModel.Instance.InteropMode.BoolLedStateChanged -= ConsoleConfigurationChanged;
        }

        private void StoreRecallFilterView_Loaded(object sender, RoutedEventArgs e)
        {
            InteropModeViewModel.Instance.InteropMode.BoolLedStateChanged += ConsoleConfigurationChanged;
        }

        private void ConsoleConfigurationChanged(object sender, EventArgs eventArgs)
        {
            ForceDataGridRefresh();
        }

        private void ForceDataGridRefresh()
        {
            // Only columns whose header is one of the three dry names are touched; a non-string
            // header becomes null and is skipped.
            foreach (var dataGridColumn in TheDataGrid.Columns)
            {
                if (IsDryColumn(dataGridColumn.Header as string))
                {
                    // Same rule as at column generation. The column is collapsed only when no dry
                    // paths are available and the LED state is false, and it is otherwise set
                    // visible again, so the column returns when either condition changes.
                    dataGridColumn.Visibility = LiveConsoleConfigViewModel.Instance.NoDryPathsAvailable &&
                                                !InteropModeViewModel.Instance.InteropMode.BoolLedState
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// When selection is disabled, any selection is undone at once. When it is enabled, the
        /// first field of each newly selected row is passed in turn as the address to
        /// SetDetailedRow.
        /// </summary>
        void DataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionEnabled)
            {
                StoreRecallFilterViewModel storeRecallViewModel = DataContext as StoreRecallFilterViewModel;
                if (storeRecallViewModel != null)
                {
                    foreach (object item in e.AddedItems)
                    {
                        System.Data.DataRowView rowView = item as System.Data.DataRowView;
                        if (rowView != null)
                        {
                            string address = rowView.Row.ItemArray[0].ToString();
                            storeRecallViewModel.SetDetailedRow(address);
                        }
                    }
                }
            }
            else
            {
                DataGrid listView = sender as DataGrid;
                if (listView != null)
                {
                    listView.UnselectAllCells();
                }
            }
        }

        void DataGrid_OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Every generated column becomes a CellDataGridTemplateColumn headed by the property
            // name. The DataGridTemplateColumn casts below leave the cell template unset if that
            // cast fails.
            var newColumn = new CellDataGridTemplateColumn()
            {
                Header = e.PropertyName
            };
            if (e.PropertyType == typeof (AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData))
            {
                var t = newColumn as DataGridTemplateColumn;
                if (t != null) t.CellTemplate = (DataTemplate) FindResource("FilterCellTemplate"); ;
                // Dry columns are hidden at creation under the same condition ForceDataGridRefresh
                // reevaluates later.
                if (LiveConsoleConfigViewModel.Instance.NoDryPathsAvailable &&
                    (!InteropModeViewModel.Instance.InteropMode.BoolLedState) &&
                    IsDryColumn(e.PropertyName))
                    newColumn.Visibility = Visibility.Collapsed;
            }
            else
            {
                var t = newColumn as DataGridTemplateColumn;
                if (t != null) t.CellTemplate = (DataTemplate) FindResource("AutoFilterDataGridRowHeaderTemplate"); ;
                newColumn.HeaderTemplate = (DataTemplate) FindResource("TypeHeaderTemplate");
                // Non-cell columns share the row-header templates; RegularType, View and
                // Alternation stay in the table but are never shown.
                if (e.PropertyName.Equals("RegularType") || e.PropertyName.Equals("View") || e.PropertyName.Equals("Alternation"))
                    newColumn.Visibility = Visibility.Collapsed;
            }
            // Only the "Type" column is wide (112); every other column, including hidden ones, is
            // 36.6.
            newColumn.Width = e.PropertyName.Equals("Type") ? 112 : 36.6;
            e.Column = newColumn;
        }

        /// <summary>
        /// Exact, case-sensitive match against three header names; null or whitespace returns
        /// false.
        /// </summary>
        private static bool IsDryColumn(string columnName)
        {
            return !string.IsNullOrWhiteSpace(columnName) &&
                   (columnName.Equals("Dry Stem") || columnName.Equals("Dry Aux") ||
                    columnName.Equals("Dry Master"));
        }

        /// <summary>
        /// A cell toggles only if it is enabled and edit mode is on, and then only when the filter
        /// is global or the selected cue can be edited. Toggle is given the view model's
        /// FilterType, not the cell control's.
        /// </summary>
        void OnCellClick(AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData cellData)
        {
            if (cellData != null && cellData.Enabled)
            {
                StoreRecallFilterViewModel storeRecallViewModel = DataContext as StoreRecallFilterViewModel;
                if (storeRecallViewModel != null)
                {
                    if ((storeRecallViewModel.IsGlobal && storeRecallViewModel.AutomationModifierReporter.EditModeEnabled) ||
                        (storeRecallViewModel.AutomationModifierReporter.SelectedCueCanBeEdited && 
                         storeRecallViewModel.AutomationModifierReporter.EditModeEnabled))
                    {
                        cellData.Toggle(storeRecallViewModel.FilterType);
                    }
                }
            }
        }

        void FilterCellView_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as FrameworkElement;
            if (cell != null)
            {
                OnCellClick(cell.DataContext as AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData);
            }
        }

        void FilterCellView_OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (!ProcessUtil.ShouldHandleTouchEvents) return;
            var cell = sender as FrameworkElement;
            if (cell != null)
            {
                // Counts as a tap only when the touch began on the grid containing this cell and
                // moved less than 50 in total. For example, a touch that scrolled 30 up and 30
                // back has moved 60 and does not toggle, while a touch never started on a grid
                // leaves the distance null and fails the test.
                var curDg = FindVisualParent<DataGrid>(cell);
                if (curDg != null && curDg == m_touchStartObj && m_touchMoveY.HasValue && m_touchMoveY.Value < 50d)
                {
                    OnCellClick(cell.DataContext as AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData);
                }
            }
        }

        void DataGridRow_OnInputUp(object sender, InputEventArgs inputEventArgs)
        {
            var row = sender as DataGridRow;
            if (row != null)
            {
                var curDataGrid = FindVisualParent<DataGrid>(row);
                // Row selection by touch uses the same tap test as filter cells.
                if (curDataGrid != null && curDataGrid == m_touchStartObj && m_touchMoveY.HasValue && m_touchMoveY.Value < 50d)
                {
                    row.IsSelected = true;
                }
            }    
        }

        void DataGridCell_OnMouseUp(object sender, InputEventArgs args)
        {
            OnInputUp(sender, args);
        }

        void DataGridCell_OnTouchUp(object sender, InputEventArgs args)
        {
            if (!ProcessUtil.ShouldHandleTouchEvents) return;
            OnInputUp(sender, args);
        }

        /// <summary>
        /// Shared by mouse and touch. In edit mode, a cell whose presenter's DataContext equals
        /// "Edit" toggles edit for all columns of ItemsSource, and the event is marked handled so
        /// it goes no further.
        /// </summary>
        void OnInputUp(object sender, RoutedEventArgs inputEventArgs)
        {
            var cell = sender as DataGridCell;
            if (cell == null) return;
            var viewModel = DataContext as StoreRecallFilterViewModel;
            if (viewModel != null && viewModel.AutomationModifierReporter.EditModeEnabled)
            {
                var content = cell.Content as ContentPresenter;
                if (content != null && content.DataContext != null && content.DataContext.Equals("Edit"))
                {
                    viewModel.ToggleEditAllColumns(ItemsSource);
                    inputEventArgs.Handled = true;
                }
            }
        }

        void DataGrid_OnInputDown(object sender, TouchEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Starts a new gesture: the distance resets to 0 and the start Y is taken relative
                // to the event source.
                m_touchStartObj = dataGrid;
                m_touchMoveY = 0.0;
                m_touchLastY = e.GetTouchPoint(e.Source as IInputElement).Position.Y;
            }
        }

        void DataGrid_OnInputLeave(object sender, InputEventArgs inputEventArgs)
        {
            if (sender is DataGrid)
            {
                // Leaving the grid ends tracking, so later moves are ignored and pending touch-ups
                // fail the tap test.
                m_touchStartObj = null;
                m_touchMoveY = null;
                m_touchLastY = null;
            }
        }

        void DataGrid_OnInputUp(object sender, InputEventArgs inputEventArgs)
        {
            if (sender is DataGrid)
            {
                m_touchStartObj = null;
                m_touchMoveY = null;
                m_touchLastY = null;
            }
        }

        void DataGrid_OnInputMove(object sender, TouchEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null && dataGrid == m_touchStartObj && m_dgScrollViewer != null)
            {
                // The delta is the previous Y minus the current Y, so dragging upward scrolls the
                // content down. For example, from 200 to 180 the delta is 20, the offset grows by
                // 20 and the distance grows by 20. The first move after touch-down uses the Y
                // recorded there.
                double diffY = 0;
                var currentTouch = e.GetTouchPoint(e.Source as IInputElement).Position;
                var thisTouchY = currentTouch.Y;
                if (m_touchLastY.HasValue)
                    diffY += m_touchLastY.Value - thisTouchY;
                m_touchLastY = thisTouchY;
                m_touchMoveY += Math.Abs(diffY); 

                m_dgScrollViewer.ScrollToVerticalOffset(m_dgScrollViewer.VerticalOffset + diffY);
            }
        }

        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                //set our dg_scrollviewer ... rather haxxy
                m_dgScrollViewer = dataGrid.Template.FindName("DG_ScrollViewer", dataGrid) as ScrollViewer;
                if (m_dgScrollViewer != null)
                {
                    // Manipulation is turned off here so that the viewer's own touch panning does
                    // not also scroll during the manual scrolling in DataGrid_OnInputMove.
                    m_dgScrollViewer.IsManipulationEnabled = false;
                }

                //set scrolling to move the datagrid by pixel
                VirtualizingPanel.SetScrollUnit(dataGrid, ScrollUnit.Pixel);
            }
        }

        /// <summary>
        /// Walks up from the element itself, so the element is returned if it already has type T.
        /// It returns null at the root or at the first ancestor that is not a UIElement.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                var correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        void DataGrid_KillMouse(object sender, InputEventArgs inputEventArgs)
        {
        }

        /// <summary>
        /// Toggles edit across all rows, while the "Edit" cell toggles all columns; both act only
        /// in edit mode.
        /// </summary>
        void ToggleEditColumn ()
        {
            StoreRecallFilterViewModel storeRecallViewModel = DataContext as StoreRecallFilterViewModel;
            if (storeRecallViewModel != null && storeRecallViewModel.AutomationModifierReporter.EditModeEnabled)
                storeRecallViewModel.ToggleEditAllRows(ItemsSource);
        }

        void DataGridColumnHeader_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var header = sender as DataGridColumnHeader;
            // Mouse and touch headers both route to ToggleEditColumn, but only for the column
            // whose header equals "Edit".
            if (header != null && header.Column.Header.Equals("Edit"))
            {
               ToggleEditColumn();          
            }
        }

        void DataGridColumnHeader_OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            // The touch path is skipped entirely unless ProcessUtil.ShouldHandleTouchEvents is
            // true, leaving the mouse handler as the only route.
            if (!ProcessUtil.ShouldHandleTouchEvents) return;
            var header = sender as DataGridColumnHeader;
            if (header != null && header.Column.Header.Equals("Edit"))
            {  
                ToggleEditColumn();
            }
        }
    }
}
