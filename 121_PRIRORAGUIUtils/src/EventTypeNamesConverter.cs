/*
 * Maps a bound event type, event source type or event destination type to its full display name
 * for one-way WPF bindings. It uses the matching EventTypeNames, EventSourceTypeNames or
 * EventDestinationTypeNames helper. Null gives an empty string, and anything else is traced as an
 * error and returns UnsetValue.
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
	public sealed class EventTypeNamesConverter : IValueConverter
	{
		#region Constructors

		public EventTypeNamesConverter() { }

		#endregion // Constructors

		#region Instance

		/// <summary>
		/// Shared instance for bindings that refer to the converter statically.
		/// </summary>
		private static readonly EventTypeNamesConverter s_instance = new EventTypeNamesConverter();
		public static EventTypeNamesConverter Instance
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

			// Each check compares the exact runtime type, so at most one case can match. A value
			// of another type, such as a plain boxed integer, is not converted.
			if (value.GetType() == typeof(PRIRORA.NetworkTypes.Events.EventType))
			{
				return EventTypeNames.FullDisplayName((PRIRORA.NetworkTypes.Events.EventType)value);
			}

			if (value.GetType() == typeof(PRIRORA.NetworkTypes.Events.EventSourceType))
			{
				return EventSourceTypeNames.FullDisplayName((PRIRORA.NetworkTypes.Events.EventSourceType)value);
			}

			if (value.GetType() == typeof(PRIRORA.NetworkTypes.Events.EventDestinationType))
			{
				return EventDestinationTypeNames.FullDisplayName((PRIRORA.NetworkTypes.Events.EventDestinationType)value);
			}

			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EventTypeNamesConverter: Unexpected value type");
			return DependencyProperty.UnsetValue;
		}

		/// <summary>
		/// Conversion is one-way, so writing back only logs an error.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EventTypeNamesConverter: ConvertBack not supported");
			return DependencyProperty.UnsetValue;
		}

		#endregion // IValueConverter Implementation
	}
}
