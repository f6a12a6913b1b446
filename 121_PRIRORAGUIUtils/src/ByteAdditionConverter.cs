/*
 * Adds a byte given as the converter parameter to a bound byte value and returns the sum as a
 * byte. A null value is traced as an error. A value or parameter that is not a boxed byte yields
 * UnsetValue without a trace.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public sealed class ByteAdditionConverter : IValueConverter
  {
    private static readonly ByteAdditionConverter s_instance = new ByteAdditionConverter();
    public static ByteAdditionConverter Instance => s_instance;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "ByteAdditionConverter.Convert: value must be non-null");
        return DependencyProperty.UnsetValue;
      }

      // A ConverterParameter typed as text in markup is a string, so the parameter has to be
      // supplied as a real byte.
      if (!(value is byte) || !(parameter is byte))
      {
        return DependencyProperty.UnsetValue;
      }

      // In the default unchecked context the cast keeps the low eight bits, so 200 + 100 gives 44.
      return (byte)((byte)value + (byte)parameter);
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "ByteAdditionConverter: ConvertBack not supported");
      // Returns null here, unlike the UnsetValue that the other failure paths return.
      return null;
    }
  }
}
