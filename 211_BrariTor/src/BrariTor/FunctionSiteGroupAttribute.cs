/*
 * Binds an enum value to a boolean, for radio-button style use: Convert is true only when the
 * value equals the converter parameter.
 */
namespace BrariTor
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Converts the SaveStatus enum to a boolean.
    /// </summary>
    internal class FunctionSiteGroupAttribute : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return object.Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checked gives back the parameter, unchecked gives SaveStatus.BottomMenuShowing; a
            // null value throws on the bool cast.
            return ((bool)value) ? parameter : SaveStatus.BottomMenuShowing;
        }
    }
}
