/*
 * Turns each bound value into a bool, passing bools through and mapping a Visibility to true only
 * when it is Visible, and returns the results as an object array in input order. A single value it
 * cannot read makes the whole result DependencyProperty.UnsetValue. The reverse direction is not
 * supported and returns null.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    public sealed class MultiVisibleToMultiBoolConverter : IMultiValueConverter
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public MultiVisibleToMultiBoolConverter()
        {
        }

        private static readonly MultiVisibleToMultiBoolConverter s_instance = new MultiVisibleToMultiBoolConverter();
        public static MultiVisibleToMultiBoolConverter Instance => s_instance;

        #region IMultiValueConverter

        /// <summary>
        /// Convert from Visibility to bool.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For a one-dimensional array GetLength(0) equals Length.
            int valueLength = value.GetLength(0);

            // The output has the same length as the input, so result index i always belongs to
            // binding i.
            object[] outValues = new object[valueLength];

            for (int i = 0; i < valueLength; i++)
            {
                if (value[i] is bool)
                {
                    outValues[i] = (bool)value[i];
                }

                else if (value[i] is Visibility)
                {
                    // Hidden and Collapsed both give false, so they cannot be told apart
                    // afterwards.
                    outValues[i] = (Visibility)value[i] == Visibility.Visible;
                }
                else
                {
                    // An UnsetValue from a source binding that produced no value aborts the whole
                    // conversion without a trace.
                    if (value[i] == DependencyProperty.UnsetValue)
                    {
                        return DependencyProperty.UnsetValue;
                    }

                    // Any other type is traced with its index, e.g. a string at index 2 logs
                    // value[2].
                    global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "MultiVisibleToMultiBoolConverter: value[{0}] should be a bool or Visibility", i);
                    return DependencyProperty.UnsetValue;
                }

            }
            // The caller receives the array itself, not a single combined bool.
            return outValues;
        }


        /// <summary>
        /// Convert back from bool to Visibility.
        /// This is not currently used and not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "MultiVisibleToMultiBoolConverter: ConvertBack not supported");
            return null;
        }
        #endregion
    }
}
