/*
 * Returns the absolute value of a bound number. The result keeps the input's numeric type. Only
 * float, double, decimal, sbyte, short, int and long are handled. Any other type, or an integer at
 * its type's minimum, is traced as an error and yields UnsetValue.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public sealed class AbsConverter : IValueConverter
  {
    private static readonly AbsConverter s_instance = new AbsConverter();
    public static AbsConverter Instance => s_instance;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A null binding value passes through as null, with no trace.
      if (value == null)
      {
        return null;
      }

      var type = value.GetType();
      if (type == typeof(float))
      {
        return Math.Abs((float)value);
      }

      if (type == typeof(double))
      {
        return Math.Abs((double)value);
      }

      if (type == typeof(decimal))
      {
        return Math.Abs((decimal)value);
      }

      // Math.Abs has an overload for each of these types, so the boxed result has the same type as
      // the input: an sbyte -5 comes back as sbyte 5.
      if (type == typeof(sbyte) && (sbyte)value != sbyte.MinValue)
      {
        return Math.Abs((sbyte)value);
      }

      if (type == typeof(short) && (short)value != short.MinValue)
      {
        return Math.Abs((short)value);
      }

      // Math.Abs throws OverflowException for the integer minimums, so those fall through to the
      // error below.
      if (type == typeof(int) && (int)value != int.MinValue)
      {
        return Math.Abs((int)value);
      }

      if (type == typeof(long) && (long)value != long.MinValue)
      {
        return Math.Abs((long)value);
      }

      // Reached for unsigned types such as byte or uint, for non-numeric values and for the
      // integer minimums.
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "AbsConverter: Cannot perform Math.Abs() conversion on supplied value");

      return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Converting back is impossible because the sign is lost: 5 could have come from 5 or -5.
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "AbsConverter: Reversal of Math.Abs() is not valid");
      return DependencyProperty.UnsetValue;
    }
  }
}
