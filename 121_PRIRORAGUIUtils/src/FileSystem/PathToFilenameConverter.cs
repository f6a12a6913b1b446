/*
 * One-way WPF value converter that returns the last element of a path string, using
 * System.IO.Path.GetFileName, shared through the static Instance. Any non-string input, including
 * null, is traced as an error and yields DependencyProperty.UnsetValue, as does every ConvertBack
 * call.
 */
using System;
using System.Windows;

namespace PRIRORA.GUIUtils.FileSystem
{
    /// <summary>
    /// A value converter that converts a file system path to the leaf element name (a file name).
    /// </summary>
    public sealed class PathToFilenameConverter : System.Windows.Data.IValueConverter
    {
        private static readonly PathToFilenameConverter _instance = new PathToFilenameConverter();

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example "C:\logs\run.txt" becomes "run.txt", while a path that ends in a
            // separator gives an empty string.
            if (value is string)
                return System.IO.Path.GetFileName((string)value);

            global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PathToFilenameConverter: Cannot convert value to a file name.");
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        public static PathToFilenameConverter Instance => _instance;
    }
}
