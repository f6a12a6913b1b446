using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// The LedColourToNameStringConverter class provides conversion between core colours and string values
    /// giving their name.
    /// </summary>
    public sealed class LedColourToNameStringConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance for code use; the type has no state.
        /// </summary>
        private static readonly LedColourToNameStringConverter s_instance = new LedColourToNameStringConverter();

        /// <summary>
        /// Gets an instance of this type
        /// </summary>
        public static LedColourToNameStringConverter Instance
        {
            get { return s_instance; }
        }

        #region IValueConverter Implementation

        /// <summary>
        /// Converts the specified value to the specified target type
        /// </summary>
        /// <param name="value">LedColour value to convert</param>
        /// <param name="targetType">Must be String</param>
        /// <param name="parameter">Not used - must be null</param>
        /// <param name="culture">Culture to use when performing the conversion</param>
        /// <returns>string object or DependencyProperty.UnsetValue</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // targetType is not checked; the result is always a string or UnsetValue.
            if(value is LedColourType led)
            {
                switch(led)
                {
                    case LedColourType.NotSet:
                        return @"None";
                    case LedColourType.White:
                        return @"White";
                    case LedColourType.Red:
                        return @"Red";
                    case LedColourType.Green:
                        return @"Green";
                    case LedColourType.Blue:
                        return @"Blue";
                    case LedColourType.Cyan:
                        return @"Cyan";
                    case LedColourType.Magenta:
                        return @"Magenta";
                    case LedColourType.Yellow:
                        return @"Yellow";
                    case LedColourType.Orange:
                        return @"Orange";
                    case LedColourType.Purple:
                        return @"Purple";
                    // The two-word colours get a space in their display names, so these names do
                    // not match the enum member names.
                    case LedColourType.LightGreen:
                        return @"Light Green";
                    case LedColourType.Pink:
                        return @"Pink";
                    case LedColourType.LightBlue:
                        return @"Light Blue";
                    case LedColourType.Black:
                        return @"Black";
                }
            }

            // Reached for a non-colour value or a colour outside the switch. The trace text names
            // the converter as ColorNameConverter.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, @"ColorNameConverter: Cannot convert value to a colour name.");
            return DependencyProperty.UnsetValue; // use DependencyProperty.UnsetValue if we should provide default value
        }

        /// <summary>
        /// ConvertBack not supported
        /// </summary>
        /// <param name="value">Not used</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>DependencyProperty.UnsetValue</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, @"ColorNameConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue; // use DependencyProperty.UnsetValue if we should provide default value
        }

        #endregion IValueConverter Implementation
    }
}
