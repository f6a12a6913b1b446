using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Linq;
using PRIRORA.NetworkTypes;


namespace PRIRORA.GUIUtils
{
  /// <summary>
  /// Provides functionality for converting <see cref="bool"/> into <see cref="double"/> which governs the width of Columns in the broadcast file browser
  /// </summary>
  public class BoolToBroadcastFileBrowserColumnWidthConverter : IMultiValueConverter
  {
    /// <summary>
    /// Gets/Sets the standard row width to use in calculations for time column when the status and timing columns are shown.
    /// </summary>
    public GridLength DateTimeColumnStdWidth
    {
      get;
      set;
    }

    /// <summary>
    /// Gets/Sets the standard row width to use in calculations for thecheckbox column.
    /// </summary>
    public GridLength CheckBoxColumnStdWidth
    {
      get;
      set;
    }

    /// <summary>
    /// Gets/Sets the standard row width to use in calculations for the summary column when the timing column is shown.
    /// </summary>
    public GridLength SummaryColumnStdWidth
    {
      get;
      set;
    }

    #region IValueConverter Members

    /// <summary>
    /// Converts <see cref="bool"/> into <see cref="GridLength"/> when an array of <see cref="object"/> is passed in to the method.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      const string DateTimeColumnString = "DateTimeColumn";
      const string CheckBoxColumnString = "CheckBoxColumn";
      const string SummaryColumnString = "SummaryColumn";

        // Only the first four values are read; any extra values are ignored.
        if (values.Length < 4)
        {
          global::GUIUtils.Tracing.Source.TraceEvent(TraceEventType.Error, 0, "BoolToBroadcastFileBrowserColumnWidthConverter: There should be 4 value inputs to this converter");
          return DependencyProperty.UnsetValue;
        }

        object value = values[0];

        if (value is Boolean)
        {
          bool isExpanded = (Boolean)value;

          value = values[1];
          if (value is Boolean)
          {
            bool showTimingColumn = (Boolean)value;

            value = values[2];
            if (value is Boolean)
            {
              bool isFinalDestination = (Boolean)value;

              value = values[3];
              if (value is BrowserPaneType)
              {
                var browserPaneType = (BrowserPaneType)value;
              
                string resourceString = parameter as string;
                if (resourceString != null)
                {
                    switch (resourceString)
                    {
                        case DateTimeColumnString:
                            // Only the numeric Value of each GridLength is used, so star or auto
                            // widths are treated as pixel widths.
                            var datetimeColumnWidth = DateTimeColumnStdWidth.Value;
                            if (showTimingColumn)
                            {
                                // When the timing column is shown, the date-time column is hidden
                                // completely.
                                datetimeColumnWidth = 0;
                                return new GridLength(datetimeColumnWidth);
                            }
                            if (isExpanded || browserPaneType == BrowserPaneType.CompliancePublisher)
                            {
                                // The date-time column gives up the checkbox width when it is
                                // expanded or in the compliance publisher pane. For example 150-30
                                // gives 120.
                                datetimeColumnWidth = DateTimeColumnStdWidth.Value - CheckBoxColumnStdWidth.Value;
                            }

                            return new GridLength(datetimeColumnWidth);

                        case CheckBoxColumnString:
                            // The checkbox column is only visible when expanded.
                            return isExpanded ? new GridLength(CheckBoxColumnStdWidth.Value) : new GridLength(0);

                        case SummaryColumnString:
                            var summaryColumnWidth = SummaryColumnStdWidth.Value;
                            // The non-short-circuit & gives the same result here, since both sides
                            // are plain bools.
                            if(showTimingColumn & !isFinalDestination)
                            {
                                // The summary column takes over the checkbox width when timing is
                                // shown and this is not the final destination. For example 200+30
                                // gives 230.
                                summaryColumnWidth = SummaryColumnStdWidth.Value + CheckBoxColumnStdWidth.Value;
                            }

                            return new GridLength(summaryColumnWidth);
                    }
                }

                // This is also reached for a string parameter that names no known column, not only
                // for a parameter that is not a string.
                global::GUIUtils.Tracing.Source.TraceEvent(TraceEventType.Error, 0, string.Format("BoolToBroadcastFileBrowserColumnWidthConverter.Convert: Cannot convert non-string value to GridLength. value is {0}", parameter));
                return DependencyProperty.UnsetValue;
              }
            }
          }
        }

        // When every value is still unset the converter returns quietly without logging.
        if (values.All(v => v == DependencyProperty.UnsetValue))
        {
          //this can happen when the binding is not yet up - for example, on template initialition
          return DependencyProperty.UnsetValue;
        }
        
        global::GUIUtils.Tracing.Source.TraceEvent(TraceEventType.Error, 0, string.Format("BoolToBroadcastFileBrowserColumnWidthConverter.Convert: Cannot convert the values array to GridLength. Values array is {0}", (object)values));
        return DependencyProperty.UnsetValue;
    }

    /// <summary>
    /// Not supported since this is an one way converter
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      global::GUIUtils.Tracing.Source.TraceEvent(TraceEventType.Error, 0, "BoolToBroadcastFileBrowserColumnWidthConverter: ConvertBack not supported");
      return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
    }

    #endregion
  }
}
