using System;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converts any object to bool indicating if the object is of the specific type.
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public sealed class ObjectIsOfTypeConverter : IValueConverter
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public ObjectIsOfTypeConverter()
        {
        }

        public static ObjectIsOfTypeConverter Instance { get; } = new ObjectIsOfTypeConverter();

        #region IValueConverter

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var type = parameter as Type;
            // A missing or non-Type parameter gives false. A null value is never an instance, so
            // it gives false as well.
            return type != null && type.IsInstanceOfType(value);
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter. ConvertBack returns UnsetValue without a trace entry.
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
