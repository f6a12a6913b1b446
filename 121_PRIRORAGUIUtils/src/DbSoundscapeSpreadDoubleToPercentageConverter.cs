using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Gives data as a percentage of the width of the range from minimum to maximum. The minimum is
    /// used only for the width, not subtracted from data.
    /// </summary>
    public sealed class DbSoundscapeSpreadDoubleToPercentageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public DbSoundscapeSpreadDoubleToPercentageConverter()
        {
        }

        public static DbSoundscapeSpreadDoubleToPercentageConverter Instance { get; } = new DbSoundscapeSpreadDoubleToPercentageConverter();

        /// <summary>
        /// Convert value to percentage.
        /// </summary>
        /// <param name="values"> Array of inputs, 
        /// values[0] = data, [1] = minimum, [2] = maximum.</param>
        /// <param name="targetType">Unused.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Exactly three values are required: data, minimum and maximum.
            if (values.Length != 3)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "DbSoundscapeSpreadDoubleToPercentageConverter: incorrect number of input values");
                return DependencyProperty.UnsetValue;
            }

            for (int i = 0; i < 3; i++)
            {
                if (!(values[i] is double))
                {
                    // A null entry would throw here, because GetType is called on it while the
                    // message is built.
                    global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, $"DbSoundscapeSpreadDoubleToPercentageConverter: incorrect values[{i}]. Type should be double." +
                                     $"Provided type was {values[i].GetType()}");
                    return DependencyProperty.UnsetValue;
                }
            }

            var data = (double)values[0];
            var minValue = (double)values[1];
            var maxValue = (double)values[2];

            // Guards against dividing by zero or a negative range. The range check rejects an
            // inverted range, but a data value outside the range is allowed and can give a result
            // below 0 or above 100.
            if (maxValue <= minValue)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "DbSoundscapeSpreadDoubleToPercentageConverter: maxValue is less or equal to minValue");
                return DependencyProperty.UnsetValue;
            }

            // For example, data 6 with a minimum of -10 and a maximum of 10 gives 6 / 20 * 100 =
            // 30.
            return (data / (maxValue - minValue)) * 100;
        }

        /// <summary>
        /// Convert back unset values.
        /// Not used.
        /// </summary>
        /// <param name="value"> The value to convert.</param>
        /// <param name="targetTypes"> System expects to supply the following parameter targetType which is not used here.</param>
        /// <param name="parameter"> System expects to supply the following parameter which is not used here.</param>
        /// <param name="culture"> System expects to supply the following parameter which is not used here.</param>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "DbSoundscapeSpreadDoubleToPercentageConverter: ConvertBack not supported");
            return new object[] { DependencyProperty.UnsetValue };
        }
    }
}
