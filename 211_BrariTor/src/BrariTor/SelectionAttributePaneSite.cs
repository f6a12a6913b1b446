/*
 * Turns a bound value into true when it equals the converter parameter, and turns true back into
 * that parameter and false into default(SaveStatus).
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace BrariTor
{
	class SelectionAttributePaneSite : System.Windows.Data.IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Both operands are typed object, so this compares values with object.Equals.
			return object.Equals(value, parameter);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed bool, or the cast throws.
			return ((bool)value) ? parameter : default(SaveStatus);
		}

		#endregion
	}
}
