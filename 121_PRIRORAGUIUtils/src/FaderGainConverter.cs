/*
 * Prepares a fader gain double for display by turning anything below -85 into negative infinity.
 * Other doubles pass through as the same boxed object, and non-doubles are traced and return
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
	public sealed class FaderGainConverter : IValueConverter
	{
		#region Constructors

		public FaderGainConverter() { }

		#endregion // Constructors

		#region Instance

		private static readonly FaderGainConverter s_instance = new FaderGainConverter();
		public static FaderGainConverter Instance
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
			// Only a boxed double matches, so an int or float bound here is traced as an error.
			if (value is double)
			{
				// The test is strict: -90 becomes negative infinity, while -85 itself is returned
				// unchanged.
				return ((double)value < -85d) ? double.NegativeInfinity : value;
			}

			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderGainConverter: Cannot convert non-double value to fader gain");
			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderGainConverter: ConvertBack not supported");
			return DependencyProperty.UnsetValue;
		}

		#endregion // IValueConverter Implementation
	}
}
