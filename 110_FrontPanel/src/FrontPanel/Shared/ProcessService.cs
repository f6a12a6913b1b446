using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Converter used to control the filled portion of the MeterBar.
    /// </summary>
    public class ProcessService : IMultiValueConverter
    {
        #region Singleton Pattern Implementation

        /// <summary>
        /// Public so XAML can create instances; Instance gives one shared converter.
        /// </summary>
        public ProcessService()
        {
        }

        private static readonly ProcessService s_instance = new ProcessService();

        /// <summary>
        /// Gets the <see cref="ProcessService"/>.
        /// </summary>
        public static ProcessService Instance
        {
            get { return s_instance; }
        }

        #endregion Singleton Pattern Implementation

        #region IMultiValueConverter Members

        /// <summary>
        /// Converts source values to a value for the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the MultiBinding produces. The value BindingExpression.NoTarget indicates that the binding does not have a value to contribute (For more information, see the Remarks section).</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Null input throws, while a wrong length or wrong types fall through to the defaults
            // below.
            if (ReferenceEquals(values, null))
            {
                throw new ArgumentNullException("values");
            }

            var parameterString = parameter as string;
            // values[0] is a 0 to 1 proportion and values[1] the full height; for example, 0.25 of
            // 200 gives a 50 pixel fill.
            if (parameterString == "FillHeight" && values.Length == 2 && values[0] is double
                && values[1] is double)
            {
                double proportion = (double)values[0];
                double maxHeight = (double)values[1];
                if (proportion < 0)
                {
                    return (double)0;
                }

                // Proportions are clamped to 0 to 1, so the fill never exceeds maxHeight.
                if (proportion > 1)
                {
                    return maxHeight;
                }

                return maxHeight * proportion;
            }

            if (parameterString == "PeakMargin")
            {
                if (values.Length == 2 && values[0] is double
                                       && values[1] is double)
                {
                    double proportion = (double)values[0];
                    double maxHeight = (double)values[1];
                    if (proportion < 0)
                    {
                        return new Thickness(0);
                    }

                    if (proportion > 1)
                    {
                        // The bottom margin is one pixel less than the fill height, so the peak
                        // line sits just inside the fill top; for example, 0.5 of 200 gives a
                        // margin of 99.
                        return new Thickness(0, 0, 0, maxHeight - 1);
                    }

                    return new Thickness(0, 0, 0, (maxHeight * proportion) - 1);
                }

                return new Thickness(0);
            }

            // An unrecognised parameter gives an unset value instead of null.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Converts a binding target value to the corresponding binding source values.
        /// </summary>
        /// <param name="value">The target value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The bindings are one-way only.
            throw new NotSupportedException();
        }

        #endregion IMultiValueConverter Members
    }
}
