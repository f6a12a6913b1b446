/*
 * Builds a DataGrid's columns at runtime from the columns of the view model's DataTable, and turns
 * clicks on header cells into store/recall toggles. When the DataContext changes, the old view
 * model is detached and the new one attached; if it already has a table, the columns are built at
 * once, and they are rebuilt whenever the model reports a change to PathPresetsFilterDataTable.
 * Each column wraps its cell value in a ContentControl whose template is picked by
 * PresetFilterDataTemplateSelector, found through the resource key "MyTemplateSelector". Mouse-up
 * and touch-up on a cell both lead to HandleCellClick, which acts only on header cells while the
 * preset section is selected.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using PRIRORA.ViewModel.Presets;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for ChannelDetailsPresetFiltersView.xaml
    /// </summary>
    public partial class ChannelDetailsPresetFiltersView : System.Windows.Controls.UserControl
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ChannelDetailsPresetFiltersView");

        /// <summary>
        /// Kept so the handler can be removed from the same instance it was added to, because by
        /// the time DataContextChanged fires, DataContext already holds the new value; null while
        /// no PathPresetsFilterViewModel is attached.
        /// </summary>
        private PathPresetsFilterViewModel _model = null;

        public ChannelDetailsPresetFiltersView()
        {
            InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ChannelDetailsPresetFiltersView_DataContextChanged);
        }

        private void ChannelDetailsPresetFiltersView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching first stops the old model from triggering rebuilds, and it clears _model
            // so the null guard in SubscribeNotifyPropertyChanged lets the new model attach.
            UnsubscribeNotifyPropertyChanged();
            SubscribeNotifyPropertyChanged();
        }

        private void UnsubscribeNotifyPropertyChanged()
        {
            if (_model != null)
            {
                _model.PropertyChanged -= CustomView_PropertyChanged;
                _model = null;
            }
        }

        private void SubscribeNotifyPropertyChanged()
        {
            // The guard keeps the handler from being added twice to the same model.
            if (_model == null)
            {
                if (this.DataContext is PathPresetsFilterViewModel c)
                {
                    c.PropertyChanged += CustomView_PropertyChanged;
                    _model = c;

                    // Columns are built only when a table exists, because BatchBuildEmulator reads
                    // its Columns directly; otherwise the build waits for the property-change
                    // notification.
                    if (c.PathPresetsFilterDataTable != null)
                    {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RebuildDataGrid from subscribe");
                        BatchBuildEmulator();
                        this.UpdateLayout();
                    }
                }
            }
        }

        private void CustomView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property name causes a rebuild, and any other property change is ignored.
            if (e.PropertyName.Equals("PathPresetsFilterDataTable"))
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RebuildDataGrid from property changed");
                BatchBuildEmulator();
                dataGrid.UpdateLayout();
            }
        }

        private void BatchBuildEmulator()
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RebuildDataGrid starting");

            // TickCount counts milliseconds, so a start of 1000 and an end of 1042 logs "took -
            // 42".
            var startTime = System.Environment.TickCount;

            // The method reads DataContext rather than _model, and if it is not the expected view
            // model, the existing columns stay as they are.
            if (this.DataContext is PathPresetsFilterViewModel c)
            {
                // Clearing first keeps repeated rebuilds from adding duplicate columns.
                dataGrid.Columns.Clear();

                foreach (DataColumn column in c.PathPresetsFilterDataTable.Columns)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "RebuildDataGrid: Adding column name '" + column.ColumnName + "'.");

                    // The binding path is the column name, which GenerateElement later reads to
                    // bind each row item's value for that column.
                    var binding = new Binding(column.ColumnName);

                    dataGrid.Columns.Add(new PresetFilterCustomBoundColumn()
                    {
                        Binding = binding,
                        Width = DataGridLength.SizeToCells,
                        TemplateName = "MyTemplateSelector",
                        ColumnName = column.ColumnName,
                    });
                }
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, $"RebuildDataGrid took - {System.Environment.TickCount - startTime}.");
        }

        private void HandleTouchDown(object sender, TouchEventArgs e)
        {
            // Marking touch-down as handled stops it from routing further up the element tree.
            e.Handled = true;
        }

        private void DataGridCell_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse and touch input share one handler so both kinds of input behave the same.
            HandleCellClick(sender, e);
        }

        private void DataGridCell_TouchUp(object sender, TouchEventArgs e)
        {
            HandleCellClick(sender, e);
        }
        
        private void HandleCellClick(object sender, InputEventArgs e)
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "HandleCellClick from property changed");

            if (sender is DataGridCell cell)
            {
                if (_model != null)
                {
                    // While the preset section is not selected, clicks have no effect and the
                    // event is left unhandled.
                    if (!_model.IsPathPresetSectionSelected)
                    {
                        return;
                    }

                    // The cell's content is the ContentControl built by GenerateElement, and its
                    // own Content is the bound cell object.
                    if (cell.Content is System.Windows.Controls.ContentControl content)
                    {
                        PresetFilterStringCell headerCell = content.Content as PresetFilterStringCell;

                        if (headerCell != null && headerCell.IsColumnHeader == true)
                        {
                            // The header text must exactly match a FilterType member name, and
                            // text that does not parse leaves the event unhandled and changes
                            // nothing.
                            if (Enum.TryParse(headerCell.CellValue, out PathPresetsFilterViewModel.FilterType filterType))
                            {
                                e.Handled = true;

                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"HandleCellClick cell - {cell.Name}, Content - {filterType}");
                                _model.ToggleAllStoreRecallState(filterType);
                            }
                        }
                    }
                }
            }
        }
    }

    public class PresetFilterCustomBoundColumn : DataGridBoundColumn
    {
        public PresetFilterCustomBoundColumn() { }

        public string TemplateName { get; set; }

        public string ColumnName { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // The column's binding path is copied, but Source is set to the row item, so the
            // element binds to that item directly and not through an inherited DataContext.
            var mainBinding = new Binding(((System.Windows.Data.Binding)this.Binding).Path.Path);
            mainBinding.Source = dataItem;
            mainBinding.Mode = System.Windows.Data.BindingMode.TwoWay;

            ContentControl presetFilterCellTemplate = new ContentControl();
            // FindResource throws if no resource with this key can be reached from the cell.
            presetFilterCellTemplate.ContentTemplateSelector = (DataTemplateSelector)cell.FindResource(TemplateName);

            presetFilterCellTemplate.SetBinding(ContentControl.ContentProperty, mainBinding);

            return presetFilterCellTemplate;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // Editing uses the same element as display, so a cell has no separate edit form.
            return GenerateElement(cell, dataItem);
        }
    }

    public class PresetFilterDataTemplateSelector : DataTemplateSelector
    {
        public PresetFilterDataTemplateSelector()
        {
        }

        /// <summary>
        /// A bool cell gets BoolCellTemplate, a header string cell at ColumnIndex above 0 gets
        /// HeaderStringCellTemplate, and any other item gets StringCellTemplate, so a header at
        /// column 0 looks like a plain string cell; a container that is not a FrameworkElement
        /// yields null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement element)
            {
                if (item is PresetFilterBoolCell)
                {
                    return element.FindResource("BoolCellTemplate") as DataTemplate;
                }

                if (item is PresetFilterStringCell c)
                {
                    if (c.IsColumnHeader && c.ColumnIndex > 0)
                    {
                        return element.FindResource("HeaderStringCellTemplate") as DataTemplate;
                    }
                }

                return element.FindResource("StringCellTemplate") as DataTemplate;
            }

            return null;
        }
    }
}
