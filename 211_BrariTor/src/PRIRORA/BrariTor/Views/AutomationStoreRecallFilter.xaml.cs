using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.WpfCustomControls;
using PRIRORA.UtilsLib;

namespace PRIRORA.BrariTor.Views
{
    public partial class AutomationStoreRecallFilter
    {
        /// <summary>
        /// Turns a touch gesture on a cell into either a drag scroll with momentum or a tap. One
        /// instance is shared by the main grid and the details grids, so its state always describes
        /// the current gesture only.
        /// </summary>
        private class TouchScrollHandler
        {
            /// <summary>
            /// 50 ms between momentum steps, so about twenty steps per second while the timer runs.
            /// </summary>
            private static readonly TimeSpan ScrollTimerInterval = TimeSpan.FromMilliseconds(50);

            private const double ScrollMultiplier = 0.6666666666666666;

            private const double PixelsPerVelocityIncrement = 40.0;

            private readonly DispatcherTimer _scrollTimer = new DispatcherTimer();

            private readonly AutomationStoreRecallFilter _filter;

            private ScrollViewer _scrollViewerList;

            private ScrollViewer _scrollViewerDetails;

            /// <summary>
            /// Becomes true once a move in this gesture passes the 40 unit start threshold, and is
            /// cleared on touch down and touch up.
            /// </summary>
            private bool _isScrolling;

            private bool _isVerticalScrolling;

            /// <summary>
            /// Set when a move actually scrolled, so the following touch up counts as the end of a
            /// drag, not a tap.
            /// </summary>
            private bool _isCancelled;

            /// <summary>
            /// Records whether the gesture began in the details grid, which fixes the ScrollViewer
            /// used until the next touch down.
            /// </summary>
            private bool _scrollingDetails;

            /// <summary>
            /// Reference point for the next move's delta; it is moved forward only when a move
            /// produces a nonzero step.
            /// </summary>
            private TouchPoint _lastTouch;

            /// <summary>
            /// Signed momentum from the last scrolling move, decayed by the timer after release.
            /// </summary>
            private int _scrollDelta;

            private ScrollViewer CurrentScrollViewer { get { return _scrollingDetails ? _scrollViewerDetails : _scrollViewerList; } }

            public TouchScrollHandler(AutomationStoreRecallFilter filter)
            {
                _filter = filter;
                _scrollTimer.Interval = ScrollTimerInterval;
                _scrollTimer.Tick += ScrollTimer_Tick;
            }

            public void SetListScrollViewer(ScrollViewer scrollViewer)
            {
                _scrollViewerList = scrollViewer;
            }

            public void SetDetailsScrollViewer(ScrollViewer scrollViewer)
            {
                _scrollViewerDetails = scrollViewer;
            }

            /// <summary>
            /// A cell counts as a details cell when its nearest ScrollViewer ancestor is the one
            /// registered for the details grid. A cell with no ScrollViewer ancestor is logged and
            /// counts as a list cell, unless no details viewer has been registered either, in which
            /// case null equals null and it counts as a details cell.
            /// </summary>
            private bool IsDetailsCell(DataGridCell cell)
            {
                ScrollViewer scrollViewer = FindVisualParent<ScrollViewer>(cell);
                if (scrollViewer == null)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "Null ScrollViewer");
                }
                return scrollViewer == _scrollViewerDetails;
            }

