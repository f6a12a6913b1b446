using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// value converter for the '+'/'-' Signs in front of an displayed value.
    /// (currently used for fader value displays, pan display and eq gain display)
    /// </summary>
    public sealed class ValueSignConverter : IValueConverter
    {
        /// <summary>
        /// instance for rebinding a value to the sign
        /// </summary>
        private static readonly ValueSignConverter s_instance = new ValueSignConverter();
        /// <summary>
        /// a static instance to convert the value into a symbol
        /// </summary>
        public static ValueSignConverter Instance => s_instance;

        private ValueSignConverter() { }

        /// <summary>
        ///  Convert a number to a symbol representing the operator e.g. '-', '+' or none.
        /// </summary>
        /// <param name="value">the value from which the sign is taken off e.g. '1.34'</param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Converter parameter: unused</param>
        /// <param name="culture">Converter parameter: unused</param>
        /// <returns>A symbol representing the operator for the displayed <paramref name="value"/>.
        /// the value can be evaluated as follows: value &lt; 0 = '-' , value &gt; 0 = '+' , value = 0 =  empty</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is traced as an error and yields UnsetValue rather than an empty sign,
            // so the binding falls back.
            if (value == null)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "ValueSignConverter: value must be non-null");
                return DependencyProperty.UnsetValue;
            }
            Type type = value.GetType();
            if (type == typeof(float))
            {
                float floatValue = (float) value;

                // Magnitudes below 0.000001 count as zero and get no sign, so a fader at
                // -0.0000001 shows no "-" in front of "0.0".
                if (System.Math.Abs(floatValue) < 0.000001f)
                {
                    return string.Empty;
                }
                if (floatValue < 0)
                {
                    return "-";
                }
                if (floatValue > 0)
                {
                    return "+";
                }
            }
            else if (type == typeof(double))
            {
                double doubleValue = (double) value;
                if (System.Math.Abs(doubleValue) < 0.000001)
                {
                    return string.Empty;
                }
                if (doubleValue < 0)
                {
                    return "-";
                }
                if (doubleValue > 0)
                {
                    return "+";
                }
            }
            else if (type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(sbyte))
            {
                // Widening to long is lossless for every accepted type, so one comparison path
                // covers them all.
                long longValue = System.Convert.ToInt64(value);
                if (longValue == 0)
                {
                    return string.Empty;
                }
                if (longValue < 0)
                {
                    return "-";
                }
                if (longValue > 0)
                {
                    return "+";
                }
            }
            // Reached by any other type, and by a float or double NaN, which fails all three
            // comparisons.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                "ValueSignConverter: Cannot find the sign of the value");
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Not supported method used for the interface implementation only.
        /// </summary>
        /// <returns><see cref="DependencyProperty.UnsetValue"/>, as the method is not supported</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                "ValueSignConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }
    }
}
