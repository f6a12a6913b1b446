using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// This class implements an IValueConverter class that is used in a WPF UI to appropriately display a List of Integers
    /// that may be of different lengths in the same UI Control.
    /// </summary>
    public class VcaIntListToStringConverter : IValueConverter
    {
        /// <summary>
        /// With no parameter, one entry is shown.
        /// </summary>
        private const int DefaultPageSize = 1;

        /// <summary>
        /// Constructor for this converter.
        /// </summary>
        public VcaIntListToStringConverter()
        { }

        // Set up convert objects to provide a singleton for each type.
        private static readonly VcaIntListToStringConverter instance = new VcaIntListToStringConverter();

        /// <summary>
        /// Get the singleton instance of this class (for the text).
        /// </summary>
        public static VcaIntListToStringConverter Instance
        {
            get { return instance; }
        }

        #region Value converter methods

        /// <summary>
        /// Convert a List of ints to string for display in the UI.
        /// </summary>
        /// <param name="value">A List which is assumed to read from left to right.</param>
        /// <param name="targetType">The type in which to convert to. This is not used.</param>
        /// <param name="parameter">An optional parameter: The size of the page that the List may be placed on.</param>
        /// <param name="culture">The CultureInfo object that represents the culture in which the converter is running. This is not used.</param>
        /// <returns>
        /// The corresponding formatted string. Either a numeric with gaps or an overflowing gnumeric with a '+" at the end..
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Null is returned as UnsetValue without logging; any other wrong type is logged.
                return DependencyProperty.UnsetValue;
            }

            if (!(value is List<int>))
            {
                Source.TraceEvent(TraceEventType.Error, 0,
                    $"VcaIntListToStringConverter: Cannot convert this value '{value.GetType()}' to string");
                return DependencyProperty.UnsetValue;
            }

            List<int> integers = value as List<int>;

            var pageSize = GetPageSize(parameter);
            // Page size is capped at the list length, so "+" appears only when the list is longer
            // than the page. [3,7,9] with "2" gives "3 7+", and with "5" gives "3 7 9". An empty
            // list gives "".
            pageSize = pageSize < integers.Count ? pageSize : integers.Count;

            return FormatIntegers(integers, pageSize);
        }
        /// <summary>
        /// This is not a back-convertable converter!
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Source.TraceEvent(TraceEventType.Error, 0, "VcaIntListToStringConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }

        private int GetPageSize(object parameter)
        {
            int pageSize = DefaultPageSize;
            if (parameter == null)
            {
                return pageSize;
            }

            if (parameter is string)
            {
                // On a parse failure TryParse leaves pageSize at 0, so a non-empty list then shows
                // only "+".
                if(!int.TryParse(parameter as string, out pageSize))
                {
                    Source.TraceEvent(TraceEventType.Error, 0, "VcaIntListToStringConverter: Parameter must specify the page size. \"" + parameter + "\" cannot be cast to int");
                }
            }
            else
            {
                try
                {
                    // Unboxing needs a boxed int exactly. A long or double throws, is logged, and
                    // leaves the default of 1.
                    pageSize = (int) parameter;
                }
                catch (InvalidCastException)
                {
                    Source.TraceEvent(TraceEventType.Error, 0, "VcaIntListToStringConverter: Parameter must specify the page size as a value that can be cast to int");
                }

            }
            return pageSize;
        }

        private string FormatIntegers(List<int> integers, int pageSize)
        {
            StringBuilder sb = new StringBuilder();
            var vcaArray = integers.ToArray();
            var arrayCount = vcaArray.Length;

            bool overflow = pageSize < arrayCount;

            for (int i = 0; i < pageSize; i++)
            {
                sb.Append(vcaArray[i]);
                if (i + 1 < pageSize)
                {
                    sb.Append(" ");
                }
            }

            if(overflow)
            {
                sb.Append("+");
            }

            return sb.ToString();
        }
        #endregion
    }
}
