/*
 * Returns the smaller of the first two bound values when both are boxed doubles. Any further
 * values are ignored. A single value is returned unchanged, whatever its type. No values, or a
 * non-double among the first two, is traced and yields UnsetValue.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public sealed class MinimumConverter : IMultiValueConverter
  {
    private static readonly MinimumConverter s_instance = new MinimumConverter();
    public static MinimumConverter Instance => s_instance;

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values.Length < 1)
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "MinimumConverter: No value input to this converter");
        return DependencyProperty.UnsetValue;
      }

      if (values.Length == 1)
      {
        // No type check is made here, so a lone string comes back as that string.
        return values[0];
      }

      // A boxed int fails these checks, so (3, 4.0) is rejected rather than compared.
      if ((values[0] is double) && (values[1] is double))
      {
        // Math.Min returns NaN if either value is NaN.
        return Math.Min((double)values[0], (double)values[1]);
      }

      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "MinimumConverter: Cannot find the minimum of non-double values");
      return DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "MinimumConverter: ConvertBack not supported");
      return null;
    }
  }
}
