/*
 * Converts between a bound value and a fixed converter parameter. Convert yields true exactly when
 * object.Equals finds the two equal, and ConvertBack returns the parameter as the new source value
 * when the control reports true.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Windows.Data;

namespace BrariTor
{
    internal class DiskContextMethodTree : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unchecked control leaves the bound value
            // unchanged.
            if (!(bool)value)
            {
                return Binding.DoNothing;
            }
            return parameter;
        }
    }
}
