using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.DisplayUtils.DisplayStrings;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converter object for conversion of 'double' values into a string representation of double gain DB display
    /// </summary>
    public class DoubleToGainStringConverter : IValueConverter
    {
        /// <summary>
        /// an instance object to convert a double gain value into a string for GUI controls.
        /// (will be removed, here for backward compatibility only)
        /// </summary>
        public static DoubleToGainStringConverter Instance { get; } = new DoubleToGainStringConverter();

        /// <summary>
        /// Convert a double value into a string for displaying 'gain'
        /// </summary> 
        /// <param name="value">The value to persist.</param>
        /// <param name="targetType">not used</param> 
        /// <param name="parameter">Converter parameter: not used</param> 
        /// <param name="culture">Converter parameter: not used</param> 
        /// <returns>String representing the value as 'gain'</returns> 
        public object Convert(object     value,
                              Type       targetType,
                              object     parameter,
                              CultureInfo culture)
        {
            // Only a boxed double is accepted; other numeric types yield UnsetValue.
            if (value is double gain)
            {
                // Formatting is left entirely to GainDisplayString.
                return gain.GainDisplayString();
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
