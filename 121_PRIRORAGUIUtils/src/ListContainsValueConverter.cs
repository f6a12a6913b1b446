/*
 * Multi-binding converter that reports whether the first value, an IList, contains the second. A
 * boolean parameter of true inverts the answer; a wrong count of values, a null or a first value
 * that is not an IList yields UnsetValue.
 */
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.Severity;

namespace PRIRORA.GUIUtils
{
	public class ListContainsValueConverter : IMultiValueConverter
	{
		public static ListContainsValueConverter Instance { get; } = new ListContainsValueConverter();

		public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
		{
			if (!((values != null) && (values.Length == 2)))
				return DependencyProperty.UnsetValue;
			if ((values[0] == null) || (values[1] == null))
				return DependencyProperty.UnsetValue;

			var vList = values[0] as IList;
			if (vList == null)
				return DependencyProperty.UnsetValue;

			// Establish the return type
			var invert = false;
			// Only a boxed bool inverts; a string such as "True" written in XAML leaves invert
			// false.
			if (parameter is bool)
			{
				invert = (bool)parameter;
			}

			if (invert)
			{
				// Contains uses the list's own equality test for the second value.
				return (vList.Contains(values[1]) == false);
			}
			else
			{
				return (vList.Contains(values[1]) == true);
			}
		}

		public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
		{
			SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "ListContainsValueConverter: ConvertBack not supported");
			return null;
		}
	}
}
