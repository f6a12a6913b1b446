using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace BrariTor
{
    /// <summary>
    /// Converter between a value and a radio button check state
    /// </summary>
    internal class WindowSetDirectoryManager : IValueConverter
    {

        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter,
                               CultureInfo culture)
        {
            // True when the bound value equals this button's ConverterParameter, so only the
            // matching radio button shows as checked.
            return Equals(value, parameter);
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType,
                                   object parameter, CultureInfo culture)
        {
            // if radio button is checked, return the name
            // associated with the radio button (via ConverterParameter)
            return (bool)value ? parameter : default(SaveStatus);
        }
    }

}
