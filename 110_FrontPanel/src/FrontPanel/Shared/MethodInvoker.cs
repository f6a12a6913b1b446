using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PRIRORA.GraphicsAssigner.PanLawCtrl;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Converts the values of two doubles to ellipse geometry.
    /// </summary>
    public class MethodInvoker : IMultiValueConverter
    {
        #region Methods

        /// <summary>
        /// Returns an ellipse geometry with width equal to the first double, and height equal to the second.
        /// </summary>
        /// <param name="values">Array of two doubles.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Ellipse geometry.</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a null array throws. Any other unexpected input yields an empty geometry.
            if (ReferenceEquals(values, null))
                throw new ArgumentNullException("values");

            if (values.Length == 2 && values[0] is double && values[1] is double)
            {
                // The centre is placed at half the size, so the ellipse fills a box that starts at
                // the origin. For example, 40 x 20 gives centre (20, 10) with radii of 20 and 10.
                double width = (double)values[0] * 0.5;
                double height = (double)values[1] * 0.5;
                return new EllipseGeometry(new Point(width, height), width, height);
            }
            
            // Wrong counts or types, such as unset bindings, give an empty geometry rather than an
            // error.
            return new EllipseGeometry();
        }

        /// <summary>
        /// Back conversion is not supported.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion Methods
    }
}
