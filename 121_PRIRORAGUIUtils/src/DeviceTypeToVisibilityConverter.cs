using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

using NSOsc = PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// A converter to convert device visibility
    /// </summary>
    public class DeviceTypeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Singleton
        /// </summary>
        public static DeviceTypeToVisibilityConverter Instance = new DeviceTypeToVisibilityConverter();

        /// <summary>
        /// A Device Type Converter which enables UI elements to receive visibility information from DCPS Remote Device Types
        /// </summary>
        /// <param name="value">A OSC Device Type</param>
        /// <param name="parameter">The Device Type the UI wants to concern.</param>
        /// <returns>Visible only if the visibility information is the same as the parameter.</returns>
        public System.Object Convert(System.Object value, System.Type targetType,
                                     System.Object parameter, System.Globalization.CultureInfo culture)
        {
            // Both value and parameter must be OscDeviceType; a string parameter from XAML fails
            // the test and yields UnsetValue.
            if (value is NSOsc.OscDeviceType && parameter is NSOsc.OscDeviceType)
            {
                var dt = (NSOsc.OscDeviceType)value;
                var ui = (NSOsc.OscDeviceType)parameter;

                // Hidden, not Collapsed, so a non-matching element keeps its layout space.
                return dt == ui ? Visibility.Visible : Visibility.Hidden;
            }
            return DependencyProperty.UnsetValue;
        }

        public System.Object ConvertBack(System.Object value, System.Type targetType,
                                         System.Object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; a visibility cannot be mapped back to a device type.
            return DependencyProperty.UnsetValue;
        }
    }
}
