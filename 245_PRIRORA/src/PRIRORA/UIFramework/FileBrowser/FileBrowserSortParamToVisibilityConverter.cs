namespace PRIRORA.UIFramework.FileBrowser
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using PRIRORA.UIFramework.Sorter.FileBrowser;

    /// <summary>
    /// Converter class to enable data-bound display of different sort
    /// indicator arrows in the file browser list's column headers.
    /// </summary>
    public class FileBrowserSortParamToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Required by <see cref="IValueConverter"/>
        /// </summary>
        /// <param name="value">Should be <see cref="FileBrowserSortParameters"/>, if not, always returns Collapsed.</param>
        /// <param name="targetType">Not used here.</param>
        /// <param name="parameter">The <see cref="FileBrowserSortParameters"/> value we want to compare.</param>
        /// <param name="culture">Not used here.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool correctSortParams = false;
            // A null parameter throws here. Pass the enum member name as the ConverterParameter,
            // for example "Name" in the column header binding.
            var paramStr = parameter.ToString();
            if (value is FileBrowserSortParameters)
            {
                var sortParameters = (FileBrowserSortParameters)value;
                FileBrowserSortParameters sortParamEnumFromConverterParamStr;
                // Enum.TryParse is case-sensitive in this form; a name that does not match leaves
                // the arrow collapsed without raising an error.
                if (Enum.TryParse(paramStr, out sortParamEnumFromConverterParamStr))
                {
                    // Each arrow is shown only when the bound sort value equals the one named by
                    // its own parameter, so exactly one header arrow matches the current sort.
                    correctSortParams = sortParameters.Equals(sortParamEnumFromConverterParamStr);
                }
            }

            return correctSortParams ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// We don't do 2-way with data converter
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning UnsetValue tells the binding that no value is produced, so the source is
            // not updated.
            return DependencyProperty.UnsetValue;
        }
    }
}
