namespace PRIRORA.GUIUtils.Text
{
    using global::GUIUtils;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converts a string into a shorter string by removing characters from its end.
    /// </summary>
    /// <remarks>
    /// This converter will always return the value UnsetValue from the ConvertBack method
    /// because two-way conversion is not supported.  The Convert method reads the number of
    /// characters to remove from the passed parameter, which should be a string containing
    /// an integer only.  If the parameter cannot be read, or the number is larger than the
    /// length of the string, the string is returned unchanged.
    /// </remarks>
    public sealed class StringTruncateConverter : IValueConverter
    {
        private static readonly StringTruncateConverter s_instance = new StringTruncateConverter();

        /// <summary>
        /// Gets an instance.
        /// </summary>
        public static StringTruncateConverter Instance => s_instance;

        /// <summary>
        /// Removes the given number of characters from the end of a string.
        /// </summary>
        /// <param name="value">This is a string to truncate.</param>
        /// <param name="targetType">The target type is not used.</param>
        /// <param name="parameter">This is the number of characters to truncate with.</param>
        /// <param name="culture">The culture is not used.</param>
        /// <returns>Returns the truncated string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;
            if (str != null)
            {
                // Empty strings and a missing parameter come back unchanged with no tracing.
                if (str.Length == 0 || parameter == null)
                {
                    return str;
                }

                // The parameter may be a number or text, because ToString is parsed either way.
                if (!int.TryParse(parameter.ToString(), out int countCharsToTruncFrom))
                {
                    return str;
                }

                // Asking to remove exactly the string length gives an empty string rather than the
                // original.
                if (countCharsToTruncFrom > str.Length)
                {
                    return str;
                }

                // For example "Hello" with parameter 2 keeps 3 characters and gives "Hel".
                int countCharsToRead = str.Length - countCharsToTruncFrom;
                str = str.Substring(0, countCharsToRead);
            }

            // A value that is not a string gives null here.
            return str;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="value">value.</param>
        /// <param name="targetType">targetType.</param>
        /// <param name="parameter">parameter.</param>
        /// <param name="culture">culture.</param>
        /// <returns>Returns Unset.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(
                TraceEventType.Error,
                (int)GUIUtilsTraceIDs.NonFatal,
                "StringTruncateConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }
    }
}
