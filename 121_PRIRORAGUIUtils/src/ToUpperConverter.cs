using System;
using System.Globalization;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converts a string to upper case.
    /// </summary>
    public sealed class ToUpperConverter : IValueConverter
    {
        /// <summary>
        /// Provides a singleton instance to avoid unnecessary extra instances being created.
        /// </summary>
        public static ToUpperConverter Instance { get; } = new ToUpperConverter();

        #region IValueConverter Members
        /// <summary>
        /// Convert an object to upper case
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null yields UnsetValue with no trace, unlike a value of another type, which is
            // logged.
            if (value == null)
            {
              return DependencyProperty.UnsetValue;
            }

            var result = value as string;
            if (result != null)
            {
                // ToUpper uses the current culture, so the result can depend on the machine's
                // locale.
                return result.ToUpper();
            }

            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "ToUpperConverter: Cannot convert value '{0}' to string", value.GetType());
            return DependencyProperty.UnsetValue;
        }
        
        /// <summary>
        /// Not supported since this is an one way converter
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "ToUpperConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }


}
