/*
 * Divides a bound double by a divisor given as the converter parameter. Each failing check is
 * traced and returns UnsetValue: a null value, a null parameter, a value that cannot be unboxed as
 * double, a divisor that does not parse, and a zero divisor. For example, value 10.0 with
 * parameter "4" gives 2.5.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public sealed class DivisionConverter : IValueConverter
  {
    private static readonly DivisionConverter s_instance = new DivisionConverter();
    public static DivisionConverter Instance => s_instance;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "DivisionConverter: value must be non-null");
        return DependencyProperty.UnsetValue;
      }

      if (parameter == null)
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "DivisionConverter: The divisor must be specified in parameter");
        return DependencyProperty.UnsetValue;
      }

      double numerator;

      try
      {
        // This is an unboxing cast, so only a boxed double succeeds; a boxed int 10 throws and
        // takes the catch branch.
        numerator = (double)value;
      }
      catch (InvalidCastException)
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "DivisionConverter: value must specify a dividend - the number to be divided - that can be cast to double");
        return DependencyProperty.UnsetValue;
      }

      double denominator;

      // The divisor is parsed invariantly, as markup writes it.
      if (!double.TryParse(System.Convert.ToString(parameter, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out denominator))
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "DivisionConverter: parameter must specify a divisor - the number by which the value will be divided - that can be parsed to double");
        return DependencyProperty.UnsetValue;
      }

      // Equals treats -0.0 as equal to 0.0, so a negative zero divisor is rejected too.
      if (denominator.Equals(0.0))
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "DivisionConverter: parameter must specify a divisor - the number by which the value will be divided - and cannot be 0.0");
        return DependencyProperty.UnsetValue;
      }

      // Returned as a boxed double, whatever the target type.
      var result = numerator / denominator;
      return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "DivisionConverter: ConvertBack not supported");
      return DependencyProperty.UnsetValue;
    }
  }
}
