using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.DisplayUtils.DisplayStrings;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converter object for conversion of 'double' values into a string representation of a percentage display
    /// followed by "%".
    /// </summary>
    public class DoubleToPercentageStringConverter : IValueConverter
    {
        /// <summary>
        /// an instance object to convert a double value into a percentage string for GUI controls.
        /// (will be removed, here for backward compatibility only)
        /// </summary>
        public static DoubleToPercentageStringConverter Instance { get; } = new DoubleToPercentageStringConverter();

        /// <summary>
        /// Convert a double value into a string for displaying a percentage
        /// </summary> 
        /// <param name="value">The value to persist.</param>
        /// <param name="targetType">not used</param> 
        /// <param name="parameter">Converter parameter: not used</param> 
        /// <param name="culture">Converter parameter: not used</param> 
        /// <returns>String representing the value as percentage</returns> 
        public object Convert(object     value,
                              Type       targetType,
                              object     parameter,
                              CultureInfo culture)
        {
            // Only a boxed double is accepted; other numeric types yield UnsetValue.
            if (value is double percentage)
            {
                // The "%" is added here, so PercentDisplayString's Value must not already contain
                // it, or it shows twice.
                return percentage.PercentDisplayString().Value + "%";
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary> 
        /// Not supported.
        /// </summary>
        /// <param name="value">not used</param>
        /// <param name="targetType">not used</param> 
        /// <param name="parameter">Converter parameter: not used</param> 
        /// <param name="culture">Converter parameter: not used</param> 
        /// <returns><see cref="DependencyProperty.UnsetValue"/></returns> 
        public object ConvertBack(object     value,
                                  Type       targetType,
                                  object     parameter,
                                  CultureInfo culture)
        {
            // One-way only; returns UnsetValue without tracing.
            return DependencyProperty.UnsetValue;
        }
    }
}
