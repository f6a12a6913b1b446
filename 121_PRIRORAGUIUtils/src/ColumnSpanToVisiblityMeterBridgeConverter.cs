using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converter for converting between ColumnSpans and a Visiblity Converter.
    /// </summary>
    public sealed class ColumnSpanToVisiblityMeterBridgeConverter : IMultiValueConverter
    {
        #region constant variables 
        /// <summary>
        /// The width of one meter column in device-independent units. A span of 2 grid columns is
        /// taken to fill one such width.
        /// </summary>
        private const double ColumnWidth = 226;
        #endregion

        /// <summary>
        /// Public initialisation method.
        /// </summary>
        public ColumnSpanToVisiblityMeterBridgeConverter()
        {
        }

        /// <summary>
        /// Each get makes a new instance, unlike the other converters here, which share one cached
        /// instance.
        /// </summary>
        public static ColumnSpanToVisiblityMeterBridgeConverter Instance => new ColumnSpanToVisiblityMeterBridgeConverter();

        /// <summary>
        /// Convert from column span and actual width to visibility.
        /// </summary>
        /// <param name="values"> Array of inputs,at index 0 the ColumnSpan, at index 1 the ActualWidth.</param>
        /// <param name="targetType"> System expects to supply the following parameter targetType which is not used here.</param>
        /// <param name="parameter"> System expects to supply the following parameter which is not used here.</param>
        /// <param name="culture"> System expects to supply the following parameter which is not used here.</param>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length < 2)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "ColumnSpanToVisiblityMeterBridgeConverter: Must have 2 values to compare.");
                return DependencyProperty.UnsetValue;
            }

            // Checking for null first keeps a missing binding value apart from a value of the
            // wrong type.
            if (values.Any(x => x == null))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "ColumnSpanToVisiblityMeterBridgeConverter: Must have 2 non-null values to compare.");
                return DependencyProperty.UnsetValue;
            }

            // Values of the wrong type give UnsetValue with no trace entry.
            if (!(values[0] is int cs))
                return DependencyProperty.UnsetValue;
  
            if (!(values[1] is double aw))
                return DependencyProperty.UnsetValue;

            // Visible only when the width is exactly 1 to 4 times 226 and the span is twice that
            // count. For example, 452 wide with span 4 gives Visible, but 452.5 or span 3 gives
            // Collapsed. The widths are compared as doubles with ==, so a width that is not an
            // exact multiple never matches.
            return ((aw == ColumnWidth) && (cs == 2) ||
                    (aw == 2*ColumnWidth) && (cs == 4) ||
                    (aw == 3*ColumnWidth) && (cs == 6) ||
                    (aw == 4*ColumnWidth) && (cs == 8))
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Convert back from Visibility to Bool.
        /// This is not currently used and not supported.
        /// </summary>
        /// <param name="value"> The value to convert.</param>
        /// <param name="targetTypes"> System expects to supply the following parameter targetType which is not used here.</param>
        /// <param name="parameter"> System expects to supply the following parameter which is not used here.</param>
        /// <param name="culture"> System expects to supply the following parameter which is not used here.</param>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "ColumnSpanToVisiblityMeterBridgeConverter: ConvertBack not supported");
            // One UnsetValue entry, whatever the number of target types.
            return new object[] { DependencyProperty.UnsetValue };
        }
    }
}
