/*
 * Hosts a fixed 32 by 32 routing grid with one row of column headers and one column of row
 * headers. All of them are built in code when a MelleNorViewModel becomes the DataContext, and
 * each is bound by index into its RoutingGridData, so paging changes the bound data rather than
 * the elements. Mouse, touch and keyboard handlers on cells and headers all go through SelectCell,
 * DeselectActiveCell, SelectRange and UpdateRangeSelect, which share the active cell, the touch
 * counter and the range-select state kept in fields at the end of the class. A route is toggled
 * through ApplyRouting on the active cell's destination, and row header highlighting is recomputed
 * from the cells after routing, paging or pending changes. Source and destination domain menus are
 * rebuilt from the view model's trees on each button click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.MelleNor;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;
using DependencyObject = System.Windows.DependencyObject;
using Key = System.Windows.Input.Key;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGridColumnHeader = System.Windows.Controls.Primitives.DataGridColumnHeader;
using UserControl = System.Windows.Controls.UserControl;
using Grid = System.Windows.Controls.Grid;
using BitmapCache = System.Windows.Media.BitmapCache;
using PageDirection = PRIRORA.MelleNor.ViewModels.Live.PageDirection;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.MelleNor.ViewModels.Live;
using PRIRORA.MelleNor.Controls.Live.Main_Content;
using System.ComponentModel;

namespace PRIRORA.MelleNor.Controls.Live
{
    public partial class MelleNorControl : UserControl
    {
        /// <summary>
        /// Fixed size of the on-screen grid: 32 columns by 32 rows gives 32 column headers, 32 row
        /// headers and 1024 cells. The key handlers also hard-code 31 as the last slot or column
        /// index, which has to stay in step with these values.
        /// </summary>
        private const int MaxNumCols = 32;
        private const int MaxNumRows = 32;

        /// <summary>
        /// Builds no grid content itself. Headers and cells are created when a MelleNorViewModel
        /// arrives as DataContext.
        /// </summary>
        public MelleNorControl()
        {
            InitializeComponent();
            // A DataContext change rebuilds every header and cell. Loaded only attaches view model
            // events, which does nothing while a view model is already attached.
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;

            // TryFindResource returns null for a missing key, so any of these three styles may be
            // null from here on.
            _routedOrPendingCellStyle = (Style)TryFindResource("DestinationRoutedOrPendingDataGridCellStyle");
            _normalCellStyle = (Style)TryFindResource("DestinationNormalDataGridCellStyle");
            _restrictedCellStyle = (Style)TryFindResource("DestinationRestrictedDataGridCellStyle");


            // The checks form an else-if chain, so at most one missing style is traced per
            // construction.
            if (_routedOrPendingCellStyle == null)
                s_trace.TraceEvent(TraceEventType.Error, 0, "Could not find resource \"DestinationRoutedOrPendingDataGridCellStyle\"");
            else if (_normalCellStyle == null)
                s_trace.TraceEvent(TraceEventType.Error, 0, "Could not find resource \"DestinationNormalDataGridCellStyle\"");
            else if (_restrictedCellStyle == null)
                s_trace.TraceEvent(TraceEventType.Error, 0, "Could not find resource \"DestinationRestrictedDataGridCellStyle\"");
        }

        /// <summary>
        /// Traces at warning level and above, so the error entries written by the constructor are
        /// kept.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MelleNorControl", SourceLevels.Warning);

        /// <summary>
        /// Runs on every DataContext change, including a change to null. The view model link is
        /// dropped and re-made first. Then the old RoutingGridData loses its page handler, and for
        /// a MelleNorViewModel all headers and cells are recreated.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Detach has to come before Attach, because AttachViewModel does nothing while
            // _viewModel is still set.
            DetachViewModel();
            AttachViewModel();

            if (dependencyPropertyChangedEventArgs.OldValue is MelleNorViewModel oldViewModel)
                oldViewModel.RoutingGridData.PropertyChanged -= OnPageChanged;

            if (DataContext is MelleNorViewModel viewModel)
            {
                // Clearing first means the grids never hold more than one set of headers and cells
                // after a DataContext change.
                XYColumnHeaderGrid.Children.Clear();
                YXRowHeaderGrid.Children.Clear();
                XYDataGrid.Children.Clear();

                // Header i is bound to ColumnHeaders[i] with RoutingGridData as source, so the
                // element keeps its slot while the header it shows follows the page. The child
                // index equals the column slot, which the key handlers rely on when they focus
                // Children[PositionalIndex - 1] or Children[PositionalIndex + 1].
                for (int i = 0; i < MaxNumCols; i++)
                {
                    var colHeader = new MelleNorGridColumnHeader();
                    colHeader.GotFocus += DataGridColumnHeader_OnGotFocus;
                    colHeader.LostFocus += DataGridColumnHeader_OnLostFocus;
                    colHeader.TouchUp +=DataGridColumnHeader_OnTouchUp;
                    // MouseUp shares the touch handler. Both only focus the header, and the
                    // GotFocus handler does the selecting.
                    colHeader.MouseUp +=DataGridColumnHeader_OnTouchUp;
                    colHeader.KeyDown += ColumnHeaderOnKeyDown;
                    Binding b = new Binding($"ColumnHeaders[{i}]")
                    {
                        Source = viewModel.RoutingGridData
                    };

                    BindingOperations.SetBinding(colHeader, FrameworkElement.DataContextProperty, b);

                    XYColumnHeaderGrid.Children.Add(colHeader);
                    Grid.SetColumn(colHeader, i);
                    Grid.SetRow(colHeader, 0);
                }

                // Row headers get alternating indices 0 and 1 for banding and start with the
                // normal label style. Header i is child i in row i, so its child index is also its
                // row slot.
                for (int i = 0; i < MaxNumRows; i++)
                {
                    var rowHeader = new MelleNorGridRowHeader()
                    {
                        RowAlternationIndex = i % 2,
                        DestinationLabel = {Style = _normalCellStyle}
                    };
                    rowHeader.TouchUp +=DestinationLabelDataGridCell_OnTouchUp;
                    rowHeader.MouseUp +=DestinationLabelDataGridCell_OnTouchUp;
                    rowHeader.GotFocus += DestinationLabelDataGridCell_OnGotFocus;
                    rowHeader.LostFocus += DestinationLabelDataGridCell_OnLostFocus;
                    rowHeader.KeyDown += RowHeaderOnKeyDown;

                    Binding b = new Binding($"RowHeaders[{i}]")
                    {
                        Source = viewModel.RoutingGridData
                    };

                    BindingOperations.SetBinding(rowHeader, FrameworkElement.DataContextProperty, b);

                    YXRowHeaderGrid.Children.Add(rowHeader);
                    Grid.SetColumn(rowHeader, 0);
                    Grid.SetRow(rowHeader, i);
                }

                // Cells are added column by column: the outer i is the column and the inner j the
                // row, so the cell at column c, row r is child c * MaxNumRows + r. For example,
                // column 2, row 5 is child 69. Every handler that indexes XYDataGrid.Children
                // depends on this order.
                for (int i = 0; i < MaxNumCols; i++)
                {
                    for (int j = 0; j < MaxNumRows; j++)
                    {
                        XYDataGridCellView cellView = new XYDataGridCellView();
                        // Cells[i][j] is indexed column first, which matches the layout order of
                        // the children.
                        Binding b = new Binding($"Cells[{i}][{j}]")
                        {
                            Source = viewModel.RoutingGridData
                        };

                        BindingOperations.SetBinding(cellView, FrameworkElement.DataContextProperty, b); 
                        cellView.CellAlternationIndex = j % 2;
                        // The template is looked up once per cell and assigned as returned, null
                        // included when the key is missing.
                        cellView.DestinationCell.Template = (System.Windows.Controls.ControlTemplate)TryFindResource("XyDataGridCellTemplate");
                        // Routed and pending changes restyle the row header. The pointer, focus
                        // and key handlers below drive selection, range selection and route
                        // toggling.
                        cellView.DestinationCell.AnyIsRoutedChanged += XyDataGridCell_OnAnyIsRoutedChanged;
                        cellView.DestinationCell.ChangePendingChanged += XyDataGridCell_OnChangePendingChanged;
                        cellView.DestinationCell.TouchDown += XyDataGridCell_OnTouchDown;
                        cellView.DestinationCell.MouseLeftButtonDown += XyDataGridCell_OnMouseLeftButtonDown;
                        cellView.DestinationCell.TouchUp += XyDataGridCell_OnTouchUp;
                        cellView.DestinationCell.TouchLeave += XyDataGridCell_OnTouchLeave;
                        cellView.DestinationCell.PreviewMouseRightButtonDown += XyDataGridCell_OnPreviewMouseRightButtonDown;
                        cellView.DestinationCell.PreviewMouseLeftButtonDown += XyDataGridCell_OnPreviewMouseLeftButtonDown;
                        cellView.DestinationCell.PreviewTouchDown += XyDataGridCell_OnPreviewTouchDown;
                        cellView.DestinationCell.PreviewMouseRightButtonUp += XyDataGridCell_OnMouseRightButtonUp;
                        cellView.DestinationCell.MouseLeftButtonUp += XyDataGridCell_OnMouseLeftButtonUp;
                        cellView.DestinationCell.IsSelectedChanged += XyDataGridCell_OnIsSelectedPropertyChanged;
                        cellView.DestinationCell.KeyDown += DataGridCell_OnKeyDown;
                        cellView.DestinationCell.MouseMove += DataGridCell_OnMouseMove;
                        cellView.DestinationCell.IsKeyboardFocusWithinChanged += TheCellOnIsKeyboardFocusWithinChanged;
                        cellView.DestinationCell.MouseLeave += TheCellOnMouseLeave;


                        // BitmapCache lets WPF render each cell to a cached bitmap, which lowers
                        // redraw cost across the 1024 cells.
                        cellView.CacheMode = new BitmapCache();

                        XYDataGrid.Children.Add(cellView);
                        Grid.SetColumn(cellView, i);
                        Grid.SetRow(cellView, j);
                    }
                }

                // XYDataGrid itself is not recreated, so removing the handler before adding it
                // keeps one TouchDown subscription across repeated DataContext changes.
                XYDataGrid.TouchDown -= XyControlGridOnTouchDown;
                XYDataGrid.TouchDown += XyControlGridOnTouchDown;

                // OnPageChanged runs for every property change on RoutingGridData, whatever the
                // property name.
                viewModel.RoutingGridData.PropertyChanged += OnPageChanged;
            }
        }

        /// <summary>
        /// Leaving any cell with the mouse clears the press flag, so a release after dragging out
        /// of a cell does not toggle routing in XyDataGridCell_OnMouseLeftButtonUp.
        /// </summary>
        private void TheCellOnMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            _anyMouseMove = false;
        }

        /// <summary>
        /// Capturing the touch to the grid's subtree keeps that touch's events inside the grid
        /// while a finger moves across its cells.
        /// </summary>
        private void XyControlGridOnTouchDown(object sender, TouchEventArgs touchEventArgs)
        {
            touchEventArgs.TouchDevice.Capture(XYDataGrid, CaptureMode.SubTree);
        }

        /// <summary>
        /// The property name is not checked. Every notification from RoutingGridData drops the cell
        /// selection and recomputes the multi-source flags and row header styles for the data now
        /// bound.
        /// </summary>
        private void OnPageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {

            DeselectActiveCell();

            UpdateMultiSourceHeaders();

            RefreshRowHeaderStyles();
        }

        /// <summary>
        /// Shared by TouchUp and MouseUp, hence the EventArgs parameter. Focusing the header raises
        /// GotFocus, where the column is actually selected; nothing happens before a view model is
        /// attached.
        /// </summary>
        private void DataGridColumnHeader_OnTouchUp(object sender, EventArgs touchEventArgs)
        {
            if (sender is MelleNorGridColumnHeader columnHeader && _viewModel != null)
            {
                columnHeader.Focus();
            }
        }

        /// <summary>
        /// Selecting a column header clears the cell selection first. It then shows the header text
        /// as a destination query subject and marks the column selected by its RelativeIndex, the
        /// absolute column rather than the on-screen slot. A header with null text is not selected.
        /// </summary>
        private void DataGridColumnHeader_OnGotFocus(object sender, EventArgs e)
        {
            if (!(sender is MelleNorGridColumnHeader columnHeader))
                return;

            if (columnHeader.DataContext is XYGridHeader columnHeaderViewModel)
            {
                DeselectActiveCell();

                string columnId = columnHeaderViewModel.HeaderText;

                var viewModel = _viewModel;
                if (viewModel != null && columnId != null)
                {
                    ShowRoutedQuerySubject(columnHeaderViewModel.HeaderText, IoStyle.Destination);
                    viewModel.SetSelectedColumn(columnHeaderViewModel.RelativeIndex, true);
                }
            }
        }

        /// <summary>
        /// Undoes the selection made on focus: the query text is cleared and the column is
        /// unselected by the same RelativeIndex.
        /// </summary>
        private void DataGridColumnHeader_OnLostFocus(object sender, EventArgs e)
        {
            if (!(sender is MelleNorGridColumnHeader columnHeader))
                return;

            if (columnHeader.DataContext is XYGridHeader columnHeaderViewModel)
            {
                _viewModel?.ClearRoutedQueryStrings();
                _viewModel?.SetSelectedColumn(columnHeaderViewModel.RelativeIndex, false);
            }
        }

        /// <summary>
        /// Moves keyboard focus away from a column header. PositionalIndex is the on-screen slot (0
        /// to 31) and RelativeIndex the absolute column. Left and Right step between neighbouring
        /// headers and page the table at either edge, and Down enters the grid. Every key is marked
        /// handled, including keys the switch ignores.
        /// </summary>
        private void ColumnHeaderOnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            var melleNorViewModel = DataContext as MelleNorViewModel;

            if ((sender as MelleNorGridColumnHeader)?.DataContext is XYGridHeader XYGridHeader)
            {
                switch (keyEventArgs.Key)
                {
                    case Key.Down:
                        {
                            if (melleNorViewModel == null)
                                break;

                            // The column slot times 32 is row 0 of that column in the column-major
                            // layout; for example, slot 3 gives child 96. MaxNumCols and
                            // MaxNumRows are equal, so either stride gives the same index.
                            int subjectIndex = XYGridHeader.PositionalIndex * MaxNumCols;

                            if (!(XYDataGrid.Children[subjectIndex] is XYDataGridCellView cellView))
                                break;

                            SelectCell(cellView.DestinationCell, true);
                            break;
                        }
                    // Case guards are tried in order. An inner header just moves left, and the
                    // first slot pages only when there are columns to its left.
                    case Key.Left when XYGridHeader.PositionalIndex > 0:
                        XYColumnHeaderGrid.Children[XYGridHeader.PositionalIndex - 1].Focus();
                        break;
                    // After paging left, the last slot (31) is read to see where the new page
                    // ends. If its column is past the old one, the old column is still on screen
                    // and keeps focus at its new slot; otherwise the last slot takes focus. For
                    // example, paging from FirstVisibleColumn 32 to 0 puts column 31 in slot 31,
                    // which is below 32, so slot 31 - 0 = 31 is focused.
                    case Key.Left when XYGridHeader.RelativeIndex > 0:
                        var columnIndex = XYGridHeader.RelativeIndex;
                        melleNorViewModel?.PageTable(PageDirection.Left);
                        if (!(XYColumnHeaderGrid.Children[31] is MelleNorGridColumnHeader columnHeader))
                            break;

                        if (!(columnHeader.DataContext is XYGridHeader headerViewModel) || melleNorViewModel == null)
                            break;

                        int index = (headerViewModel.RelativeIndex > columnIndex) ? (columnIndex - melleNorViewModel.GridProperties.FirstVisibleColumn) : headerViewModel.RelativeIndex - melleNorViewModel.GridProperties.FirstVisibleColumn;
                        XYColumnHeaderGrid.Children[index].Focus();
                        break;

                    // A header with a right neighbour moves focus to it, so only the last slot
                    // pages.
                    case Key.Right when XYColumnHeaderGrid.Children.Count > XYGridHeader.PositionalIndex + 1:
                        XYColumnHeaderGrid.Children[XYGridHeader.PositionalIndex + 1].Focus();
                        break;
                    // After paging right, slot 0 is read. If its column is below the old one, the
                    // old column is still shown and is refocused at columnId - FirstVisibleColumn;
                    // otherwise slot 0 takes focus. For example, if paging moves
                    // FirstVisibleColumn from 0 to 10, slot 0 holds column 10, which is below 31,
                    // so slot 21 is focused.
                    case Key.Right:
                        int columnId = XYGridHeader.RelativeIndex;
                        melleNorViewModel?.PageTable(PageDirection.Right);
                        if (XYColumnHeaderGrid.Children[0] is MelleNorGridColumnHeader colHeader)
                        {
                            if (colHeader.DataContext is XYGridHeader columnHeaderViewModel && melleNorViewModel != null)
                            {
                                int index2 = (columnHeaderViewModel.RelativeIndex < columnId) ? columnId - melleNorViewModel.GridProperties.FirstVisibleColumn : 0;
                                XYColumnHeaderGrid.Children[index2].Focus();
                            }
                        }
                        break;
                }
            }

            // Marking every key handled keeps arrow keys from also moving focus through WPF's
            // default keyboard navigation.
            keyEventArgs.Handled = true;
        }


        /// <summary>
        /// Used for both TouchUp and MouseUp. Focusing raises
        /// DestinationLabelDataGridCell_OnGotFocus, which does the row selection.
        /// </summary>
        private void DestinationLabelDataGridCell_OnTouchUp(object sender, RoutedEventArgs e)
        {
            if (sender is MelleNorGridRowHeader rowHeader)
                rowHeader.Focus();
        }

        /// <summary>
        /// Row header focus clears the cell selection, queries the routed domains for the row,
        /// shows the header text as a source query subject and marks the row selected. Both the
        /// query and the row selection use the cell in column 0 of the same slot, which is child
        /// PositionalIndex.
        /// </summary>
        private void DestinationLabelDataGridCell_OnGotFocus(object sender, EventArgs e)
        {
            if (!(sender is MelleNorGridRowHeader rowHeader))
                return;

            DeselectActiveCell();

            RunRoutedDomainsQuery(rowHeader);

            if (rowHeader.DataContext is XYGridHeader rowHeaderViewModel)
            {
                string rowId = rowHeaderViewModel.HeaderText;

                ShowRoutedQuerySubject(rowId, IoStyle.Source);
            }


            SetRowSelected(rowHeader, true);
        }

        /// <summary>
        /// Clears the query text and unselects the row. Nothing happens before a view model is
        /// attached.
        /// </summary>
        private void DestinationLabelDataGridCell_OnLostFocus(object sender, EventArgs e)
        {
            if (!(sender is MelleNorGridRowHeader rowHeader))
                return;

            var viewModel = _viewModel;
            if (viewModel != null)
            {
                viewModel.ClearRoutedQueryStrings();
                SetRowSelected(rowHeader, false);
            }
        }

        /// <summary>
        /// Moves between row headers in the same way as the column header handler. Up and Down step
        /// or page at the ends, Right enters the first cell of the row, and every key is marked
        /// handled.
        /// </summary>
        private void RowHeaderOnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            var melleNorViewModel = DataContext as MelleNorViewModel;

            if ((sender as MelleNorGridRowHeader)?.DataContext is XYGridHeader XYGridHeader)
            {
                switch (keyEventArgs.Key)
                {
                    case Key.Up when XYGridHeader.PositionalIndex > 0:
                        YXRowHeaderGrid.Children[XYGridHeader.PositionalIndex - 1].Focus();
                        break;
                    // At the top slot, the table pages up and the last slot (31) decides the
                    // target. If its row is past the old row, the old row is still shown and keeps
                    // focus at rowIndex - FirstVisibleRow; otherwise slot 31 takes focus. For
                    // example, paging from FirstVisibleRow 32 to 0 leaves row 31 in slot 31, which
                    // is below 32, so slot 31 is focused.
                    case Key.Up:
                        {
                            int rowIndex = XYGridHeader.RelativeIndex;
                            melleNorViewModel?.PageTable(PageDirection.Up);
                            if (!(YXRowHeaderGrid.Children[31] is MelleNorGridRowHeader rowHeader))
                                break;

                            if (!(rowHeader.DataContext is XYGridHeader rowHeaderViewModel) || melleNorViewModel == null)
                                break;

                            int index = (rowHeaderViewModel.RelativeIndex > rowIndex) ? (rowIndex - melleNorViewModel.GridProperties.FirstVisibleRow) : rowHeaderViewModel.RelativeIndex - melleNorViewModel.GridProperties.FirstVisibleRow;
                            YXRowHeaderGrid.Children[index].Focus();
                            break;
                        }
                    case Key.Down when YXRowHeaderGrid.Children.Count > XYGridHeader.PositionalIndex + 1:
                            YXRowHeaderGrid.Children[XYGridHeader.PositionalIndex + 1].Focus();
                            break;
                    // At the bottom slot, the table pages down and slot 0 decides the target. If
                    // its row is before the old row, the old row keeps focus at its new slot;
                    // otherwise slot 0 takes focus. Math.Max keeps the index from going negative.
                    // For example, if FirstVisibleRow moves from 0 to 8, slot 0 holds row 8, which
                    // is below 31, so slot 23 is focused.
                    case Key.Down:
                    {
                        int rowIndex = XYGridHeader.RelativeIndex;
                        melleNorViewModel?.PageTable(PageDirection.Down);
                            if (!(YXRowHeaderGrid.Children[0] is MelleNorGridRowHeader rowHeader))
                                break;

                            if (!(rowHeader.DataContext is XYGridHeader rowHeaderViewModel) || melleNorViewModel == null)
                                break;

                            int index = (rowHeaderViewModel.RelativeIndex < rowIndex) ? (rowIndex - melleNorViewModel.GridProperties.FirstVisibleRow) : 0;
                            index = Math.Max(index, 0);

                            YXRowHeaderGrid.Children[index].Focus();
                            break;
                    }


                    case Key.Right:
                        if (melleNorViewModel != null)
                        {
                            // Child PositionalIndex is column 0 of this row, so Right selects the
                            // row's first cell.
                            if (!(XYDataGrid.Children[XYGridHeader.PositionalIndex] is XYDataGridCellView XYDataGridCellView))
                                break;

                            SelectCell(XYDataGridCellView.DestinationCell, true);
                        }
                        break;
                }
            }

            keyEventArgs.Handled = true;
        }


        /// <summary>
        ///     Something like a left-click, which selects the cell
        /// </summary>
        private void XyDataGridCell_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            // The preview runs before XyDataGridCell_OnTouchDown raises the counter, so a count of
            // 1 here means another finger is already down on a cell. That second touch selects a
            // range from the active cell, with sync set so the active cell is toggled as well.
            var cell = sender as XyDataGridCell;
            if (cell != null)
            {
                if (_touchCounter == 1 && _activeCell != null)
                {
                    SelectRange(cell, e, true);
                }
            }
        }

        /// <summary>
        ///     Something like a left-click, which selects the cell
        /// </summary>
        private void XyDataGridCell_OnTouchDown(object sender, TouchEventArgs e)
        {
            // Only the first touch selects the cell and turns range selection on for its
            // destination; later touches only raise the count. Each touch handled here adds one to
            // _touchCounter, which only XyDataGridCell_OnTouchLeave lowers.
            var cell = sender as XyDataGridCell;

            if (cell != null)
            {
                if (_touchCounter == 0)
                {
                    SelectCell(cell, true);

                    if (cell.DataContext is MelleNorDestination destination)
                    {
                        UpdateRangeSelect(destination);
                    }
                }

                _touchCounter++;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Records that a press began on a cell, so the matching release may toggle routing. Mouse
        /// input is ignored while a touch is counted. Shift with a click selects a range from the
        /// active cell without toggling it first.
        /// </summary>
        private void XyDataGridCell_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _anyMouseMove = true;

            if (_touchCounter > 0)
            {
                return;
            }

            var cell = sender as XyDataGridCell;

            if (cell != null)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    SelectRange(cell, e);
                }
            }
        }

        /// <summary>
        /// Handling the right press in preview keeps right clicks from selecting cells or reaching
        /// other handlers.
        /// </summary>
        private void XyDataGridCell_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A plain left press selects the cell and deselects the previous one, and is skipped while
        /// a touch is counted. SelectRange marks the event handled in preview, so after a Shift
        /// range this handler is not called.
        /// </summary>
        private void XyDataGridCell_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_touchCounter > 0)
            {
                return;
            }

            var cell = sender as XyDataGridCell;
            if (cell != null)
            {
                SelectCell(cell, true);
            }
        }

        /// <summary>
        /// Ends the one-finger range preview for the touched destination, then toggles routing when
        /// the finger lifts from the active cell. After a two-finger range _activeCell is null, so
        /// no toggle follows.
        /// </summary>
        private void XyDataGridCell_OnTouchUp(object sender, TouchEventArgs e)
        {
            if (_touchCounter == 1)
                UpdateRangeSelect(_chosenTouchCell, false);

            if (_activeCell != null && _activeCell.Equals(sender))
            {
                _activeCell.Focus();
                ApplyRouting();
                _anyMouseMove = false;
            }

            e.Handled = true;
        }

        /// <summary>
        /// TouchLeave is where the counter goes down, and never below zero. Leaving with a single
        /// touch also turns range select off for the touched destination.
        /// </summary>
        private void XyDataGridCell_OnTouchLeave(object sender, TouchEventArgs e)
        {
            if (_touchCounter == 1 && _chosenTouchCell != null)
                UpdateRangeSelect(_chosenTouchCell, false);

            if (_touchCounter > 0)
                _touchCounter--;
        }

        /// <summary>
        /// Toggles the active cell only when three things hold: the release lands on it, the press
        /// began on a cell, and the mouse has not since left a cell. Handled releases do nothing,
        /// and so do releases after a range select, which cleared _activeCell.
        /// </summary>
        private void XyDataGridCell_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled || !_anyMouseMove)
            {
                return;
            }

            if (_activeCell != null && _activeCell.Equals(sender))
            {
                _activeCell.Focus();
                Keyboard.Focus(_activeCell);
                ApplyRouting();
            }
        }

        /// <summary>
        /// Handling the right release keeps it from reaching other handlers, matching the handled
        /// right press.
        /// </summary>
        private void XyDataGridCell_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// While Shift is held, mouse moves over cells are marked handled so they stop at the cell.
        /// Moves during a counted touch return first.
        /// </summary>
        private void DataGridCell_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_touchCounter > 0)
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the cell's IsSelected onto its destination and makes the view model's
        /// SelectedMelleNorDestination follow it, set to null on deselect. SelectCell deselects the
        /// previous cell before selecting the new one, so the view model ends on the new
        /// destination.
        /// </summary>
        private void XyDataGridCell_OnIsSelectedPropertyChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            var cell = sender as XyDataGridCell;
            if (cell == null)
                return;

            var destination = cell.DataContext as MelleNorDestination;
            if (destination == null)
                return;

            destination.IsSelected = cell.IsSelected;

            var viewModel = _viewModel;
            if (viewModel != null)
            {
                viewModel.SelectedMelleNorDestination = destination.IsSelected ? destination : null;

                if (destination.IsSelected)
                {
                    cell.Focus();
                    Keyboard.Focus(cell);
                }
            }
        }

        /// <summary>
        /// Restyles the row header whenever a route in the cell changes.
        /// </summary>
        private void XyDataGridCell_OnAnyIsRoutedChanged(object sender, RoutedEventArgs e)
        {
            var cell = sender as XyDataGridCell;
            if (cell == null)
                return;

            UpdateRowHeaderStyle(cell);
        }

        /// <summary>
        /// Restyles only from cells in the first visible column, so each row header is styled once
        /// as the cells load.
        /// </summary>
        private void XyDataGridCell_OnLoaded(object sender, RoutedEventArgs e)
        {
            var cell = sender as XyDataGridCell;
            if (cell == null)
                return;

            var destination = cell.DataContext as MelleNorDestination;
            if (destination == null)
                return;

            if (destination.ColumnAddress == _viewModel?.GridProperties.FirstVisibleColumn)
            {
                UpdateRowHeaderStyle(cell);
            }
        }

        /// <summary>
        /// Pending changes also decide the routed-or-pending style, so they restyle the header too.
        /// </summary>
        private void XyDataGridCell_OnChangePendingChanged(object sender, RoutedEventArgs e)
        {
            var cell = sender as XyDataGridCell;
            if (cell == null)
                return;

            UpdateRowHeaderStyle(cell);
        }

        /// <summary>
        /// Arrow keys on cells away from the page edge return without being marked handled, leaving
        /// movement inside the page to other handling. At an edge, this handler pages the table or
        /// moves focus to a header. Space toggles a selected cell, and other keys return unhandled.
        /// </summary>
        private void DataGridCell_OnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            var cell = sender as XyDataGridCell;

            if (!(DataContext is MelleNorViewModel melleNorViewModel))
                return;

          


            if (cell?.DataContext is MelleNorDestination id)
            {
                switch (keyEventArgs.Key)
                {

                    case Key.Up:

                        // Up acts only on the top visible row. With no rows above, focus goes to
                        // the column header of the same slot.
                        if (id.RowAddress - melleNorViewModel.GridProperties.FirstVisibleRow > 0)
                            return;
                        if (melleNorViewModel.GridProperties.FirstVisibleRow == 0)
                        {
                            XYColumnHeaderGrid.Children[id.ColumnAddress - melleNorViewModel.GridProperties.FirstVisibleColumn].Focus();
                        }
                        else
                        {
                            // Paging up then aims at the last row of the same column. With
                            // VisibleRows 32 and column slot 2, the index is 2 * 32 + 31 = 95. If
                            // that cell's row is past the old row, the old row is still on screen,
                            // and its cell at the new slot is chosen instead.
                            int rowId = id.RowAddress;
                            melleNorViewModel.PageTable(PageDirection.Up);

                            int index = (id.ColumnAddress - melleNorViewModel.GridProperties.FirstVisibleColumn) * melleNorViewModel.RoutingGridData.VisibleRows + melleNorViewModel.RoutingGridData.VisibleRows - 1;
                            if (index < 0)
                                return;

                            if (!(XYDataGrid.Children[index] is XYDataGridCellView XYDataGridCellView))
                                break;

                            if (!(XYDataGridCellView.DataContext is MelleNorDestination info))
                                break;

                            if (rowId < info.RowAddress)
                            {
                                int subId = (id.ColumnAddress - melleNorViewModel.GridProperties.FirstVisibleColumn) * melleNorViewModel.RoutingGridData.VisibleRows + (rowId - melleNorViewModel.GridProperties.FirstVisibleRow);
                                XYDataGridCellView = (XYDataGridCellView)XYDataGrid.Children[subId];

                            }
                            SelectCell(XYDataGridCellView.DestinationCell, true);
                        }

                        break;
                    // Down acts only on the last visible row, and only when destinations remain
                    // below. It pages down and aims at row 0 of the same column, or at the old
                    // row's new slot when that row is still shown. For example, if FirstVisibleRow
                    // moves from 0 to 8 and the old row was 31, row 0 holds row 8, which is below
                    // 31, so child slot * 32 + 23 is chosen.
                    case Key.Down:
                        if (id.RowAddress + 1 - melleNorViewModel.GridProperties.FirstVisibleRow < melleNorViewModel.RoutingGridData.VisibleRows)
                            return;

                        if (melleNorViewModel.GridProperties.FirstVisibleRow + melleNorViewModel.RoutingGridData.VisibleRows < melleNorViewModel.GridProperties.DestinationCount)
                        {
                            int rowId = id.RowAddress;
                            melleNorViewModel.PageTable(PageDirection.Down);

                            int index = (id.ColumnAddress - melleNorViewModel.GridProperties.FirstVisibleColumn) * MaxNumRows;
                            if (!(XYDataGrid.Children[index] is XYDataGridCellView XYDataGridCellView))
                                break;

                            if (!(XYDataGridCellView.DataContext is MelleNorDestination info))
                                break;

                            if (rowId > info.RowAddress)
                            {
                                int subId = (id.ColumnAddress - melleNorViewModel.GridProperties.FirstVisibleColumn) * MaxNumRows + (rowId - melleNorViewModel.GridProperties.FirstVisibleRow);
                                XYDataGridCellView = (XYDataGridCellView)XYDataGrid.Children[subId];
                            }
                            SelectCell(XYDataGridCellView.DestinationCell, true);
                        }

                        break;
                    // Left acts only in the first visible column. With no columns to the left,
                    // focus goes to the row header of the same slot; otherwise the table pages
                    // left.
                    case Key.Left:
                        if (id.ColumnAddress - melleNorViewModel.GridProperties.FirstVisibleColumn > 0)
                            return;
                        if (melleNorViewModel.GridProperties.FirstVisibleColumn == 0)
                        {
                            YXRowHeaderGrid.Children[id.RowAddress - melleNorViewModel.GridProperties.FirstVisibleRow].Focus();
                        }
                        else
                        {
                            int columnId = id.ColumnAddress;
                            melleNorViewModel.PageTable(PageDirection.Left);

                            // 31 * MaxNumRows is the start of the last column, so this is the same
                            // row in the last column of the new page. If that column is past the
                            // old one, the old column is still shown, and its cell at the new slot
                            // is selected.
                            if (!(XYDataGrid.Children[31 * MaxNumRows + (id.RowAddress - melleNorViewModel.GridProperties.FirstVisibleRow)] is XYDataGridCellView XYDataGridCellView))
                                break;

                            if (!(XYDataGridCellView.DataContext is MelleNorDestination info))
                                break;

                            if (info.ColumnAddress > columnId)
                            {
                                XYDataGridCellView = (XYDataGridCellView)XYDataGrid.Children[(columnId - melleNorViewModel.GridProperties.FirstVisibleColumn) * MaxNumRows + (id.RowAddress - melleNorViewModel.GridProperties.FirstVisibleRow)];
                            }
                            SelectCell(XYDataGridCellView.DestinationCell, true);
                        }
                        break;

                    // Right acts only in the last visible column, and pages only when
                    // FirstVisibleColumn + 32 is below DestinationCount. After paging, the child
                    // at the row slot is column 0 of the same row; if its column is before the old
                    // one, the old column's new slot is used instead.
                    case Key.Right:
                        if (melleNorViewModel.RoutingGridData.VisibleColumns > id.ColumnAddress - melleNorViewModel.GridProperties.FirstVisibleColumn + 1)
                            return;
                        if (melleNorViewModel.GridProperties.FirstVisibleColumn + MaxNumCols < melleNorViewModel.GridProperties.DestinationCount)
                        {
                            int columnId = id.ColumnAddress;
                            melleNorViewModel.PageTable(PageDirection.Right);

                            if (!(XYDataGrid.Children[id.RowAddress - melleNorViewModel.GridProperties.FirstVisibleRow] is XYDataGridCellView XYDataGridCellView))
                                break;

                            if (!(XYDataGridCellView.DataContext is MelleNorDestination info))
                                break;

                            if (info.ColumnAddress < columnId)
                            {
                                XYDataGridCellView = (XYDataGridCellView)XYDataGrid.Children[(columnId - melleNorViewModel.GridProperties.FirstVisibleColumn) * MaxNumRows + (id.RowAddress - melleNorViewModel.GridProperties.FirstVisibleRow)];
                            }
                            SelectCell(XYDataGridCellView.DestinationCell, true);
                        }
                        break;
                    

                    // Space toggles routing only on a selected cell, and is then marked handled
                    // like the edge moves.
                    case Key.Space:
                        if (cell.IsSelected)
                        {
                            (cell.DataContext as MelleNorDestination).OnToggleRequested();
                        }
                        break;

                    default:
                        return;
                }
            }

            keyEventArgs.Handled = true;
        }

        private void XyDataGrid_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            XYDataGrid.Focus();
        }

        /// <summary>
        /// Keyboard focus entering a cell, for example by Tab, selects it, so focus and selection
        /// stay on the same cell.
        /// </summary>
        private void TheCellOnIsKeyboardFocusWithinChanged(object sender,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var cell = sender as XyDataGridCell;
            if (cell != null && cell.IsKeyboardFocusWithin)
            {
                SelectCell(cell, true);
            }
        }

        private void RefreshIoButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel?.RefreshAll();
        }

        private void ClearPendingButton_OnClick(object sender, RoutedEventArgs e)
        {
            ClearPending();
        }

        private void ClearRoutesFromSourceButtonClickHandler(object sender, RoutedEventArgs e)
        {
            _viewModel?.ClearRoutesFromSourceType();
        }

        private void ClearRoutesToDestButtonClickHandler(object sender, RoutedEventArgs e)
        {
            _viewModel?.ClearRoutesToDestinationType();
        }

        private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel?.ApplyRouting();
        }

        /// <summary>
        /// One-to-one routing starts from the active cell's destination and needs both a view model
        /// and an active cell. All row headers are then restyled from the cells.
        /// </summary>
        private void OneToOneButton_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = _viewModel;
            if (viewModel == null)
                return;
            var chosenCell = GetActiveCell();
            if (chosenCell == null)
                return;

            var id = chosenCell.DataContext as MelleNorDestination;
            if (id != null)
            {
                viewModel.DoOneToOneRouting(id);
                RefreshRowHeaderStyles();
            }
        }


        /// <summary>
        /// The old menu is dropped and a new one is built on each click, so it reflects the current
        /// trees and selected domains.
        /// </summary>
        private void ContextMenuButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is PriroraButton button))
                return;

            button.ContextMenu = null;
            ShowDomainMenu(button);
        }

        /// <summary>
        /// The view model is allowed to refresh only while the control is visible.
        /// </summary>
        private void MelleNorControl_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _viewModel?.AllowRefresh(IsVisible);
        }

        /// <summary>
        /// The menu item's Tag holds the leaf domain set by PopulateMenuItem. Choosing it sets the
        /// source domain, rebuilds the grid and closes the menu, for both clicks and touches.
        /// </summary>
        private void SourceMenuItem_OnClick(object sender, EventArgs e)
        {
            var viewModel = _viewModel;
            if (viewModel == null)
                return;
            if (!(sender is System.Windows.Controls.MenuItem menuItem))
                return;

            viewModel.SourceOptions.SelectedRoutableDomain = (XyRoutableDomainsLeafViewModel) menuItem.Tag;
            viewModel.UpdateGrid();

            if (SourceTreeButton.ContextMenu != null)
            {
                SourceTreeButton.ContextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Works the same way as the source handler, but for the destination domain and its button.
        /// </summary>
        private void DestinationMenuItem_OnClick(object sender, EventArgs e)
        {
            var viewModel = _viewModel;
            if (viewModel == null)
                return;
            if (!(sender is System.Windows.Controls.MenuItem menuItem))
                return;

            viewModel.DestinationOptions.SelectedRoutableDomain = (XyRoutableDomainsLeafViewModel) menuItem.Tag;
            viewModel.UpdateGrid();
            if (DestinationTreeButton.ContextMenu != null)
            {
                DestinationTreeButton.ContextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Any key other than Shift ends a range selection before the key is handled, so that key
        /// acts on the single cell.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key != Key.LeftShift && e.Key != Key.RightShift && _rangeSelectAvailable)
            {
                UpdateRangeSelect(null, false);
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // When Shift is pressed, we want to look at every item in our XY grid.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                UpdateRangeSelect(null, true);
            }
            // We want to go back to mode only showing lines in our column when the user is editing values.
            else if (_rangeSelectAvailable)
            {
                UpdateRangeSelect(null, false);
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// On Shift release, range selection is turned off for the touched destination, or for the
        /// active cell when there is none. In the first case the method returns before
        /// base.OnKeyUp.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                // If our mouse is over an item, return to only the column being viewed.
                if (_chosenTouchCell != null)
                {
                    UpdateRangeSelect(_chosenTouchCell, false);
                    return;
                }

                UpdateRangeSelect(null, false);
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// Clears the pending routes and refreshes the row header highlighting.
        /// </summary>
        private void ClearPending()
        {
            var viewModel = _viewModel;
            if (viewModel != null)
            {
                viewModel.ClearPending();
                RefreshRowHeaderStyles();
            }
        }

        /// <summary>
        /// Selects the column or diagonal range between the active cell and the given cell.
        /// </summary>
        /// <param name="chosenTouchCell"></param>
        /// <param name="e"></param>
        /// <param name="sync"></param>
        private void SelectRange(XyDataGridCell chosenTouchCell, RoutedEventArgs e, bool sync = false)
        {
            // A range needs an active cell other than the target, and both must have destinations.
            // The same column gives a column range; otherwise the range is diagonal only when
            // column and row change by the same amount. From column 2, row 3 to column 5, row 6
            // both deltas are 3, so it is DiagonalUp; to column 5, row 4 no range is set.
            var currentSelected = _activeCell;
            if (currentSelected == null)
                return;

            if (currentSelected.Equals(chosenTouchCell))
                return;

            var fromDestination = currentSelected.DataContext as MelleNorDestination;
            if (fromDestination == null)
                return;

            var toDestination = chosenTouchCell.DataContext as MelleNorDestination;
            if (toDestination == null)
                return;

            var viewModel = _viewModel;
            if (viewModel == null)
            {
                return;
            }

            if (fromDestination.ColumnAddress == toDestination.ColumnAddress)
            {
                // With sync, the active cell is toggled before the range is set, since _activeCell
                // is cleared below and no later release will toggle it.
                if (sync)
                    ApplyRouting();
                viewModel.SetRangeSelect(MelleNorViewModel.RangeSelect.Column, fromDestination, toDestination);
            }
            else
            {
                int deltaX = toDestination.ColumnAddress - fromDestination.ColumnAddress;
                int deltaY = toDestination.RowAddress - fromDestination.RowAddress;
                if (deltaX == deltaY)
                {
                    if (sync)
                        ApplyRouting();
                    viewModel.SetRangeSelect(MelleNorViewModel.RangeSelect.DiagonalUp, fromDestination, toDestination);
                }
            }
            // Even when no range is set, the event is handled and the active cell is deselected
            // and cleared, so the matching release does not toggle routing.
            e.Handled = true;
            DeselectActiveCell();
            _activeCell = null;

         }


        /// <summary>
        /// Turns the range selection on or off for the given destination, or for the active cell when none is given.
        /// </summary>
        /// <param name="hoveredDestination"></param>
        /// <param name="rangeSelectAvailable"></param>
        private void UpdateRangeSelect(MelleNorDestination hoveredDestination = null, bool rangeSelectAvailable = true)
        {
            // The destination is the hovered one, or else the active cell's, because as binds
            // tighter than ??. The flag and _chosenTouchCell change only when a destination is
            // found: turning on stores that destination, and turning off clears it.
            var viewModel = _viewModel;
            if (viewModel == null)
                return;

            var chosenCell = GetActiveCell();
            if (hoveredDestination == null && chosenCell == null)
                return;

            MelleNorDestination destination = hoveredDestination ?? chosenCell.DataContext as MelleNorDestination;
            if (destination != null)
            {
                viewModel.SetRangeSelectAvailable(destination, rangeSelectAvailable);

                _rangeSelectAvailable = rangeSelectAvailable;


                if (rangeSelectAvailable)
                {
                    _chosenTouchCell = destination;
                }
                else
                {
                    _chosenTouchCell = null;
                }
            }
        }


        private void ShowRoutedQuerySubject(string commandName, IoStyle val)
        {
            _viewModel?.BuildRoutedQuerySubjectDisplay(commandName, val);
        }

        /// <summary>
        /// Flags each column header whose absolute column appears in the view model's list of
        /// subjects routed to several destinations. The list is copied to an array once, and
        /// nothing changes when it is null.
        /// </summary>
        private void UpdateMultiSourceHeaders()
        {
            var iterator = _viewModel?.LabelManager.IndicesOfSubjectsRoutedToMultipleDestinations?.ToArray();

            if (iterator != null)
            {
                for (int i = 0; i < MaxNumCols; i++)
                {
                    var colHeader = XYColumnHeaderGrid.Children[i] as MelleNorGridColumnHeader;

                    if (colHeader != null)
                    {
                        var colViewModel = colHeader.DataContext as XYGridHeader;

                        if (colViewModel != null)
                        {
                            colHeader.IsMultiSource = iterator.Contains(colViewModel.RelativeIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the row by the RowAddress of the row's first-column cell rather than by the
        /// header's own index.
        /// </summary>
        private void SetRowSelected(MelleNorGridRowHeader rowHeader, bool isSelected)
        {
            var viewModel = _viewModel;
            if (viewModel == null)
                return;

            if (rowHeader.DataContext is XYGridHeader XYGridHeader)
            {
                if (XYDataGrid.Children[XYGridHeader.PositionalIndex] is XYDataGridCellView cell)
                {
                    if (cell.DataContext is MelleNorDestination path)
                    {
                        viewModel.SetSelectedRow(path.RowAddress, isSelected);
                    }
                }
            }
        }


        /// <summary>
        /// Updates the highlighting of the row headers from the cells in our XY Grid.
        /// </summary>
        private void RefreshRowHeaderStyles()
        {
            // Cells are column-major, so indices below DestinationCount come from column 0 first
            // and then from later columns. Each cell restyles the header of its own row. For
            // example, with DestinationCount 40, all 32 cells of column 0 and rows 0 to 7 of
            // column 1 are used.
            var viewModel = DataContext as MelleNorViewModel;
            if (viewModel != null)
            {
                for (int i = 0; (i < XYDataGrid.Children.Count) && (i < viewModel.GridProperties.DestinationCount); i++)
                {
                    var cell = XYDataGrid.Children[i] as XYDataGridCellView;
                    if (cell != null)
                        UpdateRowHeaderStyle(cell.DestinationCell);
                }
            }
        }

        private void UpdateRowHeaderStyle(XyDataGridCell cell)
        {
            if (cell == null)
                return;

            ApplyRowHeaderStyle(cell);
        }

        /// <summary>
        /// The header is chosen by the destination's MostRecentRow. Restricted destinations get the
        /// restricted style and their routed-or-pending flag is left as it was. Otherwise the
        /// header is flagged and styled as routed-or-pending when the row has pending changes or
        /// the destination has any route.
        /// </summary>
        private void ApplyRowHeaderStyle(XyDataGridCell tempInstance)
        {
            MelleNorDestination MelleNorDestination = tempInstance?.DataContext as MelleNorDestination;

            if (MelleNorDestination == null)
                return;

            if (YXRowHeaderGrid.Children[MelleNorDestination.MostRecentRow] != null)
            {
                MelleNorGridRowHeader rowHeader = YXRowHeaderGrid.Children[MelleNorDestination.MostRecentRow] as MelleNorGridRowHeader;
                if (rowHeader == null)
                    return;
                MelleNorViewModel viewModel = _viewModel;

                if (viewModel == null)
                    return;
                if (YXRowHeaderGrid.Children.Count == 0)
                    return;

                if (MelleNorDestination.RoutingQueryResult.IsRestricted)
                {
                    rowHeader.DestinationLabel.Style = _restrictedCellStyle;
                }
                else
                {
                    bool anyPending = viewModel.AnyPendingInRow(MelleNorDestination);
                    rowHeader.DestinationRoutedOrPending =
                        anyPending || MelleNorDestination.RoutingQueryResult.AnyIsRouted;
                    rowHeader.DestinationLabel.Style = rowHeader.DestinationRoutedOrPending
                        ? _routedOrPendingCellStyle
                        : _normalCellStyle;
                }
            }
        }

        /// <summary>
        /// Toggles the active cell's destination, and does nothing without an active cell or a
        /// destination.
        /// </summary>
        private void ApplyRouting()
        {
            var chosenCell = _activeCell?.DataContext as MelleNorDestination;

            if (chosenCell != null)
            {
                chosenCell.OnToggleRequested();
            }
        }

        private XyDataGridCell GetActiveCell()
        {
            return _activeCell;
        }

        /// <summary>
        /// Deselecting first matters for XyDataGridCell_OnIsSelectedPropertyChanged, which sets
        /// SelectedMelleNorDestination to null on deselect, so the new cell's selection has to come
        /// last. Focus is given both logically and to the keyboard.
        /// </summary>
        private void SelectCell(XyDataGridCell cell, bool deselectPrevious = true)
        {
            if (deselectPrevious)
            {
                DeselectActiveCell();
            }


            _activeCell = cell;

            var activeCell = _activeCell;
            if (activeCell != null)
            {
                activeCell.Focus();
                Keyboard.Focus(activeCell);
            }

            cell.IsSelected = true;
        }

        /// <summary>
        /// Turns range selection off before deselecting but keeps _activeCell set; callers that
        /// need it gone set it to null themselves.
        /// </summary>
        private void DeselectActiveCell()
        {
            var activeCell = _activeCell;
            if (activeCell != null)
            {
                UpdateRangeSelect(null, false);
                activeCell.IsSelected = false;
            }

        }

        /// <summary>
        /// Builds one top-level item per tree root, checked when the selected domain lies anywhere
        /// below it, and fills each item recursively. The menu opens only when it has items. The
        /// clicked button decides which tree and options are used. StaysOpen keeps the menu up when
        /// clicks go outside it, and the leaf handlers close it.
        /// </summary>
        private void ShowDomainMenu(PriroraButton clickedButton)
        {
            var viewModel = _viewModel;
            if (viewModel == null)
                return;

            clickedButton.ContextMenu = new TouchContextMenu
                 {
                     PlacementTarget = clickedButton,
                     Placement = System.Windows.Controls.Primitives.PlacementMode.Right,
                     StaysOpen = true
                 };

            var tree = Equals(clickedButton, SourceTreeButton) ? viewModel.SourceTree : viewModel.DestinationTree;
            if (tree == null)
                return;

           

            NoSubjectsRoutableQueryViewModel treeOptions = Equals(clickedButton, SourceTreeButton) ? viewModel.SourceOptions: viewModel.DestinationOptions;

            foreach (XyRoutableDomainsViewModel item in tree)
            {
                TouchScrollableMenuItem menuItem = new TouchScrollableMenuItem
                {
                    Header = item.DisplayName,
                    IsChecked = item.DeepTraversalToList().Any(domain => domain.Equals(treeOptions.SelectedRoutableDomain))
                };
                // With touch handling on, lifting a finger on an item opens its submenu through
                // OpenSubMenu.
                if(ProcessUtil.ShouldHandleTouchEvents)
                    menuItem.TouchUp+= OpenSubMenu;

                PopulateMenuItem(menuItem, item.Nested, treeOptions);
                clickedButton.ContextMenu.Items.Add(menuItem);
            }

            clickedButton.ContextMenu.IsOpen = clickedButton.ContextMenu.HasItems;
        }

        /// <summary>
        /// Branches recurse and are checked when the selected domain lies below them. Leaves carry
        /// their domain in Tag, are checked when it is the selected one, and get the source or
        /// destination click handler depending on which options object was passed.
        /// </summary>
        private void PopulateMenuItem(System.Windows.Controls.MenuItem menuItem, IEnumerable<XyRoutableDomainsViewModel> nested, NoSubjectsRoutableQueryViewModel treeOptions)
        {
            foreach (XyRoutableDomainsViewModel item in nested)
            {
                TouchScrollableMenuItem subMenuItem = new TouchScrollableMenuItem {Header = item.DisplayName, Tag = item};

                if (item is XyRoutableDomainsBranchViewModel)
                {
                    PopulateMenuItem(subMenuItem, item.Nested, treeOptions);
                    var items = new TouchScrollableMenuItem[subMenuItem.Items.Count];
                    subMenuItem.Items.CopyTo(items, 0);
                    subMenuItem.IsChecked = item.DeepTraversalToList().Any(domain => domain.Equals(treeOptions.SelectedRoutableDomain));
                    if (ProcessUtil.ShouldHandleTouchEvents)
                        subMenuItem.TouchUp += OpenSubMenu;
                }
                else
                {
                    var viewModel = _viewModel;
                    if (viewModel == null)
                        return;
                    subMenuItem.IsChecked = subMenuItem.Tag.Equals(treeOptions.SelectedRoutableDomain);

                    // A reference comparison with SourceOptions picks the handler, so treeOptions
                    // has to be the view model's own options object.
                    if (treeOptions == viewModel.SourceOptions)
                    {
                        subMenuItem.Click += SourceMenuItem_OnClick;
                        if (ProcessUtil.ShouldHandleTouchEvents)
                            subMenuItem.TouchUp += SourceMenuItem_OnClick;
                    }
                    else
                    {
                        subMenuItem.Click += DestinationMenuItem_OnClick;
                        if (ProcessUtil.ShouldHandleTouchEvents)
                            subMenuItem.TouchUp += DestinationMenuItem_OnClick;

                    }


                }
                menuItem.Items.Add(subMenuItem);
            }
        }

        /// <summary>
        /// Opens the submenu only for items that have children.
        /// </summary>
        private void OpenSubMenu(object sender, EventArgs e)
        {
            if (sender is System.Windows.Controls.MenuItem && ((System.Windows.Controls.MenuItem)sender).HasItems)
                ((System.Windows.Controls.MenuItem)sender).IsSubmenuOpen = true;
        }

        /// <summary>
        /// Runs the query with the destination in column 0 at the header's slot.
        /// </summary>
        private void RunRoutedDomainsQuery(MelleNorGridRowHeader rowHeader)
        {
            var viewModel = _viewModel;
            if (viewModel == null)
                return;

            if (rowHeader.DataContext is XYGridHeader XYGridHeader)
            {
                if (XYDataGrid.Children[XYGridHeader.PositionalIndex] is XYDataGridCellView cell)
                {
                    if (cell.DataContext is MelleNorDestination info)
                    {
                        viewModel.RunRoutedDomainsQuery(info);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes only once: while _viewModel is set, further calls do nothing, which is why
        /// OnDataContextChanged detaches first.
        /// </summary>
        private void AttachViewModel()
        {
            if (DataContext is MelleNorViewModel viewModel && _viewModel == null)
            {
                viewModel.LabelManager.RouteChanged += OnRouteChanged;
                viewModel.DestinationOptions.SelectedRoutableDomainChanged += SelectedDomainChangedHandler;
                viewModel.SourceOptions.SelectedRoutableDomainChanged += SelectedDomainChangedHandler;

                _viewModel = viewModel;
            }
        }

        /// <summary>
        /// Removes the same three subscriptions made in AttachViewModel and forgets the view model.
        /// </summary>
        private void DetachViewModel()
        {
            if (_viewModel != null)
            {
                _viewModel.LabelManager.RouteChanged -= OnRouteChanged;
                _viewModel.DestinationOptions.SelectedRoutableDomainChanged -= SelectedDomainChangedHandler;
                _viewModel.SourceOptions.SelectedRoutableDomainChanged -= SelectedDomainChangedHandler;

                _viewModel = null;
            }
        }

        /// <summary>
        /// Relabels the clear buttons with the selected source and destination names, and falls
        /// back to generic text when nothing is selected.
        /// </summary>
        private void SelectedDomainChangedHandler(object sender, EventArgs e)
        {
            string source = _viewModel.SourceOptions?.SelectedRoutableDomain?.ExtendedDisplayName;
            ClearSourceButton.Content = source == null ? "Clear Routes From Source" : "Clear All Routes From\n" + source;

            string dest = _viewModel.DestinationOptions?.SelectedRoutableDomain?.ExtendedDisplayName;
            ClearDestButton.Content = dest == null ? "Clear Routes To Destination" : "Clear All Routes To\n" + dest;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            AttachViewModel();
        }

        /// <summary>
        /// Route changes only update the multi-source header flags here.
        /// </summary>
        private void OnRouteChanged(object sender, EventArgs e)
        {
            UpdateMultiSourceHeaders();
        }

        #region Private Members

        /// <summary>
        /// Destination under range select: set when range select is turned on and cleared when it
        /// is turned off.
        /// </summary>
        private MelleNorDestination _chosenTouchCell;
        private bool _rangeSelectAvailable;
        /// <summary>
        /// The view model whose events are subscribed. Several handlers read DataContext directly
        /// instead.
        /// </summary>
        private MelleNorViewModel _viewModel;
        /// <summary>
        /// The cell that is currently selected and focused; SelectRange clears it.
        /// </summary>
        private XyDataGridCell _activeCell;
        /// <summary>
        /// Touches now down on cells: raised in TouchDown and lowered in TouchLeave. While it is
        /// above zero, the mouse handlers skip their work.
        /// </summary>
        private int _touchCounter;
        /// <summary>
        /// Set by a left press on a cell and cleared on mouse leave or touch up; it gates the
        /// toggle on left release.
        /// </summary>
        private bool _anyMouseMove;

        /// <summary>
        /// Looked up in the constructor; any of the three may be null.
        /// </summary>
        private readonly Style _routedOrPendingCellStyle;
        private readonly Style _normalCellStyle;
        private readonly Style _restrictedCellStyle;

        #endregion
    }
}
