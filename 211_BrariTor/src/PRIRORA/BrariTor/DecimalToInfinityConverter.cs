/*
 * Value converter for display bindings that turns very large doubles into the text "Infinity" and
 * passes every other value through unchanged in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PRIRORA.BrariTor
{
    public class DecimalToInfinityConverter : IValueConverter
    {
        private const string InfinityToken = "Infinity";

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double is tested, so a decimal or int passes through as is; for example
            // 2e11 becomes "Infinity", while exactly 1e11 is not above the limit and is returned
            // unchanged.
            if (value is double && (double) value > 100000000000.00)
                return InfinityToken;
            return value;
        }

        public object ConvertBack(object value, Type targeType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
