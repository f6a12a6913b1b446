/*
 * WPF converter that reports whether one number is greater than another, as a multi-binding of two
 * values or as a single binding compared to its parameter. Inputs that fail to parse count as 0.
 * Null inputs give DependencyProperty.UnsetValue and an error trace, and conversion back is not
 * supported.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils.Operator
{
    public class GreaterThanConverter : IMultiValueConverter, IValueConverter
    {
        private static readonly GreaterThanConverter s_instance = new GreaterThanConverter();
        public static GreaterThanConverter Instance => s_instance;

        /// <summary>
        /// Expects at least two values; both are parsed from ToString with the current culture.
        /// </summary>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values[0] == null || values[1] == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "GreaterThanConverter: values must be non-null");
                return DependencyProperty.UnsetValue;
            }

            // A failed parse leaves 0, so "abc" > "-1" gives true.
            double.TryParse(values[0].ToString(), out double val1);

            double.TryParse(values[1].ToString(), out double val2);

            return val1 > val2;
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "GreaterThanConverter: ConvertBack not supported");
            return null;
        }

        /// <summary>
        /// The bound value is parsed with the binding's culture, but the parameter with the
        /// invariant culture. A XAML parameter such as "0.5" therefore reads the same in every
        /// locale.
        /// </summary>
        object IValueConverter.Convert(object val, Type t, object p, CultureInfo c)
        {
            if (val == null || p == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "GreaterThanConverter: values must be non-null");
                return DependencyProperty.UnsetValue;
            }

            double.TryParse(System.Convert.ToString(val, c), NumberStyles.Float | NumberStyles.AllowThousands, c, out double val1);
            double.TryParse(System.Convert.ToString(p, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double val2);

            return val1 > val2;
        }

        object IValueConverter.ConvertBack(object val, Type t, object p, CultureInfo c)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "GreaterThanConverter: ConvertBack not supported");
            return null;
        }
    }

}
