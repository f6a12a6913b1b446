/*
 * Compares the first two of two or more bound values and returns a bool; any further values are
 * ignored. When the parameter is an enum Type, enum values and ints are compared by the member
 * name they have in that enum. Otherwise two values match when Equals holds or their ToString
 * texts agree.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public sealed class EqualityConverter : IMultiValueConverter
  {
    public static EqualityConverter Instance { get; } = new EqualityConverter();

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values.Length < 2)
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EqualityConverter: There should be 2 or more value inputs to this converter");
        return DependencyProperty.UnsetValue;
      }

      // Either value being null gives false rather than UnsetValue.
      if(values[0] == null || values[1] == null)
      {
        return false;
      }

      if(parameter != null)
      {
        if(parameter is Type enumerator && enumerator.IsEnum == true)
        {
          if(values[0].GetType().IsEnum || values[1].GetType().IsEnum)
          {
            if(values[0].GetType().IsEnum && values[1].GetType().IsEnum)
            {
              var first = Enum.GetName(enumerator, values[0]);
              var second = Enum.GetName(enumerator, values[1]);
              // When neither value maps to a name, the raw values are compared instead.
              return first != null ? first.Equals(second) : second == null && values[0].Equals(values[1]);
            }
            else if(values[0] is int || values[1] is int)
            {
              // With Red = 1, a Color.Red and an int 1 both give "Red" and compare equal.
              var first = Enum.GetName(parameter as Type, values[0]);
              return first != null && first.Equals(Enum.GetName(parameter as Type, values[1]));
            }
          }

          // Reached with an enum parameter when neither value is an enum, or when one is an enum
          // and the other is not an int.
          return DependencyProperty.UnsetValue;
        }
      }

      // An int 1 and a string "1" differ by Equals but match by text.
      return values[0].Equals(values[1]) || values[0].ToString().Equals(values[1].ToString());
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EqualityConverter: ConvertBack not supported");
      return null;
    }
  }
}
