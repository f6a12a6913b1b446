/*
 * Formats a fader gain double as text for one-way bindings. Infinite values become the infinity
 * sign and other values use their own ToString text, while non-double values are traced and return
 * UnsetValue.
 */
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
	public sealed class FaderGainToStringConverter : IValueConverter
	{
		#region Constructors

		public FaderGainToStringConverter() { }

		#endregion // Constructors

		#region Instance

		private static readonly FaderGainToStringConverter s_instance = new FaderGainToStringConverter();
		public static FaderGainToStringConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		#endregion // Instance

		#region IValueConverter Implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is double)
			{
				// Positive and negative infinity both give the same unsigned "∞". Finite values
				// use double.ToString() with the current thread culture, not the culture argument,
				// so -12.5 can appear as -12,5 under a comma-decimal culture.
				return double.IsInfinity((double)value) ? "∞" : value.ToString();
			}

			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderGainToStringConverter: Cannot convert non-double value to fader gain string");
			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderGainToStringConverter: ConvertBack not supported");
			return DependencyProperty.UnsetValue;
		}

		#endregion // IValueConverter Implementation
	}
}
