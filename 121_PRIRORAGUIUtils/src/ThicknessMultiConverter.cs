using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// This class implements an IMultiValueConverter class that is used in a WPF UI
    /// to uses a Thickness component from underlying Appearance state to set
    /// a specific component of the Thickness property required by the UI.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This object does not need to be disposed.")]
    public sealed class ThicknessMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Constructor for the default converter of Thickness to double.
        /// </summary>
        public ThicknessMultiConverter()
        {
        }

        /// <summary>
        /// Get an instance of this class.
        /// </summary>
        public static ThicknessMultiConverter Instance
        {
            get
            {
                return new ThicknessMultiConverter();
            }
        }

        /// <summary>
        /// Convert the data to a destination value for display in a UI.
        /// </summary>
        /// <param name="value">The Thickness value to convert.</param>
        /// <param name="targetType">The type in which to convert to. This is not used.</param>
        /// <param name="parameter">A string of the form "Left", "Top", "Right" or "Bottom".</param>
        /// <param name="culture">The CultureInfo object that represents the culture in which the converter is running. This is not used.</param>
        /// <returns>double that represents the input Thickness type and parameter in a form suitable for display in a UI.</returns>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
			if (parameter is string param && param.Length > 0)
			{
				// A null separator array splits on any whitespace, and empty entries are dropped,
				// so "Left  Top" gives two names. Lowercasing uses the supplied culture.
				var paramItems = param.ToLower(culture).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				// Any side that is not named stays 0.
				Thickness thickness = default;

				// The i-th name takes the i-th value: "left right" with {2.0, 5.0} gives Left 2
				// and Right 5. There must be at least as many values as names, each a boxed
				// double, or the index or the cast throws. A repeated name keeps the later value.
				for (var i = 0; i < paramItems.Length; i++)
				{
					switch (paramItems[i])
					{
						case "left":
							thickness.Left = (double)value[i];
							break;
						case "right":
							thickness.Right = (double)value[i];
							break;
						case "top":
							thickness.Top = (double)value[i];
							break;
						case "bottom":
							thickness.Bottom = (double)value[i];
							break;
						default:
							// One unknown name discards the whole result, including sides already
							// set.
							return DependencyProperty.UnsetValue;
					}
				}

				return thickness;
			}

			// Also returned for a null, non-string or empty parameter.
			return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Convert the UI input back to a value from which to set the data.
        /// </summary>
        /// <param name="value">The string that represents the Thickness value to convert back. This is not used.</param>
        /// <param name="targetType">The type in which to convert to. This is not used.</param>
        /// <param name="parameter">A string of the form "Left", "Top", "Right" or "Bottom".</param>
        /// <param name="culture">The CultureInfo object that represents the culture in which the converter is running. This is not used.</param>
        /// <returns>Nothing; only a source-destination converter is implemented.</returns>
        /// <exception cref="NotSupportedException">Thrown when this method is called, because we have no back-conversions.</exception>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    } // end of class ThicknessMultiConverter
} // end of namespace PRIRORA.GUIUtils
