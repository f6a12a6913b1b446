/*
 * Converts a level proportion, a control height and a marker height, in that order, into a bottom
 * margin that lifts a marker up its track. Conversion is one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
	public class PhaseMeterLevelProportionConverter : IMultiValueConverter
	{
		private static readonly PhaseMeterLevelProportionConverter s_instance =
			new PhaseMeterLevelProportionConverter();
		public static PhaseMeterLevelProportionConverter Instance
		{
			get { return s_instance; }
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}

			if (values.Length == 3 && values[0] is double && values[1] is double && values[2] is double)
			{
				double proportion = (double)values[0];
				double controlHeight = (double)values[1];
				double markerHeight = (double)values[2];
				// The marker can travel controlHeight - markerHeight. For example, height 100,
				// marker 10 and proportion 0.75 give a bottom margin of 67.5. A proportion below 0
				// sits at the bottom and one above 1 sits at the top. A wrong value count or
				// non-double values give zero margin.
				double available = controlHeight - markerHeight;

				if (proportion < 0.0)
				{
					return new Thickness(0.0f);
				}
				if (proportion > 1.0)
				{
					return new Thickness(0.0f, 0.0f, 0.0f, available);
				}
				return new Thickness(0.0f, 0.0f, 0.0f, available * proportion);
			}

			return new Thickness(0.0f);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
