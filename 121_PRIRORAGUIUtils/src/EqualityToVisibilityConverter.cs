/*
 * Shows an element only when the first two bound values are equal, giving Visible on a match and
 * Collapsed otherwise. Values after the first two are ignored, and the reverse direction is not
 * supported.
 */
using System.Windows.Data;
using System.Windows;
using System.Diagnostics;

namespace PRIRORA.GUIUtils
{
    public sealed class EqualityToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public EqualityToVisibilityConverter()
        {
        }

        private static readonly EqualityToVisibilityConverter s_instance = new EqualityToVisibilityConverter();
        public static EqualityToVisibilityConverter Instance => s_instance;

        #region IMultiValueConverter

        /// <summary>
        /// Convert from two objects to visibility.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Fewer than two values is a traced error.
            if (values.Length < 2)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EqualityToVisibilityConverter: Must have 2 values to compare.");
                return DependencyProperty.UnsetValue;
            }

            // A null on either side returns UnsetValue with no trace, so two nulls are never
            // treated as equal.
            if (values[0] == null || values[1] == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Equals runs on the boxed values, so an int 1 and a double 1.0 compare unequal and
            // give Collapsed; reference types use their own Equals override or reference identity.
            return values[0].Equals(values[1])
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Convert back from Visibility to bool.
        /// This is not currently used and not supported.
        /// </summary>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EqualityToVisibilityConverter: ConvertBack not supported");
            // No values are produced for the sources.
            return null;
        }
        #endregion
    }
}
