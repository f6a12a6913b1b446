namespace PRIRORA.GUIUtils.Operator
{
    using global::GUIUtils;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// Converter that sums up multiple pieces of data.
    /// </summary>
    public sealed class AdditionConverter : IMultiValueConverter
    {
        private static readonly AdditionConverter s_instance = new AdditionConverter();

        /// <summary>
        /// Gets an instance.
        /// </summary>
        public static AdditionConverter Instance => s_instance;
        
        /// <summary>
        /// Sums up multiple pieces of data.
        /// </summary>
        /// <param name="values">The data we are wishing to sum up.</param>
        /// <param name="targetType">This is the object type we wish to convert to.</param>
        /// <param name="parameter">This is an object which is not used.</param>
        /// <param name="culture">This is an object of the language we might wish to use; we do not care.</param>
        /// <returns>Returns the sum of all of the pieces of data.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The sum starts at zero, so an empty values array gives 0.0.
            double sum = 0;

            if (values == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(
                    TraceEventType.Error,
                    (int)GUIUtilsTraceIDs.NonFatal,
                    "AdditionConverter: values must be non-null");
                return DependencyProperty.UnsetValue;
            }

            // Only boxed int and double items are added; other numeric types, strings and
            // UnsetValue are skipped without notice.
            sum = values.OfType<int>().Aggregate(sum, (current, v) => current + v);
            sum = values.OfType<double>().Aggregate(sum, (current, v) => current + v);
            // The result is always a double, even when every input is an int.
            return sum;
        }

        /// <summary>
        /// This should not be called. I did not expect this converter to need a "convert back" implementation.
        /// </summary>
        /// <param name="value">If you need this implementation, use the value parameter.</param>
        /// <param name="targetTypes">If you need this implementation, use the targetTypes parameter.</param>
        /// <param name="parameter">If you need this implementation, use the parameter parameter.</param>
        /// <param name="culture">If you need this implementation, use the culture parameter.</param>
        /// <returns>Returns null.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(
                TraceEventType.Error,
                (int)GUIUtilsTraceIDs.NonFatal,
                "AdditionConverter: ConvertBack not supported");
            return null;
        }
    }
}
