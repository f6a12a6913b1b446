using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// This class implements an IValueConverter class that is used in a WPF UI
    /// to convert between a Thickness type and a single double.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This object does not need to be disposed.")]
    public sealed class ThicknessConverter : IValueConverter
    {
        /// <summary>
        /// Constructor for the default converter of Thickness to double.
        /// </summary>
        public ThicknessConverter()
        {
        }

        /// <summary>
        /// Get an instance of this class.
        /// </summary>
        public static ThicknessConverter Instance
        {
            // Each read returns a new converter, unlike the cached singletons elsewhere. It holds
            // no state, so separate copies behave the same.
            get { return new ThicknessConverter(); }
        }

        /// <summary>
        /// Convert the data to a destination value for display in a UI.
        /// </summary>
        /// <param name="value">The Thickness value to convert.</param>
        /// <param name="targetType">The type in which to convert to. This is not used.</param>
        /// <param name="parameter">A string of the form "Left", "Top", "Right" or "Bottom".</param>
        /// <param name="culture">The CultureInfo object that represents the culture in which the converter is running. This is not used.</param>
        /// <returns>double that represents the input Thickness type and parameter in a form suitable for display in a UI.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// Exactly one side name is accepted, ignoring case and surrounding spaces. A list such
			// as "left top" is rejected here, although the multi converter accepts it.
			if (parameter is string strParam && new string[] { "left", "top", "right", "bottom" }.Contains(strParam.Trim().ToLower()))
			{
				// The value is wrapped in a one-element array so that index 0 pairs with the
				// single side name. The result is a Thickness with only that side set: 4.0 with
				// "Top" gives (0,4,0,0).
				return ThicknessMultiConverter.Instance.Convert(new object[] { value }, targetType, parameter, culture);
			}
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
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    } // end of class ThicknessConverter
} // end of namespace PRIRORA.GUIUtils
