/*
 * WPF binding converter between a value and a bool: Convert is true when the value equals the
 * parameter, and ConvertBack returns the parameter for true or SaveStatus.StoreNow for false.
 */
using System;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace BrariTor
{
    class SaveStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return object.Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(bool)value)
                return SaveStatus.StoreNow;
            return parameter;
        }
    }
}
