/*
 * Converts between a bound value and a checked state: Convert returns whether the value equals the
 * parameter, using object.Equals, so two nulls count as equal.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;
using PRIRORA.NetworkTypes;
namespace BrariTor
{
    internal class EditorInfoSymbolSite: IValueConverter
    {
        public EditorInfoSymbolSite()
        {
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
                return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True returns the parameter itself and false returns SaveStatus.none. A value that is
            // not a bool throws on the cast.
            return (bool)value ? parameter : SaveStatus.none;
        }
    }
}
