/*
 * Converts between a SaveStatus value and a bool: true when the bound value equals the converter
 * parameter, and back to the parameter when true or to SaveStatus.SaveValid when false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace BrariTor
{
    internal class SaveStatusConverter : IValueConverter
    {
        public SaveStatusConverter()
        {
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter,CultureInfo culture)
        {
            return (bool)value == false ? SaveStatus.SaveValid : parameter;
        }
    }
}
