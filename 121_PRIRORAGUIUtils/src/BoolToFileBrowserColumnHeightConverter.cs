using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;


namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Provides functionality for converting <see cref="bool"/> into row height for columns in the autoclip file browser
    /// </summary>
    public class BoolToFileBrowserColumnHeightConverter : IValueConverter
    {
        private const double GridRowStdHeight = 30;

        #region IValueConverter Members

        /// <summary>
        /// Converts <see cref="bool"/> into a row height as <see cref="double"/>.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                var isExpanded = (bool)value;
                // The expanded height is fixed at 30; collapsed rows get a height of 0.
                return (isExpanded ? GridRowStdHeight : 0d);
            }

            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, string.Format("BoolToFileBrowserColumnHeightConverter.Convert: Cannot convert non-bool value to double. value is {0}", value));
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Not supported since this is an one way converter
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "BoolToFileBrowserColumnHeightConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
