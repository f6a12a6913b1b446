/*
 * Reports a control as on when the bound value equals its converter parameter, and turning it on
 * writes that parameter back to the source.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Globalization;
using System.Windows.Data;

namespace BrariTor
{
    internal class ListBoxBooleanConverter
        : IValueConverter
    {
        public ListBoxBooleanConverter()
        {
        }

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            return Equals( value, parameter );
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Turning a control off writes SaveStatus.None, not the earlier value.
            if( (Boolean)value == false )
            {
                return SaveStatus.None;
            }
            return parameter;
        }
    }
}
