/*
 * Turns a column header string into the matching column header view model. It looks the name up by
 * section and regularity names on the active filter of the shared FadeTimersViewModel instance,
 * and works one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.ViewModel.CueAutomation;

namespace PRIRORA.FrontPanel.Shared.Automation
{
    public class FadeTimersHeaderNameToVmConverter : IValueConverter
    {
        public static FadeTimersHeaderNameToVmConverter Instance { get; } = new FadeTimersHeaderNameToVmConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a string, null included, yields UnsetValue, so the binding falls
            // back to its default.
            if (!(value is string headerName))
            {
                return DependencyProperty.UnsetValue;
            }

            return FadeTimersViewModel.TheInstance.ActiveFilter.GetColumnHeaderVmBySectionAndRegularityNames(headerName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack not supported.");
        }
    }
}