            /// <summary>
            /// Momentum step that runs after a drag is released. Each tick shrinks the delta to
            /// about two thirds, truncating toward zero, and then scrolls by the new value. For
            /// example, 8 becomes 5 and then 3, and so on, until it truncates to zero and the timer
            /// stops itself.
            /// </summary>
            private void ScrollTimer_Tick(object sender, EventArgs e)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutomationStoreRecallFilter.ScrollTimer");
                    var scrollViewer = CurrentScrollViewer;
                    if (scrollViewer == null)
                    {
                        return;
                    }
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "ScrollTimer_Tick: m_scrollingDetails {0}", this._scrollingDetails);
                    this._scrollDelta = (int)(this._scrollDelta * 0.6666666666666666);
                    if (this._scrollDelta == 0)
                    {
                        this._scrollTimer.Stop();
                        return;
                    }
                    // Nothing is scrolled while no list viewer is registered, even when the
                    // details viewer is the current one.
                    if (this._scrollViewerList != null)
                    {
                        // The axis is the one chosen by the last scrolling move. The delta is
                        // subtracted so that content keeps moving in the direction the finger
                        // moved.
                        if (this._isVerticalScrolling)
                        {
                            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (double) this._scrollDelta);
                            return;
                        }
                        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - (double) this._scrollDelta);
                    }
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }

            /// <summary>
            /// Starts a gesture. It records which grid the touch is in, selects the touched row and
            /// resets the drag state so that a fresh tap or drag can be told apart.
            /// </summary>
            public void HandleTouchDownOnCell(DataGridCell cell, TouchEventArgs e)
            {
                this._scrollingDetails = this.IsDetailsCell(cell);
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "HandleTouchDownOnCell: m_scrollingDetails {0}", _scrollingDetails);
                // FindVisualParent starts at the cell itself and walks up, so this is the row that
                // directly holds the cell.
                DataGridRow dataGridRow = AutomationStoreRecallFilter.FindVisualParent<DataGridRow>(cell);
                if (dataGridRow != null)
                {
                    // For a cell in a nested details grid, this is the main grid row that hosts
                    // that grid. It is selected too, so the details and their owning row stay
                    // selected together. For a main grid cell the outer lookup usually finds no
                    // row and nothing changes.
                    DataGridRow dataGridRow2 = AutomationStoreRecallFilter.FindVisualParent<DataGridRow>(AutomationStoreRecallFilter.FindVisualParent<DataGrid>(cell));
                    if (dataGridRow2 != null && !dataGridRow2.IsSelected)
                    {
                        dataGridRow2.IsSelected = true;
                    }
                    if (!dataGridRow.IsSelected)
                    {
                        dataGridRow.IsSelected = true;
                    }
                }
                // Every column except View has the touch marked handled, so only the View cell's
                // content still sees the touch routed on.
                if (!cell.Column.Header.Equals("View"))
                {
                    e.Handled = true;
                }
                // Stopping the timer halts any momentum still running when the finger comes down
                // again.
                this._isScrolling = false;
                this._lastTouch = e.GetTouchPoint(Application.Current.MainWindow);
                this._isCancelled = false;
                this._scrollTimer.Stop();
            }

            /// <summary>
            /// Ends a gesture. If no move scrolled, the touch is a tap and the cell toggles. After
            /// a drag the event is marked handled and nothing toggles.
            /// </summary>
            public void HandleTouchUpOnCell(DataGridCell cell, TouchEventArgs e)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "HandleTouchUpOnCell: m_scrollingDetails {0}", this._scrollingDetails);
                this._isScrolling = false;
                if (this._isCancelled)
                {
                    e.Handled = true;
                    this._isCancelled = false;
                    // Momentum only starts when the last step was larger than one unit. A drag
                    // that ended slowly just stops.
                    if (Math.Abs(this._scrollDelta) > 1)
                    {
                        this._scrollTimer.Start();
                        return;
                    }
                }
                else
                {
                    this._filter.ToggleCellFromTouch(cell);
                }
            }

            /// <summary>
            /// Moves over a cell in the other grid are ignored, so a drag that starts in the
            /// details grid keeps scrolling only that grid, and the reverse.
            /// </summary>
            public void HandleTouchMoveOnCell(DataGridCell cell, TouchEventArgs e)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "HandleTouchMoveOnCell: m_scrollingDetails {0}", this._scrollingDetails);
                if (cell == null || this.IsDetailsCell(cell) == this._scrollingDetails)
                {
                    this.Scroll(e.GetTouchPoint(Application.Current.MainWindow));
                    e.Handled = true;
                }
            }

            /// <summary>
            /// Scrolls by the finger's movement since _lastTouch, along whichever axis moved more.
            /// Vertical movement is scaled down by 40 before it is applied, and horizontal movement
            /// is applied as it is.
            /// </summary>
            private void Scroll(TouchPoint touch)
            {
                ScrollViewer currentScrollViewer = this.CurrentScrollViewer;
                if (currentScrollViewer == null)
                {
                    return;
                }
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Scroll: m_scrollingDetails {0}", this._scrollingDetails);
                Vector vector;
                // If _lastTouch is unset, the move only sets the reference and the zero vector
                // makes no step.
                if (this._lastTouch != null)
                {
                    vector = touch.Position - this._lastTouch.Position;
                }
                else
                {
                    this._lastTouch = touch;
                    vector = new Vector(0.0, 0.0);
                }
                // Ties go to horizontal, because the vertical axis needs strictly larger movement.
                this._isVerticalScrolling = (Math.Abs(vector.Y) > Math.Abs(vector.X));
                double scroll = this._isVerticalScrolling ? vector.Y : vector.X;
                // No step is taken until the finger has moved more than 40 units along the chosen
                // axis. Small jitter during a tap therefore never scrolls or cancels the tap.
                if (!this._isScrolling)
                {
                    if (Math.Abs(scroll) <= 40.0)
                    {
                        return;
                    }
                    this._isScrolling = true;
                }
                // Example: a vertical move of 100 gives a scroll of 2.5, which floors to 2 and
                // gives a momentum delta of 2*4 = 8. A horizontal move of 50 stays 50 and gives a
                // delta of 200.
                if (this._isVerticalScrolling)
                {
                    scroll /= 40.0;
                }
                this._scrollDelta = Math.Sign(scroll) * (int)Math.Floor(Math.Abs(scroll)) * 4;
                // A vertical move under 40 units floors to zero. Then _lastTouch stays where it
                // was, so small moves add up until they reach a full step.
                if (this._scrollDelta != 0)
                {
                    this._lastTouch = touch;
                    if (this._isVerticalScrolling)
                    {
                        currentScrollViewer.ScrollToVerticalOffset(currentScrollViewer.VerticalOffset - scroll);
                    }
                    else
                    {
                        currentScrollViewer.ScrollToHorizontalOffset(currentScrollViewer.HorizontalOffset - scroll);
                    }
                    // Only a move that scrolled marks the gesture as a drag, so that the touch up
                    // does not toggle the cell.
                    this._isCancelled = true;
                }
            }
        }

        /// <summary>
        /// Header content for the Type column. It carries whether the grid is in store mode and
        /// whether the data context is the global filter, for the type header style to read.
        /// </summary>
        internal class TypeColumnHeader : DependencyObject
        {
            public bool StoreMode { get; private set; }

            public bool Global { get; private set; }
            public TypeColumnHeader(bool storeMode, bool global)
            {
                this.StoreMode = storeMode;
                this.Global = global;
            }
        }

        /// <summary>
        /// Template column for the cell-data and View columns. It binds each cell's content to the
        /// property named in ColumnName and wires every generated cell to the filter's touch
        /// handlers.
        /// </summary>
        private class CellDataColumn : DataGridTemplateColumn
        {
            public string ColumnName { get; set; }

            public object Tag { get; set; }

            public AutomationStoreRecallFilter Filter { get; set; }

            /// <summary>
            /// The cell is tagged with the column's Tag, which holds the view type for cell-data
            /// columns. Loaded is removed before it is added, so a cell that is regenerated for
            /// this column does not run the handler twice.
            /// </summary>
            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                if (cell != null)
                {
                    cell.Tag = Tag;
                    cell.Loaded -= Cell_Loaded;
                    cell.Loaded += Cell_Loaded;
                }
                var presenter = (ContentPresenter)base.GenerateElement(cell, dataItem);
                if (presenter != null)
                {
                    // The template's content is the row item's property named ColumnName, so the
                    // template sees that property's value rather than the whole row.
                    BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, new Binding(ColumnName));
                }
                return presenter;
            }

            /// <summary>
            /// Subscribes the cell's preview touch events to the filter and unsubscribes them on
            /// Unloaded, so recycled or unloaded cells stop sending touches. For the View column it
            /// copies the cell's string content onto the row's Tag, where RowButton_OnClick reads
            /// it to choose which row to expand.
            /// </summary>
            private void Cell_Loaded(object sender, RoutedEventArgs e)
            {
                var cell = sender as DataGridCell;
                cell.PreviewTouchDown += Filter.DataGridCell_PreviewTouchDown;
                cell.PreviewTouchMove += Filter.DataGridCell_PreviewTouchMove;
                cell.PreviewTouchUp += Filter.DataGridCell_PreviewTouchUp;
                cell.Unloaded += Cell_Unloaded;
                // cell.Content is the ContentPresenter from GenerateElement, whose bound Content
                // is the View property's string, so the cast yields that string or null.
                if (cell.Column.Header.Equals("View"))
                {
                    var row = AutomationStoreRecallFilter.FindVisualParent<DataGridRow>(cell);
                    if (row != null && cell.Content != null)
                    {
                        row.Tag = ((ContentPresenter) cell.Content).Content as string;
                    }
                }
            }

            private void Cell_Unloaded(object sender, RoutedEventArgs e)
            {
                (sender as DataGridCell).PreviewTouchDown -= Filter.DataGridCell_PreviewTouchDown;
                (sender as DataGridCell).PreviewTouchMove -= Filter.DataGridCell_PreviewTouchMove;
                (sender as DataGridCell).PreviewTouchUp -= Filter.DataGridCell_PreviewTouchUp;
                (sender as DataGridCell).Unloaded -= Cell_Unloaded;
            }
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AutomationStoreRecallFilter");

        /// <summary>
        /// Changing this restyles the Edit column header at once, switching between the clickable
        /// and the disabled style.
        /// </summary>
        public static readonly DependencyProperty EditEnabledProperty = DependencyProperty.Register("EditEnabled", typeof(bool), typeof(AutomationStoreRecallFilter), new FrameworkPropertyMetadata(false, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            ((AutomationStoreRecallFilter)s).UpdateEditHeaderStyle();
        }));
        
        public static readonly DependencyProperty FilterIsActiveProperty = DependencyProperty.Register("FilterIsActive", typeof(bool), typeof(AutomationStoreRecallFilter), new FrameworkPropertyMetadata(false));
        
        /// <summary>
        /// Changing this sets _viewType. Templates are picked from _viewType only when
        /// LoadResources runs during Loaded.
        /// </summary>
        public static readonly DependencyProperty ShowStoreFilterProperty = DependencyProperty.Register("ShowStoreFilter", typeof(bool), typeof(AutomationStoreRecallFilter), new FrameworkPropertyMetadata(false, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            ((AutomationStoreRecallFilter)s).UpdateViewType();
        }));
        
        /// <summary>
        /// Bound in the Loaded handler to the view model's EditIsSelected, and every change is
        /// copied into EditFilterIsSelected.
        /// </summary>
        public static readonly DependencyProperty EditIsSelectedProperty = DependencyProperty.Register("EditIsSelected", typeof(bool), typeof(AutomationStoreRecallFilter), new PropertyMetadata(delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            ((AutomationStoreRecallFilter)s).UpdateEditFilterIsSelected();
        }));
        
        public static readonly DependencyProperty EditFilterIsSelectedProperty = DependencyProperty.Register("EditFilterIsSelected", typeof(bool), typeof(AutomationStoreRecallFilter));
        
        /// <summary>
        /// Each change is passed on to the view model, so a DataContext must already be set when
        /// this property changes.
        /// </summary>
        public static readonly DependencyProperty FilterUpdateModeProperty = DependencyProperty.Register("FilterUpdateMode", typeof(FilterUpdateMode), typeof(AutomationStoreRecallFilter), new FrameworkPropertyMetadata(FilterUpdateMode.FilterUpdateImmediate, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            ((AutomationStoreRecallFilter)s).UpdateFilterUpdateMode();
        }));

        private readonly TouchScrollHandler _touchScrollHandler;

        private DataGrid _detailsDataGrid;

        private DataGridColumn _editColumn;

        /// <summary>
        /// Last non-negative selection of the main grid, used to restore the selection when it is
        /// cleared. It starts at 0.
        /// </summary>
        private int _selectedIndex;

        private DataTemplate _cellTemplate;

        private DataTemplate viewCellTemplate;

        private DataTemplate viewTypeCellTemplate;

        private Style headerStyle;

        private Style disabledHeaderStyle;

        private Style typeColumnHeaderStyle;
        
        /// <summary>
        /// Chooses the cell template and is passed to every toggle and edit call on the view model,
        /// so store and recall edits stay apart.
        /// </summary>
        private AutomationStoreRecallFilterViewModelBase.FilterType _viewType = AutomationStoreRecallFilterViewModelBase.FilterType.RecallFilter;

        private AutomationStoreRecallFilterViewModelBase ViewModel => DataContext as AutomationStoreRecallFilterViewModelBase;

        /// <summary>
        /// True only when the DataContext is the single global filter view model instance.
        /// </summary>
        private bool IsGlobal => AutomationGlobalFilterViewModel.Instance.Equals(DataContext);

        public AutomationStoreRecallFilter()
        {
            InitializeComponent();
            _touchScrollHandler = new TouchScrollHandler(this);
        }

        /// <summary>
        /// Does nothing until the Edit column has been generated. SetEditColumn applies the same
        /// rule when it arrives.
        /// </summary>
        private void UpdateEditHeaderStyle()
        {
            if (_editColumn != null)
            {
                _editColumn.HeaderStyle = EditEnabled ? headerStyle : disabledHeaderStyle;
            }
        }

        public bool EditEnabled
        {
            get
            {
                return (bool) GetValue(EditEnabledProperty);
            }
            set
            {
                SetValue(EditEnabledProperty, value);
            }
        }

        public bool FilterIsActive
        {
            get
            {
                return (bool) GetValue(FilterIsActiveProperty);
            }
            set
            {
                SetValue(FilterIsActiveProperty, value);
            }
        }

        /// <summary>
        /// Only the field changes here. Columns and templates that already exist are not rebuilt.
        /// </summary>
        private void UpdateViewType()
        {
            _viewType = ShowStoreFilter
				? AutomationStoreRecallFilterViewModelBase.FilterType.StoreFilter 
				: AutomationStoreRecallFilterViewModelBase.FilterType.RecallFilter;
        }

        public bool ShowStoreFilter
        {
            get
            {
                return (bool)GetValue(ShowStoreFilterProperty);
            }
            set
            {
                SetValue(ShowStoreFilterProperty, value);
            }
        }

        /// <summary>
        /// Mirrors EditIsSelected into EditFilterIsSelected, which has no change callback of its
        /// own.
        /// </summary>
        private void UpdateEditFilterIsSelected()
        {
            EditFilterIsSelected = EditIsSelected;
        }

        public bool EditIsSelected
        {
            get
            {
                return (bool)GetValue(EditIsSelectedProperty);
            }
            set
            {
                SetValue(EditIsSelectedProperty, value);
            }
        }

        public bool EditFilterIsSelected
        {
            get
            {
                return (bool)GetValue(EditFilterIsSelectedProperty);
            }
            set
            {
                SetValue(EditFilterIsSelectedProperty, value);
            }
        }

        /// <summary>
        /// Copies the current FilterUpdateMode into the view model. With no view model DataContext
        /// this would throw a null reference.
        /// </summary>
        private void UpdateFilterUpdateMode()
        {
            ViewModel.FilterUpdateMode = FilterUpdateMode;
        }

        public FilterUpdateMode FilterUpdateMode
        {
            get
            {
                return (FilterUpdateMode)GetValue(FilterUpdateModeProperty);
            }
            set
            {
                SetValue(FilterUpdateModeProperty, value);
            }
        }

        /// <summary>
        /// Skipped in the designer, where no view model exists.
        /// </summary>
        private void AutomationFilter_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // The binding source is the DataContext at load time, so a DataContext set later is
            // not followed by this binding.
            SetBinding(EditIsSelectedProperty, new Binding
            {
                Source = this.ViewModel,
                Path = new PropertyPath("EditIsSelected", new object[0])
            });
            LoadResources();
        }

        /// <summary>
        /// Picks the cell-data template for the current view type and loads the header styles and
        /// the View and Type templates. The column generation handlers read these fields, so this
        /// must have run before they build columns.
        /// </summary>
        private void LoadResources()
        {
            switch (_viewType)
            {
                case AutomationStoreRecallFilterViewModelBase.FilterType.StoreFilter:
                    _cellTemplate = (DataTemplate) FindResource("StoreCellDataTemplate");
                    break;
                case AutomationStoreRecallFilterViewModelBase.FilterType.RecallFilter:
                    _cellTemplate = (DataTemplate) FindResource("RecallCellDataTemplate");
                    break;
                // Only the two known filter types have a template, and any other value throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            headerStyle = (Style)FindResource("ClickableDataGridColumnHeaderStyle");
            disabledHeaderStyle = (Style)FindResource("AutoFilterDataGridColumnDisabledHeaderStyle");
            typeColumnHeaderStyle = (Style) FindResource("TypeAutoFilterDataGridColumnHeaderStyle");
            viewCellTemplate = (DataTemplate) FindResource("StoreRecallViewCellDataTemplate");
            viewTypeCellTemplate = (DataTemplate) FindResource("StoreRecallTypeCellDataTemplate");
        }

        /// <summary>
        /// Builds the main grid's columns. Cell-data properties get the template column, and the
        /// one whose header is Edit is kept so that its header style can follow EditEnabled. String
        /// properties go to HandleStringColumn, and an int named Alternation is hidden. Any other
        /// property keeps the default generated column.
        /// </summary>
        private void MainDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyType == typeof (AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData))
            {
                DataGridColumn dataGridColumn = this.CreateCellDataColumn(e);
                // The header is the property name, so this matches only a cell-data property named
                // Edit.
                if (dataGridColumn.Header.Equals("Edit"))
                {
                    SetEditColumn(dataGridColumn);
                    return;
                }
            }
            else
            {
                if (e.PropertyType == typeof (string))
                {
                    this.HandleStringColumn(e);
                    return;
                }
                if (e.PropertyType == typeof (int) && e.PropertyName == "Alternation")
                {
                    e.Column.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Same rules as for the main grid, except that no Edit column is tracked, so the details
        /// headers never change style with EditEnabled.
        /// </summary>
        private void DetailsDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyType == typeof(AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData))
            {
                this.CreateCellDataColumn(e);
                return;
            }
            if (e.PropertyType == typeof(string))
            {
                this.HandleStringColumn(e);
                return;
            }
            if (e.PropertyType == typeof(int) && e.PropertyName == "Alternation")
            {
                e.Column.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Replaces the generated column with a CellDataColumn bound to the property's name. The
        /// header style is only set when one is given, so null leaves the grid's default.
        /// </summary>
        private CellDataColumn CreateColumn(DataGridAutoGeneratingColumnEventArgs e, DataTemplate cellTemplate, object header, Style headerStyle = null)
        {
            var cellDataColumn = new CellDataColumn
                                     {
                                          ColumnName = e.PropertyName,
                                          Filter = this,
                                          CellTemplate = cellTemplate,
                                          Header = header
                                     };
            if (headerStyle != null)
            {
                cellDataColumn.HeaderStyle = headerStyle;
            }
            e.Column = cellDataColumn;
            return cellDataColumn;
        }

        /// <summary>
        /// The column Tag carries the view type, and GenerateElement copies it onto each cell.
        /// </summary>
        private DataGridColumn CreateCellDataColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            CellDataColumn cellDataColumn = this.CreateColumn(e, this._cellTemplate, e.PropertyName, null);
            cellDataColumn.Tag = _viewType;
            DataGridColumn result = cellDataColumn;
            return result;
        }

        /// <summary>
        /// View and Type get template columns, RegularType is hidden, and any other string property
        /// keeps its default text column.
        /// </summary>
        private void HandleStringColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "View":
                    this.CreateColumn(e, viewCellTemplate, e.PropertyName, null);
                    break;
                case "Type":
                    // The header object captures ShowStoreFilter and IsGlobal at generation time,
                    // so later changes do not reach it.
                    var typeHeader = new TypeColumnHeader(ShowStoreFilter, IsGlobal);
                    this.CreateColumn(e, this.viewTypeCellTemplate, typeHeader, this.typeColumnHeaderStyle);
                    break;
                case "RegularType":
                    e.Column.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Keeps the Edit column so that UpdateEditHeaderStyle can restyle it later, and applies
        /// the current EditEnabled style at once.
        /// </summary>
        private void SetEditColumn(DataGridColumn column)
        {
            _editColumn = column;
            _editColumn.HeaderStyle = EditEnabled ? headerStyle : disabledHeaderStyle;
        }

        /// <summary>
        /// Registers the main grid's ScrollViewer with the touch handler. The grid template must
        /// have a Decorator as its first visual child, with the ScrollViewer as that Decorator's
        /// child.
        /// </summary>
        private void MainDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (VisualTreeHelper.GetChildrenCount(mainDataGrid) > 0)
            {
                var scrollViewer = (VisualTreeHelper.GetChild(mainDataGrid, 0) as Decorator).Child as ScrollViewer;
                _touchScrollHandler.SetListScrollViewer(scrollViewer);
            }
        }

        /// <summary>
        /// Every details grid that loads replaces the stored grid and the details ScrollViewer, so
        /// the most recently loaded one is used for touch scrolling and for clearing its selection.
        /// </summary>
        private void DetailsDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as DataGrid;
            if (VisualTreeHelper.GetChildrenCount(grid) > 0)
            {
                _detailsDataGrid = grid;
                var scrollViewer = (VisualTreeHelper.GetChild(_detailsDataGrid, 0) as Decorator).Child as ScrollViewer;
                _touchScrollHandler.SetDetailsScrollViewer(scrollViewer);
            }
        }

        private void DataGridCell_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "DataGridCell_PreviewTouchDown");
                _touchScrollHandler.HandleTouchDownOnCell(cell, e);
            }
        }

        private void DataGridCell_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "DataGridCell_PreviewTouchUp");
                _touchScrollHandler.HandleTouchUpOnCell(cell, e);
            }
        }

        private void DataGridCell_PreviewTouchMove(object sender, TouchEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "DataGridCell_PreviewTouchMove");
                _touchScrollHandler.HandleTouchMoveOnCell(cell, e);
            }
        }

        private void CheckBoxRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as Rectangle;
            if (cell != null)
            {
                ToggleCell(cell.DataContext as AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData);
            }
        }

        /// <summary>
        /// Null data is ignored, and a toggle happens only while EditEnabled is true. The view type
        /// tells the data which filter it belongs to.
        /// </summary>
        internal void ToggleCell(AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData data)
        {
            if (data == null)
            {
                return;
            }
            if (EditEnabled)
            {
                data.Toggle(this._viewType);
            }
        }

        // This function is defined as internal for use in WPF touchUp event handling
        internal void ToggleCellFromTouch(DataGridCell cell)
        {
            // Toggles the data of the first Rectangle found depth first under the cell, the same
            // element that mouse clicks go through in CheckBoxRectangle_MouseLeftButtonUp.
            var rectangleUsed = FindVisualChild<Rectangle>(cell);
            if (rectangleUsed != null)
            {
                ToggleCell(rectangleUsed.DataContext as AutomationStoreRecallFilterViewModelBase.StoreRecallFilterCellData);
            }
        }

        /// <summary>
        /// The button's cell and row are found by walking up the visual tree. The row's Tag is the
        /// View string stored in Cell_Loaded, and it names the row to show in detail.
        /// </summary>
        private void RowButton_OnClick(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;
            if (button != null)
            {
                var cell = FindVisualParent<DataGridCell>(button);
                var row = FindVisualParent<DataGridRow>(cell);
                // This is the expand row button control so only do it when we are expanding a row.
                if (row != null && cell.Content != null)
                {
                    ViewModel.SetDetailedRow(row.Tag as string);
                }
            }
        }

        /// <summary>
        /// Runs only while the filter is active, editing is enabled and the control is visible. The
        /// edit kind comes from the Name of the element that raised the event.
        /// </summary>
        public void OnEdit(object sender, RoutedEventArgs e)
        {
            if (FilterIsActive && EditEnabled && IsVisible)
            {
                var element = (FrameworkElement)e.OriginalSource;
                AutomationStoreRecallFilterViewModelBase.EditType editType;
                // Contains is case-sensitive, so a name such as ResetButton does not match Set. A
                // name that contains both Set and Reset is still treated as Set because it is
                // checked first. Names with none of the three words are logged and nothing is
                // sent.
                if (element.Name.Contains("Set"))
                {
                    editType = AutomationStoreRecallFilterViewModelBase.EditType.Set;
                }
                else if (element.Name.Contains("Reset"))
                {
                    editType = AutomationStoreRecallFilterViewModelBase.EditType.Reset;
                }
                else if (element.Name.Contains("Toggle"))
                {
                    editType = AutomationStoreRecallFilterViewModelBase.EditType.Toggle;
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "Unsupported edit " + element.Name );
                    return;
                }
                ViewModel.SendEdit(_viewType, editType);
            }
        }

        /// <summary>
        /// Headers are hidden while the main grid is not visible. When it becomes visible the view
        /// model refreshes the edit selection for the current view type.
        /// </summary>
        private void MainDataGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                mainDataGrid.HeadersVisibility = mainDataGrid.IsVisible ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.None;
                if (mainDataGrid.IsVisible)
                {
                    ViewModel.RefreshEditIsSelected(_viewType);
                }
            }
        }

        /// <summary>
        /// Refreshes the edit selection whenever a row's details element is visible after a details
        /// visibility change.
        /// </summary>
        private void MainDataGrid_RowDetailsVisibilityChanged(object sender, DataGridRowDetailsEventArgs e)
        {
            if (e.DetailsElement != null && e.DetailsElement.IsVisible)
            {
                ViewModel.RefreshEditIsSelected(_viewType);
            }
        }

        /// <summary>
        /// A new main selection clears any selection in a visible details grid. The main grid also
        /// keeps a selected row: if the selection is cleared, the last index is restored. Setting
        /// SelectedIndex raises this event again, and that second call records the index.
        /// </summary>
        private void MainDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_detailsDataGrid != null && _detailsDataGrid.IsVisible)
            {
                _detailsDataGrid.UnselectAll();
            }
            if (mainDataGrid.SelectedIndex < 0)
            {
                mainDataGrid.SelectedIndex = _selectedIndex;
            }
            else
            {
                _selectedIndex = mainDataGrid.SelectedIndex;
            }
        }

        /// <summary>
        /// Only the header whose content is Edit toggles edit for all rows. Other headers do
        /// nothing here.
        /// </summary>
        private void ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            var columnHeader = sender as DataGridColumnHeader;
            if (columnHeader != null && columnHeader.Content.Equals("Edit"))
            {
                ViewModel.ToggleAllRowsEdit(_viewType);
            }
        }

        private void RowHeaderRectangle_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            var rectangle = sender as Rectangle;
            HandleRowHeaderClick(rectangle);
        }

        private void RowHeaderRectangle_PreviewTouchUp(object sender, RoutedEventArgs e)
        {
            var rectangle = sender as Rectangle;
            HandleRowHeaderClick(rectangle);
            e.Handled = true;
        }

        /// <summary>
        /// The row header rectangle tagged Edit toggles edit for all columns. Mouse and touch both
        /// end here.
        /// </summary>
        private void HandleRowHeaderClick(Rectangle rectangle)
        {
            if (rectangle.Tag.Equals("Edit"))
            {
                ViewModel.ToggleAllColumnsEdit(_viewType);
            }
        }

        /// <summary>
        /// Clears the expanded row in the view model, the reverse of RowButton_OnClick.
        /// </summary>
        public void CollapseExpandedRow()
        {
            ViewModel.ResetDetailedRow();
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // To override the default boundary feedback that the manipulation processor raises when you scroll
            // past the bounds of a 'ScrollViewer'.
            e.Handled = true;
        }

        /// <summary>
        /// The search starts with the element itself, so an element that is already a T is
        /// returned. The walk stops at the first ancestor that is not a UIElement, and null is
        /// returned if no T is found.
        /// </summary>
        private static T FindVisualParent<T>(UIElement uiElt) where T : UIElement
        {
            for (UIElement up = uiElt; up != null;
                up = VisualTreeHelper.GetParent(up) as UIElement)
            {
                var result = up as T;
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>   Finds first visual child of type. </summary>
        ///
        /// <typeparam name="T">   Generic type parameter. </typeparam>
        /// <param name="depObj">  The dependency object. </param>
        ///
        /// <returns>   The found visual child. </returns>
        public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            // A null input returns null. Otherwise the search goes depth first: each child is
            // tested and then searched fully before its next sibling.
            if (depObj != null)
            {
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }
                    var childItem = FindVisualChild<T>(child);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }
    }
}
