/*
 * Tests whether a bound enum value equals the enum member passed as the converter parameter and
 * returns the result as a bool. The input is checked in a fixed order, non-null, an enum, a
 * parameter that is an enum, then the same enum type, and each failure is traced and answered with
 * DependencyProperty.UnsetValue. The reverse direction is not supported.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Compare an enumeration to a presented entry.
    /// </summary>
    public sealed class EnumValueToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public EnumValueToBoolConverter()
        {
        }

        private static readonly EnumValueToBoolConverter s_instance = new EnumValueToBoolConverter();
        public static EnumValueToBoolConverter Instance => s_instance;

        #region IValueConverter

        /// <summary>
        /// Convert an enumeration to bool.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EnumValueToBoolConverter.Convert: value must be non-null");
                return DependencyProperty.UnsetValue;
            }

            // Boxed enum values derive from System.Enum, so ints and strings are rejected even
            // when they hold a matching number or name.
            if (!(value is Enum))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EnumValueToBoolConverter.Convert: value {0} provided is not an Enum entry.", value);
                return DependencyProperty.UnsetValue;
            }

            // A ConverterParameter written as plain text in XAML arrives as a string and fails
            // here; the parameter has to be a typed enum value, e.g. one given through x:Static.
            if (!(parameter is Enum))
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EnumValueToBoolConverter.Convert: parameter {0} is invalid.", parameter);
                return DependencyProperty.UnsetValue;
            }

            // Enum.Equals would already return false for two different enum types; checking the
            // types first turns that case into a traced error instead of a silent false.
            if (value.GetType() != parameter.GetType())
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EnumValueToBoolConverter.Convert: value {0} and parameter {1} are different enum type.", value, parameter);
                return DependencyProperty.UnsetValue;
            }

            // Equals on boxed enums compares the exact underlying value, so for a flags enum a
            // combined value is true only when it equals the parameter, not when it merely
            // contains that flag.
            return value.Equals(parameter);
        }

        /// <summary>
        /// Convert back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning UnsetValue from ConvertBack makes the binding leave its source unchanged.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EnumValueToBoolConverter.ConvertBack: Unsupported value type");
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
