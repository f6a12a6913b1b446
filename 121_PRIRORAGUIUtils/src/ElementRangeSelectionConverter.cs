/*
 * Binding converter that returns a slice of an enumerable, described by an ElementRangeSpecifier
 * passed as the converter parameter. A null value, a value that is not a sequence of reference
 * objects, or a missing specifier yields UnsetValue; the last two are also logged. ConvertBack
 * only logs and returns UnsetValue.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
	public class ElementRangeSelectionConverter : IValueConverter
	{
		public static ElementRangeSelectionConverter Instance { get; } = new ElementRangeSelectionConverter();


		public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return DependencyProperty.UnsetValue;
			}

			// Because of covariance, only sequences of reference types pass this check; a
			// List<int> does not.
			var list = value as IEnumerable<object>;
			if (list == null)
			{
				PRIRORA.Severity.SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "{0}: conversion requires an enumerable value argument", typeof(ElementRangeSelectionConverter));
				return DependencyProperty.UnsetValue;
			}

			// The parameter must be a boxed ElementRangeSpecifier; a string from XAML fails here.
			if (!(parameter is ElementRangeSpecifier))
			{
				PRIRORA.Severity.SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "{0}: {1} must be specified in parameter", typeof(ElementRangeSelectionConverter), typeof(ElementRangeSpecifier));
				return DependencyProperty.UnsetValue;
			}
			ElementRangeSpecifier rangeSelection = (ElementRangeSpecifier)parameter;

			// The result is deferred; StartIndex 2 and Length 3 over ten items yields those at
			// indexes 2, 3 and 4, a negative StartIndex acts as 0, and a Length of 0 or less
			// yields nothing.
			return list.Skip(rangeSelection.StartIndex).Take(rangeSelection.Length);
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			PRIRORA.Severity.SeverityTraceSource.GetDefaultTrace().TraceEvent(TraceEventType.Error, 0, "{0}: convert-back is not supported", typeof(ElementRangeSelectionConverter));
			return DependencyProperty.UnsetValue;
		}
	}

	public struct ElementRangeSpecifier
	{
		System.Int32 startIndex;
        System.Int32 length;

        public System.Int32 StartIndex
        {
            get
            {
                return startIndex;
            }
            set
            {
                startIndex = value;
            }
        }

        /// <summary>
        /// One-based view of StartIndex, so setting StartNumber to 1 sets StartIndex to 0.
        /// </summary>
        public System.Int32 StartNumber {
            get {
                return StartIndex + 1;
            }
            set {
                StartIndex = value - 1;
            }

        }
        

        public System.Int32 Length
        {
            get
            {
                return length;
            }
            set
            {
                length = value;
            }
        }
	}
}
