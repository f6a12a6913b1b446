/*
 * Value converter that maps a bound value to true when it equals the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace BrariTor
{
    internal class RegistrySetConditionSet : IValueConverter
    {
        public RegistrySetConditionSet()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The box is checked only when the value equals the parameter.
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A true value maps back to the parameter, and false maps to SaveStatus.Invalid. The
            // value must be a bool or the cast throws.
            return ((bool)value) ? parameter : SaveStatus.Invalid;
        }
    }
}
