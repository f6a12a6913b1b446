/*
 * Turns a PhaseScopePeakHoldTime, given as the enum or its underlying number, into the full
 * display name from PhaseScopeParameterNameHelpers. It serves one-way bindings through a shared
 * static instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public sealed class PeakHoldTimeNameConverter : IValueConverter
    {
        private static readonly PeakHoldTimeNameConverter s_instance = new PeakHoldTimeNameConverter();

        public static PeakHoldTimeNameConverter Instance
        {
            get { return s_instance; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A number that names no member yields UnsetValue, so the binding falls back to its
            // fallback or default value instead of showing a raw number.
            if (!Enum.IsDefined(typeof(PhaseScopePeakHoldTime), value))
                return DependencyProperty.UnsetValue;
            var scopePeakHoldTime = (PhaseScopePeakHoldTime)Enum.ToObject(typeof(PhaseScopePeakHoldTime), value);
            return PhaseScopeParameterNameHelpers.FullDisplayName(scopePeakHoldTime);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
