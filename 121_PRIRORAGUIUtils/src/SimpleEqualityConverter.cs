/*
 * Returns whether the bound value equals the converter parameter by the value's own Equals, with
 * null equal only to null. Boxed types must agree, so an int 1 against a markup parameter "1",
 * which is a string, gives false.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public sealed class SimpleEqualityConverter : IValueConverter
  {
    public static SimpleEqualityConverter Instance { get; } = new SimpleEqualityConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        return parameter == null;
      }

      return value.Equals(parameter);
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "SimpleEqualityConverter: ConvertBack not supported");
      return DependencyProperty.UnsetValue;
    }
  }
}
