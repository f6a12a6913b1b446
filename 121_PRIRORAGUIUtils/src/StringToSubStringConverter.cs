/*
 * Pulls out the text that lies between two configurable markers, StartSplitString and
 * EndSplitString, from a bound string for display. IndexOf finds the first occurrence of each
 * marker. If the start marker is absent, or the end marker does not come after it, the whole
 * string is shown unchanged. Non-string values are logged as errors and give UnsetValue, and
 * converting back is not supported.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace PRIRORA.GUIUtils
{
    public class StringToSubStringConverter : IValueConverter
    {
        private string endSplitString;

        private string startSplitString;

        public string EndSplitString
        {
            get
            {
                return endSplitString;
            }
            set
            {
                endSplitString = value;
            }
        }

        public string StartSplitString
        {
            get
            {
                return startSplitString;
            }
            set
            {
                startSplitString = value;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sourceString = value as string;

            if (sourceString != null)
            {
                // Both markers must be set before Convert runs, because IndexOf throws when the
                // search string is null.
                int startIndex = sourceString.IndexOf(StartSplitString);
                int start = startIndex + StartSplitString.Length;

                int end = sourceString.IndexOf(EndSplitString);

                // Example: "abc[def]ghi" with markers "[" and "]" gives startIndex 3, start 4 and
                // end 7, and returns "def". A missing end marker makes end -1, which also falls
                // back to the full string.
                if (startIndex < 0 || start >= end)
                {
                    return sourceString;
                }

                return sourceString.Substring(start, end - start);
            }
            else
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, string.Format("StringToSubStringConverter.Convert: Cannot convert non-string value. value is {0}", value));
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringToSubStringConverter: ConvertBack not supported");

            return DependencyProperty.UnsetValue;
        }
    }
}
