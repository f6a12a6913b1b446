using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

using NSOsc = PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// A converter to convert a device type match into a bool
    /// </summary>
    public class DeviceTypeToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Singleton
        /// </summary>
        public static DeviceTypeToBoolConverter Instance = new DeviceTypeToBoolConverter();

        /// <summary>
        /// A Device Type Converter which enables UI elements to receive information from DCPS Remote Device Types
        /// </summary>
        /// <param name="value">A OSC Device Type</param>
        /// <param name="parameter">The Device Type the UI wants to concern.</param>
        /// <returns>true only if the device type is the same as the parameter.</returns>
        public System.Object Convert(System.Object value, System.Type targetType,
                                     System.Object parameter, System.Globalization.CultureInfo culture)
        {
            // Same type test as the visibility converter; a mismatched type yields UnsetValue
            // rather than false.
            if (value is NSOsc.OscDeviceType && parameter is NSOsc.OscDeviceType)
            {
                var dt = (NSOsc.OscDeviceType)value;
                var ui = (NSOsc.OscDeviceType)parameter;

                // Returns a boxed bool, suited to IsEnabled or IsChecked style bindings.
                return dt == ui;
            }
            return DependencyProperty.UnsetValue;
        }

        public System.Object ConvertBack(System.Object value, System.Type targetType,
                                         System.Object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only.
            return DependencyProperty.UnsetValue;
        }
    }
}
