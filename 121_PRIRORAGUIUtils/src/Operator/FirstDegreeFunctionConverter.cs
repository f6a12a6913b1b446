/*
 * WPF converter that computes y = a·x + B and its inverse.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PRIRORA.GUIUtils.Operator
{

    /// <summary>
    ///     A simple converter implementing 1st degree function.
    /// </summary>
    public class FirstDegreeFunctionConverter : IValueConverter
    {
        private double _a;
        private double _b;

        public double A
        {
            get => _a;
            set => _a = value;
        }

        public double B
        {
            get => _b;
            set => _b = value;
        }

        /// <summary>
        /// The slope comes from the converter parameter when it converts to a double, otherwise
        /// from A. Example: A = 2, B = 1, no parameter and value 3 give 7.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var a = CheckComponent(parameter, A);
            var x = CheckComponent(value, 0);
            return a * x + B;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var a = CheckComponent(parameter, A);
            // Inverse of Convert, so (7 − 1) / 2 gives back 3; a slope of 0 makes the double
            // division return infinity or NaN instead of throwing.
            return (CheckComponent(value, 0) - B) / a;
        }

        private double CheckComponent(object value, double defaultValue)
        {
            double v;
            if (value != null)
            {
                try
                {
                    v = System.Convert.ToDouble(value);
                }
                catch
                {
                    v = defaultValue;
                }
            }
            else
            {
                v = defaultValue;
            }
            return v;
        }
    }
}
