/*
 * Turns a bound GPI input or output action into its full display name for one-way WPF bindings,
 * getting the text from EventGpiInputActionNames or EventGpiOutputActionNames. A null value gives
 * an empty string, and any other type is traced as an error and answered with
 * DependencyProperty.UnsetValue.
 */
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.GUIUtils
{
	public sealed class EventGpiActionNamesConverter : IValueConverter
	{
		#region Constructors

		public EventGpiActionNamesConverter() { }

		#endregion // Constructors

		#region Instance

		/// <summary>
		/// One shared instance lets bindings reuse the converter instead of creating their own, and
		/// the public constructor still allows separate instances.
		/// </summary>
		private static readonly EventGpiActionNamesConverter s_instance = new EventGpiActionNamesConverter();
		public static EventGpiActionNamesConverter Instance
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
			if (value == null)
			{
				return "";
			}

			// Check for a GpiInputAction
			if (value.GetType() == typeof(GpiInputAction))
			{
				// The checks compare exact runtime types, so a value of any other type goes to the
				// error path even if it could be cast.
				return EventGpiInputActionNames.FullDisplayName((GpiInputAction)value);
			}

			// Check for a GpiOutputAction
			if (value.GetType() == typeof(GpiOutputAction))
			{
				return EventGpiOutputActionNames.FullDisplayName((GpiOutputAction)value);
			}

			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EventGpiActionNamesConverter: Unexpected value type");
			return DependencyProperty.UnsetValue;
		}

		/// <summary>
		/// Conversion is one-way, so writing back only logs an error.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EventGpiActionNamesConverter: ConvertBack not supported");
			return DependencyProperty.UnsetValue;
		}

		#endregion // IValueConverter Implementation
	}
}
