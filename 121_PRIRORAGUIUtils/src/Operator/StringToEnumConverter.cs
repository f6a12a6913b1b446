/*
 * WPF converter that turns a bound string into a value of the enum type given as the converter
 * parameter, and turns an enum back into a string. Both directions pass the work to
 * EnumConverterUtils.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils.Operator
{

    /// <summary>
    /// This converter provides String to Enum conversion.
    /// For Enum to Enum conversion use <see cref="EnumToEnumConverter"/>
    /// </summary>
    public sealed class StringToEnumConverter : IValueConverter
    {
        private static readonly StringToEnumConverter s_instance = new StringToEnumConverter();
        public static StringToEnumConverter Instance => s_instance;

        /// <summary>
        /// Only a null parameter is traced; a parameter that is not a Type gives UnsetValue
        /// silently, as does a null value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringToEnumConverter: Enum type passed in parameter cannot be null.");
                return DependencyProperty.UnsetValue;
            }

            if (!((parameter as Type) != null))
            {
                return DependencyProperty.UnsetValue;
            }
            // A null bound value yields no value, like a missing parameter.
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }
            // The value goes through ToString, so any bound object, not just a string, reaches the
            // parse.
            return EnumConverterUtils.StringToEnum(value.ToString(), parameter as Type);	
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter and target type are ignored here; only the value is passed on.
            return EnumConverterUtils.EnumToString(value);
        }
    }
}
