/*
 * Applies one arithmetic operation, coded in the binding parameter, to a double binding value, and
 * converts in the forward direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    public sealed class MathOperatorConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays 0 when the parameter is missing or too short, or when the value is not a
            // double.
            double d = 0d;
            //parameter will be a string in the form of "*#", where * is the math opereator and # is an int or double
            if (parameter is string s && s.Length > 1)
            {
                // Everything after the first character must parse as a double, or the binding gets
                // UnsetValue.
                if (!double.TryParse(s.Substring(1, s.Length - 1), out double operand))
                {
                    return DependencyProperty.UnsetValue;
                }
                if (value is double v)
                {
                    switch (s[0])
                    {
                        case '+':
                            // Sums and differences are made non-negative, so 3 with "-5" gives 2
                            // rather than -2.
                            d = Math.Abs(v + operand);
                            break;
                        case '-':
                            d = Math.Abs(v - operand);
                            break;
                        case '*':
                            d = v * operand;
                            break;
                        case '/':
                            // A zero operand gives infinity or NaN, as double arithmetic does.
                            d = v / operand;
                            break;
                        default:
                            return DependencyProperty.UnsetValue;
                    }
                }
            }
            return d;
        }
        /// <summary>
        /// Converting back is not supported and always returns UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
