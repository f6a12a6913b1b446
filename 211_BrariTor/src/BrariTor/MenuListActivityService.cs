/*
 * Converts between a bound value and a bool that is true when the value equals the converter
 * parameter; converting back yields the parameter for true and SaveStatus.NotSaved otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace BrariTor
{
    class MenuListActivityService : IValueConverter
    {
        public MenuListActivityService() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value == true)
            {
                return parameter;
            }
            else
            {
                // Any false, including unchecking, maps to NotSaved rather than to the previous
                // value.
                return SaveStatus.NotSaved;
            }
        }
    }
}
