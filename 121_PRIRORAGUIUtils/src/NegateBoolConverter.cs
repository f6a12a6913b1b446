/*
 * Inverts a bool in both directions, so a two-way binding to the opposite of a flag round-trips. A
 * value that is not a bool is traced and yields UnsetValue in either direction.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public class NegateBoolConverter : IValueConverter
  {
    private static readonly NegateBoolConverter s_instance = new NegateBoolConverter();
    public static NegateBoolConverter Instance => s_instance;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is bool)
      {
        // The result is a boxed bool.
        return !(bool)value;
      }

      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "NegateBoolConverter: cannot Convert non-bool value");
      return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is bool)
      {
        // Negation is its own inverse, so ConvertBack applies the same step as Convert.
        return !(bool)value;
      }

      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "NegateBoolConverter: cannot ConvertBack non-bool value");
      return DependencyProperty.UnsetValue;
    }
  }
}
