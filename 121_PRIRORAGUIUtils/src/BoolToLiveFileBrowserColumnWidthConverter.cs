using System;
using System.Windows;
using System.Windows.Data;
using System.Diagnostics;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converter for converting between a bool and a GridLength.
    /// Used for customising column widths in the LiveFileBrowserView.
    /// </summary>
    public class BoolToLiveFileBrowserColumnWidthConverter : IMultiValueConverter
    {
        /// <summary>
        /// Public initialisation method.
        /// </summary>
        public BoolToLiveFileBrowserColumnWidthConverter()
        {
        }

        /// <summary>
        /// An internally-used constant, to make it easy to set
        /// which column staandard width to use with the convert method.
        /// Width of DateTime column indicates maximum width of the list view.
        /// </summary>
        private const string DateTimeColumnString = "DateTimeColumn";
        /// <summary>
        /// An internally-used constant, to make it easy to set
        /// which column staandard width to use with the convert method.
        /// Width of CheckBox column helps to calculate width of the list view.
        /// </summary>
        private const string CheckBoxColumnString = "CheckBoxColumn";

        #region Binding properties

        /// <summary>
        /// Kept as a double so it can be bound; it is wrapped in a GridLength only when Convert
        /// returns.
        /// </summary>
        private double _dateTimeColumnStdWidth;
        /// <summary>
        /// Width of DateTime column indicates maximum width of the list view.
        /// GridLength does not work with AncestorType binding catch.
        /// So a double and then convert to GridLength after.
        /// </summary>
        public double DateTimeColumnStdWidth
        {
            get => _dateTimeColumnStdWidth;
            set => _dateTimeColumnStdWidth = value;
        }

        /// <summary>
        /// Only its Value is used, so its unit type is ignored: a star width of 2 adds the number 2
        /// just as a pixel width of 2 would.
        /// </summary>
        private GridLength _checkBoxColumnStdWidth;
        /// <summary>
        /// Width of CheckBox column helps to calculate width of the list view.
        /// </summary>
        public GridLength CheckBoxColumnStdWidth
        {
            get => _checkBoxColumnStdWidth;
            set => _checkBoxColumnStdWidth = value;
        }

        #endregion Binding properties

        /// <summary>
        /// Convert from bool to GridLength.
        /// </summary>
        /// <param name="values"> The values to convert.</param>
        /// <param name="targetType"> System expects to supply the following parameter targetType which is not used here.</param>
        /// <param name="parameter"> Additional parameter string to tell which column width to convert.
        /// string | b1 | b2 | output
        /// DateTimeColumn | true | true | 0
        /// DateTimeColumn | false | true | 0
        /// DateTimeColumn | true | false | DateTimeColumnStdWidth - CheckBoxColumnStdWidth
        /// DateTimeColumn | false | false | DateTimeColumnStdWidth
        /// CheckBoxColumn | true | true | CheckBoxColumnStdWidth
        /// CheckBoxColumn | false | true | 0
        /// CheckBoxColumn | true | false | CheckBoxColumnStdWidth
        /// CheckBoxColumn | false | false | 0
        /// </param>
        /// <param name="culture"> System expects to supply the following parameter which is not used here.</param>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] and values[1] are indexed without a length check, so a binding must always
            // supply at least two values. Either one not being a bool ends the conversion with
            // UnsetValue and a trace entry.
            if (!(values[0] is bool b1))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, $"BoolToFileBrowserColumnWidthConverter.Convert: Cannot convert the values array to GridLength. Values array is {values}");
                return DependencyProperty.UnsetValue;
            }

            if (!(values[1] is bool b2))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, $"BoolToFileBrowserColumnWidthConverter.Convert: Cannot convert the values array to GridLength. Values array is {values}");
                return DependencyProperty.UnsetValue;
            }

            // The parameter picks the column. A missing or non-string parameter is traced and
            // gives UnsetValue, not a zero width.
            if (!(parameter is string strpara))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, $"BoolToFileBrowserColumnWidthConverter.Convert: Cannot convert the values array to GridLength. Values array is {values}");
                return DependencyProperty.UnsetValue;
            }

            switch (strpara)
            {
                // Business logic is as follows:
                // if the column is DateTime
                //      true, true = 0
                //      false, true = 0
                //      false, false = DateTimeColumnStdWidth
                //      true, false = DateTimeColumnStdWidth - CheckBoxColumnStdWidth
                // if the column is CheckBox
                //      true,true = CheckBoxColumnStdWidth
                //      true,false = CheckBoxColumnStdWidth
                //      false,true = <0>
                //      false,false = <0>

                case DateTimeColumnString:
                    // Whenever b2 is true the DateTime column is hidden, whatever b1 is.
                    if (b1 && b2)
                        return new GridLength(0);

                    if (!b1 && b2)
                        return new GridLength(0);

                    if (!b1 && !b2)
                        return new GridLength(DateTimeColumnStdWidth);

                    // When only b1 is true, the DateTime column gives up the space the CheckBox
                    // column takes, so the two together still fill the standard width. For
                    // example, 300 and 40 give 260. If CheckBoxColumnStdWidth is larger than
                    // DateTimeColumnStdWidth, the difference is negative, and GridLength throws on
                    // a negative value.
                    if (b1 && !b2)
                        return new GridLength(DateTimeColumnStdWidth - CheckBoxColumnStdWidth.Value);

                    // The four cases above cover every pair of bools, so this break is not reached
                    // in practice; the trace below only acts as a fallback.
                    break;

                case CheckBoxColumnString:
                    // For the CheckBox column only b1 matters; b2 is ignored.
                    if (b1)
                        return new GridLength(CheckBoxColumnStdWidth.Value);

                    return new GridLength(0);

                // The message speaks of a non-string value, but this case is reached by any string
                // other than the two column names.
                default:
                    global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, $"BoolToFileBrowserColumnWidthConverter.Convert: Cannot convert non-string value to GridLength. value is {parameter}");
                    return DependencyProperty.UnsetValue;
            }

            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, $"BoolToFileBrowserColumnWidthConverter.Convert: Cannot convert the values array to GridLength. Values array is {values}");
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Convert back from GridLength (Width of columns) to Bool.
        /// This conversion is not supported.
        /// </summary>
        /// <param name="value"> The value to convert.</param>
        /// <param name="targetTypes"> System expects to supply the following parameter targetType which is not used here.</param>
        /// <param name="parameter"> System expects to supply the following parameter which is not used here.</param>
        /// <param name="culture"> System expects to supply the following parameter which is not used here.</param>
        /// <returns> Returns an array of unset values.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolToFileBrowserColumnWidthConverter: ConvertBack not supported");
            // Two UnsetValue entries, one for each bound source. An array of a different length
            // would not match the bindings.
            return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
        }
    }
}
