/*
 * WPF converter that reports whether the bound value is null, with the result reversed when the
 * parameter is true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils.Operator
{
    public class IsNullConverter : IValueConverter
    {

        public static IsNullConverter Instance { get; } = new IsNullConverter();

        /// <summary>
        /// The parameter may be a bool or a string that bool.TryParse accepts; any other parameter
        /// leaves the test unreversed. Example: a null value with parameter "true" gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool inverse = false;

            if (parameter != null)
            {
                if (parameter is bool)
                {
                    var p = (bool) parameter;
                    inverse = p;
                }
                else
                {
                    if (bool.TryParse(parameter.ToString(), out bool result))
                    {
                        inverse = result;
                    }
                }
            }

            return inverse ? (value != null) : (value == null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
