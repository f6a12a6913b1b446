using System;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converter for converting between <see cref="GridLength"/> and <see cref="double"/>.
    /// </summary>
    public class GridLengthConverter : IValueConverter
    {
        #region Singleton

        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public GridLengthConverter()
        {
        }

        private static readonly GridLengthConverter s_instance = new GridLengthConverter();
        /// <summary>
        /// Gets the <see cref="GridLengthConverter"/> singleton instance.
        /// </summary>
        public static GridLengthConverter Instance => s_instance;

        #endregion

        #region IValueConverter

        /// <summary>
        /// Convert between GridLength and double, depending on the target type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both directions use this method, and the binding's target type alone decides which
            // way to convert.
            if (targetType == typeof(GridLength))
            {
                if (value == null)
                {
                    // Any value that is not a double becomes Auto rather than an error.
                    return GridLength.Auto;
                }
                else if (value is Double)
                {
                    // A double becomes a pixel width. GridLength throws on a negative or NaN
                    // value.
                    return new GridLength((Double)value);
                }
                else
                {
                    return GridLength.Auto;
                }
            }
            else if (targetType == typeof(Double))
            {
                if (value is GridLength)
                {
                    // Only Value is taken, so star and Auto lengths lose their unit type.
                    return ((GridLength)value).Value;
                }
                else
                {
                    // NaN for any value that is not a GridLength, such as a null value.
                    return Double.NaN;
                }
            }

            // Any other target type gives null.
            return null;
        }

        /// <summary>
        /// Convert between GridLength and double, depending on the target type.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return this.ConvertBack(value, targetType, parameter, culture);
        }
        #endregion
    }
}
