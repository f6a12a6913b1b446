/*
 * Maps a bound position onto a bottom margin so an element rises inside a bar. Convert takes the
 * bar height and a position value. It returns a Thickness whose bottom is that height scaled by
 * the position's share of the Minimum-to-Maximum range. It only converts forward, and ConvertBack
 * throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FrontPanel.Shared {
    public class FileCollectionRegistryTree : IMultiValueConverter {
        private double _minimum;
        private double _maximum = 10d;

        public FileCollectionRegistryTree() {
        }

        public double MinimumControlPosition {
            get { return _minimum; }
            set { _minimum = value; }
        }

        public double MaximumControlPosition {
            get { return _maximum; }
            set { _maximum = value; }
        }

        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture) {
            if (object.ReferenceEquals(values, null))
            {
                throw new ArgumentNullException("values");
            }

            if (values.Length != 2)
            {
                return new Thickness(0d);
            }

            // Values of the wrong type, or a range of zero width, give no offset instead of
            // dividing by zero.
            if (!(values[0] is double) || !(values[1] is double) || (MaximumControlPosition.Equals(MinimumControlPosition)))
            {
                return new Thickness(0d);
            }
            var barHeight = (double)values[0];
            var controlHeight = (double)values[1];
            // With the default range 0 to 10, a bar height of 200 and a position of 5 give 200 *
            // (5 - 0) / (10 - 0) = 100. Positions are not clamped, so 12 gives 240.
            var margin = (barHeight*((controlHeight - MinimumControlPosition)/(MaximumControlPosition - MinimumControlPosition)));
            return new Thickness(0, 0, 0, margin);
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
                                    object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
