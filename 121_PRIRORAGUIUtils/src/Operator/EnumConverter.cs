namespace PRIRORA.GUIUtils.Operator
{
    using global::GUIUtils;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converter between an Enum value and its underlying number, in both directions.
    /// </summary>
    public sealed class EnumAndNumberBidirectionalConverter : IValueConverter
    {
        private static readonly EnumAndNumberBidirectionalConverter s_instance = new EnumAndNumberBidirectionalConverter();

        /// <summary>
        /// Gets an instance.
        /// </summary>
        public static EnumAndNumberBidirectionalConverter Instance => s_instance;

        /// <summary>
        /// Converts a number into an Enum of targetType, or an Enum object into its underlying number.
        /// </summary>
        /// <param name="value">This is an enum to be converted (or a raw number).</param>
        /// <param name="targetType">This is the data type whose value corresponds.</param>
        /// <param name="parameter">This data is not used.</param>
        /// <param name="culture">This data is not used.</param>
        /// <returns>Returns the converted object, or null.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes through as null in both directions.
            if(null == value)
            {
                return null;
            }

            // The enum target type is checked first, so a number bound to an enum property becomes
            // that enum, even when no member has that value.
            if (targetType.IsEnum)
            {
                return Enum.ToObject(targetType, value);
            }

            if (value.GetType().IsEnum)
            {
                // Gives the enum's underlying numeric type, for example int for a default enum,
                // not the type the binding asked for.
                return System.Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            }

            return null;
        }

        /// <summary>
        /// This uses the same Convert implementation for conversion and conversion back.
        /// </summary>
        /// <param name="value">value.</param>
        /// <param name="targetType">targetType.</param>
        /// <param name="parameter">parameter.</param>
        /// <param name="culture">culture.</param>
        /// <returns>Returns the back converted value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Works for both directions because Convert picks its direction from the target type
            // and the value type.
            return this.Convert(value, targetType, parameter, culture);
        }
    }

    /// <summary>
    /// Helpers converting between Enum objects and their member names.
    /// </summary>
    public static class EnumConverterUtils
    {
        /// <summary>
        /// Converts an Enum object into a string.
        /// </summary>
        /// <param name="value">This is an enum to be converted.</param>
        /// <returns>Returns the member name, or an empty string.</returns>
        public static string EnumToString(object value)
        {
            string result = "";
            if (!(value is Enum))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(
                    TraceEventType.Error,
                    (int)GUIUtilsTraceIDs.NonFatal,
                    "EnumConverterUtils.EnumToString: value {0} provided is not an Enum entry.",
                    value);
                return result;
            }

            // Returns an empty string when the value has no named member, such as a combined flags
            // value.
            if (Enum.GetName(value.GetType(), value) is string name)
            {
                result = name;
            }

            return result;
        }

        /// <summary>
        /// Converts an Enum member name represented in a string into an Enum object of type targetType.
        /// </summary>
        /// <param name="value">This is an Enum member name in string form.</param>
        /// <param name="targetType">This is the data type which is an Enum type.</param>
        /// <returns>Returns an object of targetType.</returns>
        public static object StringToEnum(string value, Type targetType)
        {
            if (targetType.IsEnum)
            {
                try
                {
                    // An empty string would fail to parse and print a message.
                    if (value == string.Empty)
                    {
                        return DependencyProperty.UnsetValue;
                    }

                    // Matching of member names is case-insensitive.
                    return Enum.Parse(targetType, value, true);
                }
                catch (Exception e)
                {
                    global::GUIUtils.ConverterTrace.Source.TraceEvent(
                        TraceEventType.Error,
                        (int)GUIUtilsTraceIDs.NonFatal,
                        "EnumConverterUtils.StringToEnum: Conversion failed with {0}",
                        e.ToString());
                }
            }
            else
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(
                    TraceEventType.Error,
                    (int)GUIUtilsTraceIDs.NonFatal,
                    "EnumConverterUtils.StringToEnum: Cannot convert non-Enum type to Enum");
            }

            // Every failure ends here, so callers receive UnsetValue rather than an exception.
            return DependencyProperty.UnsetValue;
        }
    }
}
