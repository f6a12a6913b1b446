/*
 * Computes a bottom margin for a multi-binding. The first bound double is a value and the second a
 * height, and the result is a Thickness with only its bottom side set, scaled by where the value
 * sits in the configured position range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ViewModel.Effects.Tools.PhaseScope;


namespace FrontPanel.Shared
{
    public class ClientSettings : IMultiValueConverter
    {
        /// <summary>
        /// The range ends are 0 and 10 unless set. If the two ends are equal, Convert returns a
        /// zero Thickness rather than divide by zero.
        /// </summary>
        double _minimumControlPosition;
        double _maximumControlPosition = 10.0;


        public ClientSettings() { }

        public double MinimumControlPosition
        {
            get { return _minimumControlPosition; }
            set { _minimumControlPosition = value; }
        }

        public double MaximumControlPosition
        {
            get { return _maximumControlPosition; }
            set { _maximumControlPosition = value; }
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ReferenceEquals(values, null))
            {
                throw new ArgumentNullException("values");
            }
            if (values.Length != 2)
            {
                return new Thickness(0);
            }
            if (!(values[0] is double) || !(values[1] is double) || MaximumControlPosition.Equals(MinimumControlPosition))
            {
                return new Thickness(0);
            }

            var Value = (double) values[0];
            var Height = (double) values[1];

            // With the defaults, value 5 and height 200 give 5 * (200 - 0) / (10 - 0) = 100, a
            // bottom margin of 100.
            var PaddingBottom = (Value * (Height - MinimumControlPosition)) / (MaximumControlPosition - MinimumControlPosition);
            return new Thickness(0, 0, 0, PaddingBottom);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
