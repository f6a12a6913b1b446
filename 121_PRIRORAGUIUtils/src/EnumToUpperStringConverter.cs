/*
 * Converts an enum to text through EnumConverterUtils and upper-cases it with the current culture,
 * not the culture argument. ConvertBack passes the displayed text and the binding's target type to
 * EnumConverterUtils.StringToEnum, and needs a non-null value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORA.GUIUtils.Operator;

namespace PRIRORA.GUIUtils
{
  public sealed class EnumToUpperStringConverter : IValueConverter
  {
    private static readonly EnumToUpperStringConverter s_instance = new EnumToUpperStringConverter();
    public static EnumToUpperStringConverter Instance => s_instance;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return EnumConverterUtils.EnumToString(value).ToUpper();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return EnumConverterUtils.StringToEnum(value.ToString(), targetType);
    }
  }
}
