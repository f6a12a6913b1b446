/*
 * Formats a number with a composite format string passed as the converter parameter. The parameter
 * may carry two markers: an "INF" suffix followed by a limit, above which "INFINITY" is shown, and
 * a "CHANNEL" marker, which prefixes the result with "CH " and shows "CH ---" when there is no
 * positive number. Whenever no format applies, the value's own ToString is returned. The parameter
 * is parsed again on every call.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converter converting between an <c>int</c> value and a <c>string</c> format.
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public sealed class IntStringFormatter : IValueConverter
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public IntStringFormatter()
        {
        }

        private static readonly IntStringFormatter s_instance = new IntStringFormatter();

        /// <summary>
        /// Returns singleton instance of <see cref="IntStringFormatter"/>.
        /// </summary>
        public static IntStringFormatter Instance => s_instance;

        #region IValueConverter

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Without a parameter the value is returned as plain text.
            if (parameter != null)
            {
                var formatString = parameter.ToString();
                // -1 means no limit, since both limit checks below need a positive number.
                var maxValue = -1;

                // optional format string suffix requesting the channel label format
                string InfStr = null;

                // the 'Infinity/INF' flag in a format string gives the maximum value in the recording device data range
                if (formatString.Contains("INF"))
                {
                    // Everything after "INF" is parsed as the limit, e.g. "{0:F1}INF100" gives the
                    // limit 100; if that tail is not a number, TryParse sets maxValue to 0, which
                    // turns the limit off.
                    int.TryParse(formatString.Substring(formatString.IndexOf("INF", StringComparison.Ordinal) + 3), out maxValue);
                    // The INF part is cut off before the CHANNEL search, so "CHANNEL" is seen only
                    // when it comes before "INF" in the parameter.
                    formatString = formatString.Substring(0, formatString.IndexOf("INF", StringComparison.Ordinal));
                }

                if (formatString.Contains("CHANNEL"))
                {
                    InfStr = "CHANNEL";
                    // Text from "CHANNEL" on is dropped, e.g. "{0:D3}CHANNEL" leaves "{0:D3}".
                    formatString = formatString.Substring(0, formatString.IndexOf("CHANNEL", StringComparison.Ordinal));
                }

                // If only whitespace is left once the markers are removed, the value's ToString is
                // returned unformatted.
                if (!string.IsNullOrWhiteSpace(formatString))
                {
                    if (string.IsNullOrEmpty(InfStr))
                    {
                        if (value is double inputDouble)
                        {
                            // With a limit of 100, 150.5 shows "INFINITY" while exactly 100 is
                            // still formatted, because the test is strictly greater.
                            if (maxValue > 0 && inputDouble > maxValue)
                            {
                                return "INFINITY";
                            }

                            // The binding's culture decides separators, e.g. "{0:F1}" turns 3.25
                            // into "3.3" or "3,3".
                            return string.Format(culture, formatString, inputDouble);
                        }

                        if (value is int inputInt)
                        {
                            if (maxValue > 0 && inputInt > maxValue)
                            {
                                return "INFINITY";
                            }

                            return string.Format(culture, formatString, inputInt);
                        }
                    }
                    else if (InfStr == "CHANNEL")
                    {
                        if (value is int intValue)
                        {
                            // Zero and negative numbers show the placeholder instead of a number.
                            if (intValue <= 0)
                            {
                                return "CH ---";
                            }

                            // With "{0:D3}" a value of 7 gives "CH 007".
                            return "CH " + string.Format(culture, formatString, intValue);
                        }

                        if (value is string stringValue)
                        {
                            var intValue2 = 0;
                            // A string that does not parse becomes 0 and so also shows "CH ---".
                            int.TryParse(stringValue, out intValue2);

                            if (intValue2 <= 0)
                            {
                                return "CH ---";
                            }

                            return "CH " + string.Format(culture, formatString, intValue2);
                        }

                        // Every other type, double included, gets the placeholder in channel mode.
                        return "CH ---";
                    }
                }
            }

            // Also reached in plain mode when the value is neither double nor int, e.g. a string
            // value is returned as it is.
            return value.ToString();
        }

        /// <summary>
        /// Convert back unset values.
        /// This is not currently used and not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning UnsetValue leaves the binding source unchanged.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "IntStringFormatter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
