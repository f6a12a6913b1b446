namespace PRIRORA.GUIUtils.Text
{
    using global::GUIUtils;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converter that takes in two pieces of data and tests if the first contains the second.
    /// </summary>
    public class StringContainsConverter : IValueConverter
    {
        /// <summary>
        /// The converter holds no state, so one shared instance serves every binding.
        /// </summary>
        private static readonly StringContainsConverter s_instance = new StringContainsConverter();

        /// <summary>
        /// Gets an instance.
        /// </summary>
        public static StringContainsConverter Instance => s_instance;

        /// <summary>
        /// Takes in two pieces of data and tests if the first contains the second.
        /// </summary>
        /// <param name="value">This is the sentence in which we are wishing to search in.</param>
        /// <param name="targetType">This is the object type we wish to convert to.</param>
        /// <param name="parameter">This is the value we wish to test if the first value contains.</param>
        /// <param name="culture">This is an object of the language we might wish to use; we do not care.</param>
        /// <returns>Returns true if the first value contains the second one.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(
                    TraceEventType.Error,
                    (int)GUIUtilsTraceIDs.NonFatal,
                    "StringContainsConverter | value must be non-null.");
                // UnsetValue makes the binding use its fallback value instead of a false result.
                return DependencyProperty.UnsetValue;
            }

            if (parameter == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(
                    TraceEventType.Error,
                    (int)GUIUtilsTraceIDs.NonFatal,
                    "StringContainsConverter | parameter must be non-null.");
                return DependencyProperty.UnsetValue;
            }

            // Check if we have an enum or a string for the value and parameter terms. Convert them to a string in either case.
            string value2CheckInto = value.GetType().IsEnum ? value.ToString() : (string)value;
            // A value that is neither an enum nor a string makes the cast throw an
            // InvalidCastException.
            string thingToCheckFor = parameter.GetType().IsEnum ? parameter.ToString() : (string)parameter;

            // The test is ordinal and case-sensitive, so "Drive" does not match "drive"; an empty
            // parameter always matches.
            return value2CheckInto.Contains(thingToCheckFor);
        }

        /// <summary>
        /// This should not be called. I did not expect this converter to need a "convert back" implementation.
        /// </summary>
        /// <param name="value">If you need this implementation, use the value parameter.</param>
        /// <param name="targetType">If you need this implementation, use the targetType parameter.</param>
        /// <param name="parameter">If you need this implementation, use the parameter parameter.</param>
        /// <param name="culture">If you need this implementation, use the culture parameter.</param>
        /// <returns>Returns Unset.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(
                TraceEventType.Error,
                (int)GUIUtilsTraceIDs.NonFatal,
                "StringContainsConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }
    }
}
