/*
 * Passes a bound number to RangeLimitHelper.RangeLimit with the bounds 0 and 100. The boxed value
 * is cast to its exact type so the overload for that type is chosen. Null passes through. Other
 * types, such as byte or unsigned integers, are traced and yield UnsetValue.
 */
using GUIUtils;
using PRIRORA.UtilsLib.Ranges;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
  public sealed class PercentageRangeLimitConverter : IValueConverter
  {
    private const sbyte MinPercentage = 0;
    private const sbyte MaxPercentage = 100;

    private static readonly PercentageRangeLimitConverter s_instance = new PercentageRangeLimitConverter();
    public static PercentageRangeLimitConverter Instance => s_instance;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        return null;
      }

      var type = value.GetType();

      // The cast must match the boxed type exactly, which is why each type is tested for identity
      // rather than converted.
      if (type == typeof(float))
      {
        return RangeLimitHelper.RangeLimit((float)value, MinPercentage, MaxPercentage);
      }

      if (type == typeof(double))
      {
        return RangeLimitHelper.RangeLimit((double)value, MinPercentage, MaxPercentage);
      }

      if (type == typeof(decimal))
      {
        // The literal 0 here has the same value as MinPercentage.
        return RangeLimitHelper.RangeLimit((decimal)value, 0, MaxPercentage);
      }

      if (type == typeof(sbyte))
      {
        return RangeLimitHelper.RangeLimit((sbyte)value, MinPercentage, MaxPercentage);
      }

      if (type == typeof(short))
      {
        return RangeLimitHelper.RangeLimit((short)value, MinPercentage, MaxPercentage);
      }

      if (type == typeof(int))
      {
        return RangeLimitHelper.RangeLimit((int)value, MinPercentage, MaxPercentage);
      }

      if (type == typeof(long))
      {
        return RangeLimitHelper.RangeLimit((long)value, MinPercentage, MaxPercentage);
      }

      // Reached for any type not listed above, including byte, ushort, uint, ulong and strings.
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "PercentageRangeLimitConverter: Cannot perform RangeLimit() conversion on supplied value");

      return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The value is returned unchanged, without applying the bounds again on the way back.
      return value;
    }
  }
}
