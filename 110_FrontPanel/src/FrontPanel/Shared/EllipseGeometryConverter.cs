using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Converter that builds an ellipse geometry filling the given width and height.
    /// </summary>
    public class EllipseGeometryConverter : IMultiValueConverter
    {
        #region Constructors
        public EllipseGeometryConverter()
        {
        }
        #endregion

        #region IMultiValueConverter Members

        /// <summary>
        /// Creates an ellipse geometry from a width and a height.
        /// </summary>
        /// <param name="values">Width and height.</param>
        /// <param name="targetType">Target data type</param>
        /// <param name="parameter">Converter parameter.</param>
        /// <param name="culture">Current culture.</param>
        /// <returns>The ellipse geometry, or an empty one if the values are not two doubles.</returns>
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (ReferenceEquals(values, null))
            {
                throw new
                    ArgumentNullException(nameof(values));
            }

            // Any value count other than two, or a value that is not a boxed double, gives an
            // empty geometry instead of an exception.
            if (values.Length == 2 && values[0] is double && values[1] is double)
            {
                // The centre is half the size, so the ellipse touches all four edges of the width
                // by height box; 100 by 40 gives centre (50, 20) with radii 50 and 20.
                var width = (double) values[0] * 0.5;
                var height = (double) values[1] * 0.5;
                return new EllipseGeometry(new Point(width, height), width, height);
            }

            return new EllipseGeometry();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
