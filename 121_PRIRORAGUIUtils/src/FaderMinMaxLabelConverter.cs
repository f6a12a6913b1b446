using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;

namespace PRIRORA.GUIUtils
{
	/// <summary>
	/// Builds slider end labels from values[0] (double), optional values[1] (DisplayAs) and
	/// values[2] (DisplayUnits), and abbreviates large numbers with "k".
	/// </summary>
	public sealed class FaderMinMaxLabelConverter : IMultiValueConverter
	{
		#region Constants

		private static readonly CultureInfo s_kCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();

		#endregion // Constants

		#region Constructors

		static FaderMinMaxLabelConverter()
		{
			// Using "k" as the decimal separator makes the "0,." formats print thousands with k in
			// place of the point: 2500 with "0,.0#" gives "2k5".
			s_kCulture.NumberFormat.NumberDecimalSeparator = "k";
		}

		public FaderMinMaxLabelConverter() { }

		#endregion // Constructors

		#region Instance

		private static readonly FaderMinMaxLabelConverter s_instance = new FaderMinMaxLabelConverter();
		public static FaderMinMaxLabelConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		#endregion // Instance

		#region IMultiValueConverter Implementation

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values == null || values.Length == 0)
			{
				global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderMinMaxLabelConverter: must have a value supplied");
				return DependencyProperty.UnsetValue;
			}

			// UnsetValue arrives while a binding source is not yet resolved; it is passed on
			// without tracing an error.
			if (values[0] == DependencyProperty.UnsetValue)
			{
				return DependencyProperty.UnsetValue;
			}

			if (values[0] is double == false)
			{
				global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderMinMaxLabelConverter: Unsupported conversion type");
				return DependencyProperty.UnsetValue;
			}

			double value = (double)values[0];

			// Apply any DisplayAs unit if it's got one
			if ((values.Length > 1) && (values[1] is DisplayAs))
			{
				DisplayAs displayAs = (DisplayAs)values[1];

				// Check for special display
				string label = ValueLabels.ValueLabel(displayAs, value);
				// A special label from ValueLabels replaces the number entirely, so no unit or
				// sign handling is applied.
				if (string.IsNullOrEmpty(label) == false)
				{
					return label;
				}

				// Clamp to infinity if it's a post fader gain display
				if (displayAs == DisplayAs.DisplayAsGain && value < -85.0)
				{
					value = double.NegativeInfinity;
				}
				else
				{
					// Equaliser gains skip the pseudo-infinity mapping, so their extreme values
					// stay finite numbers.
					if (displayAs != DisplayAs.DisplayAsGainWithoutOff && displayAs != DisplayAs.DisplayAsGainWithoutOff)
					{
						value = RealValueConstants.MapPseudoInfinityToInfinity(value);
					}

					// Apply any display unit
					if (values.Length > 2 && values[2] is DisplayUnits)
					{
						DisplayUnits displayUnits = (DisplayUnits)values[2];
						// GetDisplayValue overwrites value in place; on failure the label is left
						// unset.
						if (displayAs.GetDisplayValue(value, displayUnits, out value) == false)
						{
							global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderMinMaxLabelConverter: Display Units Converter failed");
							return DependencyProperty.UnsetValue;
						}
					}
				}
			}

			// Check to see if we need to take the Absolute value of the signal (e.g. fader Level labels like -60, -40 etc are not signed)
			double newValue = (parameter is bool == false || (bool)parameter == true) ? Math.Abs(value) : value;

			//Take Negative infinity into account events that were displaying in the sliders without the -ve infinity symbol
			if (double.IsInfinity(newValue))
			{
				return newValue > 0 ? "∞" : "-∞";
			}
			else if (newValue < 100.0)
			{
				// Below 100 up to two decimals are kept, from 100 to below 1000 one; for example
				// 12.345 gives "12.35" and 123.45 gives "123.5".
				return newValue.ToString("0.##", CultureInfo.InvariantCulture);
			}
			else if (newValue < 1000.0)
			{
				return newValue.ToString("0.#", CultureInfo.InvariantCulture);
			}

			// Branch order matters: whole thousands first (5000 gives "5k"), then 100k or more
			// with one decimal, then multiples of ten with up to two (12340 gives "12k34"),
			// otherwise a plain integer (1234 gives "1234").
			return
					//If newValue is a whole number of thousands, print it in thousands
				(newValue % 1000).Equals(0d) ? newValue / 1000 + "k" :
					   //If newValue is 100k or above, print it in thousands with one decimal
				newValue >= 100000 ? newValue.ToString("0,.0", s_kCulture) :
					   //If newValue can be evenly divided by 10, print it in thousands with up to two decimals
				(newValue % 10).Equals(0d) ? newValue.ToString("0,.0#", s_kCulture) :
					   //otherwise print the whole number
				newValue.ToString("0", CultureInfo.InvariantCulture);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderMinMaxLabelConverter: ConvertBack not supported");
			return null;
		}

		#endregion // IMultiValueConverter Implementation
	}
}
