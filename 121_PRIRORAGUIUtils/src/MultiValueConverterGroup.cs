/*
 * Multi-binding converter that runs the incoming value array through its items in list order,
 * passing each result to the next item. Items implementing IMultiValueConverter get the current
 * value cast to object[]; IValueConverter items get it as is. Any exception is logged and yields
 * UnsetValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.Severity;

namespace PRIRORA.GUIUtils
{
    public sealed class MultiValueConverterGroup : List<Object>, IMultiValueConverter
    {
	    public object Convert(object[] value, System.Type targetType, object parameter, CultureInfo culture)
	    {
		    try
		    {
			    // The chain starts from the whole array, so the first item is normally a
			    // multi-value converter.
			    var convertedValue = (object)value;
			    // Items that implement neither converter interface are skipped and leave the value
			    // unchanged.
			    foreach (var converter in this)
			    {
				    if (converter is IMultiValueConverter mvConverter)
				    {
					    // If the previous result is not an object[], the as-cast passes null to
					    // this converter.
					    convertedValue = mvConverter.Convert(convertedValue as object[], targetType, parameter, culture);
				    }
				    else if(converter is IValueConverter vConverter)
				    {
					    convertedValue = vConverter.Convert(convertedValue, targetType, parameter, culture);
				    }
			    }
			    return convertedValue;
		    }
		    catch (Exception e)
		    {
			    SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "MultiValueConverterGroup: Convert failed with {0}", e.ToString());
			    return DependencyProperty.UnsetValue;
		    }
	    }

	    public object[] ConvertBack(object value, System.Type[] targetType, object parameter, CultureInfo culture)
	    {
		    SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "MultiValueConverterGroup: ConvertBack not supported");
		    return null;
	    }
    }
}
