/*
 * Binding converter that chains the IValueConverter items it holds, feeding each one's result into
 * the next in list order and passing the same target type, parameter and culture to all. Any
 * exception from a step is logged and yields UnsetValue; ConvertBack only logs and returns
 * UnsetValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using PRIRORA.Severity;

namespace PRIRORA.GUIUtils
{
    public sealed class ValueConverterGroup : List<IValueConverter>, IValueConverter
    {
	    public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
	    {
		    try
		    {
			    // With converters A then B this returns B(A(value)); an empty group returns the
			    // value unchanged.
			    return this.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));
		    }
		    catch (Exception e)
		    {
			    SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "ValueConverterGroup: Convert failed with {0}", e.ToString());
			    return DependencyProperty.UnsetValue;
		    }
	    }

	    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
	    {
		    SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "ValueConverterGroup: ConvertBack not supported");
		    return DependencyProperty.UnsetValue;
	    }
    }
}
