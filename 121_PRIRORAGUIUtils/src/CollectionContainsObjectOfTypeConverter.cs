/*
 * Answers whether a collection holds at least one element of a given type, with that Type passed
 * as the converter parameter. Every input it cannot use gives false rather than an error, and the
 * reverse direction throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converts IEnumerable to bool indicating if any element inside the enumerable collection is of the specific type.
    /// </summary>
    [ValueConversion(typeof(IEnumerable<object>), typeof(bool))]
    public class CollectionContainsObjectOfTypeConverter : IValueConverter
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public CollectionContainsObjectOfTypeConverter()
        {
        }

        private static readonly CollectionContainsObjectOfTypeConverter s_instance = new CollectionContainsObjectOfTypeConverter();
        public static CollectionContainsObjectOfTypeConverter Instance => s_instance;

        #region IValueConverter

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // IEnumerable<object> matches collections of reference types through covariance but
            // not collections of value types such as List<int>; those, a null value or a parameter
            // that is not a Type all give false.
            if (value is IEnumerable<object> collection && parameter is Type type && type != null)
            {
                foreach (var item in collection)
                {
                    // IsInstanceOfType also matches derived types and interface implementations,
                    // and the loop stops at the first match; null items never match.
                    if (type.IsInstanceOfType(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
