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
            // Clearing a toggle sets the bound value to Unknown rather than leaving it at the
            // previous choice.
            if (!(bool)value)
            {
                return PRIRORA.NetworkTypes.SaveStatus.Unknown;
            }
            return parameter;
        }
    }
}
