/*
 * Converts for two-way bindings: Convert returns whether the bound value equals the converter
 * parameter, and ConvertBack returns the parameter for true and SaveStatus.LoadFactoryDefaults for
 * false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace BrariTor {
	internal class NetworkEventArgsActivityQueue : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return Equals(value, parameter);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			if ((bool)value == true)
				return parameter;
			return SaveStatus.LoadFactoryDefaults;
		}
	}
}
