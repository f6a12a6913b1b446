/*
 * Converts a device title for display by breaking the line after the first "Live I/O ". For
 * example, "Hybrid or Live I/O Rack 1" becomes "Hybrid or Live I/O" and "Rack 1" on two lines.
 * Null or non-string values become an empty string.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Converter for the title of the 
    /// DeviceSelectorView.
    /// Hybrid or Live I/O XXX &lt;&lt;&lt; BEFORE
    /// Hybrid or Live I/O
    /// XXX &lt;&lt;&lt; AFTER
    /// </summary>
    public sealed class DeviceSelectorViewNameConverter : IValueConverter
    {
        /// <summary>
        /// The converter holds no state, so one shared instance serves every binding.
        /// </summary>
        static readonly DeviceSelectorViewNameConverter s_instance = new DeviceSelectorViewNameConverter();
        public static DeviceSelectorViewNameConverter Instance
        {
            get { return s_instance; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var originalTitleString = value as string;
            if (originalTitleString == null)
            {
                return string.Empty;
            }

            var regularExpression = new Regex("Live I/O ");
            // The count of 1 limits the change to the first match, so any later "Live I/O " text
            // stays on one line.
            return regularExpression.Replace(originalTitleString, "Live I/O\n", 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
