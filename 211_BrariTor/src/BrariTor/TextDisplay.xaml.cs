using System;
using System.Windows;
using System.Windows.Controls;

namespace BrariTor
{
    /// <summary>
    /// Binds a group of toggles to a single value: each toggle's parameter is the value it stands
    /// for.
    /// </summary>
    internal class ReferenceListEditorSerializer : System.Windows.Data.IValueConverter
    {
        public ReferenceListEditorSerializer()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The toggle reads as checked only when the bound value equals its own parameter.
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Clearing a toggle leaves the bound value as it is, so the value chosen by the
            // newly checked toggle stays.
            if (!(bool)value)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            return parameter;
        }
    }
}
