using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace BrariTor
{
    /// <summary>
    /// An IValueConverter that converts a bool to a SaveStatus
    /// </summary>
    internal class SaveStatusBoolConverter : IValueConverter
    {
        #region Public Methods

        /// <summary>
        /// Checks whether the bound SaveStatus value equals the converter parameter.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The SaveStatus value this target stands for.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A bool value indicating whether the bound SaveStatus value equals the parameter.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Equals handles a null value, and boxed enum values of the same type compare by
            // value.
            return Equals(value, parameter);
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The SaveStatus value this target stands for.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.If the method returns null, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unchecked button returns the default SaveStatus, so unchecking any button sets
            // the source to that value rather than leaving it unchanged.
            if (!((bool)value))
            {
                return default(SaveStatus);
            }

            // The only other value we can get here is "true" which means this is the 
            // one that we want. This works because these enumeration values map 
            // nicely to boolean values.
            return parameter;
        }

        #endregion Public Methods
    }
}
