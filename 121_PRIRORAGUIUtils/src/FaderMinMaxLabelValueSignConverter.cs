/*
 * Supplies the sign part of a fader min/max label from a multi-binding. The first value is the
 * numeric level, and an optional second value is a DisplayAs mode. When that mode has a text label
 * for the value, the sign is blanked because the label replaces the number. Otherwise the value is
 * handed to ValueSignConverter with the caller's target type, parameter and culture.
 */
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
	public class FaderMinMaxLabelValueSignConverter : IMultiValueConverter
	{
		#region Constructors

		/// <summary>
		/// The constructor is private, so the converter is used only through Instance.
		/// </summary>
		private FaderMinMaxLabelValueSignConverter() { }

		#endregion // Constructors

		#region Instance

		private static readonly FaderMinMaxLabelValueSignConverter s_instance = new FaderMinMaxLabelValueSignConverter();
		public static FaderMinMaxLabelValueSignConverter Instance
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
				global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderMinMaxLabelValueSignConverter: must have a value supplied");
				return DependencyProperty.UnsetValue;
			}

			// An unresolved source binding is returned as-is without logging an error.
			if (values[0] == DependencyProperty.UnsetValue)
			{
				return DependencyProperty.UnsetValue;
			}

			if (values[0] is double == false)
			{
				global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderMinMaxLabelValueSignConverter: Unsupported conversion type");
				return DependencyProperty.UnsetValue;
			}

			double absValue = (double)values[0];

			// Apply any DisplayAs label
			if (values.Length > 1 && values[1] is DisplayAs)
			{
				DisplayAs displayAs = (DisplayAs)values[1];

				// Check for special display
				string label = ValueLabels.ValueLabel(displayAs, absValue);
				// Any non-empty label gives an empty string, so no sign is shown next to it.
				if (string.IsNullOrEmpty(label) == false)
				{
					return string.Empty;
				}
			}

			// Strip the sign unless it's a special case (offsets and trims, for instance, can be either + or -)
			object valueSignResult = ValueSignConverter.Instance.Convert(absValue, targetType, parameter, culture);

			// ValueSignConverter's result, including any error value it returns, is passed through
			// unchanged.
			return valueSignResult;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "FaderMinMaxLabelValueSignConverter: ConvertBack not supported");
			return null;
		}

		#endregion // IMultiValueConverter Implementation
	}
}
