/*
 * Maps a bound value to true when it equals the converter parameter, and maps a checked flag back
 * to that parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace BrariTor
{
    internal class WindowTokenDatabaseEditor : IValueConverter
    {
        public WindowTokenDatabaseEditor()
        {

        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unchecked flag maps to SaveStatus.Accept; value must be a boxed bool, or the cast
            // throws.
            if ((bool)value is false)
                return SaveStatus.Accept;
            return parameter;
        }
    }
}
