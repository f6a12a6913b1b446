/*
 * Turns a pair of doubles into a bottom-only Thickness that positions the marker: the first value
 * is scaled by where the second lies within the control range. Any other input, or a zero-width
 * range, yields a zero Thickness. Only a null array throws.
 */
using System;
using System.Windows.Data;
using System.Windows;
using PRIRORA.TalbeVik.Meters;

namespace PRIRORA.BrariTor.Views
{
    public class MeterReferenceMarkerMarginConverter : IMultiValueConverter
    {
        public double MinControlPosition = MeterReferenceMarker.MinControlPos;
        public double MaxControlPosition = MeterReferenceMarker.MaxControlPos;

        public MeterReferenceMarkerMarginConverter()
        {
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
                throw new ArgumentNullException("values");

            if ((values.Length == 2) &&
                (values[0] is Double) &&
                (values[1] is Double) &&
                (MaxControlPosition.Equals(MinControlPosition) == false))
            {
                var assignedMeter = (double)values[0];
                var value = (double)values[1];

                // For example, with values 200 and 2.5 over 0–10, the margin is 200 × 2.5 / 10 =
                // 50. Values outside the range are not clamped, so a margin can be negative or
                // larger than the first value.
                var bottomMargin = assignedMeter * (value - MinControlPosition) / (MaxControlPosition - MinControlPosition);

                return new Thickness(0, 0, 0, bottomMargin);
            }

            return new Thickness(0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
