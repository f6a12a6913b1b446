/*
 * Passes through the first non-null value of a multi-binding, or null when every value is null or
 * the list is empty.
 */
using System.Linq;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    public class UseFirstNotNullMultiConverter : IMultiValueConverter
    {
        public static UseFirstNotNullMultiConverter Instance = new UseFirstNotNullMultiConverter();
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values are scanned in binding order, so {null, "a", "b"} yields "a"; an unset value
            // is not null and is returned if it comes first.
            return values.FirstOrDefault(value => value != null);
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
