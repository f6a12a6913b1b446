using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Windows.Controls.Primitives;
using PRIRORA.VirtualKeyboard;
using PRIRORA.WpfCustomControls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for AutomationCrossfadeFilter.xaml
    /// </summary>
    public partial class AutomationCrossfadeFilter : AssignerControlView
    {
        /// <summary>
        /// Template column that binds the generated ContentPresenter's Content to the row property
        /// named by ColumnName, so one DataTemplate can serve every column. It also attaches the
        /// outer class's static touch and mouse handlers to each cell it generates.
        /// </summary>
        private class CrossfadeColumn : DataGridTemplateColumn
        {
            private string _ColumnName;

            public string ColumnName
            {
                get { return _ColumnName; }
                set { _ColumnName = value; }
            }

            /// <summary>
            /// Handlers are removed before being added, so a cell that is generated again still has
            /// each handler attached exactly once and a single touch does not scroll twice.
            /// </summary>
            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                if(cell != null)
                {
                    cell.PreviewMouseLeftButtonUp -= DataGridCell_PreviewMouseLeftButtonUp;
                    cell.PreviewTouchDown -= DataGridCell_PreviewTouchDown;
                    cell.PreviewTouchMove -= DataGridCell_PreviewTouchMove;
                    cell.PreviewTouchUp -= DataGridCell_PreviewTouchUp;

                    cell.PreviewMouseLeftButtonUp += DataGridCell_PreviewMouseLeftButtonUp;
                    cell.PreviewTouchDown += DataGridCell_PreviewTouchDown;
                    cell.PreviewTouchMove += DataGridCell_PreviewTouchMove;
                    cell.PreviewTouchUp += DataGridCell_PreviewTouchUp;

                    cell.Loaded -= cell_Loaded;
                    cell.Loaded += cell_Loaded;
                }

                // The Binding path is resolved against the cell's DataContext, the row item. With
                // ColumnName "View", Content shows that row's View value, and the cell template
                // works on that value rather than on the whole row.
                var _content = (ContentPresenter)base.GenerateElement(cell, dataItem);
                if (_content != null)
                {
                    BindingOperations.SetBinding(_content, ContentPresenter.ContentProperty, new Binding(ColumnName));
                }
                return _content;
            }

            /// <summary>
            /// For cells in the View column, copies the cell's bound value onto the owning row's
            /// Tag. If that value is not a string, the Tag becomes null.
            /// </summary>
            void cell_Loaded(object sender, RoutedEventArgs e)
            {
                DataGridCell _cell = sender as DataGridCell;
                if (_cell.Column.Header.Equals("View"))
                {
                    var _row = FindVisualParent<DataGridRow>(_cell);
                    if (_row != null && _cell.Content != null)
                    {
                        ContentPresenter _tag = ((ContentPresenter)_cell.Content);
                        _row.Tag = _tag.Content as string; 
                    }
                }
            }


            /// <summary>
            /// The editing element is bound the same way, so the editing template receives the same
            /// cell value as the display template.
            /// </summary>
            protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
            {
                var _content = (ContentPresenter)base.GenerateEditingElement(cell, dataItem);
                if (_content != null)
                {
                    BindingOperations.SetBinding(_content, ContentPresenter.ContentProperty, new Binding(ColumnName));
                }
                return _content;
            }
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AutomationCrossfadeFilter");

        private readonly AutomationCrossfadeFilterViewModel _viewModel;

        private DataGrid _detailsDataGrid;

        /// <summary>
        /// Static, so the last loaded main grid and the last loaded details grid provide the
        /// viewers that every instance's touch handlers scroll.
        /// </summary>
        private static ScrollViewer _listScrollViewer = null;
        private static ScrollViewer _detailsListScrollViewer = null;
        /// <summary>
        /// Fling decay factor applied on each timer tick, with integer truncation. A velocity of 40
        /// becomes 26, 17, 11, 7, 4, 2, 1 and then 0, at which point the timer stops.
        /// </summary>
        private const double _c_ScrollDeceleration = 0.6666666666666666;
        /// <summary>
        /// Set once a touch move has actually scrolled during the current touch; on touch up it
        /// turns the gesture into a fling instead of a tap.
        /// </summary>
        private static bool _Scrolled = false;
        /// <summary>
        /// True when the current touch started outside the main list's ScrollViewer, so the details
        /// viewer is scrolled instead.
        /// </summary>
        private static bool _Details = false;
        /// <summary>
        /// Distance in MainWindow coordinates that a drag must exceed before it scrolls. It is also
        /// the divisor applied to vertical movement.
        /// </summary>
        private const double SCROLL_TRESHOLD = 40;
        private static TouchPoint _lastTouchPos = null;
        /// <summary>
        /// Fling tick interval. The constructor also compares against it to detect whether the
        /// shared timer is already set up.
        /// </summary>
        private static readonly TimeSpan c_ScrollThreshold = TimeSpan.FromMilliseconds(50);
        private static DispatcherTimer _ScrollTimer = new DispatcherTimer();
        /// <summary>
        /// Last scroll step, scaled by 4. Its sign follows the drag direction, and the fling keeps
        /// moving in that direction while it decays.
        /// </summary>
        private static int _LastScroll = 0;
        private static bool _EnableTouchScroll = false;
        private static bool _VerticalScroll = false;
        /// <summary>
        /// While the on-screen keyboard is shown, the Ok handlers leave the edit open.
        /// </summary>
        private bool _keyboardVisible;
        /// <summary>
        /// Last non-negative selected index of the main grid, restored when the selection would
        /// become empty.
        /// </summary>
        private int _activeRowIndex;
        private DataTemplate _cellDataTemplate;
        private DataTemplate _cellEditDataTemplate;
        private DataTemplate _viewCellDataTemplate;
        private DataTemplate _typeCellDataTemplate;
        private DataTemplate _parameterCellDataTemplate;
        private Style _typeHeaderStyle;

        /// <summary>
        /// Constructor of the AutomationCrossfadeFilter
        /// </summary>
        public AutomationCrossfadeFilter()
        {
            // In the designer no view model is created, so DataContext and the bindings below have
            // a null source.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                _viewModel = new AutomationCrossfadeFilterViewModel();
            }

            DataContext = _viewModel;

            // DataContext is assigned before InitializeComponent, so bindings created while the
            // XAML loads already see the view model.
            InitializeComponent();

            // SelectAndEditCell is static and reaches the view model only through the grid's Tag.
            ActualDataGrid.Tag = _viewModel;

            // These bindings have no Mode set and the properties are registered without two-way
            // metadata, so values flow only from the view model into the control.
            Binding debugBinding = new Binding();
            debugBinding.Source = _viewModel;
            debugBinding.Path = new PropertyPath("ExpandedRowName");
            SetBinding(ExpandedRowNameProperty, debugBinding);

            Binding _CrossfadeFilterDetails = new Binding();
            _CrossfadeFilterDetails.Source = _viewModel;
            _CrossfadeFilterDetails.Path = new PropertyPath("CrossfadeFilterDetailsDataTable"); ;
            SetBinding(CrossfadeFilterDetailsDataTableProperty, _CrossfadeFilterDetails);

            IsVisibleChanged += MyVisibilityChanged;

            // The fling timer is shared by all instances, so it is wired only once.
            if (_ScrollTimer.Interval != c_ScrollThreshold)
            {
                // The handler belongs to the first constructed instance, but it reads only static
                // state, so it drives the fling for whichever grid was touched last.
                _ScrollTimer.Interval = c_ScrollThreshold;
                _ScrollTimer.Tick += m_ScrollTimer_Tick;
            }
          
        }

        public static readonly DependencyProperty ExpandedRowNameProperty =
            DependencyProperty.Register("ExpandedRowName", typeof(string), typeof(AutomationCrossfadeFilter));

        public string ExpandedRowName
        {
            get { return (string)GetValue(ExpandedRowNameProperty); }
            set { SetValue(ExpandedRowNameProperty, value); }
        }
        
        public static readonly DependencyProperty CrossfadeFilterDetailsDataTableProperty =
            DependencyProperty.Register("CrossfadeFilterDetailsDataTable", typeof(DataTable), typeof(AutomationCrossfadeFilter));

        public DataTable CrossfadeFilterDetailsDataTable
        {
            get { return (DataTable)GetValue(CrossfadeFilterDetailsDataTableProperty); }
            set { SetValue(CrossfadeFilterDetailsDataTableProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so generated cell columns start read-only.
        /// </summary>
        public static readonly DependencyProperty EditEnabledProperty =
            DependencyProperty.Register("EditEnabled", typeof(bool), typeof(AutomationCrossfadeFilter),
                                        new FrameworkPropertyMetadata(false, OnEditEnabledProperty));

        /// <summary>
        /// Applies the new value to every column whose header is not View, Parameter or Type. The
        /// details grid is only updated if it is visible at that moment; a hidden details grid
        /// keeps its previous read-only state.
        /// </summary>
        private static void OnEditEnabledProperty(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            AutomationCrossfadeFilter _assigner = source as AutomationCrossfadeFilter;
            foreach (DataGridColumn _column in _assigner.ActualDataGrid.Columns)
            {
                if (!(_column.Header.Equals("View") || _column.Header.Equals("Parameter") || _column.Header.Equals("Type")))
                {
                    _column.IsReadOnly = !_assigner.EditEnabled;
                }
            }
            if(_assigner._detailsDataGrid != null && _assigner._detailsDataGrid.IsVisible)
            {
                foreach (DataGridColumn _column in _assigner._detailsDataGrid.Columns)
                {
                    if (!(_column.Header.Equals("View") || _column.Header.Equals("Parameter") || _column.Header.Equals("Type")))
                    {
                        _column.IsReadOnly = !_assigner.EditEnabled;
                    }
                }
            }
        }

        public bool EditEnabled
        {
            get => (bool)GetValue(EditEnabledProperty);
            set => SetValue(EditEnabledProperty, value);
        }

        /// <summary>
        /// Read once, when the Type column is generated, and used as that column's header value.
        /// Later changes do not update an existing header.
        /// </summary>
        public static readonly DependencyProperty IsGlobalProperty =
         DependencyProperty.Register("IsGlobal", typeof(bool), typeof(AutomationCrossfadeFilter),
                                     new PropertyMetadata(false));
        
        public bool IsGlobal
        {
            get { return (bool)GetValue(IsGlobalProperty); }
            set { SetValue(IsGlobalProperty, value); }
        }

        /// <summary>
        /// Defaults to Replace. The callback only runs when the value changes, so the view model
        /// keeps its own setting until a different value is assigned here.
        /// </summary>
        public static readonly DependencyProperty FilterUpdateModeProperty =
            DependencyProperty.Register("FilterUpdateMode", typeof(FilterUpdateMode), typeof(AutomationCrossfadeFilter), new FrameworkPropertyMetadata(FilterUpdateMode.Replace, OnFilterUpdateMode));

        private static void OnFilterUpdateMode(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            AutomationCrossfadeFilter assigner = source as AutomationCrossfadeFilter;

            if (assigner != null)
            {
                assigner._viewModel.FilterUpdateMode = (FilterUpdateMode)e.NewValue;
            }
        }

        public FilterUpdateMode FilterUpdateMode
        {
            get { return (FilterUpdateMode)GetValue(FilterUpdateModeProperty); }
            set { SetValue(FilterUpdateModeProperty, value); }
        }

        #region event handling

        /// <summary>
        /// Hiding the view collapses any expanded row, so it reappears without an open details
        /// area.
        /// </summary>
        private void MyVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                CollapseExpandedRow();
        }

        #endregion

        /// <summary>
        /// Caches the templates and header style used by dataGrid_AutoGeneratingColumn. Columns
        /// generated before this runs would get null templates. FindResource throws if a key is
        /// missing.
        /// </summary>
        private void CrossfadeFilter_Loaded(object sender, RoutedEventArgs e)
        {
            _cellDataTemplate = (DataTemplate)FindResource("CrossfadeCellDataTemplate");
            _cellEditDataTemplate = (DataTemplate)FindResource("CrossfadeCellEditDataTemplate");
            _parameterCellDataTemplate = (DataTemplate)FindResource("CrossfadeParameterCellDataTemplate");
            _viewCellDataTemplate = (DataTemplate)FindResource("CrossfadeViewCellDataTemplate");
            _typeCellDataTemplate = (DataTemplate)FindResource("CrossfadeTypeCellDataTemplate");
            _typeHeaderStyle = (Style)FindResource("CrossfadeTypeAutoFilterDataGridColumnHeaderStyle");
        }

        /// <summary>
        /// Cell-data properties become editable CrossfadeColumns. The string properties Parameter,
        /// View and Type get display-only templates with no editing template. RegularType, and the
        /// int property Alternation, keep the default generated column but are collapsed. All other
        /// properties keep the default column.
        /// </summary>
        private void dataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyType == typeof(AutomationCrossfadeFilterViewModel.CrossfadeFilterCellData))
            {
                var _cellColumn = new CrossfadeColumn
                {
                    ColumnName = e.PropertyName,
                    CellTemplate = _cellDataTemplate,
                    CellEditingTemplate = _cellEditDataTemplate
                };
                e.Column = _cellColumn;
                e.Column.Header = e.PropertyName;
                // Set here because OnEditEnabledProperty only touches columns that exist when
                // EditEnabled changes.
                e.Column.IsReadOnly = !EditEnabled;
            }
            else if (e.PropertyType == typeof(string))
            {
                if (e.PropertyName.Equals("Parameter"))
                {
                    var columParameter = new CrossfadeColumn
                    {
                        ColumnName = e.PropertyName,
                        CellTemplate = _parameterCellDataTemplate,
                       
                    };

                    e.Column = columParameter;
                    e.Column.Header = e.PropertyName;
                }
                else if (e.PropertyName.Equals("View"))
                {
                    var _column = new CrossfadeColumn
                    {
                        ColumnName = e.PropertyName,
                        CellTemplate = _viewCellDataTemplate
                    };

                    e.Column = _column;
                    e.Column.Header = e.PropertyName;
                }
                else if (e.PropertyName.Equals("Type"))
                {
                    var _column = new CrossfadeColumn
                    {
                        ColumnName = e.PropertyName,
                        CellTemplate = _typeCellDataTemplate
                    };

                    e.Column = _column;
                    // The header is the IsGlobal value rather than the property name, and the
                    // cached header style renders it.
                    e.Column.Header = IsGlobal;
                    e.Column.HeaderStyle = this._typeHeaderStyle;
                }
                else if(e.PropertyName == "RegularType")
                {
                    e.Column.Visibility = Visibility.Collapsed;
                }
            }
            else if( typeof( int ) == e.PropertyType )
            {
                if(e.PropertyName == "Alternation")
                {
                    e.Column.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Only acts when the editing element is itself a Popup; other editors end normally.
        /// </summary>
        private void dataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            //close filter
            if (e.EditingElement is Popup)
                ((Popup)e.EditingElement).IsOpen = false;
        }

        /// <summary>
        /// Runs on both show and hide, so any pending edit in that grid is cancelled either way.
        /// </summary>
        private void dataGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //close filter if parent not visible
            ((DataGrid)sender).CancelEdit();
        }

        /// <summary>
        /// Walks up from the button's templated parent to the owning grid and cancels its edit,
        /// closing the editor.
        /// </summary>
        private void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            if(!_keyboardVisible)
            {
                DataGrid parent = FindVisualParent<DataGrid>((UIElement)((Button)sender).TemplatedParent);
                if (parent != null)
                    parent.CancelEdit();
            }
        }

        /// <summary>
        /// Marking the touch handled stops WPF from promoting it to mouse input, so Ok_OnClick does
        /// not also run for the same tap.
        /// </summary>
        private void Ok_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if(!_keyboardVisible)
            {
                e.Handled = true;
                DataGrid parent = FindVisualParent<DataGrid>((UIElement)((Button)sender).TemplatedParent);
                if (parent != null)
                    parent.CancelEdit();
            }
        }

        /// <summary>
        /// A click on a cell that is not editing is consumed, which keeps the DataGrid's own click
        /// handling out. The cell is then selected and put into edit mode here instead.
        /// </summary>
        private static void DataGridCell_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null && !cell.IsEditing)
                e.Handled = true;
            SelectAndEditCell(sender, true);
        }

        /// <summary>
        /// Assumes the grid template's first visual child is a Decorator whose Child is the
        /// ScrollViewer.
        /// </summary>
        private void ActualDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (VisualTreeHelper.GetChildrenCount(ActualDataGrid) > 0)
            {
                _listScrollViewer = (VisualTreeHelper.GetChild(ActualDataGrid, 0) as Decorator).Child as ScrollViewer;
            }
        }

        /// <summary>
        /// Also remembers the details grid, so EditEnabled and selection changes can reach it.
        /// </summary>
        private void DetailsDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (VisualTreeHelper.GetChildrenCount(sender as DataGrid) > 0)
            {
                _detailsDataGrid = sender as DataGrid;
                _detailsListScrollViewer = ((Decorator)VisualTreeHelper.GetChild(sender as DataGrid, 0) as Decorator).Child as ScrollViewer;
            }
        }

        /// <summary>
        /// Each tick shrinks the stored velocity and scrolls by it along the axis of the last drag.
        /// Scrolling stops once truncation reaches 0.
        /// </summary>
        private void m_ScrollTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutomationCrossfadeFilter.ScrollTimer");

                ScrollViewer _toScroll = _listScrollViewer;
                if (_Details)
                {
                    _toScroll = _detailsListScrollViewer;
                }
                // The decay happens before scrolling, so the first fling step is already two
                // thirds of the last drag step.
                _LastScroll = (int)(_LastScroll * _c_ScrollDeceleration);
                if (_LastScroll == 0)
                {
                    _ScrollTimer.Stop();
                    return;
                }
                if (_listScrollViewer != null)
                {
                    if (_VerticalScroll)
                    {
                        _toScroll.ScrollToVerticalOffset(_toScroll.VerticalOffset - _LastScroll);
                    }
                    else
                        _toScroll.ScrollToHorizontalOffset(_toScroll.HorizontalOffset - _LastScroll);
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Moves on a cell that is editing are left to the editor. Positions are taken relative to
        /// MainWindow, the same frame as _lastTouchPos.
        /// </summary>
        private static void DataGridCell_PreviewTouchMove(object sender, TouchEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null && !cell.IsEditing)
            {
                ScrollByTouch(e.GetTouchPoint(Application.Current.MainWindow));
                e.Handled = true;
            }
        }

        /// <summary>
        /// The main list is chosen only when the nearest ScrollViewer above the cell is the main
        /// one; any other viewer counts as details. The gesture state is reset and a running fling
        /// is stopped, so touching the grid halts momentum. The touch is consumed except on View
        /// cells or cells that are editing.
        /// </summary>
        private static void DataGridCell_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (FindVisualParent<ScrollViewer>(cell) == _listScrollViewer)
            {
                _Details = false;
            }
            else
            {
                _Details = true;
            }

            if (cell != null && !cell.IsEditing && !cell.Column.Header.Equals("View"))
                e.Handled = true;
            _EnableTouchScroll = false;
            _lastTouchPos = e.GetTouchPoint(Application.Current.MainWindow);
            _Scrolled = false;
            _ScrollTimer.Stop();
        }

        /// <summary>
        /// After a scroll, the release is consumed and a fling starts if the step magnitude is
        /// above 1. Otherwise the touch is treated as a tap that selects and edits the cell.
        /// </summary>
        private static void DataGridCell_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            _EnableTouchScroll = false;
            if (_Scrolled)
            {
                e.Handled = true;
                _Scrolled = false;
                if (Math.Abs(_LastScroll) > 1)
                {
                    _ScrollTimer.Start();
                }
            }
            else
            {
                DataGridCell cell = sender as DataGridCell;
                if (cell != null && !cell.IsEditing && !cell.Column.Header.Equals("View"))
                    e.Handled = true;
                SelectAndEditCell(sender, true);
            }
        }

        /// <summary>
        /// Movement is measured from _lastTouchPos, and the dominant axis is re-chosen on every
        /// move. Until that axis passes 40, _lastTouchPos stays at the touch-down point, so the
        /// threshold is measured from there.
        /// </summary>
        private static void ScrollByTouch(TouchPoint e)
        {
            ScrollViewer _toScroll = _listScrollViewer;
            if (_Details)
            {
                _toScroll = _detailsListScrollViewer;
            }
            Vector _move;
            if (_lastTouchPos != null)
                _move = e.Position - _lastTouchPos.Position;
            else
            {
                // A move without a preceding touch down starts tracking at this point and does not
                // scroll.
                _lastTouchPos = e;
                _move = new Vector(0, 0);
            }

            _VerticalScroll = Math.Abs(_move.Y) > Math.Abs(_move.X);
            double _delta = _VerticalScroll ? _move.Y : _move.X;
            if (!_EnableTouchScroll)
            {
                if (Math.Abs(_delta) > SCROLL_TRESHOLD)
                    _EnableTouchScroll = true;
                else
                    return;
            }

            if (_VerticalScroll)
                _delta /= SCROLL_TRESHOLD;

            // Vertical drag of 60: delta is 1.5, the viewer scrolls by 1.5 and the step is 1 × 4 =
            // 4, which a fling decays to 2, 1, 0. Horizontal drag of 45: the viewer scrolls by 45
            // and the step is 180. A vertical move under 40 gives a step of 0, leaving
            // _lastTouchPos unchanged, so small moves accumulate until they reach one unit.
            _LastScroll = (int)Math.Sign(_delta) * (int)Math.Floor(Math.Abs(_delta)) * 4;
            if (_LastScroll != 0)
            {
                _lastTouchPos = e;
                if (_toScroll != null)
                {
                    if (_VerticalScroll)
                    {
                        _toScroll.ScrollToVerticalOffset(_toScroll.VerticalOffset - _delta);
                    }
                    else
                        _toScroll.ScrollToHorizontalOffset(_toScroll.HorizontalOffset - _delta);
                }
                _Scrolled = true;
            }
        }

        /// <summary>
        /// Only enabled cells that are not read-only react. The cell is focused and its row
        /// selected. When the grid is nested inside another row, that outer row is selected too.
        /// </summary>
        private static void SelectAndEditCell(object sender, bool beginEdit)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null && !cell.IsReadOnly && cell.IsEnabled)
            {
                if (!cell.IsFocused)
                    cell.Focus();
                DataGrid _dataGrid = FindVisualParent<DataGrid>(cell);
                if (_dataGrid != null)
                {
                    DataGridRow _row = FindVisualParent<DataGridRow>(cell);
                    if (_row != null)
                    {
                        // Starting from the grid itself, the search walks upward and finds the row
                        // of an outer grid only when this grid is nested in one.
                        DataGridRow _parentRow = FindVisualParent<DataGridRow>(_dataGrid);
                        if (_parentRow != null)
                        {
                            if (!_parentRow.IsSelected)
                                _parentRow.IsSelected = true;
                        }
                        if (!_row.IsSelected)
                            _row.IsSelected = true;
                    }
                    if (beginEdit)
                    {
                        ContentPresenter _cellPresenter = FindVisualChild<ContentPresenter>(cell);
                        if (_cellPresenter != null)
                        {
                            // The inner presenter is looked up among the descendants of the cell's
                            // presenter. If none is found, or it is disabled, no edit begins.
                            ContentPresenter _presenter = FindVisualChild<ContentPresenter>(_cellPresenter);

                            if (_presenter != null)
                            {
                                if (_presenter.IsEnabled)
                                {
                                    if (!cell.IsEditing)
                                        _dataGrid.BeginEdit();

                                    if (_dataGrid.Tag != null && _dataGrid.Tag is AutomationCrossfadeFilterViewModel )
                                    {
                                            // Only the main grid carries the view model in its
                                            // Tag, so the View cell's value is sent as the row to
                                            // expand.
                                            if (cell.Column.Header.Equals("View"))
                                            {
                                                ((AutomationCrossfadeFilterViewModel)_dataGrid.Tag).SetExpandedRow(_presenter.Content as string, false);
                                            }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the nearest ancestor of type T, including start itself, or null. The walk also
        /// ends at any parent that is not a UIElement.
        /// </summary>
        private static T FindVisualParent<T>(UIElement start) where T : UIElement
        {
            for (UIElement element = start; element != null; element = VisualTreeHelper.GetParent(element) as UIElement)
            {
                T _result = element as T;
                if (_result != null)
                {
                    return _result;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it and returns the
        /// first match. It returns null for a null input or when nothing matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int _counter = 0; _counter < VisualTreeHelper.GetChildrenCount(depObj); _counter++)
                {
                    DependencyObject _child = VisualTreeHelper.GetChild(depObj, _counter);
                    if (_child != null && _child is T)
                        return (T)_child;

                    T _childItem = FindVisualChild<T>(_child);
                    if (_childItem != null)
                        return _childItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the keyboard-visible attached value from the text box that raised the event.
        /// </summary>
        private void TextBoxWithKeyboard_KeyboardVisibleChanged(object sender, RoutedEventArgs e)
        {
            _keyboardVisible = Behaviours.GetKeyboardVisible(sender as UIElement);
        }

        /// <summary>
        /// Selecting in the main grid clears the details grid's selection. Clearing the main
        /// selection restores the last active row, for example index 3. Before any selection that
        /// is row 0. Setting SelectedIndex raises this handler again, which then just records the
        /// same index.
        /// </summary>
        private void ActualDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(_detailsDataGrid != null && _detailsDataGrid.IsVisible)
            {
                _detailsDataGrid.UnselectAll();
            }
            if (ActualDataGrid.SelectedIndex < 0)
            {
                ActualDataGrid.SelectedIndex = this._activeRowIndex;
            }
            else
            {
                this._activeRowIndex = ActualDataGrid.SelectedIndex;
            }
        }

        /// <summary>
        /// Public entry point that delegates to the view model, which owns the expanded-row state.
        /// </summary>
        public void CollapseExpandedRow()
        {
            _viewModel.CollapseExpandedRow();
        }
    }
}
