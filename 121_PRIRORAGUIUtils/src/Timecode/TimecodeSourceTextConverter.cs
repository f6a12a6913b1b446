/*
 * Formats a TimecodeSource as display text by joining its port name and source name with " - ",
 * and shows "Not set" when the source is None. One shared instance with no state is exposed for
 * bindings. Any value that is not a TimecodeSource, null included, gives UnsetValue without a
 * trace message, while ConvertBack always logs an error and gives UnsetValue.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.GUIUtils.Timecode
{
    /// <summary>
    /// <para>Converter that displays a <see cref="TimecodeSource"/>.</para>
    /// </summary>
    public sealed class TimecodeSourceTextConverter : IValueConverter
    {
        #region Singleton
        private static readonly TimecodeSourceTextConverter s_instance = new TimecodeSourceTextConverter();

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static TimecodeSourceTextConverter Instance { get { return s_instance; } }
        #endregion

        #region IValueConverter impl

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var src = value as TimecodeSource;

            if (src != null)
            {
                // Only None is replaced. Every other source is shown by its own ToString text.
                var strSource = src.Source == TimecodeSourceNames.None ? "Not set" : src.Source.ToString();

                return src.PortName + " - " + strSource;
            }

            return DependencyProperty.UnsetValue;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "TimecodeSourceTextConverter: ConvertBack not supported");

            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
