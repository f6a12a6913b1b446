/*
 * Binding converter that checks a sequence value and a block count taken from the parameter, as an
 * int or a numeric string, then returns what the CloseAction extension gives for that sequence and
 * count. A null value, a value that is not a sequence of reference objects, a missing or
 * unconvertible parameter, or a count of zero or less is logged and yields UnsetValue. ConvertBack
 * only logs and returns UnsetValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIUtils
{
	public sealed class SelfInterleaveCollectionConverter : IValueConverter
	{
		public static SelfInterleaveCollectionConverter Instance { get; } = new SelfInterleaveCollectionConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{

			// Unlike the paging and range converters, a null value is logged here as an error.
			if (value == null)
			{
				SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "SelfInterleaveCollectionConverter: value must be non-null");
				return DependencyProperty.UnsetValue;
			}

			// Covariance means sequences of value types such as int fail this check.
			var enumerable = value as IEnumerable<object>;
			if(enumerable == null)
			{
				SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "SelfInterleaveCollectionConverter: Collection element order conversion requires a collection value argument");
				return DependencyProperty.UnsetValue;
			}

			if(parameter == null)
			{
				SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "SelfInterleaveCollectionConverter: Number of interleaving blocks must be specified in parameter");
				return DependencyProperty.UnsetValue;
			}

			int interleavingBlocksCount;
			if(parameter is string)
			{
				// A non-numeric string stops conversion here rather than falling through to the
				// count check.
				if(!Int32.TryParse((string) parameter, out interleavingBlocksCount))
				{
					SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "SelfInterleaveCollectionConverter: Parameter must specify the number of interleaving blocks. \"" + parameter + "\" cannot be cast to int");
					return DependencyProperty.UnsetValue;
				}
			}
			else
			{
				try
				{
					// Only a boxed int unboxes; a boxed long or double throws and is reported
					// below.
					interleavingBlocksCount = (int) parameter;
				}
				catch (InvalidCastException)
				{
					SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "SelfInterleaveCollectionConverter: Parameter must specify the number of interleaving blocks as a value that can be cast to int");
					return DependencyProperty.UnsetValue;
				}
			}

			// Both parse paths can produce 0 or a negative count, so it is checked once here.
			if(interleavingBlocksCount <= 0)
			{
				SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "SelfInterleaveCollectionConverter: Number of interleaving blocks must be greater than 0");
				return DependencyProperty.UnsetValue;
			}

			return enumerable.CloseAction(interleavingBlocksCount);

		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "SelfInterleaveCollectionConverter: De-interleaving elements is not supported");
			return DependencyProperty.UnsetValue;
		}
	}
}
